/*
 * A base entity with an identity id and two timestamps, which also turns a request object into a
 * SqlSugar query over the runtime entity type. GetPageListQuery and GetSingelQuery flatten the
 * request into name/value pairs with GetObjectPropertiesDic, then pass them through
 * GetConditionModelList, which keeps only known columns and asks GetSelectConditionModelForColumn
 * to read an operator prefix such as "gt-" from each value. The paged path also narrows the
 * selected columns and adds ordering. AllFields, CanQuery, CanUpdate and CanOrder all derive from
 * reflection over the instance's actual type, so callers must invoke these methods on an instance
 * of the entity being queried. Subclasses change the rules by overriding the list properties.
 */
using ElviTor.Libs.Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SqlSugar;
using System.Linq;
using System.Reflection;


namespace ElviTor.Libs.DataBase
{
    public class BaseDbModel
    {
        /// <summary>
        /// The primary key is an identity column, so the database assigns it on insert;
        /// InsertReturnIdentity hands that value back.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int id { get; set; }

        /// <summary>
        /// DateTime.Now is local time, taken when the object is constructed, so every new instance
        /// carries its own creation moment.
        /// </summary>
        public DateTime create_time { get; set; } = DateTime.Now;

        public DateTime update_time { get; set; } = DateTime.Now;

        /// <summary>
        /// 得到分页查询数据的主要函数
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="request"></param>
        /// <param name="queryable"></param>
        /// <returns></returns>
        public ISugarQueryable<T> GetPageListQuery<T>(BasePageListRequest request, ISugarQueryable<T> queryable)
        {
            // Yields one entry per request property that has a non-empty value, except page, size,
            // sort and fields, with attribute prefixes already applied.
            List<QueryModel> list = request.GetObjectPropertiesDic();
            // By default every queryable column is selected, quoted in backticks, e.g.
            // `id`,`create_time`,`update_time`.
            var convert = AllFields.ToConvertDbKeyWord();
            if (!string.IsNullOrEmpty(request.fields))
            {
                // A caller-supplied list is split on commas without trimming, and names not in
                // AllFields are dropped. For example, "id,name,secret" keeps "id" and "name" only
                // if the entity has both, and " name" with a leading space is dropped.
                convert = request.fields.Split(',').Where(t => CanQuery(t)).ToList().ToConvertDbKeyWord();
            }
            queryable = queryable.Select(string.Join(",", convert));

            // The result can be empty when no usable filters exist; Where is then skipped, so the
            // query stays unfiltered.
            var filter = GetConditionModelList(list);
            if (filter != null && filter.Count > 0)
            {
                queryable = queryable.Where(filter);

            }

            if (!string.IsNullOrEmpty(request.sort))
            {
                List<string> sortlist = new List<string>();

                // A leading "-" means descending. For example, "-create_time,id" becomes
                // "create_time DESC,id ASC". Columns that fail CanOrder are skipped silently.
                var sortItems = request.sort.Split(',');
                foreach (var sort in sortItems)
                {
                    // Replace strips every hyphen, not only the first, so the name checked against
                    // CanOrder has no hyphens at all.
                    string? column = sort.Replace("-", "");
                    if (CanOrder(column))
                    {
                        sortlist.Add(column + " " + (sort.StartsWith("-") ? "DESC" : "ASC"));
                    }
                }
                // If every sort term was rejected, no OrderBy is added and the database order
                // applies.
                if (sortlist.Count > 0)
                {
                    queryable = queryable.OrderBy(string.Join(",", sortlist));
                }
            }

            return queryable;
        }



        /// <summary>
        /// Applies the same filter building as the paged path, but with no projection, sorting or
        /// paging. The request can be any object, including an anonymous one such as new { id = 5
        /// }, because only its property names and values are read.
        /// </summary>
        public ISugarQueryable<T> GetSingelQuery<T>(object request, ISugarQueryable<T> queryable)
        {
            List<QueryModel> list = request.GetObjectPropertiesDic();
            var filter = GetConditionModelList(list);
            if (filter != null && filter.Count > 0)
            {
                queryable = queryable.Where(filter);

            }

            return queryable;
        }


        /// <summary>
        /// 得到单个条件model，对应一个表达式树
        /// </summary>
        /// <param name="column"></param>
        /// <param name="value"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        protected virtual IConditionalModel? GetSelectConditionModelForColumn(string column, string value, List<string> fields)
        {


            // Empty values produce no condition. The paging and shaping parameters are never
            // treated as columns, even if a caller passes them through.
            if (string.IsNullOrEmpty(value)) return null;
            if (column == "size" || column == "page" || column == "sort" || column == "fields") return null;
            // A hyphen marks "operator-operand", split at the first hyphen only. For example,
            // "gt-10" becomes GreaterThan 10, and "like-a-b" becomes Like with "a-b".
            if (value.Contains("-"))
            {
                ConditionalType? type = ConditionalType.Equal;
                var valueArry = value.Split('-', 2);
                value = valueArry[1];
                switch (valueArry[0])
                {
                    case "eq":
                        type = ConditionalType.Equal;
                        break;
                    case "neq":
                        type = ConditionalType.NoEqual;
                        break;
                    case "gt":
                        type = ConditionalType.GreaterThan;
                        break;
                    case "egt":
                        type = ConditionalType.GreaterThanOrEqual;
                        break;
                    case "lt":
                        type = ConditionalType.LessThan;
                        break;
                    case "elt":
                        type = ConditionalType.LessThanOrEqual;
                        break;
                    case "in":
                        type = ConditionalType.In;
                        break;
                    case "nin":
                        type = ConditionalType.NotIn;
                        break;
                    case "like":
                        type = ConditionalType.Like;
                        break;
                    // oreq builds a group of equality tests joined by Or. For example, "oreq-1,2"
                    // on column c gives c = 1 OR c = 2, with the first entry tagged And and the
                    // rest Or.
                    case "oreq":
                        var filter = new ConditionalCollections();
                        filter.ConditionalList = new List<KeyValuePair<WhereType, ConditionalModel>>();
                        var valueList = value.Split(",").ToList();
                        int i = 0;
                        foreach (var item in valueList)
                        {
                            filter.ConditionalList.Add(new KeyValuePair<WhereType, ConditionalModel>(i == 0 ? WhereType.And : WhereType.Or, new ConditionalModel()
                            {
                                FieldName = column ?? "",
                                ConditionalType = ConditionalType.Equal,
                                FieldValue = item ?? ""
                            }));
                            i++;
                        }
                        return filter;
                    // orlike ignores the column name and searches each column in fields with Like
                    // on the same value, every entry joined by Or; fields comes from
                    // OrLikeAttribute through QueryModel.
                    case "orlike":
                        var orLikeFilter = new ConditionalCollections();
                        orLikeFilter.ConditionalList = new List<KeyValuePair<WhereType, ConditionalModel>>();
                        foreach (var item in fields) orLikeFilter.ConditionalList.Add(new KeyValuePair<WhereType, ConditionalModel>(WhereType.Or, new ConditionalModel()
                        {
                            FieldName = item ?? "",
                            ConditionalType = ConditionalType.Like,
                            FieldValue = value ?? ""
                        }));
                        return orLikeFilter;
                    // An unknown prefix means the hyphen was part of the value itself. For
                    // example, "abc-def" is rejoined and matched with Equal, because type still
                    // holds its Equal default.
                    default:
                        value = string.Join("-", valueArry);
                        break;
                }
                return new ConditionalModel()
                {
                    ConditionalType = type.Value,
                    FieldName = column,
                    FieldValue = value,
                };
            }
            else
            {
                // A plain value with no hyphen is an equality test.
                return new ConditionalModel()
                {
                    ConditionalType = ConditionalType.Equal,
                    FieldName = column,
                    FieldValue = value,
                };
            }

        }

        /// <summary>
        /// 得到条件model列表
        /// </summary>
        /// <param name="queryDic"></param>
        /// <returns></returns>
        protected virtual List<IConditionalModel> GetConditionModelList(List<QueryModel> queryDic)
        {
            List<IConditionalModel>? list = new List<IConditionalModel>();
            foreach (var queryModel in queryDic)
            {
                // Null values are skipped. Empty strings pass this check but return null from
                // GetSelectConditionModelForColumn, so they add nothing.
                if (queryModel.value == null) continue;
                // keyword is not a column but is still let through when it carries an orlike
                // search across the listed fields.
                if (CanQuery(queryModel.name) || queryModel.name == "keyword" && queryModel.value.StartsWith("orlike-"))
                {
                    // Because && binds tighter than ||, a property is accepted when it is a known
                    // column, or when it is named keyword and its value starts with orlike-.
                    var condition = GetSelectConditionModelForColumn(queryModel.name, queryModel.value, queryModel.fields);
                    if (condition != null)
                    {
                        list.Add(condition);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Rebuilt by reflection on every read. IsIgnore makes GetObjectPropertiesNameList skip
        /// this property and tells SqlSugar it is not a column.
        /// </summary>
        [JsonIgnore, SugarColumn(IsIgnore = true)]
        protected List<string> AllFields
        {
            get
            {
                var list = GetObjectPropertiesNameList(this);
                if (CanNotQueryList != null && CanNotQueryList.Count > 0)
                {
                    // Removing the non-queryable names here means they also drop out of the
                    // default projection, filters, sorting and updates, since all of those check
                    // AllFields.
                    list.RemoveAll(t => CanNotQueryList.Contains(t));
                }
                return list;
            }
        }

        [JsonIgnore, SugarColumn(IsIgnore = true)]
        protected virtual List<string> CanNotQueryList
        {
            get
            {
                // By default only full_json is hidden. Overrides replace this list rather than add
                // to it, so a subclass must repeat full_json to keep it hidden.
                return new List<string>() { "full_json" };
            }
        }

        [JsonIgnore, SugarColumn(IsIgnore = true)]
        protected virtual List<string> CanNotUpdateList
        {
            get
            {
                // Empty by default, so CanUpdate then only requires the column to be in AllFields.
                return new List<string>() { };
            }
        }

        [JsonIgnore, SugarColumn(IsIgnore = true)]
        protected virtual List<string> CanOrderList
        {
            get
            {
                // Defaults to every queryable column; an override can narrow which columns may be
                // sorted.
                return AllFields;
            }
        }


        /// <summary>
        /// 判断字段是否可以用来查询条件
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        protected bool CanQuery(string column)
        {
            // The match is exact and case-sensitive, against the SugarColumn ColumnName when set,
            // or else the property name.
            return AllFields.Contains(column);
        }

        /// <summary>
        /// 判断字段是否可以更新
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        protected bool CanUpdate(string column)
        {
            if (!AllFields.Contains(column)) return false;
            if (CanNotUpdateList != null && CanNotUpdateList.Count > 0)
            {
                return !CanNotUpdateList.Contains(column);
            }
            return true;
        }

        /// <summary>
        /// 判断是否可以排序
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        protected bool CanOrder(string column)
        {
            // A column must be both queryable and in CanOrderList. An empty or null CanOrderList
            // therefore turns sorting off entirely, rather than allowing everything.
            if (!AllFields.Contains(column)) return false;
            if (CanOrderList != null && CanOrderList.Count > 0)
            {
                return CanOrderList.Contains(column);
            }
            return false;
        }

        #region 工具类
        private List<string> GetObjectPropertiesNameList(object obj)
        {
            try
            {
                List<string> list = new List<string>();
                //得到类型
                var type = obj.GetType();

                // GetRuntimeProperties reads the instance's runtime type, so properties declared
                // on the derived entity are included.
                var properties = type.GetRuntimeProperties();

                foreach (var property in properties)
                {
                    string? dbName = "";
                    var sugarColumn = property.GetCustomAttributes(typeof(SugarColumn), true);
                    // Only a single SugarColumn attribute is inspected: IsIgnore skips the
                    // property, and a ColumnName renames it.
                    if (sugarColumn.Length == 1)
                    {
                        SugarColumn sugarColumnObj = (SugarColumn)sugarColumn[0];
                        if (sugarColumnObj.IsIgnore) continue;
                        dbName = sugarColumnObj.ColumnName;
                    }
                    list.Add(string.IsNullOrEmpty(dbName) ? property.Name : dbName);
                }
                return list;
            }
            catch (Exception ex)
            {
                // Any reflection failure yields an empty list, so nothing is queryable, selectable
                // or sortable for that instance.
                return new List<string>();
            }
        }

        #endregion
    }


}
