using ElviTor.Libs.Common;
using SqlSugar;
using System.Collections.Generic;

namespace ElviTor.Libs.DataBase
{

    /// <summary>
    /// Minimal contract; DbContext adds paging variants and key or name lookups.
    /// </summary>
    public interface IDBContext<T>
    {
        SqlSugarScope Db { get; }
        /// <summary>
        /// 插入默认函数
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        bool Insert(T obj);


        /// <summary>
        /// 查询全部
        /// 此处存在一个查询
        /// </summary>
        /// <returns></returns>
        List<T> GetList();

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        PageList<T> PageList(BasePageListRequest request);


        /// <summary>
        /// 根据id删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        bool Delete(object id);


        /// <summary>
        /// 根据ids批量删除
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        bool DeleteByIds(object[] ids);


        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        bool Update(T obj);
    }
}
