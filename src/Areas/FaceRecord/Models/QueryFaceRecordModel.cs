/*
 * Sets the face-record query defaults: the supply-number field is hidden and the face-type filter
 * is shown. faceType starts at 0, which Index treats as no type filter.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.FaceRecord.Models
{
    /// <summary>
    /// 人脸识别查询模型
    /// </summary>
    public class QueryFaceRecordModel : SupplySnQueryModel
    {
        public QueryFaceRecordModel()
        {
            ShowSupplyNum = false;
            showFaceType = true;
            faceType = 0;
        }
    }    
}
