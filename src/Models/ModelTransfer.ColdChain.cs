/*
 * Converts cold chain records between DTO and page model in both directions, with Copy alone doing
 * the work each way.
 */
using CALNELIA.DTO.Plasma.ColdChain;
using CALNELIA.Web.Areas.ColdChain.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        public static ColdChainRecordModel ColdChainRecordTransfer(ColdChainRecordDto dto) => Copy<ColdChainRecordModel>(dto);

        public static ColdChainRecordDto ColdChainRecordTransfer(ColdChainRecordModel model) => Copy<ColdChainRecordDto>(model);
    }
}
