using System.Collections.Generic;

namespace ElviTor.Libs
{

    /// <summary>
    /// Reply wrapper for API results. code 0 means success and state mirrors that.
    /// </summary>
    public class BaseResult<T>
    {

        /// <summary>
        /// 返回时间
        /// </summary>
        public object runtime { get; set; } = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// 返回消息
        /// </summary>
        public string message { get; set; } = "请求成功！";

        /// <summary>
        /// 错误程序
        /// </summary>
        public List<ErrorMessage> error { get; set; } = new List<ErrorMessage>();
        /// <summary>
        /// Succeeds with code 0 and data left at its default.
        /// </summary>
        public BaseResult()
        {
            this.state = true;
        }


        public BaseResult(T t)
        {

            this.data = t;
            this.state = true;
        }
        /// <summary>
        /// state is derived from the code: 0 gives true and any nonzero code, such as 404, gives
        /// false. A given errorMessage replaces the default message text.
        /// </summary>
        public BaseResult(int failCode = 0, string errorMessage = "")
        {
            this.code = failCode;
            this.state = failCode == 0;
            if (errorMessage != "") this.message = errorMessage;
        }

        /// <summary>
        /// 返回码 0成功 非零失败
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool state { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public T data { get; set; }

        /// <summary>
        /// Uses a fixed code of 500 with state false, and data stays at default(T).
        /// </summary>
        public static BaseResult<T> Error(string message = "操作失败")
        {
            return new BaseResult<T> { code = 500, message = message, state = false };
        }
    }

    /// <summary>
    /// Paged counterpart of BaseResult&lt;T&gt;. Calling it with no arguments gives code 0 and
    /// state true.
    /// </summary>
    public class BasePageListResult<T>
    {

        /// <summary>
        /// 返回时间
        /// </summary>
        public object runtime { get; set; } = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        /// <summary>
        /// 返回消息
        /// </summary>
        public string message { get; set; } = "请求成功！";

        /// <summary>
        /// 错误程序
        /// </summary>
        public List<ErrorMessage> error { get; set; } = new List<ErrorMessage>();

        public BasePageListResult(int failCode = 0, string errorMessage = "")
        {
            this.code = failCode;
            this.state = failCode == 0;
            if (errorMessage != "") this.message = errorMessage;
        }

        /// <summary>
        /// 返回码 0成功 非零失败
        /// </summary>
        public int code { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool state { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public ElviTor.Libs.DataBase.PageList<T> data { get; set; }
    }
    public class BaseResult : BaseResult<object>
    {
        /// <summary>
        /// 默认成功返回
        /// </summary>
        /// <param name="message"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static BaseResult Success(string message = "操作成功", object data = null)
        {
            // A null argument becomes an empty List<string>, so data serializes as an empty array
            // instead of null.
            if (data == null)
                data = new System.Collections.Generic.List<string>();
            return new BaseResult { code = 0, message = message, state = true, data = data };
        }

        /// <summary>
        /// Builds a success result (code 0, state true) whose data is the boxed bool.
        /// </summary>
        public static BaseResult From(bool data)
        {
            var result = new BaseResult();
            result.data = data;
            return result;
        }

    }
}
