/*
 * BasePageListRequest carries paging, sort and column-list input, and clamps page and size
 * whenever they are read. PageList<T> holds one page of rows together with the total row count.
 * CreateAsync pages an IQueryable by counting first and then applying Skip and Take, and
 * ToShapePageList projects each row to an ExpandoObject holding only the requested fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using ElviTor.Libs.Common;
using SqlSugar;
using System.Dynamic;
namespace ElviTor.Libs.DataBase
{
    /// <summary>
    /// 分页请求model
    /// </summary>
    public class BasePageListRequest
    {
        /// <summary>
        /// The upper bound for size; it is protected so that a subclass can raise or lower it.
        /// </summary>
        protected int MaxSize = 5000;

        /// <summary>
        /// Zero means no page cap, and nothing here sets it, so page is only floored at 1.
        /// </summary>
        private int MaxPage = 0;
        private int _page = 1;
        public int page
        {
            get
            {
                // A page of 0 or -3 reads as 1; the stored value is kept as it was set.
                if (_page <= 0) return 1;
                else if (MaxPage > 0 && _page > MaxPage) return MaxPage;
                else return _page;
            }
            set
            {
                _page = value;
            }
        }

        private int _size = 20;
        public int size
        {
            get
            {
                // A size of 0 reads as 50, not the default of 20, and 9000 reads as MaxSize, i.e.
                // 5000.
                if (_size <= 0) return 50;
                else if (_size > MaxSize) return MaxSize;
                else return _size;
            }
            set
            {
                _size = value;
            }
        }

        /// <summary>
        /// sort uses "-col" for descending and commas between terms; fields is a comma list of
        /// columns to select.
        /// </summary>
        public virtual string sort { get; set; } = "";

        public virtual string fields { get; set; } = "";
    }

    /// <summary>
    /// 分页查询结果
    /// </summary>
    public class PageList<T>
    {
        public int page { get; set; } = 1;
        public int size { get; set; } = 15;
        public PageList() { }
        public PageList(int totalCount, int currentPage, int pageSize, List<T> items)
        {
            page = currentPage;
            size = pageSize;
            list = items;
            total = totalCount;
        }




        public PageList(int page, int size)
        {
            this.page = page;
            this.size = size;
        }


        /// <summary>
        /// total is the row count across all pages, not the length of list.
        /// </summary>
        public long total { get; set; }

        public List<T> list { get; set; }


        /// <summary>
        /// Count and ToList run synchronously before the task is returned. With a 1-based
        /// currentPage, page 3 at size 20 skips 40 rows and takes 20.
        /// </summary>
        public static async Task<PageList<T>> CreateAsync(int currentPage, int pageSize, IQueryable<T> result)
        {
            var totalCount = result.Count();
            var skip = (currentPage - 1) * pageSize;
            result = result.Skip(skip).Take(pageSize);
            var items = result.ToList();
            return new PageList<T>(totalCount, currentPage, pageSize, items);
        }

        /// <summary>
        /// 返回指定的部分属性数据
        /// </summary>
        /// <param name="fields"></param>
        /// <returns></returns>
        public PageList<ExpandoObject> ToShapePageList(string fields)
        {
            // page, size and total are copied unchanged; only the rows are reshaped, keeping just
            // the named fields.
            return new PageList<ExpandoObject>()
            {
                page = page,
                total = total,
                size = size,
                list = list.Select(u => u!.ShapeData(fields)).ToList()
            };
        }
    }
}
