/*
 * The Entity Framework 6 context over one database is declared across partial files by area. This
 * one holds the constructor, the core sets and the model configuration, while
 * PowerContext.History.cs overrides SaveChanges to write History rows. The DbConfigurationType
 * attribute points EF at SqliteDbConfiguration. The connection comes from the PowerContext entry
 * of the config file. EF runs OnModelCreating once, when the context type is first used, and
 * reuses the built model afterwards.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using CALNELIA.Database.Entity;

namespace CALNELIA.Database
{
    [DbConfigurationType(typeof(CALNELIA.Stubs.SqliteEF6.SqliteDbConfiguration))]
    public partial class PowerContext : DbContext
    {
        /// <summary>
        /// The name= form forces a lookup in the connectionStrings section; if no entry named
        /// PowerContext exists, EF throws rather than building a database by convention.
        /// </summary>
        public PowerContext() : base("name=PowerContext")
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<Power> Powers { get; set; }
        public DbSet<Menu> Menus { get; set; }
        public DbSet<Dept> Depts { get; set; }
        public DbSet<Title> Titles { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<Configuration> Configurations { get; set; }
        public DbSet<SysOptionLog> SysOptionLogs { get; set; }
        public DbSet<PhysicalExamLimit> PhysicalExamLimits { get; set; }
        public DbSet<Residence> Residences { get; set; }
        public DbSet<Registration> Registrations { get; set; }
        public DbSet<FingerIgnore> FingerIgnores { get; set; }
        public DbSet<StationInfo> StationInfos { get; set; }
        public DbSet<Vaccine> Vaccines { get; set; }
        public DbSet<Category> Categories { get; set; }
        public DbSet<Producer> Producers { get; set; }
        public DbSet<Goods> Goods { get; set; }
        public DbSet<Repository> Repositories { get; set; }
        public DbSet<InventoryDetail> InventoryDetails { get; set; }
        public DbSet<RepositoryIn> RepositoryIns { get; set; }
        public DbSet<Archive> Archives { get; set; }
        public DbSet<PersonalInfo> PersonalInfos { get; set; }
        public DbSet<FingerPrint> FingerPrints { get; set; }
        public DbSet<RecentPhoto> RecentPhotos { get; set; }
        public DbSet<FaceDiscernRecord> FaceDiscernRecords { get; set; }
        public DbSet<Report> Reports { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Guid keys are set in code (Guid.NewGuid()), never by the database.
            modelBuilder.Properties<Guid>().Where(p => p.Name == "Id")
                .Configure(c => c.HasDatabaseGeneratedOption(DatabaseGeneratedOption.None));

            // The join tables and their key columns are named here instead of taking EF's default
            // names built from both types; neither entity of a pair holds a foreign key property.
            modelBuilder.Entity<User>().HasMany(u => u.Roles).WithMany(r => r.Users)
                .Map(m => m.ToTable("UserRoles").MapLeftKey("UserId").MapRightKey("RoleId"));
            modelBuilder.Entity<User>().HasMany(u => u.Depts).WithMany(d => d.Users)
                .Map(m => m.ToTable("UserDepts").MapLeftKey("UserId").MapRightKey("DeptId"));
            modelBuilder.Entity<Role>().HasMany(r => r.Powers).WithMany(p => p.Roles)
                .Map(m => m.ToTable("RolePowers").MapLeftKey("RoleId").MapRightKey("PowerId"));
            // A self-reference with no inverse collection: a null ParentId is a root menu, and
            // since the link is optional, EF does not cascade a parent's delete to its children by
            // convention.
            modelBuilder.Entity<Menu>().HasOptional(m => m.Parent).WithMany().HasForeignKey(m => m.ParentId);
            modelBuilder.Entity<Menu>().HasOptional(m => m.Power).WithMany().HasForeignKey(m => m.PowerId);
            modelBuilder.Entity<Dept>().HasOptional(d => d.Parent).WithMany().HasForeignKey(d => d.ParentId);
            modelBuilder.Entity<User>().HasOptional(u => u.Title).WithMany().HasForeignKey(u => u.TitleId);
            base.OnModelCreating(modelBuilder);
        }
    }
}
