using ElviTor.Libs.Common;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ElviTor.Component.IComponents
{
    /// <summary>
    /// Describes a component's metadata. The display texts come from Languages, and the remaining
    /// properties are defaults that subclasses override or set.
    /// </summary>
    public class BaseComponentInfo
    {
        /// <summary>
        /// 组件名称
        /// </summary>
        public virtual string Name
        {
            get
            {
                // Reads the "Name" key from Languages, so the display name follows the loaded
                // language resources rather than a stored field.
                return Languages["Name"];
            }
        }

        /// <summary>
        /// 组件简介
        /// </summary>
        public virtual string Summary
        {
            get
            {
                // Uses the "Summary" key of Languages, so there is no separate summary field to
                // set.
                return Languages["Summary"];
            }
        }
        
        /// <summary>
        /// 组件详情
        /// </summary>
        public virtual string Details
        {
            get
            {
                // Uses the "Details" key of Languages, so details change with the loaded
                // resources.
                return Languages["Details"];
            }
        }

        /// <summary>
        /// 组件分类
        /// </summary>
        public virtual string Category { get; set; } = "Other";

        /// <summary>
        /// 组件分类名称（作用和分类一样，但不需要第大括号）
        /// </summary>
        public virtual string CategoryName { get; set; } = "";

        /// <summary>
        /// 分类父
        /// </summary>
        public virtual int CategoryParentId { get; set; }

        /// <summary>
        /// 自动完成配置
        /// </summary>
        public object ComponentValidatorConfig { get; set; }

        /// <summary>
        /// 无需配置
        /// </summary>
        public virtual bool NoConfig { get; set; }

        /// <summary>
        /// 是否流程改变组件，如果是则会执行组件的输入输出方法，如果不是则不执行（注意：是输入输出方法！而非Run）
        /// </summary>
        public virtual bool IsFlowChange { get; set; }

        /// <summary>
        /// 谁创建了该组件
        /// </summary>
        public virtual int UserId { get; set; }

        /// <summary>
        /// 平台，默认所有平台
        /// </summary>
        public virtual Platform Platform { get; set; } = Platform.Windows | Platform.Linux | Platform.MacOS;

        /// <summary>
        /// 作者
        /// </summary>
        public virtual string Authors { get; set; } = "ElviTor";

        /// <summary>
        /// 标签（搜索组件的时候用空格隔开标签，如果搜索abc那么即使标签内有abc但不是空格截断的也不会被搜索到），例如：图片 监控 处理
        /// </summary>
        public virtual string Tags { get; set; } = "";

        /// <summary>
        /// 排序ID在一个平台中是唯一的
        /// </summary>
        public virtual decimal SortId { get; set; } = 9999;

        /// <summary>
        /// 网站url
        /// </summary>
        public string SiteUrl { get; set; } = "";

        /// <summary>
        /// 版权
        /// </summary>
        public string Copyright { get; set; } = "";

        /// <summary>
        /// 源代码所有地
        /// </summary>
        public string SourceRepositoryUrl { get; set; } = "";

        /// <summary>
        /// 组件输入的数据类型（如果需要输入数据类型必须填写类型名称，如果和整体数据类型不一致则会在自动补全的时候替换掉配置的值，同时会告之用户数据输入类型不一致）
        /// </summary>
        public string ComponentInputType { get; set; } = "";

        /// <summary>
        /// 组件输出的数据类型（如果需要输出数据类型必须填写类型名称，同时会告之用户数据输出类型不一致）
        /// </summary>
        public string ComponentOutputType { get; set; } = "";

        /// <summary>
        /// vue虚拟字段，字段key不能和配置中的key一致，前端会按照vue虚拟字段的配置进行渲染
        /// </summary>
        public Dictionary<string, VueField> VueFields { get; set; } = new Dictionary<string, VueField>();
        
        /// <summary>
        /// 组件的默认配置，用于交互渲染自动补全，如果有该内容，则前端会按照下面的类似vue虚拟字段的格式进行渲染（比较适合做校验器之类的只含有positionxy和condition属性的组件，而那些带有很多自定义数据结构输出的需要用vuefield渲染formitem）
        /// </summary>
        public JObject ComponentDefaultConfig { get; set; } = new JObject();

        /// <summary>
        /// 变量的模糊匹配配置
        /// </summary>
        public Dictionary<string, VarAutoCompleteConfig> ComponentVarAutoCompleteConfigs { get; set; } = new Dictionary<string, VarAutoCompleteConfig>();

        /// <summary>
        /// vue组件路径，如果需要lazyload则有该路径
        /// </summary>
        public List<string> VueFiles { get; set; } = new List<string>();

        /// <summary>
        /// 多语言
        /// </summary>
        public ComponentResource Languages { get; set; } = new ComponentResource();

        /// <summary>
        /// Performs no setup; every default comes from the property initialisers above.
        /// </summary>
        public BaseComponentInfo()
        {
        }
        
        /// <summary>
        /// 缓存
        /// </summary>
        public virtual List<string> Cache { get; set; } = new List<string>();

    }
}
