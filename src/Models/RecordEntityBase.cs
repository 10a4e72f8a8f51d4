using System;

// In the enclosing namespace CALNELIA.Web so that the area models that derive from it (through
// their `using CALNELIA.Database.Entity;`) find it without a using of their own.
namespace CALNELIA.Web
{
    /// <summary>Base of a follow-up record: its identity.</summary>
    public abstract class RecordEntityBase
    {
        public Guid Id { get; set; }
    }
}
