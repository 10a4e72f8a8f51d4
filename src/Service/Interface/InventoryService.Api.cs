/*
 * The members of the inventory service that serve the microplate clients. They go through the
 * name-based lookups and Query in the other part of the class, so the rows come back ordered by
 * creation time, oldest first.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using CALNELIA.DTO.Microplate;
using CALNELIA.DTO.Plasma.Materials;

namespace CALNELIA.Service.Interface
{
    public partial interface IInventoryService
    {
        /// <summary>
        /// Blank material names are dropped and repeated names are merged, so a goods kind named by
        /// several test items returns its batches only once.
        /// </summary>
        IList<InventoryDTO> GetInventoryDetailForMicroplate(string repositoryName, MicroplateBatchDTO materials);
        IList<GoodsGroupDTO> GetGoodsGroupsForMicroplate();
        IList<InventoryDTO> GetInventoryForMicroplate(string repositoryName);
        IList<InventoryDTO> GetInventoriesByBatchIdList(IList<string> batchIds);
    }

    /// <summary>The stock the lab (microplate) clients draw their test materials from.</summary>
    public partial class InventoryService
    {
        /// <summary>Batches in stock in the repository of the goods that the test items' materials name.</summary>
        public IList<InventoryDTO> GetInventoryDetailForMicroplate(string repositoryName, MicroplateBatchDTO materials) =>
            new[] { materials.HBMaterialName, materials.ALTMaterialName, materials.HBsAgMaterialName, materials.HCVAbMaterialName, materials.TPMaterialName,
                    materials.PROMaterialName, materials.HIVAbMaterialName, materials.SyhiliscMaterialName }
                .Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().SelectMany(n => GetInventoryDetailByGoodsAndRepositoryName(n, repositoryName)).ToList();

        /// <summary>The kinds of goods.</summary>
        public IList<GoodsGroupDTO> GetGoodsGroupsForMicroplate()
        {
            // Category is included so each kind's DTO carries it. The kinds are ordered by code.
            using (var db = NewContext())
                return db.GoodsGroups.Include(g => g.Category).OrderBy(g => g.Code).ToList().Select(g => g.ToDto()).ToList();
        }

        /// <summary>
        /// Only batches whose quantity is above zero are returned.
        /// </summary>
        public IList<InventoryDTO> GetInventoryForMicroplate(string repositoryName) => GetInventoryDetailByRepositoryName(repositoryName);

        /// <summary>The batches (inventory rows) of the ids.</summary>
        public IList<InventoryDTO> GetInventoriesByBatchIdList(IList<string> batchIds)
        {
            // A null list gives no ids. A string that is not a Guid becomes Guid.Empty instead of
            // throwing.
            var ids = (batchIds ?? new List<string>()).Select(i => Guid.TryParse(i, out var id) ? id : Guid.Empty).ToList();
            return Query(d => ids.Contains(d.Id));
        }
    }
}
