using System;
using System.Collections.Generic;
using System.Reflection;

namespace ElviTor.Libs.DataBase
{
    public static class BaseDbModelExt
    {
        /// <summary>
        /// 得到对象属性类型和值的字典
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<QueryModel> GetObjectPropertiesDic(this object obj)
        {
            try
            {
                List<QueryModel> list = new List<QueryModel>();
                //得到类型
                var type = obj.GetType();

                var properties = type.GetRuntimeProperties();

                foreach (var property in properties)
                {
                    if (property.Name == "sort" || property.Name == "fields" || property.Name=="page" || property.Name=="size") continue;
                    // Null and empty values both become "" and are dropped further down, so a zero
                    // or false value still filters but an unset string does not.
                    string? value = property.GetValue(obj)?.ToString() ?? "";
                    List<string?>? fields = new List<string?>();
                    if (!string.IsNullOrEmpty(value))
                    {
                        var attrArry = property.GetCustomAttributes(true);

                        foreach (var obj1 in attrArry)
                        {
                            // NoQuery clears the value and ends the loop, so no later attribute
                            // prefixes it and the property is left out.
                            if (obj1 is NoQueryAttribute)
                            {
                                value = "";
                                break;
                            }
                            else
                            {
                                // A prefix is added only when missing, so a caller who already
                                // sent "like-x" is not double-prefixed.
                                if (obj1 is LikeAttribute && !value.StartsWith("like-")) value = "like-" + value;
                                if (obj1 is InAttribute && !value.StartsWith("in-")) value = "in-" + value;
                                if (obj1 is OrLikeAttribute) fields = (obj1 as OrLikeAttribute).Fields;
                                if (obj1 is OrLikeAttribute && !value.StartsWith("orlike-")) value = "orlike-" + value;
                                if (obj1 is OrEqAttribute && !value.StartsWith("oreq-")) value = "oreq-" + value;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(value)) list.Add(new QueryModel() { name = property.Name, value = value, fields = fields });
                }
                return list;
            }
            catch
            {
                // Any reflection failure yields no filters, which means an unfiltered query.
                return new List<QueryModel>();
            }
        }
    }
    public class QueryModel
    {
        public string? name { get; set; }
        public string? value { get; set; }
        public List<string?>? fields { get; set; }
    }
}
