/*
 * Adds an archive Guid to IdsModel so Edit can accept it.
 */
using CALNELIA.Web.Areas.Regist.Models;
using System;

namespace CALNELIA.Web.Areas.Payment.Models
{
    public class IntegralIdsNumModel : IdsModel
    {
        public Guid ArchiveId { get; set; }
    }
}
