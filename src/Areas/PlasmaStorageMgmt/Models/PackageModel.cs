/*
 * Holds one storage package: its box code, plasma type, weight, dates, operator, location and
 * status, storage address and outbound type, plus the plasma and blood sample lists packed in it.
 * Each count returns an explicitly set value when one is non-zero, and otherwise falls back to the
 * size of the matching list. The display subclass adds the ids of the plasma and blood sample
 * currently being entered, resolves them against those lists, and carries page state such as the
 * calling type, order number and active tab.
 */
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CALNELIA.Web.Areas.PlasmaStorageMgmt.Models
{
    public class PackageModel : ModelBase
    {
        //包编码
        public string BoxNo { get; set; }
        //血浆类型
        public int PlasmaType { get; set; }      /// <summary>
        /// PlasmaType包装血浆个数
        /// </summary>
        public int ItemNum { get; set; }        /// <summary>
        /// 实重
        /// </summary>
        public float CountWeight { get; set; }        /// <summary>
        /// 创建日期/入仓日期
        /// </summary>
        public DateTime Created { get; set; }        /// <summary>
        /// 采集时间（第一分离日期）
        /// </summary>
        public DateTime DateCollected { get; set; }        /// <summary>
        /// 第一分离操作员
        /// </summary>
        public string FirstPackOperator { get; set; }        /// <summary>
        /// 血浆状态
        /// </summary>
        public BloodLocationEnum BloodLocation { get; set; }        
        /// <summary>
        /// 方舱内状态  入仓中 入仓完成 出库中 出库
        /// </summary>
        public BloodStatusEnum BloodStatus { get; set; }        /// <summary>
        /// 血浆仓库编码 4位数编码 格式 00-00-00-00-00
        /// </summary>
        public string PackAddressCode { get; set; }        /// <summary>
        /// 修改日期/入仓日期
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// 出库类型
        /// </summary>
        public WarehouseOutTypeEnum Type { get; set; }
     
        /// <summary>
        /// Backing stores for the two counts; zero means "not set", so the getters then count the
        /// lists instead.
        /// </summary>
        private int _plasmaCountValue;
        private int _bloodSamplesCountValue;

        /// <summary>
        /// 血浆样本集合
        /// </summary>
        public List<Collecting.Models.PlasmaModel> Plasmas { get; set; }
        

        /// <summary>
        /// 条形码总数
        /// </summary>
        public int PlasmaCount
        {
            get
            {
                // A stored zero can't override the list: setting PlasmaCount to 0 while Plasmas
                // has 3 items still reads back 3.
                if (_plasmaCountValue != 0) return _plasmaCountValue;
                // A null list reads as 0 rather than throwing.
                return Plasmas?.Count() ?? 0;
            }
            set { _plasmaCountValue = value; }
        }

        //血样集合
        public List<Sampling.Models.BloodSampleModel> BloodSamples { get; set; }
        /// <summary>
        /// 血样样本数
        /// </summary>
        public int BloodSampleCount
        {
            get
            {
                // Same rule as PlasmaCount: only a non-zero stored value wins over the
                // BloodSamples list size.
                if (_bloodSamplesCountValue != 0) return _bloodSamplesCountValue;
                return BloodSamples?.Count() ?? 0;
            }
            set { _bloodSamplesCountValue = value; }
        }
    }

    /// <summary>
    /// Adds the selected entry and page context for display on top of the package data.
    /// </summary>
    public class PackageDisplayModel : PackageModel
    {
        public Guid? CurrentPlasmaId { get; set; }
        //显示正在录入的采集设备数据
        public Collecting.Models.PlasmaModel CurrentPlasma
        {
            get
            {
                // No list or an empty id yields null; otherwise the first plasma whose Id matches
                // is returned, or null when none does.
                if (Plasmas == null || CurrentPlasmaId == Guid.Empty) return null;
                return Plasmas.FirstOrDefault(d => d.Id == CurrentPlasmaId);
            }
        }
        public Guid? CurrentBloodSampleId { get; set; }
        //显示正在录入的采集设备数据
        public Sampling.Models.BloodSampleModel CurrentBloodSample
        {
            get
            {
                // Mirrors CurrentPlasma for blood samples: null when there is no list, the id is
                // empty or nothing matches.
                if (BloodSamples == null || CurrentBloodSampleId == Guid.Empty) return null;
                return BloodSamples.FirstOrDefault(d => d.Id == CurrentBloodSampleId);
            }
        }
        //是否复用包
        public PackageModel DuplicatePackage { get; set; }
        //页面呼叫类型
        public CallingType CallingTypeType { get; set; }
        //订单编号
        public string SupplySn { get; set; }
        // 血样编码
        public string SampleNum { get; set; }
        //显示激活的Tab
        public bool IsSample { get; set; }
    }
   
}
