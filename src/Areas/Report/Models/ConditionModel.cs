/*
 * Describes one search condition of a report: its title and input type, the column name and the
 * placeholder it fills, the comparison operator, whether it is required or hidden, how its default
 * value is obtained, the entered value and its sort order.
 */
using CALNELIA.Utility.Enum;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CALNELIA.Web.Areas.Report.Models
{
    public class ConditionModel
    {
        public Guid Id { get; set; }

        public ConditionTypeEnum Type { get; set; }
        /// <summary>
        /// Set to true only for DateTime conditions when the ShowReportTimeDetail setting enables
        /// it for this report.
        /// </summary>
        public bool ShowTimeDetail { get; set; } = false;

        public string Title { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Key of the condition in the fragment dictionary, and the key used to match posted values
        /// to stored conditions.
        /// </summary>
        public string ReplaceName { get; set; }

        public Guid ReportId { get; set; }

        public bool Required { get; set; }

        public bool Hidden { get; set; }

        public OperatorEnum Operator { get; set; }

        /// <summary>
        /// 查询条件的默认值
        /// 输入类型 数字型、时间类型、文本类型 保存实际默认值
        /// 其他类型保存需要显示的变量名称，在页面中整个赋值
        /// 如，用户ID，登录用户名称
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// 输入条件的默认值描述
        /// 输入类型 数字型、时间类型、文本类型 保存默认值描述，用于用户友好展示
        /// 其他类型保存需要显示的变量名称描述
        /// </summary>
        public string DefaultValueName { get; set; }
        /// <summary>
        /// 查询条件默认值类型，为下拉列表时，默认值多数为固定值或者需要在页面中现场赋值，定于赋值类型
        /// </summary>
        public ReportDropDownListDataType? DefaultValueType { get; set; }

        public System.Collections.Generic.List<string> ExcludeList { get; set; }      

        /// <summary>
        /// Filled from the default or the posted form; for {to} and {endDate} dates it is rewritten
        /// to the following day when data is fetched.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 条件排序
        /// </summary>
        public int Idx { get; set; }

    }
}
