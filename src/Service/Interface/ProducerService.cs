/*
 * Reads, pages, creates and updates producers. The paged list filters on the creation time and on
 * an optional text match, orders by Code and pages through Page, which also returns the total
 * count. Create and Update first run CheckUnique, which rejects a code or name held by any other
 * producer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public interface IProducerService
    {
        IList<ProducerDTO> GetProducers();
        IList<ProducerDTO> GetProducers(string criteria, DateTime from, DateTime to, int offset, int limit, out int count);
        ProducerDTO Get(Guid id);
        void Create(ProducerDTO dto);
        bool Update(ProducerDTO dto);
    }

    public class ProducerService : ServiceBase, IProducerService
    {
        public ProducerService(Guid userId) : base(userId) { }

        public IList<ProducerDTO> GetProducers()
        {
            using (var db = NewContext())
                return db.Producers.OrderBy(p => p.Name).ToList().Select(p => p.ToDto()).ToList();
        }

        /// <summary>One page of the producers created from..to whose code or name holds criteria.</summary>
        public IList<ProducerDTO> GetProducers(string criteria, DateTime from, DateTime to, int offset, int limit, out int count)
        {
            using (var db = NewContext())
            {
                // Both ends of the date range are inclusive.
                var query = db.Producers.Where(p => p.Created >= from && p.Created <= to);
                // A blank or whitespace criteria adds no text filter.
                if (!string.IsNullOrWhiteSpace(criteria)) query = query.Where(p => p.Code.Contains(criteria) || p.Name.Contains(criteria));
                // offset is a page index, so offset 1 with limit 20 skips 20 rows. A limit of zero
                // or less means 20, and count holds all matching rows.
                return query.OrderBy(p => p.Code).Page(offset, limit, out count).Select(p => p.ToDto()).ToList();
            }
        }

        public ProducerDTO Get(Guid id)
        {
            // Find returns null for an unknown id, ToDto keeps that null, and the ?? then throws.
            using (var db = NewContext())
                return db.Producers.Find(id).ToDto() ?? throw new ProducerNotFoundException(id.ToString());
        }

        /// <summary>Throws ProducerFoundException when another producer has the code or the name.</summary>
        public void Create(ProducerDTO dto)
        {
            using (var db = NewContext())
            {
                CheckUnique(db, dto);
                // Fill copies the DTO's same-named properties but leaves out Id, so the new Guid
                // stays.
                db.Producers.Add(new Producer { Id = Guid.NewGuid() }.Fill(dto, "Id"));
                db.SaveChanges();
            }
        }

        public bool Update(ProducerDTO dto)
        {
            using (var db = NewContext())
            {
                // Existence is checked before uniqueness, so an unknown id returns false rather
                // than throwing.
                var producer = db.Producers.Find(dto.Id);
                if (producer == null) return false;
                CheckUnique(db, dto);
                // Id and Created are left out of the copy. Updated is set after Fill, so any
                // Updated value copied from the DTO is overwritten.
                producer.Fill(dto, "Id", "Created").Updated = DateTime.Now;
                db.SaveChanges();
                return true;
            }
        }

        private static void CheckUnique(Database.PowerContext db, ProducerDTO dto)
        {
            // Leaving out the row with the DTO's own Id lets an update keep its code and name. A
            // clash on either field alone throws.
            if (db.Producers.Any(p => p.Id != dto.Id && (p.Code == dto.Code || p.Name == dto.Name)))
                throw new ProducerFoundException(dto.Code + " " + dto.Name);
        }
    }
}
