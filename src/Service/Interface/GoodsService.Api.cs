/*
 * Gives the goods service a lookup of one goods item with its kind and producer loaded, throwing
 * when the id is unknown.
 */
using System;
using System.Data.Entity;
using System.Linq;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public partial interface IGoodsService
    {
        GoodsDTO Get(Guid id);
    }

    public partial class GoodsService
    {
        /// <summary>The goods with its kind and producer; GoodsNotFoundException when there is none.</summary>
        public GoodsDTO Get(Guid id)
        {
            // ToDto maps a missing row to null, and the ?? then throws GoodsNotFoundException.
            using (var db = NewContext())
                return db.Goods.Include(g => g.GoodsGroup).Include(g => g.Producer).FirstOrDefault(g => g.Id == id).ToDto()
                       ?? throw new GoodsNotFoundException(id.ToString());
        }
    }
}
