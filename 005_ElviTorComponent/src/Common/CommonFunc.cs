/*
 * Static helpers that write type names as C# text, cut text between two markers, hold a shared web
 * host string and sleep the thread. ReadTypeName recurses through array element types and generic
 * arguments. GetInsideStr returns the first span between the markers. GetInsideStrList collects
 * every span, starting each search where the last end marker was found.
 */
using ElviTor.Component.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace ElviTor.Component.Common
{
    public class CommonFunc
    {


        /// <summary>
        /// Example: Dictionary&lt;string,List&lt;int&gt;&gt; gives
        /// System.Collections.Generic.Dictionary&lt;System.String,System.Collections.Generic.List&lt;System.Int32&gt;&gt;,
        /// with no space after the comma. A null type is written as System.Object.
        /// </summary>
        public static string ReadTypeName(Type type)
        {
            if (type == null)
            {
                return "System.Object";
            }
            // An array is named after its element type, so List<int>[] keeps both parts.
            if (type.IsArray) return ReadTypeName(type.GetElementType()) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            var fullName = type.FullName;
            // The pattern needs a backtick, digits and a bracket, which only a constructed
            // generic's FullName has. An open definition such as List<> has no bracket, so its raw
            // FullName is returned with the backtick.
            Match match = Regex.Match(fullName, @"`\d+\[");
            if (match.Success)
            {
                int index = fullName.IndexOf(match.Value);
                string rootTypeName = fullName.Substring(0, index);
                List<string> argTypeNames = new List<string>();
                foreach (Type argType in type.GenericTypeArguments)
                {
                    argTypeNames.Add(ReadTypeName(argType));
                }

                return $"{rootTypeName}<{string.Join(",", argTypeNames)}>";
            }
            return type.FullName;
        }



        /// <summary>
        /// Start is the first match of start, and end is the next match of end after it; an empty
        /// marker means the beginning or the finish of the text. Example: "a[b]c[d]" with "[" and
        /// "]" gives "b" (start 1+1=2, end 3, length 1). A missing marker, an empty source or any
        /// exception gives "".
        /// </summary>
        public static string? GetInsideStr(string? source, string start, string end)
        {
            try
            {
                if (string.IsNullOrEmpty(source))
                {
                    return "";
                }
                if (string.IsNullOrEmpty(start) && string.IsNullOrEmpty(end))
                {
                    return source;
                }
                int startIndex = 0;
                int endIndex = source.Length;
                if (!string.IsNullOrEmpty(start))
                {
                    startIndex = source.IndexOf(start);
                    if (startIndex >= 0)
                    {
                        startIndex += start.Length;
                    }
                    else
                    {
                        return "";
                    }
                }
                if (!string.IsNullOrEmpty(end))
                {
                    endIndex = source.IndexOf(end, startIndex);
                }
                if (startIndex < 0 || endIndex < 0)
                {
                    return "";
                }
                return source.Substring(startIndex, endIndex - startIndex);
            }
            catch
            {
                return "";
            }

        }
        /// <summary>
        /// 取所有中间文本
        /// </summary>
        public static List<string> GetInsideStrList(string source, string start, string end)
        {
            var items = new List<string>();
            if (string.IsNullOrEmpty(source))
            {

                return items;
            }
            if (string.IsNullOrEmpty(start) && string.IsNullOrEmpty(end))
            {
                return items;
            }
            // For "a[b]c[d]" with "[" and "]" the passes give "b" and then "d", and the loop stops
            // when no further start is found. An empty start collects nothing. An empty end gives
            // one item, all text after the first start.
            int startIndex = 0;
            int endIndex = source.Length;
            while (true)
            {
                if (!string.IsNullOrEmpty(start))
                {
                    startIndex = source.IndexOf(start, startIndex);
                    if (startIndex >= 0)
                    {
                        startIndex += start.Length;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
                if (!string.IsNullOrEmpty(end))
                {
                    endIndex = source.IndexOf(end, startIndex);
                }
                if (startIndex < 0 || endIndex < 0)
                {
                    break;
                }
                items.Add(source.Substring(startIndex, endIndex - startIndex));
                startIndex = endIndex;

            }
            return items;


        }

        /// <summary>
        /// WebHost
        /// </summary>
        public static string WebHost { get; set; } = string.Empty;

        /// <summary>
        /// 延迟
        /// </summary>
        /// <param name="delay"></param>
        public static void Delay(int delay)
        {
            // Blocks the calling thread for the given milliseconds; -1 blocks forever, and
            // Thread.Sleep throws on other negative values.
            System.Threading.Thread.Sleep(delay);
        }

    }
}
