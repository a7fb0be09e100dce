/*
 * Exposes a token that is read through a shared static delegate on each access, falling back to an
 * empty string when unset.
 */
using Newtonsoft.Json.Linq;
using ElviTor.Libs;
using System;

namespace ElviTor.Component.IComponents
{
    public class CybevikAIManager
    {
        /// <summary>
        /// 获取当前应用的OpenID
        /// </summary>
        public static Func<string> GetCurrentGptOpenIDFunc;
        public string Token =>GetCurrentGptOpenIDFunc?.Invoke()??string.Empty;
    }
}
