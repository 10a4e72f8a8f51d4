using CALNELIA.DTO.Plasma.BloodSampleMgmt;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Areas.BloodTest.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        /// <summary>The page's 合格/不合格 is the DTO's Qualified/Unqualified.</summary>
        public static BloodSpepModel BloodSpepTransfer(BloodSpepDTO dto)
        {
            var model = Copy<BloodSpepModel>(dto);
            model.SpepResult = dto.SpepResult == TestResultEnum.Qualified ? SpepResultEnum.Qualified : SpepResultEnum.UnQualified;
            model.Sample = dto.Sample == null ? null : BloodSampleTransfer(dto.Sample, true);
            model.Archive = model.Sample?.Archive;
            return model;
        }
    }
}
