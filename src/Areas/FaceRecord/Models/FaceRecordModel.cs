using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;

namespace CALNELIA.Web.Areas.FaceRecord.Models
{
    /// <summary>
    /// 人脸识别特征值模型
    /// </summary>
    public class FaceDiscernRecordModel : ModelBase
    {
        /// <summary>
        /// 事件ID
        /// </summary>
        public Guid EventId { get; set; }
        /// <summary>
        /// 图像类型
        /// </summary>
        public FacePictureTypeEnum FaceType { get; set; }
        /// <summary>
        /// 识别得分
        /// </summary>
        public double Score { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary>
        public string ImgUrl { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Created { get; set; }
        /// <summary>
        /// 创建人主键
        /// </summary>
        public Guid CreatorId { get; set; }

        /// <summary>
        /// 修改人主键
        /// </summary>
        public Guid? UpdaterId { get; set; }
        /// <summary>
        /// 置信度
        /// </summary>
        public string ScoreDisplay { get; set; }
    }
    /// <summary>
    /// 人像档案记录模型
    /// </summary> 
    public class FaceRecordModel : ModelBase
    { 
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 年龄
        /// </summary>
        public int? Age { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary> 
        public string IDNum { get; set; }
        /// <summary>
        /// 身份证图片URL
        /// </summary>
        public string IDPhoto { get; set; }
        /// <summary>
        /// 图片类型
        /// </summary>
        public FacePictureTypeEnum Type { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public GenderEnum Sex { get; set; }
        /// <summary>
        /// 图片地址
        /// </summary> 
        public string Url { get; set; }
        /// <summary>
        /// 人脸识别结果
        /// </summary> 
        public string Result { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary> 
        public DateTime Created { get; set; }
        /// <summary>
        /// 人脸识别的供血证卡号
        /// </summary> 
        public string SupplyNum { get; set; }
        /// <summary>
        /// 浆员卡号（前面摄像头抓取的人脸获得浆员卡）
        /// </summary>
        public string PlasmaCard { get; set; }
        /// <summary>
        /// 身份证号
        /// </summary>
        public string IdNum { get; set; }

        /// <summary>
        /// 事件ID
        /// </summary>
        public Guid? EventId { get; set; }

        /// <summary>
        /// 识别特征值
        /// </summary>
        public FaceDiscernRecordModel Discern { get; set; }
    }
}
