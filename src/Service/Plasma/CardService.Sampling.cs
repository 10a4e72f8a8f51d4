using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.PlasmaStorage;

namespace CALNELIA.Service.Plasma
{
    public partial interface ICardService
    {
        IDictionary<Guid, PlasmaDTO> GetCanCreateRevisitSampleArchives();
    }

    public partial class CardService
    {
        /// <summary>The archives whose plasma is still in quarantine, each with its latest such plasma: the donors a
        /// revisit sample can be made for.</summary>
        public IDictionary<Guid, PlasmaDTO> GetCanCreateRevisitSampleArchives()
        {
            using (var db = NewContext())
                return SamplingService.Quarantined(db).ToList().GroupBy(p => p.ArchiveId)
                    .ToDictionary(g => g.Key, g => g.OrderBy(p => p.DateCollected).Last().CopyTo(new PlasmaDTO()));
        }
    }
}
