using System;

namespace CALNELIA.DTO.Plasma.Warehouse
{
    /// <summary>An out bill (出库单) of the warehouse.</summary>
    public class WarehouseOutDTO
    {
        public Guid Id { get; set; }
    }
}
