/*
 * Looks up a repository by exact name and returns it as a DTO, throwing
 * RepositoryNotFoundException with the name when none matches.
 */
using System.Linq;
using CALNELIA.DTO.Plasma.Materials;
using CALNELIA.Utility.Exception;

namespace CALNELIA.Service.Interface
{
    public partial interface IRepositoryService
    {
        RepositoryDTO GetRepositoryByName(string name);
    }

    public partial class RepositoryService
    {
        /// <summary>RepositoryNotFoundException when there is no repository of the name.</summary>
        public RepositoryDTO GetRepositoryByName(string name)
        {
            // No order is given, so when names are duplicated, whichever row comes first is
            // returned.
            using (var db = NewContext())
                return db.Repositories.FirstOrDefault(r => r.Name == name).ToDto() ?? throw new RepositoryNotFoundException(name);
        }
    }
}
