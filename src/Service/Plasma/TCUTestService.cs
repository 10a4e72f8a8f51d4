/*
 * Reads and writes donors' TCU test rows, each call opening its own context and mapping between
 * the entity and TCUTestDto with CopyTo. Reads return an archive's latest test, its test made
 * today, one test by id, or a page of tests. The page joins the tests to the archives that
 * ArchiveService.Search matches and attaches each archive's DTO. Create gives the row a fresh id,
 * and update copies the DTO over the stored row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.DTO.Plasma.TCU;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Plasma
{
    public partial interface ITCUTestService
    {
        TCUTestDto GetTCUTestByArchiveId(Guid archiveId);
        IList<TCUTestDto> GetAllTCUTestList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total);
        TCUTestDto GetTodayTCUTest(Guid archiveId);
        TCUTestDto GetTCUTestBySample(Guid id);
        bool CreateTCUTest(TCUTestDto dto);
        bool UpdateTCUTest(TCUTestDto dto);
    }

    /// <summary>The donors' cholesterol, uric acid and blood lipid tests (TCU).</summary>
    public partial class TCUTestService : ServiceBase, ITCUTestService
    {
        public TCUTestService(Guid userId) : base(userId) { }

        /// <summary>The archive's latest test; EntityNotExistException when none.</summary>
        public TCUTestDto GetTCUTestByArchiveId(Guid archiveId)
        {
            // Tests are ordered by PlasmaTime, and Created only breaks ties, so the test with the
            // latest plasma time wins even if it was entered earlier; the exception is reached
            // only when the copied result is null.
            using (var db = NewContext())
                return db.TCUTests.Where(t => t.ArchiveId == archiveId).OrderByDescending(t => t.PlasmaTime).ThenByDescending(t => t.Created)
                    .FirstOrDefault().CopyTo(new TCUTestDto()) ?? throw new EntityNotExistException(archiveId.ToString());
        }

        /// <summary>One page of the tests made from..to of the matching archives, newest first, with their archives.</summary>
        public IList<TCUTestDto> GetAllTCUTestList(string crteria, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                // The inner join drops tests whose archive does not match crteria; from and to are
                // both inclusive, so a to at midnight leaves out that day's later tests.
                var q = from t in db.TCUTests
                        join a in ArchiveService.Search(db, crteria, null, null) on t.ArchiveId equals a.Id
                        where t.Created >= @from && t.Created <= to
                        select new { t, a, a.PersonalInfo };
                // total counts every match before paging.
                total = q.Count();
                // offset is a page index, so offset 2 with limit 10 skips 20 rows; ToList ends the
                // database query before ArchiveService.ToDto runs on each row.
                return q.OrderByDescending(e => e.t.Created).Skip(offset * limit).Take(limit).ToList().Select(e =>
                {
                    var dto = e.t.CopyTo(new TCUTestDto());
                    dto.Archive = ArchiveService.ToDto(e.a, false);
                    return dto;
                }).ToList();
            }
        }

        /// <summary>The archive's test made today; null when none.</summary>
        public TCUTestDto GetTodayTCUTest(Guid archiveId)
        {
            // DateTime.Today is midnight of the local date, so the filter keeps tests created from
            // then on.
            var today = DateTime.Today;
            using (var db = NewContext())
                return db.TCUTests.Where(t => t.ArchiveId == archiveId && t.Created >= today).OrderByDescending(t => t.Created).FirstOrDefault().CopyTo(new TCUTestDto());
        }

        /// <summary>The test; EntityNotExistException ("TCUTestSample") when there is none.</summary>
        public TCUTestDto GetTCUTestBySample(Guid id)
        {
            using (var db = NewContext())
                return db.TCUTests.FirstOrDefault(t => t.Id == id).CopyTo(new TCUTestDto()) ?? throw new EntityNotExistException("TCUTestSample " + id);
        }

        /// <summary>
        /// The id in dto is ignored and a new one is assigned; true when a row is written.
        /// </summary>
        public bool CreateTCUTest(TCUTestDto dto)
        {
            using (var db = NewContext())
            {
                var test = dto.CopyTo(new Database.Entity.TCUTest());
                test.Id = Guid.NewGuid();
                db.TCUTests.Add(test);
                return db.SaveChanges() > 0;
            }
        }

        public bool UpdateTCUTest(TCUTestDto dto)
        {
            using (var db = NewContext())
            {
                var test = db.TCUTests.FirstOrDefault(t => t.Id == dto.Id);
                if (test == null) return false;
                // The four named properties are kept, so the test stays on its archive and
                // registration and keeps its creation time; false when no row is written.
                dto.CopyTo(test, "Id", "ArchiveId", "RegistrationId", "Created");
                return db.SaveChanges() > 0;
            }
        }
    }
}
