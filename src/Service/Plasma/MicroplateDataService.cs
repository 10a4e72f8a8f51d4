/*
 * Saves one reader run and its wells as a single unit. A run is matched by plate number and test
 * item. When there is no match the run is created, otherwise it is overwritten in place and its
 * old wells are deleted. In both cases the uploaded wells are added as fresh rows tied to the run,
 * and one SaveChanges commits everything.
 */
using System;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Microplate;

namespace CALNELIA.Service.Plasma
{
    public interface IMicroplateDataService
    {
        bool CreateOrUpdateMicroplateData(MicroplateDataDTO dto);
    }

    /// <summary>The microplate readers' runs that the lab clients upload.</summary>
    public class MicroplateDataService : ServiceBase, IMicroplateDataService
    {
        public MicroplateDataService(Guid userId) : base(userId) { }

        /// <summary>Saves the run with its wells; a run of the same plate and test item uploaded before is replaced.</summary>
        public bool CreateOrUpdateMicroplateData(MicroplateDataDTO dto)
        {
            using (var db = NewContext())
            {
                var data = db.MicroplateDatas.FirstOrDefault(d => d.BoardNum == dto.BoardNum && d.TestItem == dto.TestItem);
                if (data == null)
                {
                    data = db.MicroplateDatas.Add(dto.CopyTo(new MicroplateData(), "Id"));
                    // The Id is set before the well loop because each well takes it as its
                    // MicroplateDataId.
                    data.Id = Guid.NewGuid();
                    if (data.Created == DateTime.MinValue) data.Created = DateTime.Now;
                }
                else
                {
                    dto.CopyTo(data, "Id", "Created");
                    data.Updated = DateTime.Now;
                    // The old wells are removed so the new upload replaces them rather than adding
                    // to them; a null well list then leaves the run with no wells.
                    db.MicroplateDataDetails.RemoveRange(db.MicroplateDataDetails.Where(d => d.MicroplateDataId == data.Id));
                }
                foreach (var well in dto.MicroplateDataDetails ?? new MicroplateDataDetailDTO[0])
                {
                    var detail = well.CopyTo(new MicroplateDataDetail(), "Id");
                    detail.Id = Guid.NewGuid();
                    detail.MicroplateDataId = data.Id;
                    if (detail.Created == DateTime.MinValue) detail.Created = DateTime.Now;
                    db.MicroplateDataDetails.Add(detail);
                }
                return db.SaveChanges() > 0;
            }
        }
    }
}
