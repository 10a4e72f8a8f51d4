/*
 * Converts payment, integral and award records between DTOs and page models. A payment model gets
 * its registration from the DTO's RegistrationDto and takes its archive, supply number and
 * collection date from that registration. An integral model converts its archive on its own.
 */
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.Integral;
using CALNELIA.DTO.User;
using CALNELIA.Web.Areas.Payment.Models;

namespace CALNELIA.Web.Models
{
    public static partial class ModelTransfer
    {
        public static PaymentModel PaymentTransfer(PaymentDTO dto)
        {
            var model = Copy<PaymentModel>(dto);
            if (model == null) return null;
            model.Registration = RegistrationTransfer(dto.RegistrationDto);
            // Archive, SupplyNum and DateCollected all stay null when the DTO has no
            // RegistrationDto.
            model.Archive = model.Registration?.Archive;
            model.SupplyNum = dto.RegistrationDto?.SupplyNum;
            model.DateCollected = dto.RegistrationDto?.DateCollected;
            return model;
        }

        public static PaymentDTO PaymentTransfer(PaymentModel model) => Copy<PaymentDTO>(model);

        public static IntegralModel IntegralTransfer(IntegralDTO dto)
        {
            var model = Copy<IntegralModel>(dto);
            if (model != null) model.Archive = ArchiveTransfer(dto.Archive);
            return model;
        }

        public static AwardVindicateModel AwardVindicateTransfer(AwardVindicateDTO dto) => Copy<AwardVindicateModel>(dto);

        public static AwardVindicateDTO AwardVindicateTransfer(AwardVindicateModel model) => Copy<AwardVindicateDTO>(model);
    }
}
