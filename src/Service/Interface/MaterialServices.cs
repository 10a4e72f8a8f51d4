using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.DTO.Plasma;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.DTO.Plasma.Vaccine;

namespace CALNELIA.Service.Interface
{
    public interface ICategoryService { IList<CategoryDTO> GetCategories(); }
    public interface IProducerService { IList<ProducerDTO> GetProducers(); }
    public interface IVaccineService { IList<VaccineDTO> GetAllVaccines(); }
    public interface IRepositoryService { IList<RepositoryDTO> GetRepositories(); }
    public interface IRepositoryInService { IList<RepositoryInDTO> GetRepositoryInByRepositoryName(string repositoryName); }
    public interface IStationInfoService { IList<StationInfoDTO> GetStationInfo(); }

    public interface IInventoryService
    {
        IList<InventoryDetailDTO> GetInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName);
        IList<InventoryDetailDTO> GetFormerInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName);
        IList<InventoryDetailDTO> GetInventoryDetailByRepositoryName(string repositoryName);
    }

    public class CategoryService : ServiceBase, ICategoryService
    {
        public CategoryService(Guid userId) : base(userId) { }

        public IList<CategoryDTO> GetCategories()
        {
            using (var db = NewContext())
                return db.Categories.OrderBy(c => c.Name).Select(c => new CategoryDTO { Id = c.Id, Name = c.Name }).ToList();
        }
    }

    public class ProducerService : ServiceBase, IProducerService
    {
        public ProducerService(Guid userId) : base(userId) { }

        public IList<ProducerDTO> GetProducers()
        {
            using (var db = NewContext())
                return db.Producers.OrderBy(p => p.Name).Select(p => new ProducerDTO { Id = p.Id, Name = p.Name }).ToList();
        }
    }

    public class VaccineService : ServiceBase, IVaccineService
    {
        public VaccineService(Guid userId) : base(userId) { }

        public IList<VaccineDTO> GetAllVaccines()
        {
            using (var db = NewContext())
                return db.Vaccines.OrderBy(v => v.Name).Select(v => new VaccineDTO { Id = v.Id, Name = v.Name }).ToList();
        }
    }

    public class RepositoryService : ServiceBase, IRepositoryService
    {
        public RepositoryService(Guid userId) : base(userId) { }

        public IList<RepositoryDTO> GetRepositories()
        {
            using (var db = NewContext())
                return db.Repositories.OrderBy(r => r.Name)
                    .Select(r => new RepositoryDTO { Id = r.Id, Name = r.Name, IsMain = r.IsMain, DeptId = r.DeptId }).ToList();
        }
    }

    public class RepositoryInService : ServiceBase, IRepositoryInService
    {
        public RepositoryInService(Guid userId) : base(userId) { }

        /// <summary>The in-bills of the named repository, newest first.</summary>
        public IList<RepositoryInDTO> GetRepositoryInByRepositoryName(string repositoryName)
        {
            using (var db = NewContext())
                return db.RepositoryIns.Where(r => r.Repository.Name == repositoryName).OrderByDescending(r => r.Created)
                    .Select(r => new RepositoryInDTO { Id = r.Id, BillNum = r.BillNum, RepositoryId = r.RepositoryId, Created = r.Created })
                    .ToList();
        }
    }

    public class StationInfoService : ServiceBase, IStationInfoService
    {
        public StationInfoService(Guid userId) : base(userId) { }

        public IList<StationInfoDTO> GetStationInfo()
        {
            using (var db = NewContext())
                return db.StationInfos.Select(s => new StationInfoDTO { Id = s.Id, StationName = s.StationName }).ToList();
        }
    }

    public class InventoryService : ServiceBase, IInventoryService
    {
        public InventoryService(Guid userId) : base(userId) { }

        /// <summary>Batches of the goods still in stock in the repository, oldest first (first in, first out).</summary>
        public IList<InventoryDetailDTO> GetInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName) =>
            Query(d => d.Goods.Name == goodsName && d.Repository.Name == repositoryName && d.Quantity > 0);

        /// <summary>Every batch of the goods the repository ever held, used up or not.</summary>
        public IList<InventoryDetailDTO> GetFormerInventoryDetailByGoodsAndRepositoryName(string goodsName, string repositoryName) =>
            Query(d => d.Goods.Name == goodsName && d.Repository.Name == repositoryName);

        /// <summary>Batches in stock in the repository.</summary>
        public IList<InventoryDetailDTO> GetInventoryDetailByRepositoryName(string repositoryName) =>
            Query(d => d.Repository.Name == repositoryName && d.Quantity > 0);

        private IList<InventoryDetailDTO> Query(System.Linq.Expressions.Expression<Func<InventoryDetail, bool>> filter)
        {
            using (var db = NewContext())
            {
                return db.InventoryDetails.Include(d => d.Goods.Category).Include(d => d.Goods.Producer)
                    .Where(filter).OrderBy(d => d.Created).ToList()
                    .Select(d => new InventoryDetailDTO
                    {
                        Id = d.Id, Batch = d.Batch, Quantity = d.Quantity,
                        Goods = new GoodsDTO
                        {
                            Id = d.Goods.Id, Name = d.Goods.Name,
                            GoodsGroup = new CategoryDTO { Id = d.Goods.Category.Id, Name = d.Goods.Category.Name },
                            Producer = new ProducerDTO { Id = d.Goods.Producer.Id, Name = d.Goods.Producer.Name }
                        }
                    }).ToList();
            }
        }
    }
}
