/*
 * Flattens an object's properties into QueryModel name/value pairs, which BaseDbModel turns into
 * filter conditions. Each value is stringified, and search attributes on the property can prepend
 * an operator prefix or drop the property. Empty values and the paging and shaping properties are
 * left out, and any exception yields an empty list, which means no filters.
 */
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
                    // These four names carry paging, sorting and projection input, not filters, so
                    // they never become conditions.
                    if (property.Name == "sort" || property.Name == "fields" || property.Name=="page" || property.Name=="size") continue;
                    // Value types are never null, so an int property left at 0 becomes "0" and is
                    // kept as a filter.
                    string? value = property.GetValue(obj)?.ToString() ?? "";
                    List<string?>? fields = new List<string?>();
                    if (!string.IsNullOrEmpty(value))
                    {
                        var attributes = property.GetCustomAttributes(true);

                        foreach (var attribute in attributes)
                        {
                            // NoQuery clears the value and ends the loop, so no later attribute
                            // prefixes it and the property is left out.
                            if (attribute is NoQueryAttribute)
                            {
                                value = "";
                                break;
                            }
                            else
                            {
                                // Each StartsWith check keeps a prefix the caller already typed
                                // from being doubled. If several attributes apply, each adds its
                                // prefix in turn, and only the outermost prefix is parsed later.
                                if (attribute is LikeAttribute && !value.StartsWith("like-")) value = "like-" + value;
                                if (attribute is InAttribute && !value.StartsWith("in-")) value = "in-" + value;
                                // The OrLike column list is captured before the prefix, so orlike
                                // values reach the condition builder with the columns to search.
                                if (attribute is OrLikeAttribute) fields = (attribute as OrLikeAttribute).Fields;
                                if (attribute is OrLikeAttribute && !value.StartsWith("orlike-")) value = "orlike-" + value;
                                if (attribute is OrEqAttribute && !value.StartsWith("oreq-")) value = "oreq-" + value;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(value)) list.Add(new QueryModel() { name = property.Name, value = value, fields = fields });
                }
                return list;
            }
            catch
            {
                return new List<QueryModel>();
            }
        }
    }
    /// <summary>
    /// Holds one filter candidate: the property name, its possibly prefixed string value, and the
    /// columns that an orlike search spans.
    /// </summary>
    public class QueryModel
    {
        public string? name { get; set; }
        public string? value { get; set; }
        public List<string?>? fields { get; set; }
    }
}
