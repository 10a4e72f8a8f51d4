/*
 * Defines the cold chain record view model and classes mirroring ECharts option objects. ChartShow
 * fills an EChartOptions and hands it to the view through ViewBag. Lowercase property names follow
 * the ECharts option keys.
 */
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;

namespace CALNELIA.Web.Areas.ColdChain.Models
{
    /// <summary>
    /// Readings are strings, so a blank value is possible; ChartShow skips blank readings and
    /// parses the rest as float.
    /// </summary>
    public class ColdChainRecordModel
    {
        public String Name { get; set; }
        public DateTime RecordTime { get; set; }
        public String Temperature { get; set; }
        public String TemperatureSetting { get; set; }
        public String Humidity { get; set; }
        public String Remark { get; set; }
        public DateTime Create { get; set; }
        public Guid? CreatorId { get; set; }
    }

    public class EChartOptions
    {
        /// <summary>
        /// Fills a template with a title, an axis tooltip, a grid, a category x axis and a value y
        /// axis. Legend, series and visualMap stay null until the caller sets them.
        /// </summary>
        public EChartOptions() {
            //初始化一个模型用来提示用户应该按照哪些方式去赋值
            title = new Title()
            {
                text = "图表模板"
            };
            tooltip = new Tooltip()
            {
                trigger = "axis"
            };
            grid = new Grid()
            {
                left = "3%",
                right = "4%",
                bottom = "3%",
                containLabel = true
            };
            xAxis = new XAxis()
            {
                type = "category",
                
            };
            yAxis = new YAxis()
            {
                type = "value"              
            };
        }
        public Title title { get; set; }
        public Tooltip tooltip { get; set; }
        public Legend legend { get; set; }
        public Grid grid { get; set; }
        public XAxis xAxis { get; set; }
        public YAxis yAxis { get; set; }
        /// <summary>
        /// Typed as object so callers can assign any series shape, such as the list of anonymous
        /// objects ChartShow builds.
        /// </summary>
        public Object series { get; set; }
        public VisualMap visualMap { get; set; }
    }

    /// <summary>
    /// 主标题
    /// </summary>
    public class Title
    {
        //记录文本内容
        public string text { get; set; }
    }
    /// <summary>
    /// 提示框组件
    /// </summary>
    public class Tooltip
    {
        //记录提示框触发类型，axis可以在坐标轴上触发
        public string trigger { get; set; }
    }
    /// <summary>
    /// 图例组件
    /// </summary>
    public class Legend
    {
        public List<string> data { get; set; }
    }
    /// <summary>
    /// 直角坐标系内绘图网格
    /// </summary>
    public class Grid
    {
        /// <summary>
        /// Margins are strings so they can hold percentages of the chart container, such as 3%.
        /// </summary>
        public string left { get; set; }
        public string right { get; set; }
        public string top { get; set; }
        public string bottom { get; set; }
        /// <summary>
        /// containLabel makes the grid's margins include the axis labels.
        /// </summary>
        public bool containLabel { get; set; }
    }
    /// <summary>
    /// X轴
    /// </summary>
    public class XAxis
    {
        //坐标轴类型
        public string type { get; set; }
        //坐标轴两边留白策略
        public bool boundaryGap { get; set; }
        //分类数据，data 存数轴上的名称
        public List<string> data { get; set; }
    }
    /// <summary>
    /// Y轴
    /// </summary>
    public class YAxis
    {
        //坐标轴类型
        public string type { get; set; }
        //坐标轴刻度最小值
        public bool scale { get; set; }
    }
    public class _series
    {
        public string name { get; set; }
        public string type { get; set; }
        public string stack { get; set; }
        public Object data { get; set; }
    }
    
    /// <summary>
    /// Mirrors an ECharts visualMap component: seriesIndex picks the series it maps, and min and
    /// max bound the mapped value range.
    /// </summary>
    public class VisualMap
    {
        public bool show { get; set; }
        public string type { get; set; }
        public int seriesIndex { get; set; }
        public int min { get; set; }
        public int max { get; set; }
    }
}
