using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.Database;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Enum;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public interface IRepositoryInService
    {
        IList<RepositoryInDTO> GetRepositoryInByRepositoryName(string repositoryName);
        IList<RepositoryInDTO> GetRepositoryIns(RepositoryInTypeEnum type, string billNum, DateTime from, DateTime to, int offset, int limit, out int total);
        RepositoryInDTO GetRepositoryIn(Guid id);
        bool CreateRepositoryIn(RepositoryInDTO dto);
        bool UpdateRepositoryIn(RepositoryInDTO dto);
        bool AuditRepositoryIn(Guid id, string auditor);
        bool DeleteRepositoryIn(Guid id);
    }

    /// <summary>In-bills: purchasing in and department requisitions (KSLY). Auditing one adds its lines to
    /// the stock of its repository; a requisition takes them from the main repository.</summary>
    public class RepositoryInService : ServiceBase, IRepositoryInService
    {
        /// <summary>What editing a bill leaves as it was.</summary>
        private static readonly string[] Fixed = { "Id", "BillNum", "Type", "Created", "Creator", "Audited", "Auditor", "Amount" };

        public RepositoryInService(Guid userId) : base(userId) { }

        /// <summary>The in-bills of the named repository, newest first.</summary>
        public IList<RepositoryInDTO> GetRepositoryInByRepositoryName(string repositoryName)
        {
            using (var db = NewContext())
                return db.RepositoryIns.Where(r => r.Repository.Name == repositoryName).OrderByDescending(r => r.Created).ToList()
                    .Select(r => new RepositoryInDTO().Fill(r)).ToList();
        }

        /// <summary>One page of the bills of the type created from..to whose number holds billNum, newest first.</summary>
        public IList<RepositoryInDTO> GetRepositoryIns(RepositoryInTypeEnum type, string billNum, DateTime from, DateTime to, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var query = db.RepositoryIns.Include(r => r.Repository).Where(r => r.Type == type && r.Created >= from && r.Created <= to);
                if (!string.IsNullOrWhiteSpace(billNum)) query = query.Where(r => r.BillNum.Contains(billNum));
                return query.OrderByDescending(r => r.Created).Page(offset, limit, out total)
                    .Select(r => new RepositoryInDTO { Repository = r.Repository.ToDto() }.Fill(r)).ToList();
            }
        }

        public RepositoryInDTO GetRepositoryIn(Guid id)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryIns.Include(r => r.Repository).FirstOrDefault(r => r.Id == id) ?? throw new NotFoundException(id.ToString());
                var dto = new RepositoryInDTO { Repository = bill.Repository.ToDto() }.Fill(bill);
                dto.RepositoryInDetails = bill.RepositoryInDetails.OrderBy(d => d.Updated).Select(d => d.ToDto<RepositoryInDetailDTO>()).ToList();
                return dto;
            }
        }

        /// <summary>False when the bill's repository does not exist.</summary>
        public bool CreateRepositoryIn(RepositoryInDTO dto)
        {
            using (var db = NewContext())
            {
                if (db.Repositories.Find(dto.RepositoryId) == null) return false;
                var bill = db.RepositoryIns.Add(new RepositoryIn { Id = Guid.NewGuid(), Amount = dto.RepositoryInDetails.Amount() }.Fill(dto, "Id", "Audited", "Auditor", "Amount"));
                AddLines(db, bill, dto);
                db.SaveChanges();
                dto.Id = bill.Id;
                return true;
            }
        }

        /// <summary>Replaces the header and the lines of a bill not audited yet; false for an audited one.</summary>
        public bool UpdateRepositoryIn(RepositoryInDTO dto)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryIns.Include(r => r.RepositoryInDetails).FirstOrDefault(r => r.Id == dto.Id);
                if (bill == null || bill.Audited) return false;
                bill.Fill(dto, Fixed).Amount = dto.RepositoryInDetails.Amount();
                db.RepositoryInDetails.RemoveRange(bill.RepositoryInDetails.ToList());
                AddLines(db, bill, dto);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Moves the stock and marks the bill audited, all or nothing. Throws
        /// RepositoryInAuditedException for a bill audited before and InvenstoryShortageException when the
        /// main repository lacks what a requisition takes.</summary>
        public bool AuditRepositoryIn(Guid id, string auditor)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryIns.Include(r => r.RepositoryInDetails).FirstOrDefault(r => r.Id == id);
                if (bill == null) return false;
                if (bill.Audited) throw new RepositoryInAuditedException(bill.BillNum);
                var source = bill.Type == RepositoryInTypeEnum.KSLY ? Materials.MainRepositoryId(db) : (Guid?)null;
                foreach (var line in bill.RepositoryInDetails)
                {
                    if (source.HasValue) Materials.Move(db, source.Value, line, -line.Quantity);
                    Materials.Move(db, bill.RepositoryId, line, line.Quantity);
                }
                bill.Audited = true;
                bill.Auditor = auditor;
                bill.AuditingDate = DateTime.Now;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Deletes a bill not audited yet; false for an audited one.</summary>
        public bool DeleteRepositoryIn(Guid id)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryIns.Include(r => r.RepositoryInDetails).FirstOrDefault(r => r.Id == id);
                if (bill == null || bill.Audited) return false;
                db.RepositoryInDetails.RemoveRange(bill.RepositoryInDetails.ToList());
                db.RepositoryIns.Remove(bill);
                db.SaveChanges();
                return true;
            }
        }

        private static void AddLines(PowerContext db, RepositoryIn bill, RepositoryInDTO dto)
        {
            foreach (var line in dto.RepositoryInDetails)
                db.RepositoryInDetails.Add(new RepositoryInDetail { Id = Guid.NewGuid(), RepositoryInId = bill.Id }.Fill(line, "Id", "RepositoryInId"));
        }
    }
}
