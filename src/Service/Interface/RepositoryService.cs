/*
 * Reads and writes repository records as DTOs. Reads cover a full list sorted by name, a filtered
 * page sorted by code, and lookups by id, by the main-repository id from Materials and by
 * department code; writes cover create and update. Each method opens and disposes its own context.
 * Get, GetRepositoryByDeptCode and GetRepositoryByName throw RepositoryNotFoundException when they
 * find nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public partial interface IRepositoryService
    {
        IList<RepositoryDTO> GetRepositories();
        IList<RepositoryDTO> GetRepositories(string criteria, DateTime from, DateTime to, int offset, int limit, out int count);
        RepositoryDTO Get(Guid id);
        bool Create(RepositoryDTO dto);
        bool Update(RepositoryDTO dto);
        RepositoryDTO GetMainRepo();
        RepositoryDTO GetRepositoryByDeptCode(string deptCode);
    }

    public partial class RepositoryService : ServiceBase, IRepositoryService
    {
        public RepositoryService(Guid userId) : base(userId) { }

        public IList<RepositoryDTO> GetRepositories()
        {
            // ToList runs the query first, so ToDto maps the loaded entities in memory.
            using (var db = NewContext())
                return db.Repositories.OrderBy(r => r.Name).ToList().Select(r => r.ToDto()).ToList();
        }

        /// <summary>One page of the repositories created from..to whose code or name holds criteria.</summary>
        public IList<RepositoryDTO> GetRepositories(string criteria, DateTime from, DateTime to, int offset, int limit, out int count)
        {
            using (var db = NewContext())
            {
                var query = db.Repositories.Where(r => r.Created >= from && r.Created <= to);
                // The Created range includes both ends, and a non-blank criteria matches as a
                // substring of either the code or the name.
                if (!string.IsNullOrWhiteSpace(criteria)) query = query.Where(r => r.Code.Contains(criteria) || r.Name.Contains(criteria));
                return query.OrderBy(r => r.Code).Page(offset, limit, out count).Select(r => r.ToDto()).ToList();
            }
        }

        public RepositoryDTO Get(Guid id)
        {
            // The exception carries the id as text.
            using (var db = NewContext())
                return db.Repositories.Find(id).ToDto() ?? throw new RepositoryNotFoundException(id.ToString());
        }

        public bool Create(RepositoryDTO dto)
        {
            using (var db = NewContext())
            {
                // The caller's Id is ignored and a new one is assigned, but it is not copied back
                // into the DTO. The method returns whether any row was written.
                db.Repositories.Add(new Repository { Id = Guid.NewGuid() }.Fill(dto, "Id"));
                return db.SaveChanges() > 0;
            }
        }

        public bool Update(RepositoryDTO dto)
        {
            using (var db = NewContext())
            {
                var repository = db.Repositories.Find(dto.Id);
                if (repository == null) return false;
                // Id and Created keep their stored values, and Updated is stamped after Fill so
                // the DTO's value never sticks.
                repository.Fill(dto, "Id", "Created").Updated = DateTime.Now;
                db.SaveChanges();
                return true;
            }
        }

        /// <summary>The main repository; throws when there is none or more than one.</summary>
        public RepositoryDTO GetMainRepo()
        {
            // The id is resolved and looked up in the same context.
            using (var db = NewContext())
                return db.Repositories.Find(Materials.MainRepositoryId(db)).ToDto();
        }

        /// <summary>The repository of the department with the code.</summary>
        public RepositoryDTO GetRepositoryByDeptCode(string deptCode)
        {
            using (var db = NewContext())
            {
                var dept = db.Depts.FirstOrDefault(d => d.Code == deptCode);
                // An unknown code gives null; when a department has several repositories, the
                // earliest created one is returned.
                var repository = dept == null ? null : db.Repositories.Where(r => r.DeptId == dept.Id).OrderBy(r => r.Created).FirstOrDefault();
                // A missing department and a missing repository both throw, with the department
                // code.
                return repository.ToDto() ?? throw new RepositoryNotFoundException(deptCode);
            }
        }
    }
}
