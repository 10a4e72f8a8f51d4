/*
 * Defines the search models for the registration area's archive pages. Each constructor only
 * presets properties it inherits, mainly Show flags, enum type properties, and the criteria title
 * and placeholder, so the types differ mostly in these starting values. Two of them add one
 * property of their own. Where a flag for an enum filter is turned on, the matching enum type is
 * assigned beside it.
 */
using CALNELIA.Web.Models;
using CALNELIA.Utility.Enum;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class QueryArchiveModel : BaseQueryModel
    {
        public QueryArchiveModel()
        {
            ShowStation = true;
            ShowTime = true;
            ShowAreaType = true;
            AreaEnumType = typeof(AreaTypeEnum);
            ShowPlasmaStatus = true;
            PlasmaStatusEnumType = typeof(PlasmaStatusEnum);
            ShowArchiveStatus = true;
            ArchiveStatusEnumType = typeof(ArchiveStatusEnum);
            CrteriaTitle = "查询条件";
            CrteriaPlaceHolder = "身份证/浆证号/档案号/姓名";
        }
    }
    public class QueryArchiveBaseModel : BaseQueryModel
    {
        public QueryArchiveBaseModel()
        {
            ShowStation = true;
            ShowTime = true;
            ShowSupplyNum = true;
            CrteriaTitle = "查询条件";
            CrteriaPlaceHolder = "身份证/浆证号/档案号/姓名";
        }
    }
    public class ModifiedViewIndexModel : QueryArchiveBaseModel
    {
        /// <summary>
        /// The base constructor runs first, so this model keeps QueryArchiveBaseModel's station,
        /// time and supply-number settings and only adds the modified-view archive-status flag.
        /// </summary>
        public ModifiedViewIndexModel()
        {
            ShowArchiveStatusQueryInModifiedView = true;
        }

        /// <summary>Whether the list shows the reason of each plasma-status change.</summary>
        public bool ChangePlasmaStatusDescription { get; set; }
    }

    /// <summary>
    /// Built on SupplySnQueryModel rather than BaseQueryModel; it pairs the order-condition flag
    /// with ArchiveCollectingStatusOrderConditionEnum as that filter's enum type.
    /// </summary>
    public class QueryArchiveCollectingStatusModel : SupplySnQueryModel
    {
        public QueryArchiveCollectingStatusModel()
        {
            ShowSupplyNum = true;
            ShowBrowseExamInfo = true;
            ShowOrderCodition = true;
            OrderCoditionEnumType = typeof(ArchiveCollectingStatusOrderConditionEnum);
        }
    }

    public class QueryLastPsnphysicalExamModel : BaseQueryModel
    {
        /// <summary>
        /// The empty constructor leaves every inherited setting at BaseQueryModel's defaults.
        /// </summary>
        public QueryLastPsnphysicalExamModel()
        {
            
        }
    }

    public class QueryIdPhotoModel : BaseQueryModel
    {
        public QueryIdPhotoModel()
        {
            ShowStation = true;
        }
    }

    public class ModifiedViewModel : BaseQueryModel
    {
       
        public ModifiedViewModel()
        {
            ShowStation = true;
            // ShowTime is set to false explicitly here and in QueryStatusModel, whatever default
            // the base holds.
            ShowTime = false;
            CrteriaTitle = "查询条件";
            CrteriaPlaceHolder = "身份证/浆证号/档案号/姓名";
        }

    }

    public class QueryStatusModel : BaseQueryModel
    {
        /// <summary>
        /// A filter value of its own, separate from everything inherited.
        /// </summary>
        public AvailableOrNotEnum PlasmaStatus { get; set; }
        public QueryStatusModel()
        {
            ShowStation = true;
            ShowTime = false;
            CrteriaTitle = "查询条件";
            CrteriaPlaceHolder = "身份证/浆证号/档案号/姓名";
        }

    }
}
