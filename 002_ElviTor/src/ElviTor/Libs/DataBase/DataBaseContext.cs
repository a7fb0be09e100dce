/*
 * Keeps one process-wide SqlSugarScope in the static _db, which every DataBase and DbContext
 * instance shares. Either Init, which takes a password, or the first constructor call creates the
 * scope; later constructors reuse it. The connection string comes from AppsettingsUtility.Config,
 * or else points at a SQLite file under a runtime folder opened read-write with the stored
 * password. Close closes the shared scope, and DataBaseExt quotes column names in backticks.
 */
using ElviTor.Libs.Common;
using ElviTor.Libs.Models;
using Newtonsoft.Json;
using SQLitePCL;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;

namespace ElviTor.Libs.DataBase
{
    /// <summary>
    /// 数据库执行上下文，用于连接一个数据库
    /// </summary>
    public class DataBase
    {
        //对应的数据库操作对象
        public static SqlSugarScope? _db;

        //是否需要密码
        private static string _password = "";

        //需要暴露出去给外面的db
        public SqlSugarScope Db
        {
            // Returns the shared static scope, which stays null until Init or a constructor has
            // run.
            get => _db;
        }

        /// <summary>
        /// 静态上下文初始化
        /// </summary>
        public static void Init(string password)
        {
            // The password is kept so that a later constructor can build the same connection
            // string without being given it again.
            _password = password;
            //库搞初始化
            SQLitePCL.Batteries.Init();
            var sqlitepath = Path.Combine(Directory.GetCurrentDirectory(), "resources", "runtime", "System.IO.Data.Common.dll");
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) sqlitepath = Path.Combine(new DirectoryInfo(BasePath.CurrentBaseDirectory).Parent.FullName, "runtime", "System.IO.Data.Common.dll");
            // When a file with the "System.IO.Base.Data.Common" name exists beside the default
            // one, it is used as the database file instead.
            if (File.Exists(sqlitepath.Replace("System.IO.Data.Common", "System.IO.Base.Data.Common"))) sqlitepath = sqlitepath.Replace("System.IO.Data.Common", "System.IO.Base.Data.Common");
            // A configured connection string is left as it is; only an empty one is replaced by
            // the local SQLite file string.
            if (string.IsNullOrEmpty(AppsettingsUtility.Config?.DbConnectString))
            {
                AppsettingsUtility.Config!.DbConnectString
                = new SqliteConnectionStringBuilder("DataSource=" + sqlitepath + ";")
                {
                    Mode = SqliteOpenMode.ReadWrite,
                    Password = password
                }.ToString();
            }


            // IsAutoCloseConnection lets SqlSugar open and close the connection per command.
            // InitKeyType.Attribute reads keys from SugarColumn attributes, such as IsPrimaryKey
            // on id.
            _db = new SqlSugarScope(new ConnectionConfig()
            {
                ConnectionString = AppsettingsUtility.Config.DbConnectString,
                IsAutoCloseConnection = true,
                DbType = DbType.Sqlite,
                InitKeyType = InitKeyType.Attribute,
            });
            _db.Open();

            // The logging hook is empty, so executed SQL is not recorded anywhere.
            _db.Aop.OnLogExecuting = (sql, pars) =>
            {
            };
        }
        public DataBase()
        {
            // Only the first instance builds the scope; later instances just expose the existing
            // static one.
            if (_db == null)
            {
                // Unlike Init, which always uses SQLite, this path takes the provider from
                // configuration.
                var dbType = GetDbType(AppsettingsUtility.Config?.DbType);
                if (dbType == DbType.Sqlite)
                {
                    //库搞初始化
                    SQLitePCL.Batteries.Init();
                }
                var sqlitepath = Path.Combine(Directory.GetCurrentDirectory(), "resources", "runtime", "System.IO.Data.Common.dll");
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) sqlitepath = Path.Combine(new DirectoryInfo(BasePath.CurrentBaseDirectory).Parent.FullName, "runtime", "System.IO.Data.Common.dll");
                if (File.Exists(sqlitepath.Replace("System.IO.Data.Common", "System.IO.Base.Data.Common"))) sqlitepath = sqlitepath.Replace("System.IO.Data.Common", "System.IO.Base.Data.Common");

                if (string.IsNullOrEmpty(AppsettingsUtility.Config?.DbConnectString))
                {
                    AppsettingsUtility.Config!.DbConnectString
                    = new SqliteConnectionStringBuilder("DataSource=" + sqlitepath + ";")
                    {
                        Mode = SqliteOpenMode.ReadWrite,
                        Password = _password
                    }.ToString();
                }
                // When CommonFields.HasFB is set, the SQLite file string overwrites whatever
                // connection string was configured.
                if (CommonFields.HasFB)
                {
                    AppsettingsUtility.Config!.DbConnectString
                    = new SqliteConnectionStringBuilder("DataSource=" + sqlitepath + ";")
                    {
                        Mode = SqliteOpenMode.ReadWrite,
                        Password = _password
                    }.ToString();
                }

                _db = new SqlSugarScope(new ConnectionConfig()
                {
                    ConnectionString = AppsettingsUtility.Config.DbConnectString,
                    IsAutoCloseConnection = true,
                    DbType = dbType,
                    InitKeyType = InitKeyType.Attribute,
                });
                _db.Open();
            }
        }

        //关闭数据库
        //在需要关闭连接的时候手动调用（如关闭程序、释放资源）
        public static void Close()
        {
            // Closes the shared connection but leaves _db assigned, so a later constructor does
            // not rebuild it.
            _db?.Close();
        }

        private DbType GetDbType(string dbTypeStr)
        {
            // No configured type means SQLite. Otherwise the text must exactly match a SqlSugar
            // DbType member name, e.g. "Sqlite", and unparseable text such as "foo" falls back to
            // MySql.
            if (string.IsNullOrEmpty(dbTypeStr)) return DbType.Sqlite;
            DbType dbType = DbType.MySql;
            try
            {
                dbType = (DbType)Enum.Parse(typeof(DbType), dbTypeStr);
                return dbType;
            }
            catch
            {
                return dbType;
            }
        }


    }

    /// <summary>
    /// 核心数据库上下文拓展用于支持like表达式等函数
    /// </summary>
    public static class DataBaseExt
    {


        /// <summary>
        /// 将某个字段放到关键词``字段``中
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static List<string> ToConvertDbKeyWord(this List<string> list)
        {
            // For example, ["id","name"] becomes ["`id`","`name`"], ready to join into a raw
            // Select string.
            return list.Select(u => "`" + u + "`").ToList();
        }
    }

}
