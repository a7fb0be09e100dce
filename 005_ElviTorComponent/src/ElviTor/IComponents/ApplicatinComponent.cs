/*
 * Loads a string-to-string language map from a JSON file in the base directory into a static
 * dictionary, which ApplicationComponentLanguageExt searches. A missing file only logs a warning.
 * Read or parse errors are swallowed, and the earlier map stays.
 */
using ElviTor.Libs.Common;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
namespace ElviTor.IComponents
{
    /// <summary>
    /// 应用程序语言配置文件
    /// </summary>
    public class ApplicatinComponent
    {

        public static Dictionary<string, string> UIComponentLanguages { get; set; } = new Dictionary<string, string>();

        public static void InitAppUILanguages()
        {
            try
            {
                var path = Path.Combine(BasePath.CurrentBaseDirectory, "System.Component.Language.dll");
                if (File.Exists(path))
                {
                    UIComponentLanguages = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));  
                }
                else
                {
                    Logger.Warning("Not found UI App Chines language config.");
                }
            }
            catch
            {
           

            }
        }
    }
}
