using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.ArchiveInfoForReciveMgmt;
using CALNELIA.Utility.Enum;
using Newtonsoft.Json;

namespace CALNELIA.Service.Plasma
{
    public interface IArchiveInfoForReciveService
    {
        string UpdateArchiveInfoReciveList(string json, string userName);
        IList<ArchiveInfoForReciveDTO> GetAllArchiveInfoForReciveList(DateTime from, DateTime to);
        IList<ArchiveInfoForReciveDTO> GetAllArchiveInfoForRejectList(DateTime from, DateTime to);
    }

    /// <summary>The samples the lab (microplate) clients receive in a batch, and the lists of those received or refused.</summary>
    public class ArchiveInfoForReciveService : ServiceBase, IArchiveInfoForReciveService
    {
        public ArchiveInfoForReciveService(Guid userId) : base(userId) { }

        /// <summary>Receives the samples of the list (JSON: SampleId, SupplyNum, ReceiveDate) in the user's name; tells how many
        /// were received and the supply numbers of those that could not be.</summary>
        public string UpdateArchiveInfoReciveList(string json, string userName)
        {
            var items = JsonConvert.DeserializeAnonymousType(json, new[] { new { SampleId = Guid.Empty, SupplyNum = "", ReceiveDate = (DateTime?)null } });
            var sampling = new SamplingService(UserId);
            var failed = items.Where(i => !sampling.ReceiveSampleBy(i.SampleId, userName, i.ReceiveDate)).Select(i => i.SupplyNum).ToList();
            var message = $"接收完成：{items.Length - failed.Count}个血样已接收";
            return failed.Count == 0 ? message : $"{message}，无法接收：{string.Join(",", failed)}";
        }

        public IList<ArchiveInfoForReciveDTO> GetAllArchiveInfoForReciveList(DateTime from, DateTime to) => List(SampleStateEnum.Received, from, to);

        public IList<ArchiveInfoForReciveDTO> GetAllArchiveInfoForRejectList(DateTime from, DateTime to) => List(SampleStateEnum.Refused, from, to);

        /// <summary>The samples received (or refused) from..to with their donors, in the order of receipt.</summary>
        private IList<ArchiveInfoForReciveDTO> List(SampleStateEnum state, DateTime from, DateTime to)
        {
            using (var db = NewContext())
                return (from s in db.BloodSamples
                        join a in db.Archives on s.Archiveid equals a.Id
                        where s.SampleState == state && s.ReceiveDate >= @from && s.ReceiveDate <= to
                        orderby s.ReceiveDate
                        select new { s, a, a.PersonalInfo }).ToList().Select(e => new ArchiveInfoForReciveDTO
                        {
                            SampleId = e.s.Id, SupplyNum = e.s.SupplyNum, SampleNum = e.s.SampleNum, SampleType = e.s.SampleType, Name = e.PersonalInfo.Name,
                            Code = e.a.ArchiveCode, PlasmaCard = e.a.PlasmaCard, Receiver = e.s.Receiver, ReceiveDate = e.s.ReceiveDate, RejectedReason = e.s.RejectedReason
                        }).ToList();
        }
    }
}
