/*
 * Process-wide settings live as static properties on CommonFields, so every caller shares one copy
 * for the life of the process. BrowserIds and AppiumDrivers are ConcurrentDictionary instances,
 * while StaticFiles and Icons are plain Dictionary instances with no locking of their own.
 * StaticFiles describes one stored file: its type, name, size, extension and flags, with its data
 * as a base64 string, text content or raw bytes.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using ElviTor.Libs.Models;
namespace ElviTor.Libs.Models
{
    public class CommonFields
    {
        /// <summary>
        /// 默认key
        /// </summary>
        public static string TaskKeyVersion { get; set; }

        /// <summary>
        /// 默认启动模式都会启动环境
        /// </summary>
        public static bool RunRendatorApp { get; set; } = false;
        /// <summary>
        /// 全局默认端口
        /// </summary>
        public static int Port { get; set; } = 8002;


        /// <summary>
        /// Each operation on the dictionary is thread-safe, but the List values it holds are not,
        /// so changing a list in place from several threads needs separate locking.
        /// </summary>
        public static ConcurrentDictionary<int, List<string>> BrowserIds { get; set; } = new ConcurrentDictionary<int, List<string>>();

        /// <summary>
        ///  静态文件
        /// </summary>
        public static Dictionary<string, Dictionary<string, StaticFiles>> StaticFiles { get; set; } = new Dictionary<string, Dictionary<string, StaticFiles>>();

        /// <summary>
        /// icon文件
        /// </summary>
        public static Dictionary<string, string> Icons { get; set; } = new Dictionary<string, string>();

        public static int AppiumServerPort { get; set; } = 0;

        public static string Andorid_Home { get; set; } = "";

        /// <summary>
        /// Values are typed object, so readers must cast them back to the driver type they stored.
        /// </summary>
        public static ConcurrentDictionary<string, object> AppiumDrivers { get; set; } = new ConcurrentDictionary<string, object>();


        public static bool HasFB { get; set; } = false;
        public static string FBToken { get; set; } = "";
        public static string FBClientKey { get; set; } = "";
    }

}
namespace ElviTor.Libs.Models
{
    using System;
    using Newtonsoft.Json;
    [Serializable]
    public class StaticFiles
    {
        /// <summary>
        /// 类型 0 任意文件 ，1 图片文件  2视频文件 3 su
        /// </summary>
        public int type { get; set; } = 0;
        /// <summary>
        /// 文件名称
        /// </summary>
        public string name { get; set; } = "";

        /// <summary>
        /// 大小
        /// </summary>
        public long size { get; set; } = 0;

        /// <summary>
        /// Defaults to the local time at which the object was built, not a time taken from the
        /// file.
        /// </summary>
        public DateTime createDateTime { get; set; } = System.DateTime.Now;
        public string extension { get; set; } = "";

        /// <summary>
        /// 是否系统文件
        /// </summary>
        public bool is_system { get; set; } = false;

        public bool is_preview { get; set; } = false;

        public string base64 { get; set; } = "";

        /// <summary>
        /// Newtonsoft.Json skips this field, so raw bytes never appear in serialized output; data
        /// that must survive JSON has to sit in base64 or content.
        /// </summary>
        [JsonIgnore]
        public byte[] Bytes;

        /// <summary>
        /// 内容
        /// </summary>
        public string content { get; set; } = "";




    }
}
