/*
 * Plain data holders for flow logging and component identity, with no behavior beyond default
 * values and one ToString. JobLog carries one log entry and stamps its own Time when created.
 * IdConfig places a component within a flow: its own name and id, the sub-flow (complex) it
 * belongs to, its parent's id and type, and its event handlers keyed by string.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace ElviTor.Libs
{
    public class JobLog
    {
        public string Key { get; set; } = string.Empty;

        public int RunId { get; set; } = 0;


        public string DataType { get; set; } = string.Empty;

        public string DataFullType { get; set; } = string.Empty;

        /// <summary>
        /// 子流程名称
        /// </summary>
        public string ComplexName { get; set; } = string.Empty;

        public string ComName { get; set; } = string.Empty;


        /// <summary>
        /// 备注
        /// </summary>
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// 流程名称
        /// </summary>
        public string FlowName { get; set; } = "";

        /// <summary>
        /// 1 debug 2 info 3 warn 4 error
        /// </summary>
        public int Type { get; set; } = 1;

        /// <summary>
        /// Captured once at construction from the local clock, e.g. 14:05:09; it carries no date.
        /// </summary>
        public string Time { get; set; } = System.DateTime.Now.ToString("HH:mm:ss");
       
        /// <summary>
        /// Type, LogType and Color are separate defaults; nothing here derives one from another.
        /// </summary>
        public string LogType { get; set; } = "Info";

        public string Color { get; set; } = "#777777";

        public string Message { get; set; } = "";

    }
}
namespace ElviTor.Libs
{

    public class IdConfig
    {


        /// <summary>
        /// 应用名称
        /// </summary>
        public string AppName { get; set; } = string.Empty;

        /// <summary>
        /// 任务名称
        /// </summary>
        public string FlowName { get; set; } = "";

        public string FlowKey { get; set; } = string.Empty;




        /// <summary>
        /// 表单名称
        /// </summary>
        public string FormName { get; set; } = string.Empty;



        /// <summary>
        /// 当前绑定控件
        /// </summary>

        public string WebName { get; set; } = "";
        public string Note { get; set; } = string.Empty;
        public int WebFlowId { get; set; } = 1;
        public string WebFlowKey { get; set; } = string.Empty;
        /// <summary>
        /// The three ComponentType defaults differ: common for the component itself, merge for
        /// ComplexType and console for ParentComponentType.
        /// </summary>
        public ComponentType ComponentType { get; set; } = ComponentType.common;


        /// <summary>
        /// 是否开发者模式
        /// </summary>
        public bool IsDevelop { get; set; } = false;

        /// <summary>
        /// 是否显示日志
        /// </summary>
        public bool IsShowLog { get; set; } = true;
        public ComponentType ComplexType { get; set; } = ComponentType.merge;
        public string ComplexKey { get; set; } = string.Empty;
        public string ComplexWebName { get; set; } = string.Empty;
        public int ParentWebFlowId { get; set; } = 0;
        public string ParentWebName { get; set; } = "";
        public ComponentType ParentComponentType { get; set; } = ComponentType.console;

        /// <summary>
        /// 是否显示子任务日志
        /// </summary>
        public bool IsShowComplexLog { get; set; } = true;

        /// <summary>
        /// 事件处理器内容
        /// </summary>
        public Dictionary<string, EventKeyConfig> EventConfigs { get; set; } = new Dictionary<string, EventKeyConfig>();

        /// <summary>
        /// 当前平行子流程连接标识
        /// </summary>
        public string CurrentParallelKey { get; set; } = string.Empty;

        /// <summary>
        /// 当前事件
        /// </summary>
        public string FlowEventName { get; set; } = string.Empty;

        /// <summary>
        /// FlowId and ComplexWebFlowId have no initializer, so they start at 0, while WebFlowId
        /// starts at 1.
        /// </summary>
        public int FlowId { get; set; }

        public int ComplexWebFlowId { get; set; }

        /// <summary>
        /// Backs FlowEventKey, which reads and writes it unchanged; unlike the other strings it
        /// starts as null rather than empty.
        /// </summary>
        private string event_key;

        public string FlowEventKey { get => event_key; set { event_key = value; } }


        public override string ToString()
        {
            // With default values and an empty WebName this gives " Id:1  ParentId: 0 ParentType
            // console ShowLog:True ", with a trailing space.
            return $"{WebName} Id:{WebFlowId}  ParentId: {ParentWebFlowId} ParentType {ParentComponentType} ShowLog:{IsShowComplexLog} ";
        }




    }

    /// <summary>
    /// The key field and the key under which an entry sits in EventConfigs are separate values;
    /// nothing here keeps them equal.
    /// </summary>
    public class EventKeyConfig
    {
        public string key { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
    }

}
