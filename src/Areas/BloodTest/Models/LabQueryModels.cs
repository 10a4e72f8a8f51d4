/*
 * Query models for the lab pages. Each constructor sets properties inherited from BaseQueryModel:
 * the time range's title and the ShowCrteria and ShowReadCardButton flags. The validate and
 * biological-response models add nullable filters of their own.
 */
using CALNELIA.Web.Models;

namespace CALNELIA.Web.Areas.BloodTest.Models
{
    public class BathInputTestModel : BaseQueryModel
    {
        public BathInputTestModel()
        {
            TimeTitle = "采集时间";
            ShowCrteria = false;
            ShowReadCardButton = false;
        }
    }

    public class BathValidateTestModel : BaseQueryModel
    {
        public BathValidateTestModel()
        {
            TimeTitle = "检验时间";
            ShowCrteria = false;
            ShowReadCardButton = false;
        }

        /// <summary>检验类型</summary>
        public int? TestType { get; set; }

        /// <summary>检验结论</summary>
        public int? Result { get; set; }
    }

    public class BiologicalResponseQueryModel : BaseQueryModel
    {
        public BiologicalResponseQueryModel()
        {
            // Only ShowCrteria is turned off here, so TimeTitle and ShowReadCardButton keep
            // whatever BaseQueryModel gives them.
            ShowCrteria = false;
        }

        /// <summary>反应类型</summary>
        public int? ResponTypeValue { get; set; }
    }
}
