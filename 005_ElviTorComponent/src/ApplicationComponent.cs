/*
 * Resolves UI path references embedded in template and condition strings, and holds the data
 * models the component layer passes around. The two extension methods scan a string with one of
 * two regexes. For each match they fill a single shared FormEventConfig with form, layer and key,
 * then hand it to a caller-supplied callback whose result is substituted into the string.
 * InputType wraps a stored value plus a type and a mode. It evaluates the value through
 * ToCompileText or ToExecuteCondition and converts the outcome to strings, numbers, dates, bytes,
 * lists, tables or dictionaries, mostly falling back to a default when conversion throws. Request,
 * Response, SpiderContext, FtpModel and LabelContent are property bags.
 */
using ElviTor.IComponents;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace ElviTor.Component
{
    /// <summary>
    /// Both regexes are expression-bodied properties, so every read builds a new Regex instance;
    /// the Compile methods read one once for Matches and again inside the loop for each match. The
    /// mustache pattern accepts "{{UI.form.property}}" or "{{UI.form.layer.property}}"
    /// case-insensitively.
    /// </summary>
    public static class ApplicationComponentExt
    {
        /// <summary>
        /// 获取UI组件正则
        /// </summary>
        public static Regex formMustacheRegex => new Regex("\\{\\{UI\\.(?<form>[\\w\\d_\\-]+?)(\\.(?<layer>[\\w\\d_\\-]+?))?\\.(?<properties>[\\w\\d_\\-^]+)\\}\\}", RegexOptions.IgnoreCase);
        /// <summary>
        /// 获取UI组件正则
        /// </summary>
        public static Regex formConditionRegex => new Regex("UI\\.(?<form>[\\w\\S\\d_\\-]+?)(\\.(?<layer>[\\w\\S\\d_\\-]+?))?\\.(?<properties>[\\w\\d_\\-^\\s]+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// 替换模板中的UI组件路径
        /// </summary>
        public static string ToCompileMustacheUiPathConfig(this string source, Func<FormEventConfig, object> func)
        {
            // Holds the callback's value for the current match; here it is used only to build the
            // replacement text.
            dynamic result = null;
            // A null or empty source is rejected with an exception rather than returned unchanged.
            if (string.IsNullOrEmpty(source))
            {
                throw new Exception("not found application element target !");
            }
            // Matches are taken from the input once, before any replacement, so text inserted by
            // the callback is never scanned for further references.
            var matches = formMustacheRegex.Matches(source);
            // One FormEventConfig is shared by every match: fields the callback sets, such as ack
            // or event_key, carry over into the next call unless they are overwritten below.
            FormEventConfig config = new FormEventConfig();
            foreach (Match match in matches)
            {
                // Re-running the regex on the trimmed match yields the named groups form, layer
                // and properties for this one reference.
                var item = formMustacheRegex.Match(match.Value.Trim());
                if (item.Success)
                {
                    config.operation = "get";
                    config.target = match.Value;
                    // The dot count decides whether a layer is present. For example,
                    // "{{UI.f1.name}}" splits into "{{UI", "f1" and "name}}", which is 3 parts and
                    // so has no layer, while "{{UI.f1.grid.col}}" gives 4 parts and layer "grid".
                    int count = match.Value.Split('.', StringSplitOptions.None).Count();
                    config.form = item.Groups["form"].Value.Trim();
                    if (count == 3)
                    {
                        config.layer = "";
                        string key = item.Groups["properties"].Value.Trim();
                        // The properties group is passed through ToUIComponentLanguageKey before
                        // it becomes config.key.
                        key = ApplicationComponentLanguageExt.ToUIComponentLanguageKey(key);
                        config.key = key;
                    }
                    else
                    {
                        config.layer = item.Groups["layer"].Value.Trim();
                        string key = item.Groups["properties"].Value.Trim();
                        key = ApplicationComponentLanguageExt.ToUIComponentLanguageKey(key);
                        config.key = key;
                    }
                    // With a null func the result is null, so the reference is replaced by an
                    // empty string.
                    result = func?.Invoke(config);
                    // Replace removes every occurrence of this exact reference at once, so a
                    // duplicate later in matches finds nothing left to replace and only triggers
                    // another callback.
                    source = source.Replace(match.Value, result?.ToString() ?? string.Empty);
                    // value is set after the callback, so on the next match the callback sees the
                    // source as it stood after the previous substitution; on the first match it
                    // sees the default empty string.
                    config.value = source;
                }
            }
            // Returns the string with every matched reference substituted.
            return source;
        }

        /// <summary>
        /// 获取条件中的UI组件值
        /// </summary>
        public static object ToCompileConditionUiPathConfig(this string source, Func<FormEventConfig, object> func)
        {
            dynamic result = null;
            if (string.IsNullOrEmpty(source))
            {
                throw new Exception("not found application element target !");
            }
            // formConditionRegex has no braces, allows any non-space character in form and layer,
            // and allows whitespace in the property name. For example, "UI.f1.name > 3" yields
            // properties "name " before trimming.
            var matches = formConditionRegex.Matches(source);
            FormEventConfig config = new FormEventConfig();
            foreach (Match match in matches)
            {
                var item = formConditionRegex.Match(match.Value.Trim());
                if (item.Success)
                {
                    config.operation = "get";
                    config.target = match.Value;
                    // As above, three dot-separated parts mean no layer; a layered reference such
                    // as "UI.f1.grid.col" gives four.
                    int count = match.Value.Split('.', StringSplitOptions.None).Count();
                    config.form = item.Groups["form"].Value.Trim();
                    if (count == 3)
                    {
                        config.layer = "";
                        string key = item.Groups["properties"].Value.Trim();
                        key = ApplicationComponentLanguageExt.ToUIComponentLanguageKey(key);
                        config.key = key;
                    }
                    else
                    {
                        config.layer = item.Groups["layer"].Value.Trim();
                        string key = item.Groups["properties"].Value.Trim();
                        key = ApplicationComponentLanguageExt.ToUIComponentLanguageKey(key);
                        config.key = key;
                    }
                    result = func?.Invoke(config);
                    // A null result leaves the reference text in source.
                    if (result != null)
                    {
                        source = source.Replace(match.Value, result.ToString());
                    }
                    config.value = source;
                }
            }
            // Unlike the mustache variant, this returns the callback's result for the last match
            // rather than the rewritten source; it is null when nothing matches or when there is
            // no func.
            return result;
        }
    }

    /// <summary>
    /// Carries one UI reference between the Compile methods and their callback. Operation, the
    /// matched target text, form, layer and key are filled in by the caller, while value, ack and
    /// event_key can be read or set by either side. operation defaults to "set", but both Compile
    /// methods overwrite it with "get".
    /// </summary>
    public class FormEventConfig
    {
        /// <summary>
        /// target_source is excluded from JSON serialization by JsonIgnore, unlike every other
        /// property of this class.
        /// </summary>
        [JsonIgnore]
        public string target_source { get; set; }
        /// <summary>
        /// 操作标识
        /// </summary>
        public string operation { get; set; } = "set";

        public string target { get; set; } = "";

        public string form { get; set; } = "";

        public string layer { get; set; } = "";

        public string key { get; set; } = "";

        public string value { get; set; } = "";

        /// <summary>
        /// 界面返回状态
        /// </summary>
        public int ack_type
        {
            // ack_type has no storage of its own: reads and writes go through ack, so replacing
            // ack changes what ack_type reports.
            get
            {
                return ack.ack_type;
            }
            set
            {
                ack.ack_type = value;
            }
        }
        /// <summary>
        /// 界面消息返回
        /// </summary>
        public ElviTor.Models.BaseComponent.AckConfig ack { get; set; } = new ElviTor.Models.BaseComponent.AckConfig();
        /// <summary>
        /// 窗体事件名称
        /// </summary>
        public string event_key { get; set; }
    }

    /// <summary>
    /// 输入编辑值
    /// </summary>
    public class InputType
    {
        /// <summary>
        /// type "T" marks a text template for ToCompileText; any other type is evaluated as a
        /// condition expression through ToExecuteCondition.
        /// </summary>
        public string type { get; set; } = "T";
        public string value { get; set; } = "";
        /// <summary>
        /// mode 0 makes every evaluation method return value literally; any other mode evaluates
        /// it.
        /// </summary>
        public int mode { get; set; } = 1;
        public InputType() { }

        public InputType(string value, int mode = 1)
        {
            this.value = value;
            this.mode = mode;
        }

        /// <summary>
        /// Joins type and value with a colon, e.g. "T:abc".
        /// </summary>
        public override string ToString()
        {
            return type + ":" + value;
        }
        /// <summary>
        /// 获取编译结果
        /// </summary>
        /// <returns></returns>
        public object ToGetObject(ElviTor.Component.IComponents.BaseComponent component)
        {
            // Evaluates through ToGetBaseObject, which turns any evaluation exception into null.
            // It then normalizes the result: strings pass through, DateTime values are converted
            // to local time, and Json.NET JValue wrappers are unwrapped to their raw value.
            var retV = ToGetBaseObject(component.BaseManager, component.Identify);
            if (retV is string)
            {
                return retV;
            }
            if (retV is DateTime)
            {
                retV = ((DateTime)retV).ToLocalTime();
            }
            else
            {
                if (retV is Newtonsoft.Json.Linq.JValue)
                {
                    retV = (retV as Newtonsoft.Json.Linq.JValue).Value;
                }
            }
            return retV;
        }

        /// <summary>
        /// Evaluates with condition level 0 and turns an exception on either path into null, so
        /// callers cannot tell a failed evaluation from a null result.
        /// </summary>
        public object ToGetBaseObject(ElviTor.Component.IComponents.BaseComponentRunManager baseManager, ElviTor.Libs.IdConfig identify)
        {
            if (mode == 0)
            {
                return value;
            }
            object retV;
            if (type == "T")
            {
                try
                {
                    retV = value.ToCompileText(baseManager, identify, false, 0);
                }
                catch (Exception)
                {
                    retV = null;
                }
            }
            else
            {
                try
                {
                    retV = value.ToExecuteCondition(baseManager, identify, false, 0).ToObject();
                }
                catch (Exception)
                {
                    retV = null;
                }
            }

            return retV;
        }

        /// <summary>
        /// Works like the two-argument overload but forwards the caller's condition_level. It also
        /// returns a null or empty value unchanged without evaluating it. The level is passed by
        /// ref but is not changed in this method.
        /// </summary>
        public object ToGetBaseObject(ElviTor.Component.IComponents.BaseComponentRunManager baseManager, ElviTor.Libs.IdConfig identify, ref int condition_level)
        {
            if (mode == 0)
            {
                return value;
            }
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            object retV;
            if (type == "T")
            {
                try
                {
                    retV = value.ToCompileText(baseManager, identify, false, condition_level);
                }
                catch (Exception)
                {
                    retV = null;
                }
            }
            else
            {
                try
                {
                    retV = value.ToExecuteCondition(baseManager, identify, false, condition_level).ToObject();
                }
                catch (Exception)
                {
                    retV = null;
                }
            }

            return retV;
        }

        /// <summary>
        /// Uses the manager-based ToGetObject, so a DateTime is formatted as "yyyy-MM-dd HH:mm:ss"
        /// without the local-time conversion the component overload applies; null becomes an empty
        /// string.
        /// </summary>
        public string ToGetString(ElviTor.Component.IComponents.BaseComponentRunManager baseManager, ElviTor.Libs.IdConfig identify)
        {
            var obj = ToGetObject(baseManager, identify);
            if (obj == null) { return string.Empty; }
            if (obj is DateTime)
            {
                DateTime obj_value = (DateTime)obj;
                return obj_value.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return obj.ToString() ?? string.Empty;
        }
        
         /// <summary>
        /// 获取编译结果
        /// </summary>
        /// <returns></returns>
        public object ToGetObject(ElviTor.Component.IComponents.BaseComponentRunManager baseManager, ElviTor.Libs.IdConfig identify)
        {
            if (mode == 0)
            {
                return value;
            }
            // Text is compiled only when it contains both "{{" and "}}"; otherwise it is returned
            // as is. Exceptions from ToCompileText are not caught here, while the condition path
            // below returns null on failure.
            if (type == "T")
            {
                if (value.Contains("{{") && value.Contains("}}"))
                {
                    return value.ToCompileText(baseManager, identify, false, 0);
                }
                return value;
            }
            try
            {
                return value.ToExecuteCondition(baseManager, identify, false, 0).ToObject();
            }
            catch (Exception)
            {
                return null;
            }
        }

         /// <summary>
        /// 获取字符串
        /// </summary>
        /// <returns></returns>
        public string ToGetString(ElviTor.Component.IComponents.BaseComponent component)
        {
            // Goes through the component overload of ToGetObject, so DateTime values are already
            // local before being formatted as "yyyy-MM-dd HH:mm:ss".
            var obj = ToGetObject(component);
            if (obj is DateTime)
            {
                DateTime obj_value = (DateTime)obj;
                return obj_value.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return obj?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// 获取byte数组
        /// </summary>
        /// <returns></returns>
        public byte[] ToGetBytes(ElviTor.Component.IComponents.BaseComponent component)
        {
            try
            {
                var obj = ToGetObject(component);
                // Template text is read as JSON and other values are round-tripped through JSON, as
                // a list of numbers; each is truncated and its low byte kept, so 3.9 gives 3 and
                // 257 gives 1.
                var list = JsonConvert.DeserializeObject<List<double>>(obj is string ? (string)obj : JsonConvert.SerializeObject(obj));
                // A JSON null literal deserializes to a null list and is returned as null. Any
                // exception in evaluation or conversion lands in the empty catch and also yields
                // null.
                if (list == null) { return null; }
                byte[] arr = new byte[list.Count];
                for (int i = 0; i < list.Count; i++)
                {
                    arr[i] = (byte)(int)list[i];
                }
                return arr;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 获取List<string> 集合
        /// </summary>
        /// <returns></returns>
        public List<string> ToGetListString(ElviTor.Component.IComponents.BaseComponent component)
        {
            // Starts as an empty list, so a failed evaluation or conversion returns an empty list
            // rather than null, unlike the dictionary, table and object-list getters.
            List<string> list = new List<string>();
            try
            {
                var obj = ToGetObject(component);
                // A string is parsed as a JSON array, an existing List<string> is returned as the
                // same instance, and anything else is round-tripped through JSON.
                if (obj is string)
                {
                    list = JsonConvert.DeserializeObject<List<string>>((string)obj);
                }
                else
                {
                    if (obj is List<string>)
                    {
                        list = obj as List<string>;
                    }
                    else
                    {
                        list = JsonConvert.DeserializeObject<List<string>>(JsonConvert.SerializeObject(obj));
                    }
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// 获取DateTime
        /// </summary>
        /// <returns></returns>
        public DateTime ToGetDataTime(ElviTor.Component.IComponents.BaseComponent component)
        {
            // The fallback is the Unix epoch converted to local time, and it is returned whenever
            // evaluation or parsing fails.
            DateTime dateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)); // 当地时区
            try
            {
                var obj = ToGetObject(component);
                if (obj is string)
                {
                    // DateTime.Parse reads the string using the current culture's date formats.
                    dateTime = DateTime.Parse((string)obj);
                }
                else if (obj is DateTime)
                {
                    dateTime = TimeZone.CurrentTimeZone.ToLocalTime((DateTime)obj);
                }
                else
                {
                    // Any other value is cast to a Jint JsValue holding a date, and its primitive
                    // value is added as milliseconds to the local epoch, so 86400000 gives one day
                    // past it. If the cast fails, control lands in the catch and the fallback is
                    // kept.
                    var dateinstance = ((Jint.Native.JsValue)obj).AsDate();
                    dateTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(dateinstance.PrimitiveValue);
                }
            }
            catch (Exception)
            {
            }
            return dateTime;
        }

        /// <summary>
        /// 获取表格数据
        /// </summary>
        /// <returns></returns>
        public DataTable ToGetDataTable(ElviTor.Component.IComponents.BaseComponent component)
        {
            DataTable table = null;
            try
            {
                var obj = ToGetObject(component);
                // A string is parsed as JSON, an existing DataTable is returned as is, and other
                // values are round-tripped through JSON; any failure returns null.
                if (obj is string)
                {
                    table = JsonConvert.DeserializeObject<DataTable>((string)obj);
                }
                else
                {
                    if (obj is DataTable)
                    {
                        table = obj as DataTable;
                    }
                    else
                    {
                        table = JsonConvert.DeserializeObject<DataTable>(JsonConvert.SerializeObject(obj));
                    }
                }
            }
            catch
            {
            }
            return table;
        }

        /// <summary>
        /// 获取字典数据
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, object> ToGetDictionary(ElviTor.Component.IComponents.BaseComponent component)
        {
            Dictionary<string, object> dictionary = null;
            try
            {
                var obj = ToGetObject(component);
                // Same three-way conversion; nested JSON objects and arrays stay as Json.NET
                // tokens in the values because they are deserialized into object. Any failure
                // returns null.
                if (obj is string)
                {
                    dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>((string)obj);
                }
                else
                {
                    if (obj is Dictionary<string, object>)
                    {
                        dictionary = obj as Dictionary<string, object>;
                    }
                    else
                    {
                        dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(obj));
                    }
                }
            }
            catch
            {
            }
            return dictionary;
        }

        /// <summary>
        /// 获取对象集合
        /// </summary>
        /// <returns></returns>
        public List<object> ToGetListObject(ElviTor.Component.IComponents.BaseComponent component)
        {
            List<object> list = null;
            try
            {
                var obj = ToGetObject(component);
                // Same three-way conversion for a List<object>; any failure returns null.
                if (obj is string)
                {
                    list = JsonConvert.DeserializeObject<List<object>>((string)obj);
                }
                else
                {
                    if (obj is List<object>)
                    {
                        list = obj as List<object>;
                    }
                    else
                    {
                        list = JsonConvert.DeserializeObject<List<object>>(JsonConvert.SerializeObject(obj));
                    }
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// 获取int
        /// </summary>
        /// <returns></returns>
        public int ToGetInt(ElviTor.Component.IComponents.BaseComponent component)
        {
            // int.TryParse on the string form means empty, non-numeric, fractional or out-of-range
            // text yields 0, e.g. "12.5" gives 0.
            int.TryParse(ToGetString(component), out int result);
            return result;
        }

        /// <summary>
        /// 获取double
        /// </summary>
        /// <returns></returns>
        public double ToGetDouble(ElviTor.Component.IComponents.BaseComponent component)
        {
            // double.TryParse uses the current culture, so "12.5" reads as 12.5 only where the
            // period is the decimal separator; failure gives 0.
            double.TryParse(ToGetString(component), out double result);
            return result;
        }
        

        /// <summary>
        /// 获取long
        /// </summary>
        /// <returns></returns>
        public long ToGetLong(ElviTor.Component.IComponents.BaseComponent component)
        {
            // Text that long.TryParse rejects, including empty text, gives 0.
            long.TryParse(ToGetString(component), out long result);
            return result;
        }

        /// <summary>
        /// 获取decimal
        /// </summary>
        /// <returns></returns>
        public decimal ToGetDecimal(ElviTor.Component.IComponents.BaseComponent component)
        {
            // Failed parsing gives 0; a date, which ToGetString formats as text, also gives 0.
            decimal.TryParse(ToGetString(component), out decimal result);
            return result;
        }

        /// <summary>
        /// 获取int
        /// </summary>
        /// <returns></returns>
        public int ToGetInt(ElviTor.Component.IComponents.BaseComponentRunManager baseManager, ElviTor.Libs.IdConfig identify)
        {
            // Same parsing as the component overload, but through the manager-based ToGetString,
            // which formats dates without local-time conversion.
            int.TryParse(ToGetString(baseManager, identify), out int result);
            return result;
        }
    }

    /// <summary>
    /// 输入编辑值
    /// </summary>
    public class InputTypeWithUrl : InputType
    {
        /// <summary>
        /// url is an extra field; evaluation still uses the inherited type, value and mode.
        /// </summary>
        public string url { get; set; } = "";

        public InputTypeWithUrl() : base() { }
    }

    /// <summary>
    /// ftp模型
    /// </summary>
    public class FtpModel
    {
        /// <summary>
        /// Both credentials default to "anonymous".
        /// </summary>
        public string UserName { get; set; } = "anonymous"; // 用户名

        public string Password { get; set; } = "anonymous";

        public string PublicKey { get; set; } = "";

        public string PublicPassword { get; set; } = "";

        public int TimeOut { get; set; } = 30;

        public bool ReConnect { get; set; } = true;


        /// <summary>
        /// Port has no default, so it is 0 until set; Host and WorkingDirectory start as null.
        /// </summary>
        public int Port { get; set; }

        public string Host { get; set; }

        public string WorkingDirectory { get; set; }

        /// <summary>
        /// 0 Active ,1 Passive
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// 0不加密 1:PasswordAuthenticationMethod ,2: PrivateKeyAuthenticationMethod
        /// </summary>
        public int AuthType { get; set; }
    }

    public class LabelContent
    {
        /// <summary>
        /// Both fields default to empty strings rather than null.
        /// </summary>
        public string LabelName { get; set; } = "";
        public string Content { get; set; } = "";
    }

    public class Request
    {
        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// The private backing property holds the verb and is written only through Method's
        /// validation. Json.NET skips it as a non-public member, so the verb is serialized under
        /// Method.
        /// </summary>
        private string method { get; set; } = "GET";

        /// <summary>
        /// PostByteData is excluded from JSON serialization, so only PostStrData carries a body in
        /// serialized form.
        /// </summary>
        [JsonIgnoreAttribute]
        public byte[] PostByteData { get; set; }

        public string ContentType { get; set; } = "text/html;charset=utf-8";

        public string PostStrData { get; set; } = string.Empty;

        public string Referer { get; set; } = string.Empty;

        public string UserAgent { get; set; } = string.Empty;

        public string ProxyHost { get; set; } = "";

        public string Cookie { get; set; } = "";

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();


        /// <summary>
        /// There is no parameterless constructor, so every Request is created with an address.
        /// </summary>
        public Request(string url)
        {
            this.Address = url;
        }

        public string Method
        {
            get
            {
                return method;
            }
            set
            {
                // Setting null or empty resets the verb to GET.
                if (string.IsNullOrEmpty(value))
                {
                    method = "GET";
                }
                else
                {
                    // The value is upper-cased and trimmed, so " post " becomes "POST"; any verb
                    // other than GET, PUT, POST or DELETE, such as "PATCH", falls back to GET.
                    string upperValue = value.ToUpper().Trim();
                    switch (upperValue)
                    {
                        case "GET":
                        case "PUT":
                        case "POST":
                        case "DELETE":
                            method = upperValue;
                            break;
                        default:
                            method = "GET";
                            break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// RawHtml and Headers start empty rather than null.
    /// </summary>
    public class Response
    {
        public string RawHtml { get; set; } = string.Empty;

        public Dictionary<string, string> Headers { get; set; } = new Dictionary<string, string>();

        public Response()
        {

        }

        public Response(string rawHtml)
        {
            this.RawHtml = rawHtml;
        }
    }

    public class SpiderContext 
    {
        /// <summary>
        /// Each context starts with a request to a fixed default address and an empty response, so
        /// neither is null until it is replaced.
        /// </summary>
        public Request Request { get; set; } = new Request("https://www.baidu.com");

        public Response Response { get; set; } = new Response();

        /// <summary>
        /// Maps label names to their content strings.
        /// </summary>
        public Dictionary<string, string> LabelContents { get; set; } = new Dictionary<string, string>();



    }
}
