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
    public interface IRepositoryOutService
    {
        IList<RepositoryOutDTO> GetRepositoryOuts(RepositoryOutTypeEnum type, string billNum, DateTime from, DateTime to, int offset, int limit, out int total);
        IList<RepositoryOutDTO> GetRepositoryOutsByOutDate(RepositoryOutTypeEnum type, string billNum, string batch, DateTime from, DateTime to, int offset, int limit, out int total);
        RepositoryOutDTO GetRepositoryOut(Guid id);
        bool CreateRepositoryOut(RepositoryOutDTO dto);
        bool UpdateRepositoryOut(RepositoryOutDTO dto);
        bool AuditRepositoryOut(Guid id, string auditor);
        bool DeleteRepositoryOut(Guid id);
    }

    /// <summary>Out-bills: consumption (Other), department returns, purchasing out and scrap. Auditing one
    /// takes its lines from the stock of its repository; a department return gives them back to the main
    /// repository.</summary>
    public class RepositoryOutService : ServiceBase, IRepositoryOutService
    {
        /// <summary>What editing a bill leaves as it was.</summary>
        private static readonly string[] Fixed = { "Id", "BillNum", "Type", "Created", "Creator", "Audited", "Auditor", "Amount" };

        public RepositoryOutService(Guid userId) : base(userId) { }

        /// <summary>One page of the bills of the type created from..to whose number holds billNum, newest first.</summary>
        public IList<RepositoryOutDTO> GetRepositoryOuts(RepositoryOutTypeEnum type, string billNum, DateTime from, DateTime to, int offset, int limit, out int total) =>
            List(db => db.RepositoryOuts.Where(r => r.Type == type && r.Created >= from && r.Created <= to), billNum, offset, limit, out total);

        /// <summary>One page of the bills of the type that went out from..to, whose number holds billNum and
        /// that have a line whose batch holds batch, newest first.</summary>
        public IList<RepositoryOutDTO> GetRepositoryOutsByOutDate(RepositoryOutTypeEnum type, string billNum, string batch, DateTime from, DateTime to, int offset, int limit, out int total) =>
            List(db =>
            {
                var bills = db.RepositoryOuts.Where(r => r.Type == type && r.OutDate >= from && r.OutDate <= to);
                return string.IsNullOrWhiteSpace(batch) ? bills : bills.Where(r => r.RepositoryOutDetails.Any(d => d.Batch.Contains(batch)));
            }, billNum, offset, limit, out total);

        private IList<RepositoryOutDTO> List(Func<PowerContext, IQueryable<RepositoryOut>> bills, string billNum, int offset, int limit, out int total)
        {
            using (var db = NewContext())
            {
                var query = bills(db).Include(r => r.Repository);
                if (!string.IsNullOrWhiteSpace(billNum)) query = query.Where(r => r.BillNum.Contains(billNum));
                return query.OrderByDescending(r => r.Created).Page(offset, limit, out total)
                    .Select(r => new RepositoryOutDTO { Repository = r.Repository.ToDto() }.Fill(r)).ToList();
            }
        }

        public RepositoryOutDTO GetRepositoryOut(Guid id)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryOuts.Include(r => r.Repository).FirstOrDefault(r => r.Id == id) ?? throw new NotFoundException(id.ToString());
                var dto = new RepositoryOutDTO { Repository = bill.Repository.ToDto() }.Fill(bill);
                dto.RepositoryOutDetails = bill.RepositoryOutDetails.OrderBy(d => d.Updated).Select(d => d.ToDto<RepositoryOutDetailDTO>()).ToList();
                return dto;
            }
        }

        /// <summary>False when the bill's repository does not exist.</summary>
        public bool CreateRepositoryOut(RepositoryOutDTO dto)
        {
            using (var db = NewContext())
            {
                if (db.Repositories.Find(dto.RepositoryId) == null) return false;
                var bill = db.RepositoryOuts.Add(new RepositoryOut { Id = Guid.NewGuid(), Amount = dto.RepositoryOutDetails.Amount() }.Fill(dto, "Id", "Audited", "Auditor", "Amount"));
                AddLines(db, bill, dto);
                db.SaveChanges();
                dto.Id = bill.Id;
                return true;
            }
        }

        /// <summary>Replaces the header and the lines of a bill not audited yet; false for an audited one.</summary>
        public bool UpdateRepositoryOut(RepositoryOutDTO dto)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryOuts.Include(r => r.RepositoryOutDetails).FirstOrDefault(r => r.Id == dto.Id);
                if (bill == null || bill.Audited) return false;
                bill.Fill(dto, Fixed).Amount = dto.RepositoryOutDetails.Amount();
                db.RepositoryOutDetails.RemoveRange(bill.RepositoryOutDetails.ToList());
                AddLines(db, bill, dto);
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Moves the stock and marks the bill audited, all or nothing. Throws
        /// RepositoryOutAuditedException for a bill audited before and InvenstoryShortageException when the
        /// repository lacks what the bill takes.</summary>
        public bool AuditRepositoryOut(Guid id, string auditor)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryOuts.Include(r => r.RepositoryOutDetails).FirstOrDefault(r => r.Id == id);
                if (bill == null) return false;
                if (bill.Audited) throw new RepositoryOutAuditedException(bill.BillNum);
                var target = bill.Type == RepositoryOutTypeEnum.Department ? Materials.MainRepositoryId(db) : (Guid?)null;
                foreach (var line in bill.RepositoryOutDetails)
                {
                    Materials.Move(db, bill.RepositoryId, line, -line.Quantity);
                    if (target.HasValue) Materials.Move(db, target.Value, line, line.Quantity);
                }
                bill.Audited = true;
                bill.Auditor = auditor;
                bill.AuditingDate = DateTime.Now;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>Deletes a bill not audited yet; false for an audited one.</summary>
        public bool DeleteRepositoryOut(Guid id)
        {
            using (var db = NewContext())
            {
                var bill = db.RepositoryOuts.Include(r => r.RepositoryOutDetails).FirstOrDefault(r => r.Id == id);
                if (bill == null || bill.Audited) return false;
                db.RepositoryOutDetails.RemoveRange(bill.RepositoryOutDetails.ToList());
                db.RepositoryOuts.Remove(bill);
                db.SaveChanges();
                return true;
            }
        }

        private static void AddLines(PowerContext db, RepositoryOut bill, RepositoryOutDTO dto)
        {
            foreach (var line in dto.RepositoryOutDetails)
                db.RepositoryOutDetails.Add(new RepositoryOutDetail { Id = Guid.NewGuid(), RepositoryOutId = bill.Id }.Fill(line, "Id", "RepositoryOutId"));
        }
    }
}
