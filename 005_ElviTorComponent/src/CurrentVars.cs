/*
 * Serves as the runtime variable store: the dictionary itself holds named values, while STATIC,
 * ARG, UI, item and the exception fields hold other scopes. ENV is computed on every read rather
 * than stored, combining the working directory, the app path, special folders and environment
 * variables.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using Color = System.Drawing.Color;
using ElviTor.Libs;

namespace ElviTor.Component
{
    /// <summary>
    /// 全局变量默认设置
    /// </summary>
    public class CurrentVars : ConcurrentDictionary<string, object>
    {
        /// <summary>
        /// 系统变量
        /// </summary>
        public ConcurrentDictionary<string, string> ENV
        {
            get
            {
                // A new dictionary is built on each access, so edits to the returned one are lost
                // and each read sees the current environment variables and folders.
                var oDic = new ConcurrentDictionary<string, string>();
                oDic.TryAdd("ElviTorRoot", System.IO.Directory.GetCurrentDirectory());
                oDic.TryAdd("AppPath", ElviTor.Libs.Common.BasePath.AppPath());

                // Special folders go in before environment variables, and TryAdd keeps the first
                // value, so a variable whose name matches a folder name or ElviTorRoot or AppPath
                // is ignored.
                foreach (Environment.SpecialFolder specialFolder in Enum.GetValues(typeof(Environment.SpecialFolder)))
                {
                    // GetFolderPath returns an empty string for folders that do not exist on the
                    // platform, so those keys are present with empty values.
                    string value = Environment.GetFolderPath(specialFolder);
                    oDic.TryAdd(specialFolder.ToString(), value);
                }

                // GetEnvironmentVariables yields DictionaryEntry items; dynamic lets Key and Value
                // be passed to the string-typed dictionary without casts.
                foreach (dynamic item in System.Environment.GetEnvironmentVariables())
                {
                    if (!oDic.ContainsKey(item.Key))
                    {
                        oDic.TryAdd(item.Key, item.Value);
                    }
                }

                return oDic;
            }
        }
        public ConcurrentDictionary<string, object> STATIC { get; set; } = new ConcurrentDictionary<string, object>();

        public ConcurrentDictionary<string, object> ARG { get; set; } = new ConcurrentDictionary<string, object>();
        public ConcurrentDictionary<string, object> UI { get; set; } = new ConcurrentDictionary<string, object>();
        public object item { get; set; }

        /// <summary>
        /// 异常 变量
        /// </summary>
        public string Exception { get; set; } = string.Empty;
        public string ExceptionType { get; set; } = string.Empty;
    }
}
