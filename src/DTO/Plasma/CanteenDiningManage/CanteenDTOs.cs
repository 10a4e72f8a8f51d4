using System;

namespace CALNELIA.DTO.Plasma.CanteenDiningManage
{
    /// <summary>A donor's meal in the canteen, one a registration.</summary>
    public class CanteenDto
    {
        public Guid Id { get; set; }
        public Guid RegistrationId { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Updated { get; set; }
        public RegistrationDTO Registration { get; set; }
    }
}
