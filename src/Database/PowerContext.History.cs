using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;
using CALNELIA.Database.Entity;
using CALNELIA.Database.Entity.ArchiveMigration;
using Newtonsoft.Json;

namespace CALNELIA.Database
{
    public partial class PowerContext
    {
        public DbSet<History> Histories { get; set; }
        public DbSet<MigrateArchive> MigrateArchives { get; set; }

        /// <summary>The user the changes are made for: the operator of their histories.</summary>
        public Guid OperatorId { get; set; }

        /// <summary>The rows whose changes are kept, under the table names the history pages look them up by.</summary>
        private static readonly Dictionary<Type, string> HistoryTables = new Dictionary<Type, string>
        {
            [typeof(Archive)] = "Archive", [typeof(MigrateArchive)] = "MigrateArchives", [typeof(Registration)] = "Registration",
            [typeof(PhysicalExamRecord)] = "PhysicalExam", [typeof(MedicalRecord)] = "MedicalRecord", [typeof(XRayRecord)] = "XRayRecord",
            [typeof(BloodSample)] = "BloodSample", [typeof(BloodTestResult)] = "BloodTestResult", [typeof(Plasma)] = "Plasma",
            [typeof(Payment)] = "Payment",
        };

        /// <summary>Saves the changes with a history entry for each added, changed or deleted row of those tables.</summary>
        public override int SaveChanges()
        {
            var changed = ChangeTracker.Entries().Where(e => e.State == EntityState.Added || e.State == EntityState.Modified || e.State == EntityState.Deleted)
                .Where(e => HistoryTables.ContainsKey(ObjectContext.GetObjectType(e.Entity.GetType()))).ToList();
            foreach (var e in changed)
                Histories.Add(new History
                {
                    Id = Guid.NewGuid(), TableName = HistoryTables[ObjectContext.GetObjectType(e.Entity.GetType())],
                    TargetId = e.Property("Id").CurrentValue.ToString(), OperatorName = OperatorId.ToString(), Created = DateTime.Now,
                    DataBefore = e.State == EntityState.Added ? null : Json(e.OriginalValues),
                    DataAfter = e.State == EntityState.Deleted ? null : Json(e.CurrentValues)
                });
            return base.SaveChanges();
        }

        private static string Json(DbPropertyValues values) =>
            JsonConvert.SerializeObject(values.PropertyNames.ToDictionary(n => n, n => values[n]));
    }
}
