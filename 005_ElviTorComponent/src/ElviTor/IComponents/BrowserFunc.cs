/*
 * Callback slots for closing a browser and sending a request; both are null until assigned.
 */
using ElviTor.Component;
using ElviTor.Component.IComponents;
using System;

namespace ElviTor.IComponents
{
    public class BrowserFunc
    {

        /// <summary>
        /// 关闭浏览器
        /// </summary>
        public Func<int, string, int, bool, bool> CloseFunc;


        /// <summary>
        /// 发送请求
        /// </summary>
        public Func<BrowserRequest, BrowserData> SendOperateFunc;

    }
}
