/*
 * Static string helpers for scraping and saving text: regex extraction from templates, substring
 * cutting, HTML stripping, escaping for CSV, SQL and JavaScript, URL encoding, random names and
 * values, and date or Unix-timestamp conversion. GetRegexValue and GetInsideStr both turn literal
 * templates into patterns through RegexEncode, where "(*)" becomes a lazy any-character wildcard.
 * Two static members carry state between calls: _incrementNum feeds the file-name generators, and
 * ENCODING is set by CnUrl so that its regex callback CnUrlEncode can read it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using TinyPinyin;
namespace ElviTor.Libs.Common
{
    public class Text
    {
        /// <summary>
        /// Returns the TinyPinyin initials, or an empty string for null or empty input without
        /// calling the helper.
        /// </summary>
        public static string ToPinYin(string str)
        {
            var pinyinStr = "";
            if (!string.IsNullOrEmpty(str))
            {
                pinyinStr = PinyinHelper.GetPinyinInitials(str);
            }
            return pinyinStr;
        }

        public static string FilterPath(string path)
        {
            // Builds a regex character class from the platform's invalid file-name characters,
            // escaped by Regex.Escape, so the Replace removes every occurrence of each of them.
            var invalidChars = "[" + System.Text.RegularExpressions.Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars())) + "]";
            return System.Text.RegularExpressions.Regex.Replace(path, invalidChars, "");
        }

        /// <summary>
        /// regexstr is literal text in which each "[参数]" marks a lazy capture, and strreplace is an
        /// output template in which "[参数N]" refers to capture N. For example, pattern text &lt;a
        /// href="[参数]"&gt; with template /item/[参数1] yields one "/item/..." string per link.
        /// Results are distinct and keep first-seen order.
        /// </summary>
        public static List<string> GetRegexValue(string html, string regexstr, string strreplace, bool ignorecase)
        {
            List<string> re = new List<string>();
            string strreg = RegexEncode(regexstr);
            // RegexEncode has already escaped the brackets, so the marker is searched for in its
            // escaped form "\[参数\]".
            strreg = strreg.Replace(@"\[参数\]", @"([\s\S]*?)");
            string strrpls = strreplace;
            // In a replacement string "$$" is a literal dollar, so "[参数12]" becomes "$12", a group
            // reference for the later Replace.
            strrpls = System.Text.RegularExpressions.Regex.Replace(strrpls, @"\[参数([0-9]{1,3})\]", @"$$$1");
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(strreg, ignorecase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : System.Text.RegularExpressions.RegexOptions.None);
            System.Text.RegularExpressions.MatchCollection mc = reg.Matches(html);
            if (mc.Count > 0)
            {
                string[] names = reg.GetGroupNames();
                for (int j = 0; j < mc.Count; j++)
                {
                    System.Text.RegularExpressions.Match ma = mc[j];
                    // names[0] is group 0, so url is the whole matched text.
                    string url = ma.Result("${" + names[0] + "}");
                    // Running the same pattern over the matched text applies the replacement
                    // template to it, substituting the captured groups.
                    url = reg.Replace(url, strrpls);
                    // List.Contains is a linear scan, so the de-duplication costs grow with the
                    // number of results.
                    if (!re.Contains(url)) re.Add(url);
                }
            }
            return re;
        }

        /// <summary>
        /// Both ends are inclusive because Next's upper bound is exclusive; for example (3, 5)
        /// calls Next(3, 6) and yields 3, 4 or 5. If endN is less than startN, 0 is returned. Each
        /// call seeds a new Random from a fresh Guid hash.
        /// </summary>
        public static int RandNumsWithBothEnds(int startN, int endN)
        {
            if (endN >= startN)
            {
                var rd = new Random(Guid.NewGuid().GetHashCode());
                return rd.Next(startN, endN + 1);
            }
            return 0;
        }

        /// <summary>
        /// Draws each of pwdlen characters independently from passchars through the cryptographic
        /// RandomNumberGenerator, so characters can repeat; an empty set or a pwdlen of 0 or less
        /// gives an empty string.
        /// </summary>
        public static string MakeRandChars(string passchars, int pwdlen)
        {
            if (passchars == "") return "";
            int r;
            var pwd = "";

            for (int k = 0; k < pwdlen; k++)
            {
                r = RandomNumberGenerator.GetInt32(passchars.Length);
                pwd = pwd + passchars[r];
            }
            return pwd;
        }

        public static string CsvEncode(string str)
        {
            // Only a comma or a double quote triggers quoting, and inner quotes are doubled, so
            // a"b becomes "a""b".
            if (str.IndexOf("\"") >= 0 || str.IndexOf(",") >= 0)
            {
                str = str.Replace("\"", "\"\"");
                str = "\"" + str + "\"";
            }
            // CR and LF are removed after quoting, even inside quoted fields, so every encoded
            // field stays on one line.
            return str.Replace("\r", "").Replace("\n", "");
        }

        public static string AccessAddSlash(string str)
        {
            // Doubles single quotes, so O'Neil becomes O''Neil.
            str = (str != "") ? str.Replace("'", "''") : "";
            return str;
        }

        public static string MysqlAddSlash(string str)
        {
            // Backslashes are doubled before quotes are escaped; otherwise the backslash added for
            // each quote would be doubled again.
            str = str.Replace(@"\", @"\\");
            str = str.Replace("'", @"\'");
            return str;
        }

        /// <summary>
        /// Returns the text between the first "[id=" and the next "]", so "Name[id=42]" gives "42";
        /// it returns an empty string when either marker is missing or when the brackets are empty.
        /// </summary>
        public static string GetFid(string str)
        {
            int p1 = str.IndexOf("[id=");
            string id = "";
            if (p1 > -1)
            {

                int p2 = str.IndexOf("]", p1);
                if (p2 > p1) id = str.Substring(p1 + 4, p2 - p1 - 4);
            }
            return id;
        }

        /// <summary>
        /// Returns the text before the first "[id=", so "Name[id=42]" gives "Name"; input without
        /// the marker is returned whole.
        /// </summary>
        public static string GetFname(string str)
        {
            int p1 = str.IndexOf("[id=");
            if (p1 > -1)
                return str.Substring(0, p1);
            else
                return str;
        }

        /// <summary>
        /// Case-sensitive form of the overload below.
        /// </summary>
        public static string GetInsideStr(string Str, string StrStart, string StrEnd)
        {
            return GetInsideStr(Str, StrStart, StrEnd, false);
        }

        /// <summary>
        /// Returns the text between the first startStr and the next endStr after it. It returns an
        /// empty string for null or empty arguments and whenever nothing is found.
        /// </summary>
        public static string GetInsideStr(string htmlStr, string startStr, string endStr, bool IgnoreCase)
        {
            if (string.IsNullOrEmpty(htmlStr) || string.IsNullOrEmpty(startStr) || string.IsNullOrEmpty(endStr)) return "";
            // Either marker containing "(*)" switches to regex matching, where "(*)" matches any
            // text lazily.
            if (startStr.Contains("(*)") || endStr.Contains("(*)"))
            {
                List<string> chList = new List<string>();
                chList.Add(startStr);
                chList.Add(endStr);

                // A cheap pre-check: only the part of each marker after its last "(*)" is looked
                // for, case-insensitively, and a missing part ends the call before any regex is
                // built. For example, "<div(*)>" checks only ">".
                foreach (string str in chList)
                {
                    string templet = str;
                    if (templet.LastIndexOf("(*)") > -1)
                        templet = templet.Remove(0, templet.LastIndexOf("(*)") + 3);

                    if (!htmlStr.ToLower().Contains(templet.ToLower()))
                        return "";
                }

                startStr = RegexEncode(startStr);
                endStr = RegexEncode(endStr);

                string titleStr = startStr + "([\\s\\S]*?)" + endStr;
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(titleStr, IgnoreCase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : System.Text.RegularExpressions.RegexOptions.None);
                var m = r.Match(htmlStr);
                // RegexEncode turns each wildcard into an uncaptured [\s\S]*?, so group 1 is
                // always the capture inserted between the two markers.
                if (m.Success) return m.Groups[1].Value;
            }
            else
            {
                var stringComparison = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
                int startPos = htmlStr.IndexOf(startStr, stringComparison);
                if (startPos > -1)
                {
                    // The end marker is searched for only after the whole start marker, so the two
                    // markers cannot overlap.
                    int endPos = htmlStr.IndexOf(endStr, startPos + startStr.Length, stringComparison);
                    if (endPos == -1) return "";
                    if (startPos >= endPos) return "";
                    int nStart = startPos + startStr.Length, nEnd = endPos;

                    // Adjacent markers give an empty result. For example, "<b>x</b>" with "<b>"
                    // and "</b>" has nStart 3 and endPos 4, which gives "x".
                    if (nStart > 0 && nEnd > nStart)
                        return htmlStr.Substring(nStart, nEnd - nStart);
                    return "";
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Process-wide counter used to make generated names unique; it starts at 1, so the first
        /// read of IncrementNum returns 2.
        /// </summary>
        private static int _incrementNum = 1;

        /// <summary>
        /// Every read increments the counter, so reading the property has a side effect.
        /// </summary>
        public static int IncrementNum
        {
            get
            {
                _incrementNum++;
                return _incrementNum;
            }
        }

        /// <summary>
        /// Appends the elements in array order through one StringBuilder rather than repeated
        /// concatenation.
        /// </summary>
        public static string BigConcat(string[] arrays)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string str in arrays)
            {
                sb.Append(str);
            }
            return sb.ToString();
        }

        public static string RadomFileNameWithoutExt()
        {
            // The date and time fields are not zero-padded, so 1 then 12 and 11 then 2 both give
            // "112"; the counter appended next keeps names from one process distinct.
            string timeStamp = DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString();
            return timeStamp + IncrementNum.ToString();
        }

        /// <summary>
        /// Linear scan that counts exact, case-sensitive matches of one character.
        /// </summary>
        public static int StringCount(string str, char charStr)
        {
            int count = 0;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == charStr) count++;
            }
            return count;
        }

        public static string RegexEncode(string htmStr)
        {

            // The backslash is escaped first so that the backslashes added for the other
            // characters are not doubled.
            htmStr = htmStr.Replace(@"\", @"\\");
            htmStr = htmStr.Replace(".", @"\.");

            htmStr = htmStr.Replace("[", @"\[");
            htmStr = htmStr.Replace("]", @"\]");

            htmStr = htmStr.Replace("(", @"\(");
            htmStr = htmStr.Replace(")", @"\)");

            htmStr = htmStr.Replace("?", @"\?");
            htmStr = htmStr.Replace("+", @"\+");
            htmStr = htmStr.Replace("*", @"\*");
            htmStr = htmStr.Replace("^", @"\^");
            htmStr = htmStr.Replace("{", @"\{");
            htmStr = htmStr.Replace("}", @"\}");
            htmStr = htmStr.Replace("$", @"\$");
            htmStr = htmStr.Replace("|", @"\|");
            // By this point "(*)" has become "\(\*\)", and it is replaced with a lazy match of any
            // characters, including newlines.
            htmStr = htmStr.Replace(@"\(\*\)", @"[\s\S]*?");
            return htmStr;
        }
        public static string NoHTML(string htmlStr)
        {
            // Script, style and comment blocks are removed with their content before the general
            // tag pass, which would otherwise leave their inner text behind.
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"<script[^>]*?>[\s\S]*?</script>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase); //删除HTML
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"<style[^>]*?>[\s\S]*?</style>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase); //删除HTML
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"<!\-\-[\s\S]*?\-\->", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase); //删除HTML

            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"<[^>]*?>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase); //删除HTML
            // Removes a CR or LF together with the whitespace that follows it, which drops line
            // breaks plus indentation; a line break followed by text is handled by the last
            // Replace.
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"([\r\n])[\s]+", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase); //删除HTML
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"-->", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Only these few named or numeric entities are decoded into characters.
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(quot|#34);", "\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(amp|#38);", "&", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(lt|#60);", "<", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(gt|#62);", ">", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(nbsp|#160);", " ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(iexcl|#161);", "¡", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(cent|#162);", "¢", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(pound|#163);", "£", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&(copy|#169);", "©", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Any other numeric entity is removed outright rather than decoded.
            htmlStr = System.Text.RegularExpressions.Regex.Replace(htmlStr, @"&#(\d+);", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            // Only LF is removed here; a lone CR not followed by whitespace stays.
            htmlStr = htmlStr.Replace("\n", "");
            return htmlStr;
        }

        public static string UrlEncodeEx(string url, Encoding ed)
        {
            // HttpUtility.UrlEncode emits lowercase hex and '+' for spaces, and the case-sensitive
            // replacements below rely on both.
            url = System.Web.HttpUtility.UrlEncode(url, ed);
            if (url.StartsWith("https%3a", StringComparison.OrdinalIgnoreCase))
            {
                url = "https:" + url.Remove(0, 8);
            }
            else if (url.StartsWith("http%3a", StringComparison.OrdinalIgnoreCase))
            {
                url = "http:" + url.Remove(0, 7);
            }
            if (url != "") url = url.Replace("%2f", "/");
            // Spaces, encoded as '+', become %20 before %2b turns back into '+', so spaces and
            // literal plus signs stay distinct.
            if (url != "") url = url.Replace("+", "%20");
            if (url != "") url = url.Replace("%3f", "?");
            if (url != "") url = url.Replace("%3d", "=");
            if (url != "") url = url.Replace("%26", "&");
            if (url != "") url = url.Replace("%2c", ",");
            if (url != "") url = url.Replace("%7e", "~");
            if (url != "") url = url.Replace("%2b", "+");
            if (url != "") url = url.Replace("%24", "$");

            if (url.Length > 7)
            {
                int p1 = url.IndexOf("%3a", 7, StringComparison.OrdinalIgnoreCase);
                int p2 = url.IndexOf("/", 7);
                if (p1 > 0 && ((p2 > 0 && p2 > p1) || p2 == -1))
                {
                    url = url.Substring(0, p1) + ":" + url.Remove(0, p1 + 3);
                }
            }
            // Turning %25 back into '%' keeps escapes that were already in the input instead of
            // double-encoding them.
            if (url != "") url = url.Replace("%25", "%");
            if (url != "") url = url.Replace("%3a", ":");
            return url;
        }

        public static string UrlEncode(string url, Encoding ed)
        {
            return System.Web.HttpUtility.UrlEncode(url, ed);
        }

        /// <summary>
        /// Converts a decimal integer string to hex by repeated division by 16, prepending each
        /// remainder digit. For example, "255" gives remainder 15 ("F") and leaves 15, which gives
        /// a final "F", so the result is "FF". Any text that int.Parse rejects returns the sentinel
        /// string from the catch block.
        /// </summary>
        public static string ConvertHex(string value)
        {
            string NewValue = string.Empty;

            try
            {
                // A negative number skips the loop and is passed through GetHexChar unchanged, so
                // "-5" returns "-5".
                while (int.Parse(value) >= 16)
                {
                    int number = int.Parse(value);
                    NewValue = GetHexChar((number % 16).ToString()) + NewValue;
                    // number / 16 is already integer division, so Floor changes nothing.
                    value = Math.Floor(Convert.ToDouble(number / 16)).ToString();
                }
                // The remaining quotient, below 16, becomes the most significant digit.
                NewValue = GetHexChar(value) + NewValue;
            }
            catch
            {
                NewValue = "###Valid Value!###";
            }
            return NewValue;
        }

        /// <summary>
        /// Maps "10" to "15" onto A to F and returns any other input unchanged, so "0" to "9" pass
        /// through as digits.
        /// </summary>
        private static string GetHexChar(string value)
        {
            string NewValue = string.Empty;

            switch (value)
            {
                case "10":
                    NewValue = "A";
                    break;
                case "11":
                    NewValue = "B";
                    break;
                case "12":
                    NewValue = "C";
                    break;
                case "13":
                    NewValue = "D";
                    break;
                case "14":
                    NewValue = "E";
                    break;
                case "15":
                    NewValue = "F";
                    break;
                default:
                    NewValue = value;
                    break;
            }
            return NewValue;
        }

        /// <summary>
        /// Cuts text to a display width in which each CJK ideograph in U+4E00 to U+9FA5 counts as 2
        /// and every other character counts as 1. A length of 0 or less returns the input as given,
        /// without the HTML stripping.
        /// </summary>
        public static string GetSubString(string str, int length, bool nohtml)
        {
            if (length <= 0) return str;
            if (nohtml)
            {
                str = NoHTML(str);
                // Runs of two or more spaces are deleted entirely, not collapsed to one.
                str = System.Text.RegularExpressions.Regex.Replace(str, @" {2,}", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                str = str.Replace("\n", "");
            }
            string result = str;
            int strLength = 0, resultCount = 0;

            for (int i = 0; i < result.Length; i++)
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(result.Substring(i, 1), "[\u4E00-\u9FA5]+"))
                {
                    strLength += 2;
                }
                else
                {
                    strLength++;
                }
                // A wide character that would pass the limit is not counted. For example, with
                // length 3, "中中a" reaches width 4 at the second character, so only "中" is kept.
                if (strLength <= length)
                {
                    resultCount++;
                }
                // Returns as soon as the width reaches or passes the limit; "abc" with length 3
                // returns all three characters.
                if (strLength >= length)
                {
                    return result.Substring(0, resultCount);
                }
            }
            // Text narrower than the limit comes back whole, after any HTML stripping.
            return str;
        }

        public static string RndUser(string str)
        {
            if (str != "")
            {
                // The outer whitespace is trimmed and CR is dropped before splitting, so both CRLF
                // and LF line endings work; one line is then chosen at random.
                var lines = str.Trim().Replace("\r", "").Split('\n');
                int lineCount = lines.Length;
                var random = new Random(Guid.NewGuid().GetHashCode());

                int index = random.Next(0, lineCount);
                return lines[index];
            }
            return str;
        }


        /// <summary>
        /// Keeps the original extension, lowercased, on a generated name. For example,
        /// "img/a.JPG?x=1" gives a name ending in ".jpg". The query is removed first, and a dot
        /// that is not after the last slash, as in "a.b/c", yields no extension.
        /// </summary>
        public static string RadomFileNameAndExt(string filename)
        {
            if (filename.IndexOf("?") != -1)
            {
                filename = filename.Substring(0, filename.IndexOf("?"));
            }
            string fileExt = "";
            if (filename.LastIndexOf('.') > filename.LastIndexOf('/'))
                fileExt = filename.Substring(filename.LastIndexOf('.')).ToLower();
            return RadomFileNameWithoutExt() + fileExt;
        }

        public static string DirRadomFormatString(string format)
        {
            // Formats the current time with a custom DateTime pattern to build a relative
            // directory path.
            format = format.Trim().Trim('/');
            if (format == "") return "";
            // A single-character format would be read as a .NET standard format specifier, so a
            // space is appended to force custom-format parsing; the later Trim removes it.
            format = format.Length == 1 ? format + " " : format;
            // '/' is the date-separator token in custom formats, and escaping it makes it a
            // literal path separator.
            format = format.Replace("/", @"\/");
            string result = "";
            try
            {
                // A pattern that DateTime rejects with a FormatException returns the fixed
                // "error_date_format" text instead of a path.
                result = DateTime.Now.ToString(format, DateTimeFormatInfo.InvariantInfo);
            }
            catch
            {
                return "error_date_format";
            }
            result = result.Trim();
            result = IO.RemoveInvalidPatheChars(result);
            string[] strs = result.Split('/');
            result = "";
            foreach (string str in strs)
            {
                // Each path segment is capped at 240 characters.
                result += ((str.Length > 240) ? str.Substring(0, 240) : str) + "/";

            }
            return result.Trim('/');
        }

        /// <summary>
        /// With isTimeStamp set and timeStr empty, it returns the current Unix time in seconds.
        /// When both strings are empty it returns an empty string. An empty timeStr formats the
        /// current time, and any other timeStr is parsed with Convert.ToDateTime and then either
        /// formatted or turned into Unix seconds.
        /// </summary>
        public static string ConvertTimeStyle(string timeStr, string timeFormat, bool isTimeStamp)
        {
            if (isTimeStamp && timeStr == "")
            {
                DateTime dt1 = new DateTime(1970, 1, 1);
                DateTime dt2 = DateTime.UtcNow;
                long counter = (dt2.Ticks - dt1.Ticks) / TimeSpan.TicksPerSecond;
                return counter.ToString();
            }
            if (timeStr == "" && timeFormat == "") return "";
            // Uses the same single-character format trick as DirRadomFormatString; hasEscape
            // records the added space so it can be cut off the result.
            bool hasEscape = timeFormat.Length == 1;
            timeFormat = !hasEscape ? timeFormat : timeFormat + " ";
            timeFormat = timeFormat.Replace("/", @"\/");
            string result = timeStr;
            if (timeStr == "")
            {
                result = DateTime.Now.ToString(timeFormat, DateTimeFormatInfo.InvariantInfo);
                if (hasEscape && result.LastIndexOf(" ") > -1)
                    return result.Substring(0, result.Length - 1);
                else
                    return result;
            }
            else
            {
                if (isTimeStamp)
                {
                    DateTime t1 = new DateTime(1970, 1, 1);
                    // The parsed time is converted to UTC before the epoch ticks are subtracted,
                    // and integer division drops any fraction of a second.
                    return ((Convert.ToDateTime(timeStr).ToUniversalTime().Ticks - t1.Ticks) / TimeSpan.TicksPerSecond).ToString();
                }
                result = Convert.ToDateTime(timeStr).ToString(timeFormat, DateTimeFormatInfo.InvariantInfo);
                if (hasEscape && result.LastIndexOf(" ") > -1)
                    return result.Substring(0, result.Length - 1);
                else
                {
                    return result;
                }
            }
        }

        public static DateTime TimeStampToDate(string time)
        {
            try
            {
                DateTime t1 = new DateTime(1970, 1, 1);
                // Appending seven zeros multiplies the seconds by 10^7, the tick count per second;
                // for example, "60" becomes one minute after the epoch. The result is not
                // converted from UTC, and any parse or range failure returns the epoch itself.
                long ticks = long.Parse(time + "0000000");
                TimeSpan toNow = new TimeSpan(ticks);

                return t1.Add(toNow);
            }
            catch
            {
                return new DateTime(1970, 1, 1);
            }
        }

        public static string UnEscape(string str)
        {
            str = str.Replace("\\u", "%u");
            int len = str.Length;
            StringBuilder sb = new StringBuilder(len);
            int pos = -1;
            while (++pos < len)
            {
                char ch = str[pos];

                if (ch == '%')
                {
                    int ch1, ch2, ch3, ch4;
                    // pos + 5 < len ensures all four hex digits exist before any of them is read.
                    if (pos + 5 < len && str[pos + 1] == 'u' && (ch1 = HexDigit(str[pos + 2])) != -1 && (ch2 = HexDigit(str[pos + 3])) != -1 && (ch3 = HexDigit(str[pos + 4])) != -1 && (ch4 = HexDigit(str[pos + 5])) != -1)
                    {
                        ch = (char)((ch1 << 12) + (ch2 << 8) + (ch3 << 4) + ch4);
                        // Together with the loop's ++pos this skips the whole six-character
                        // escape; for example, "%41" decodes to 'A' through the two-digit branch.
                        pos += 5;
                    }
                    else if (pos + 2 < len && (ch1 = HexDigit(str[pos + 1])) != -1 && (ch2 = HexDigit(str[pos + 2])) != -1)
                    {
                        ch = (char)((ch1 << 4) + ch2);
                        pos += 2;
                    }
                }

                sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns -1 for any non-hex character, which callers use as the "not an escape" signal.
        /// </summary>
        static private int HexDigit(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            else if (c >= 'A' && c <= 'F')
            {
                return 10 + c - 'A';
            }
            else if (c >= 'a' && c <= 'f')
            {
                return 10 + c - 'a';
            }
            return -1;
        }

        /// <summary>
        /// Passes the encoding from CnUrl to CnUrlEncode, because a MatchEvaluator receives only
        /// the Match.
        /// </summary>
        public static Encoding ENCODING = Encoding.Default;
        public static string CnUrl(string url, Encoding encoding)
        {
            if (url == null) return null;
            ENCODING = encoding;
            System.Text.RegularExpressions.MatchEvaluator me = new System.Text.RegularExpressions.MatchEvaluator(CnUrlEncode);
            // Each character above U+00FF is URL-encoded on its own with the chosen encoding, and
            // ASCII and Latin-1 characters are left as they are; "&amp;" is then collapsed to "&".
            return System.Text.RegularExpressions.Regex.Replace(url, "([^\x00-\xff])", me).Replace("&amp;", "&");
        }

        private static string CnUrlEncode(System.Text.RegularExpressions.Match m)
        {
            return System.Web.HttpUtility.UrlEncode(m.Groups[1].Value, Text.ENCODING);
        }

        public static string DecodeJSString(string htmlStr)
        {
            // Returns at once when there is no backslash to decode.
            if (string.IsNullOrEmpty(htmlStr) || !htmlStr.Contains(@"\"))
            {
                return htmlStr;
            }
            StringBuilder results = new StringBuilder();
            int cur = 0, end = htmlStr.Length;
            char ch;
            while (cur < end)
            {
                ch = htmlStr[cur];
                if (ch != '\\')
                {
                    results.Append(ch);
                    cur++;
                    continue;
                }
                if (cur < end - 5 && htmlStr[cur + 1] == 'u')
                {
                    int x0 = HexToInt(htmlStr[cur + 2]);
                    int x1 = HexToInt(htmlStr[cur + 3]);
                    int x2 = HexToInt(htmlStr[cur + 4]);
                    int x3 = HexToInt(htmlStr[cur + 5]);
                    if ((x0 >= 0) && (x1 >= 0) && (x2 >= 0) && (x3 >= 0))
                    {
                        ch = (char)((x0 << 12) | (x1 << 8) | (x2 << 4) | x3);
                        cur += 5;
                        results.Append(ch);
                        cur++;
                        continue;
                    }
                }
                else if (cur < end - 3 && htmlStr[cur + 1] == 'x')
                {
                    int x0 = HexToInt(htmlStr[cur + 2]);
                    int x1 = HexToInt(htmlStr[cur + 3]);
                    if ((x0 >= 0) && (x1 >= 0))
                    {
                        ch = (char)(x0 << 4 | x1);
                        cur += 3;
                        results.Append(ch);
                        cur++;
                        continue;
                    }
                }
                else if (cur < end - 1)
                {
                    switch (htmlStr[cur + 1])
                    {
                        case '\\':
                            results.Append(@"\");
                            cur++;
                            cur++;
                            continue;
                        case 'n':
                            results.Append("\n");
                            cur++;
                            cur++;
                            continue;
                        case 't':
                            results.Append("\t");
                            cur++;
                            cur++;
                            continue;
                    }
                }

                // An unrecognized or incomplete escape keeps its backslash literally, and the next
                // character is handled on the next pass, so \" stays \".
                results.Append(ch);
                cur++;
            }
            return results.ToString();
        }
        private static int HexToInt(char h)
        {
            if ((h >= '0') && (h <= '9'))
            {
                return h - '0';
            }
            else if ((h >= 'a') && (h <= 'f'))
            {
                return h - 'a' + 10;
            }
            else if ((h >= 'A') && (h <= 'F'))
            {
                return h - 'A' + 10;
            }
            return -1;
        }


        /// <summary>
        /// Appends four random lowercase letters and then four random digits to prev, so "u" might
        /// become "uqwer1234".
        /// </summary>
        public static string GetRandom(string prev)
        {
            Random rand = new Random();
            StringBuilder results = new StringBuilder(prev);

            for (int i = 0; i < 4; i++)
            {
                // Next's upper bound is exclusive, hence 'z' + 1.
                char ch = (char)rand.Next((int)'a', (int)'z' + 1);
                results.Append(ch);

            }
            for (int i = 0; i < 4; i++)
            {
                int num = rand.Next(0, 10);
                results.Append(num.ToString());
            }
            return results.ToString();
        }



        /// <summary>
        /// Escapes text for a double-quoted JavaScript string literal; among ASCII characters only
        /// backslash, CR, LF and double quote are escaped.
        /// </summary>
        public static string EncodeJSString(string jsInput)
        {
            var rv = new StringBuilder(jsInput);
            // Backslash first because it is used as escape character
            rv.Replace(@"\", @"\\");
            rv.Replace("\r", @"\r");
            rv.Replace("\n", @"\n");
            rv.Replace("\"", @"\""");

            jsInput = rv.ToString();
            rv = new StringBuilder();
            foreach (var ch in jsInput)
            {
                if (0x7f < ch)
                {
                    rv.AppendFormat(@"\u{0:X4}", (int)ch);
                }
                else
                {
                    rv.Append(ch);
                }
            }
            return rv.ToString();
        }

    }
}
