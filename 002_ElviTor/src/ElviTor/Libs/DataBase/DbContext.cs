/*
 * A generic repository for any BaseDbModel entity, working over the shared scope that DataBase
 * creates on first use. Filtered and paged reads create a throwaway new T() so that BaseDbModel's
 * reflection sees T's columns and overrides. They then let SqlSugar page the query and report the
 * filtered row count through a ref argument. Plain CRUD goes through a SimpleClient<T> wrapping
 * the same scope.
 */
using ElviTor.Libs.Common;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;

namespace ElviTor.Libs.DataBase
{
    public class DbContext<T> : IDBContext<T> where T : BaseDbModel, new()
    {
        public DataBase dataBase { get; set; }

        public SqlSugarScope Db
        {
            get => dataBase.Db;
        }

        public DbContext()
        {
            dataBase = new DataBase();
        }
        public SimpleClient<T> CurrentDb
        {
            get
            {
                // A new SimpleClient is created on each read, but all of them wrap the same shared
                // scope.
                return new SimpleClient<T>(Db);
            }
        }
        /// <summary>
        /// 查询全部数据
        /// </summary>
        /// <returns></returns>
        public virtual List<T> GetList()
        {
            // A raw order string, so rows come back newest id first.
            return Db.Queryable<T>().OrderBy("id Desc").ToList();
        }


        /// <summary>
        /// 数据分页查询
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public virtual PageList<T> PageList(BasePageListRequest request)
        {
            int totalCount = 0;
            // The instance serves only to call BaseDbModel's reflection-based query building for
            // type T; its own field values are not used.
            var queryModle = new T();
            var query = queryModle.GetPageListQuery<T>(request, Db.Queryable<T>());
            // page is 1-based and already clamped by the request getters. totalCount receives the
            // number of filtered rows, not just the rows on this page.
            var rows = query.ToPageList(request.page, request.size, ref totalCount);
            return new PageList<T>(request.page, request.size) { list = rows, total = totalCount };
        }

        public PageList<TS> ToMapPageList<TS>(BasePageListRequest request, IMapper mapper)
        {
            int totalCount = 0;
            var queryModle = new T();
            var query = queryModle.GetPageListQuery<T>(request, Db.Queryable<T>());
            var rows = query.ToPageList(request.page, request.size, ref totalCount);

            // Mapping happens after paging, so total still counts entity rows, and only the
            // current page is mapped.
            var data = rows.Select(u => mapper.Map<TS>(u)).ToList();
            return new PageList<TS>(request.page, request.size) { list = data, total = totalCount };
        }


        /// <summary>
        /// 数据分页查询
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public virtual BaseResult<PageList<T>> BaseResultPageList(BasePageListRequest request)
        {
            int totalCount = 0;

            var rows = new List<T>();
            // Any failure while building or running the query, such as a database error, is
            // returned as state false with the exception message instead of being thrown.
            try
            {
                var queryModle = new T();
                var query = queryModle.GetPageListQuery<T>(request, Db.Queryable<T>());
                rows = query.ToPageList(request.page, request.size, ref totalCount);
            }
            catch (Exception ex)
            {
                return new BaseResult<PageList<T>>() { state = false, message = ex.Message };
            }

            PageList<T> pageList = new PageList<T>(request.page, request.size) { list = rows, total = totalCount, size = request.size, page = request.page };
            return new BaseResult<PageList<T>>() { data = pageList };
        }

        /// <summary>
        /// 插入操作
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual int InsertReturnIdentity(T obj)
        {
            // Returns the id that the database generated for the new row.
            return Db.Insertable<T>(obj).ExecuteReturnIdentity();
        }

        /// <summary>
        /// 获取单个数据
        /// </summary>
        /// <returns></returns>
        public virtual T SelectSingle(object SelectObj)
        {
            // Filters on every non-empty property of SelectObj and returns the first matching row.
            var query = new T().GetSingelQuery(SelectObj, Db.Queryable<T>());
            return query.First();
        }



        /// <summary>
        /// 插入操作
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual bool Insert(T obj)
        {
            return CurrentDb.Insert(obj);
        }

        /// <summary>
        /// 通过id查询单条数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ignoreColumn">是否忽略默认name</param>
        /// <returns></returns>
        public virtual T GetById(object id, bool ignoreColumn = true)
        {
            // By default the id becomes an anonymous filter object passed through GetSingelQuery,
            // so a string "5" is matched with Equal. Single expects at most one row. Passing false
            // uses SimpleClient's primary-key lookup instead.
            if (ignoreColumn) return new T().GetSingelQuery(new { id = id }, Db.Queryable<T>()).Single();
            return CurrentDb.GetById(id);
        }


        /// <summary>
        /// 通过Key查询单条数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual T? GetByKey(string key)
        {
            // The value is bound as the @key parameter; the backticks quote the column name.
            return Db.Queryable<T>().Where("`key` = @key", new { key = key }).First();
        }


        /// <summary>
        /// 通过name查询单条数据
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual T? GetByName(string name)
        {
            return Db.Queryable<T>().Where("`name` = @name", new { name = name }).First();
        }




        public string SelectColumnById(object id, string column)
        {
            // The column text is placed into the Select as given, and the single value is returned
            // as a string.
            return Db.Queryable<T>().Select<string>(column).Where("id = @id", new { id = id }).Single();
        }



        /// <summary>
        /// 删除一个
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public virtual bool Delete(object id)
        {
            // Deletes by primary key through SimpleClient.
            return CurrentDb.DeleteById(id);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public virtual bool DeleteByIds(object[] ids)
        {
            return CurrentDb.DeleteByIds(ids);
        }


        /// <summary>
        /// 更新对象 这个函数会忽略null
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public virtual bool Update(T obj)
        {
            return CurrentDb.Update(obj);//方法会将所有实体属性更新到数据库
        }
    }
}
