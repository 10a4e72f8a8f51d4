using System;

namespace CALNELIA.Web.Models
{
    /// <summary>Base of the area models: identity and creation/update times.</summary>
    public abstract class ModelBase
    {
        public Guid Id { get; set; }
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    /// <summary>A model that also records who created and last updated it.</summary>
    public abstract class ModelFullBase : ModelBase
    {
        public Guid CreatorId { get; set; }
        public string Creator { get; set; }
        public Guid? UpdatorId { get; set; }
        public string Updator { get; set; }
    }
}
