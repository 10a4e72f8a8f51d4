/*
 * One cold-chain reading at RecordTime: a named point's temperature, its setting and the humidity,
 * all as strings, with an optional creator.
 */
using System;

namespace CALNELIA.DTO.Plasma.ColdChain
{
    public class ColdChainRecordDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTime RecordTime { get; set; }
        public string Temperature { get; set; }
        public string TemperatureSetting { get; set; }
        public string Humidity { get; set; }
        public string Remark { get; set; }
        public DateTime Create { get; set; }
        /// <summary>
        /// CreatorId is nullable, so a reading may have no recorded creator.
        /// </summary>
        public Guid? CreatorId { get; set; }
    }
}
