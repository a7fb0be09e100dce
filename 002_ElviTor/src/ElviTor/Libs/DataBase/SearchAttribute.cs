/*
 * Marker attributes for request properties. GetObjectPropertiesDic turns them into the value
 * prefixes like-, in-, orlike- and oreq-, or, for NoQuery, drops the property from filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElviTor.Libs.DataBase
{
    public class LikeAttribute : System.Attribute
    {
        public LikeAttribute()
        {
        }
    }

    public class OrLikeAttribute : System.Attribute
    {
        public OrLikeAttribute(string fields)
        {
            // For example, "title, body" becomes ["title","body"]. A null or empty string leaves
            // Fields null.
            if (!string.IsNullOrEmpty(fields)) Fields = fields.Split(',').Select(u => u.Trim()).ToList();
        }
        public List<string?>? Fields { get; set; }
    }
    public class OrEqAttribute : System.Attribute
    {
        public OrEqAttribute()
        {
        }
    }

    public class InAttribute : System.Attribute
    {
        public InAttribute()
        {
        }
    }

    public class NoQueryAttribute : System.Attribute
    {
        public NoQueryAttribute()
        {
        }
    }

}
