/*
 * Loads and saves encrypted .resx tables. Each table is a string-keyed dictionary of StaticFiles,
 * serialized with DataContractSerializer and wrapped in TripleDES under one fixed key and IV.
 * ReadResource loads icon.json into CommonFields.Icons, then fills CommonFields.StaticFiles with
 * one table per .resx file, keyed by file name without extension. ReadResourceRunTask returns a
 * single table without touching the shared fields. WriteResource encrypts a table from
 * CommonFields.StaticFiles to disk, and GetFilesDtoDictionary reverses that.
 */
using ElviTor.Libs.Common;
using ElviTor.Libs.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ElviTor.Libs.Common
{
    public class StaticResourceHelper
    {
        /// <summary>
        /// Writing and reading use the same key and IV. A .resx made with any others fails to
        /// decrypt.
        /// </summary>
        private static readonly string _iv = "IV_HERE!";//TripleDES的初始化向量
        private static readonly string _key = "YOUR_24_CHAR_KEY_HERE!!!";//TripleDES的KEY
        public static void ReadResource(string basePath)
        {
            //读取icon.json
            var iconFile = Path.Combine(PathHelper.Instance.CurrentBaseFolder, "Resources", "icon", "icon.json");
            if (File.Exists(iconFile))
            {
                CommonFields.Icons = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(iconFile));
            }
            if (!Directory.Exists(basePath)) return;
            // Only files directly in basePath are listed. The pattern is unanchored and
            // case-insensitive, so "a.RESX" and "a.resx.bak" both match.
            string[] resxFiles = GetFiles(basePath, @".*?\.resx", true, false);
            foreach (var file in resxFiles)
            {
                try
                {
                    var fileName = Path.GetFileNameWithoutExtension(file);
                    if (!CommonFields.StaticFiles.ContainsKey(fileName))
                        CommonFields.StaticFiles.Add(fileName, new Dictionary<string, StaticFiles>());
                    // A new name first gets an empty table. If decryption then fails, that empty
                    // table stays. An existing table keeps its old contents on failure.
                    CommonFields.StaticFiles[fileName] = GetFilesDtoDictionary(file);
                }
                catch (Exception)
                {
                }
            }

        }
        public static Dictionary<string, StaticFiles> ReadResourceRunTask(string basePath)
        {
            try
            {
                if (!Directory.Exists(basePath)) return new Dictionary<string, StaticFiles>();
                string[] resxFiles = GetFiles(basePath, @".*?\.resx", true, false);
                foreach (var file in resxFiles)
                {
                    try
                    {
                        // Returns from the first .resx the file system lists. If that one fails to
                        // load, an empty table is returned and later files are not tried.
                        return GetFilesDtoDictionary(file);
                    }
                    catch (Exception)
                    {
                        return new Dictionary<string, StaticFiles>();
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return new Dictionary<string, StaticFiles>();
        }
        /// <summary>
        /// 读取文件及目录信息
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private static Dictionary<string, StaticFiles> GetFilesDtoDictionary(string file)
        {
            using (var file_stream = new FileStream(file, FileMode.Open))
            {
                // TripleDESCryptoServiceProvider defaults to CBC mode and PKCS7 padding, the same
                // settings WriteResource uses.
                TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(_iv);
                des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(_key);
                DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(Dictionary<string, StaticFiles>));
                using (CryptoStream stream = new CryptoStream(file_stream, des.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Trailing NUL characters are trimmed, and the XML is parsed from a UTF-8
                        // copy of the text.
                        var text = reader.ReadToEnd().TrimEnd('\0');
                        using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                        {
                            return (Dictionary<string, StaticFiles>)dataContractSerializer.ReadObject(ms);
                        }
                    }
                }
            }
        }

        private static string[] GetFiles(string dir, string regexPattern, bool recurse, bool throwEx)
        {
            List<string> list = new List<string>();
            try
            {
                // Only direct children are listed. Folders are skipped by the Directory attribute
                // check, and a null pattern accepts every file.
                foreach (string fse in Directory.GetFileSystemEntries(dir))
                {
                    try
                    {
                        if ((File.GetAttributes(fse) & FileAttributes.Directory) != FileAttributes.Directory && (regexPattern == null || Regex.IsMatch(Path.GetFileName(fse), regexPattern, RegexOptions.IgnoreCase | RegexOptions.Multiline)))
                            list.Add(fse);
                    }
                    catch
                    {
                        // With throwEx false, an unreadable entry or directory is skipped, and
                        // whatever was collected so far is returned.
                        if (throwEx) throw;
                    }
                }
            }
            catch
            {
                if (throwEx) throw;
            }

            return list.ToArray();
        }


        /// <summary>
        /// 将对象序列化后存入
        /// </summary>
        public static void WriteResource(string name, string basePath)
        {
            try
            {
                // FileMode.Create truncates any existing file. The file is opened before the table
                // is looked up, so a name missing from CommonFields.StaticFiles leaves an empty
                // file, and that error is only logged.
                using (var file_stream = new FileStream(Path.Combine(basePath, name + ".resx"), FileMode.Create))
                {
                    DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(Dictionary<string, StaticFiles>));
                    TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider();
                    des.IV = System.Text.ASCIIEncoding.ASCII.GetBytes(_iv);
                    des.Key = System.Text.ASCIIEncoding.ASCII.GetBytes(_key);
                    using (CryptoStream stream = new CryptoStream(file_stream, des.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        dataContractSerializer.WriteObject(stream, CommonFields.StaticFiles[name]);
                        // Close writes the final padded block before the file stream is disposed.
                        stream.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

    }
}
