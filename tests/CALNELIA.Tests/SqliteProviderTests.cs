/*
 * Exercises an Entity Framework 6 provider for SQLite end to end. A small model of departments,
 * people, items and tags is written to a fresh database file and read back through LINQ queries,
 * raw SQL and database lifecycle calls. Seeded inserts a fixed data set with one context and
 * returns a new one, so tests read from the file and not from tracked objects. Most expected
 * values follow from that seed, and several checks expect names to be compared and sorted without
 * regard to case. xUnit makes one instance per test, so each test gets its own folder, which
 * Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CALNELIA.Stubs.SqliteEF6;
using Xunit;

namespace CALNELIA.Tests
{
    public enum SqliteTestStatus { Draft, Active, Closed }

    public class SqliteTestDept
    {
        public int Id { get; set; }
        [Required, MaxLength(50)] public string Name { get; set; }
        public virtual ICollection<SqliteTestPerson> People { get; set; } = new List<SqliteTestPerson>();
    }

    /// <summary>
    /// The table name People is the one the raw SQL in WritesRawSqlAndRefusals queries.
    /// </summary>
    [Table("People")]
    public class SqliteTestPerson
    {
        public Guid Id { get; set; }
        [Required, MaxLength(100), Index] public string Name { get; set; }
        public int? Age { get; set; }
        public decimal Salary { get; set; }
        public DateTime Born { get; set; }
        public DateTime? Left { get; set; }
        public bool Active { get; set; }
        public SqliteTestStatus Status { get; set; }
        public int DeptId { get; set; }
        public virtual SqliteTestDept Dept { get; set; }
        public byte[] Photo { get; set; }
    }

    public class SqliteTestItem
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public Guid? OwnerId { get; set; }
        public virtual SqliteTestPerson Owner { get; set; }
    }

    public class SqliteTestTag
    {
        /// <summary>
        /// The Guid key is marked as generated by the database, so the tests expect the provider to
        /// fill in distinct, non-empty ids on insert.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)] public Guid Id { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// EF6 takes this context's provider settings from SqliteDbConfiguration.
    /// </summary>
    [DbConfigurationType(typeof(SqliteDbConfiguration))]
    public class SqliteTestContext : DbContext
    {
        /// <summary>
        /// Each context opens its own SQLiteConnection to the file and, because of true, disposes
        /// it together with the context.
        /// </summary>
        public SqliteTestContext(string path) : base(new SQLiteConnection("Data Source=" + path), true) { }
        public DbSet<SqliteTestDept> Depts { get; set; }
        public DbSet<SqliteTestPerson> People { get; set; }
        public DbSet<SqliteTestItem> Items { get; set; }
        public DbSet<SqliteTestTag> Tags { get; set; }
    }

    public class SqliteProviderTests : IDisposable
    {
        static readonly Guid AliceId = Guid.Parse("11111111-2222-3333-4444-555555555555");
        /// <summary>
        /// Milliseconds are included so the round trips check that stored dates keep sub-second
        /// precision.
        /// </summary>
        static readonly DateTime AliceBorn = new DateTime(1990, 5, 17, 8, 30, 15, 250);
        /// <summary>
        /// A new folder for each instance; no database file exists inside it until a context first
        /// writes.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "calnelia-sqlite-" + Guid.NewGuid().ToString("N"));
        string DbPath => Path.Combine(_dir, "test.db");

        /// <summary>
        /// Deleting the folder removes every database the test made. An IOException, such as a file
        /// still held open, is ignored so cleanup never fails a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(_dir, true); } catch (IOException) { } }

        SqliteTestContext Ctx() => new SqliteTestContext(DbPath);

        SqliteTestContext Seeded()
        {
            using (var c = Ctx())
            {
                var it = new SqliteTestDept { Name = "IT" };
                var hr = new SqliteTestDept { Name = "HR" };
                // Added in this order, IT, HR and Empty get ids 1, 2 and 3, which
                // KeysAndValuesRoundTrip asserts.
                c.Depts.AddRange(new[] { it, hr, new SqliteTestDept { Name = "Empty" } });
                // Alice is 30, earns 1234.56, was born in 1990 and is active in IT. bob has no
                // age, earns 99.99, was born in 1985 and is in IT with a photo. Carol_% is 45,
                // earns 5000, was born in 2000, is active in HR and left on 2020-02-29.
                c.People.Add(new SqliteTestPerson { Id = AliceId, Name = "Alice", Age = 30, Salary = 1234.56m, Born = AliceBorn, Active = true, Status = SqliteTestStatus.Active, Dept = it });
                c.People.Add(new SqliteTestPerson { Id = Guid.NewGuid(), Name = "bob", Salary = 99.99m, Born = new DateTime(1985, 12, 1), Status = SqliteTestStatus.Draft, Dept = it, Photo = new byte[] { 1, 2, 3 } });
                c.People.Add(new SqliteTestPerson { Id = Guid.NewGuid(), Name = "Carol_%", Age = 45, Salary = 5000m, Born = new DateTime(2000, 1, 1, 23, 59, 59), Left = new DateTime(2020, 2, 29), Active = true, Status = SqliteTestStatus.Closed, Dept = hr });
                c.SaveChanges();
                // Items are added only after the people are saved, so pen's OwnerId names a stored
                // person; cup has no owner.
                c.Items.Add(new SqliteTestItem { Title = "pen", OwnerId = AliceId });
                c.Items.Add(new SqliteTestItem { Title = "cup" });
                c.SaveChanges();
            }
            // A fresh context, so the test's queries read from the file.
            return Ctx();
        }

        [Fact]
        public void KeysAndValuesRoundTrip()
        {
            using (var c = Seeded())
            {
                var a = c.People.Single(p => p.Id == AliceId);
                Assert.Equal(1234.56m, a.Salary);
                Assert.Equal(AliceBorn, a.Born);
                Assert.Equal(SqliteTestStatus.Active, a.Status);
                Assert.True(a.Active);
                Assert.Null(a.Left);
                Assert.Equal(new byte[] { 1, 2, 3 }, c.People.Single(p => p.Name == "bob").Photo);
                var items = c.Items.OrderBy(i => i.Id).ToList();
                // Long identity keys come out consecutive, for example 1 and 2 for pen and cup.
                Assert.True(items[0].Id > 0 && items[1].Id == items[0].Id + 1);
                Assert.Equal(new[] { 1, 2, 3 }, c.Depts.OrderBy(d => d.Id).Select(d => d.Id).ToArray());
                // The test gives tags no Id; the provider must generate them on SaveChanges.
                c.Tags.Add(new SqliteTestTag { Label = "a" });
                c.Tags.Add(new SqliteTestTag { Label = "b" });
                c.SaveChanges();
                var tags = c.Tags.ToList();
                Assert.NotEqual(Guid.Empty, tags[0].Id);
                Assert.NotEqual(tags[0].Id, tags[1].Id);
                Assert.Equal("b", c.Tags.Find(tags[1].Id).Label);
            }
        }

        public class PersonModel { public string Name { get; set; } public decimal Salary { get; set; } public string Kind { get; set; } }

        [Fact]
        public void FiltersProjectionsAndParameters()
        {
            using (var c = Seeded())
            {
                // Captured locals become query parameters. Age > 18 matches Alice and Carol, since
                // bob's null age fails. Salary > 100 excludes bob's 99.99, born after 1989
                // excludes bob, and Active matches Alice and Carol.
                int minAge = 18; var status = SqliteTestStatus.Closed; decimal salary = 100m; var born = new DateTime(1989, 1, 1);
                Assert.Equal(2, c.People.Count(p => p.Age > minAge));
                Assert.Single(c.People.Where(p => p.Age == null));
                Assert.Single(c.People.Where(p => p.Status == status));
                Assert.Equal(2, c.People.Count(p => p.Salary > salary));
                Assert.Equal(2, c.People.Count(p => p.Born > born));
                Assert.Equal(2, c.People.Count(p => p.Active));
                // Equality ignores case here: "ALICE" finds Alice.
                Assert.Single(c.People.Where(p => p.Name == "ALICE"));
                var anon = c.People.Where(p => p.Id == AliceId).Select(p => new { p.Name, Dept = p.Dept.Name, Older = p.Age + 1 }).Single();
                Assert.Equal("IT", anon.Dept);
                Assert.Equal(31, anon.Older);
                // Ordering also ignores case, giving Alice, bob, Carol_% and so young (30), ?
                // (null) and old (45). An ordinal sort would put bob last.
                var models = c.People.OrderBy(p => p.Name)
                    .Select(p => new PersonModel { Name = p.Name, Salary = p.Salary, Kind = p.Age > 40 ? "old" : p.Age == null ? "?" : "young" }).ToList();
                Assert.Equal(new[] { "young", "?", "old" }, models.Select(m => m.Kind));
                var ids = new List<Guid> { AliceId, Guid.NewGuid() };
                // Contains over a local list is translated to SQL; of the two ids, only AliceId
                // exists.
                Assert.Single(c.People.Where(p => ids.Contains(p.Id)));
                var names = new[] { "Alice", "bob" };
                Assert.Equal(2, c.People.Count(p => names.Contains(p.Name)));
                // Alice gives 1234.56 / 2 = 617.28 > 600 and an even 30. Carol's 45 is odd, and
                // bob's 49.995 is below 600, so one row matches.
                Assert.Equal(1, c.People.Count(p => p.Salary / 2 > 600 && p.Age % 2 == 0));
                // Converting the int age to text in SQL gives "30".
                Assert.Equal("30", c.People.Where(p => p.Id == AliceId).Select(p => p.Age.ToString()).Single());
            }
        }

        [Fact]
        public void StringAndDateFunctions()
        {
            using (var c = Seeded())
            {
                var part = "aro";
                Assert.Single(c.People.Where(p => p.Name.Contains(part)));
                // Wildcard characters in the search text are matched literally: "_%" finds only
                // Carol_%, and "x%" finds nothing.
                Assert.Single(c.People.Where(p => p.Name.Contains("_%")));
                Assert.Empty(c.People.Where(p => p.Name.Contains("x%")));
                Assert.Single(c.People.Where(p => p.Name.StartsWith("b") && p.Name.EndsWith("ob")));
                // The substring runs in SQL, which stops at the end of the string. Taking three
                // characters from index 2 of "bob" does not throw as string.Substring would, and
                // bob still ends with the result.
                Assert.Single(c.People.Where(p => p.Name.EndsWith(p.Name.Substring(2, 3))).Where(p => p.Name == "bob"));
                Assert.Single(c.People.Where(p => p.Name.ToLower() == "alice" && p.Name.ToUpper() == "ALICE"));
                Assert.Single(c.People.Where(p => (" " + p.Name + " ").Trim() == "bob"));
                // Only bob has three characters, Substring(1, 2) of Alice is "li", and IndexOf is
                // zero-based, so "c" in Alice is at 3.
                Assert.Single(c.People.Where(p => p.Name.Length == 3));
                Assert.Single(c.People.Where(p => p.Name.Substring(1, 2) == "li"));
                Assert.Single(c.People.Where(p => p.Name.IndexOf("c") == 3));
                Assert.Single(c.People.Where(p => p.Name.Replace("A", "E") == "Elice"));
                Assert.Equal("Alice-IT", c.People.Where(p => p.Id == AliceId).Select(p => p.Name + "-" + p.Dept.Name).Single());
                Assert.Single(c.People.Where(p => p.Born.Year == 1990 && p.Born.Month == 5 && p.Born.Day == 17 && p.Born.Hour == 8 && p.Born.Minute == 30 && p.Born.Second == 15));
                var day = new DateTime(2000, 1, 1);
                // TruncateTime drops Carol's 23:59:59, so her date equals 2000-01-01. Adding a day
                // gives 2000-01-02 23:59:59, which is past noon, and no one else was born that
                // late.
                Assert.Single(c.People.Where(p => DbFunctions.TruncateTime(p.Born) == day));
                Assert.Single(c.People.Where(p => DbFunctions.AddDays(p.Born, 1) > new DateTime(2000, 1, 2, 12, 0, 0)));
                // From 2020-02-22 to the leap day 2020-02-29 is 7 days.
                Assert.Equal(7, c.People.Where(p => p.Left != null).Select(p => DbFunctions.DiffDays(new DateTime(2020, 2, 22), p.Left)).Single());
                // && binds tighter than ||. No Left date is in the future, so only bob, born
                // before now, matches.
                Assert.Single(c.People.Where(p => p.Left > DateTime.Now || p.Born < DateTime.Now && p.Name == "bob"));
            }
        }

        [Fact]
        public void SortingPagingAndAggregates()
        {
            using (var c = Seeded())
            {
                // By salary descending: Carol_% 5000, Alice 1234.56, bob 99.99.
                Assert.Equal(new[] { "Carol_%", "Alice", "bob" }, c.People.OrderByDescending(p => p.Salary).Select(p => p.Name).ToArray());
                Assert.Equal(new[] { "Alice" }, c.People.OrderByDescending(p => p.Salary).Skip(1).Take(1).Select(p => p.Name).ToArray());
                // HR sorts before IT, then names descend within IT as bob, Alice, ignoring case.
                // Skipping Carol_% leaves bob and Alice.
                Assert.Equal(new[] { "bob", "Alice" }, c.People.OrderBy(p => p.Dept.Name).ThenByDescending(p => p.Name).Skip(1).Take(2).Select(p => p.Name).ToArray());
                // By birth the order is bob 1985, Alice 1990, Carol 2000, so skipping one gives
                // Alice.
                Assert.Equal("Alice", c.People.OrderBy(p => p.Born).Skip(1).First().Name);
                Assert.Null(c.People.FirstOrDefault(p => p.Name == "nobody"));
                // Two people are active, so Single throws.
                Assert.Throws<InvalidOperationException>(() => c.People.Single(p => p.Active));
                Assert.True(c.People.Any(p => p.Salary > 4000));
                Assert.False(c.People.Any(p => p.Salary > 40000));
                Assert.True(c.People.All(p => p.Salary > 1));
                Assert.Equal(3, c.People.Count());
                // 1234.56 + 99.99 + 5000 = 6334.55.
                Assert.Equal(6334.55m, c.People.Sum(p => p.Salary));
                Assert.Equal(5000m, c.People.Max(p => p.Salary));
                // Min and Average skip bob's null age: the minimum is 30 and the average is (30 +
                // 45) / 2 = 37.5.
                Assert.Equal(30, c.People.Min(p => p.Age));
                Assert.Equal(37.5, c.People.Average(p => p.Age));
                Assert.Equal(new DateTime(2000, 1, 1, 23, 59, 59), c.People.Max(p => p.Born));
                // Only IT and HR have people.
                Assert.Equal(2, c.People.Select(p => p.DeptId).Distinct().Count());
            }
        }

        [Fact]
        public void GroupingJoinsAndNavigation()
        {
            using (var c = Seeded())
            {
                // Groups by department name, ordered HR then IT. IT holds Alice and bob: 2 people,
                // 1234.56 + 99.99 = 1334.55, and oldest 30, because bob's age is null.
                var groups = c.People.GroupBy(p => p.Dept.Name).Select(g => new { g.Key, N = g.Count(), Total = g.Sum(p => p.Salary), Oldest = g.Max(p => p.Age) }).OrderBy(g => g.Key).ToList();
                Assert.Equal("HR", groups[0].Key);
                Assert.Equal(2, groups[1].N);
                Assert.Equal(1334.55m, groups[1].Total);
                Assert.Equal(30, groups[1].Oldest);
                Assert.Equal(2, c.People.GroupBy(p => p.DeptId).ToList().Count);
                Assert.Equal(2, (from p in c.People join d in c.Depts on p.DeptId equals d.Id where d.Name == "IT" select new { p.Name, D = d.Name }).Count());
                // The left join gives two rows for IT, one for HR and one for Empty with a null
                // person, four in all.
                var left = (from d in c.Depts join p in c.People on d.Id equals p.DeptId into ps from p in ps.DefaultIfEmpty() select new { d.Name, Person = p == null ? null : p.Name }).ToList();
                Assert.Equal(4, left.Count);
                Assert.Contains(left, x => x.Name == "Empty" && x.Person == null);
                // The cross join pairs three departments with three people.
                Assert.Equal(9, (from d in c.Depts from p in c.People select new { d.Id, p.Name }).Count());
                Assert.Equal(new[] { "HR", "IT" }, c.Depts.Where(d => d.People.Any()).Select(d => d.Name).OrderBy(n => n).ToArray());
                // The cast to decimal? lets Empty's sum be null, which ?? turns into 0. The rows
                // are sorted Empty, HR, IT.
                var sums = c.Depts.Select(d => new { d.Name, N = d.People.Count(), S = d.People.Sum(p => (decimal?)p.Salary) ?? 0 }).OrderBy(d => d.Name).ToList();
                Assert.Equal(0, sums[0].N);
                Assert.Equal(1334.55m, sums[2].S);
                // Include loads Dept on the first person by name, Alice, who is in IT.
                Assert.Equal("IT", c.People.Include(p => p.Dept).OrderBy(p => p.Name).First().Dept.Name);
                var depts = c.Depts.Include(d => d.People).OrderBy(d => d.Name).ToList();
                // Empty, HR and IT hold 0, 1 and 2 people.
                Assert.Equal(new[] { 0, 1, 2 }, depts.Select(d => d.People.Count));
                // Include follows two steps. cup comes first by title and has no owner; pen's
                // owner Alice is in IT.
                var items = c.Items.Include(i => i.Owner.Dept).OrderBy(i => i.Title).ToList();
                Assert.Null(items[0].Owner);
                Assert.Equal("IT", items[1].Owner.Dept.Name);
                Assert.Equal(2, c.Depts.Where(d => d.Name == "IT").SelectMany(d => d.People).Count());
            }
        }

        [Fact]
        public void SetOperations()
        {
            using (var c = Seeded())
            {
                var rich = c.People.Where(p => p.Salary > 100).Select(p => p.Name);
                var active = c.People.Where(p => p.Active).Select(p => p.Name);
                // Both queries return Alice and Carol_%, so union and intersect keep two, concat
                // keeps all four, and except is empty.
                Assert.Equal(2, rich.Union(active).Count());
                Assert.Equal(4, rich.Concat(active).Count());
                Assert.Equal(2, rich.Intersect(active).Count());
                Assert.Empty(rich.Except(active));
                // Names from both tables are joined, then sorted ignoring case, so bob lands
                // between Alice and Carol_%.
                Assert.Equal(new[] { "Alice", "bob", "Carol_%", "Empty", "HR", "IT" },
                    c.People.Select(p => p.Name).Concat(c.Depts.Select(d => d.Name)).OrderBy(n => n).ToArray());
            }
        }

        public class RawRow { public Guid Id { get; set; } public DateTime Born { get; set; } public decimal Salary { get; set; } public SqliteTestStatus Status { get; set; } }

        [Fact]
        public void WritesRawSqlAndRefusals()
        {
            var id = Guid.NewGuid();
            using (var c = Seeded())
            {
                // AddOrUpdate matches on the key: it inserts Dan, and after SaveChanges the second
                // call updates the same row to Dan2.
                c.People.AddOrUpdate(new SqliteTestPerson { Id = id, Name = "Dan", Salary = 1, Born = DateTime.Today, DeptId = 1 });
                c.SaveChanges();
                c.People.AddOrUpdate(new SqliteTestPerson { Id = id, Name = "Dan2", Salary = 2, Born = DateTime.Today, DeptId = 1 });
                // Matched by Name: HR already exists and stays one row, while Ops is added, giving
                // four departments.
                c.Depts.AddOrUpdate(d => d.Name, new SqliteTestDept { Name = "HR" }, new SqliteTestDept { Name = "Ops" });
                c.SaveChanges();
            }
            // A new context checks the writes, then edits bob and deletes Dan and the cup item in
            // one SaveChanges.
            using (var c = Ctx())
            {
                Assert.Equal(4, c.Depts.Count());
                Assert.Equal("Dan2", c.People.Find(id).Name);
                var bob = c.People.Single(p => p.Name == "bob");
                bob.Salary = 10.10m;
                bob.Left = new DateTime(2024, 3, 4, 5, 6, 7);
                c.People.Remove(c.People.Find(id));
                c.Items.Remove(c.Items.Single(i => i.Title == "cup"));
                c.SaveChanges();
            }
            using (var c = Ctx())
            {
                var bob = c.People.Single(p => p.Name == "bob");
                Assert.Equal(10.10m, bob.Salary);
                Assert.Equal(new DateTime(2024, 3, 4, 5, 6, 7), bob.Left);
                Assert.Equal(3, c.People.Count());
                Assert.Single(c.Items);
                // Raw SQL maps columns by name onto RawRow; the Guid, the date with milliseconds,
                // the decimal and the enum must read back as written.
                var raw = c.Database.SqlQuery<RawRow>("SELECT Id, Born, Salary, Status FROM People WHERE Id = @p0", AliceId).Single();
                Assert.Equal(AliceId, raw.Id);
                Assert.Equal(AliceBorn, raw.Born);
                Assert.Equal(1234.56m, raw.Salary);
                Assert.Equal(SqliteTestStatus.Active, raw.Status);
                // The DateTime parameter must equal the stored Born exactly, milliseconds
                // included, for one row to be updated.
                Assert.Equal(1, c.Database.ExecuteSqlCommand("UPDATE People SET Age = @p0 WHERE Born = @p1", 31, AliceBorn));
                Assert.Equal(31, c.People.Single(p => p.Id == AliceId).Age);
                Assert.Equal(3, c.Database.SqlQuery<int>("SELECT count(*) FROM People").Single());
                Assert.Equal("Alice", c.People.SqlQuery("SELECT * FROM People WHERE Id = @p0", AliceId).Single().Name);
                // A projection that picks each department's second person is expected to be
                // refused with an error mentioning APPLY.
                var ex = Assert.ThrowsAny<Exception>(() => c.Depts.Select(d => new { d.Name, Second = d.People.OrderBy(p => p.Name).Skip(1).FirstOrDefault() }).ToList());
                Assert.Contains("APPLY", ex.ToString());
            }
        }

        [Fact]
        public void DatabaseLifecycle()
        {
            using (var c = Ctx())
            {
                // The folder holds no database yet. The first CreateIfNotExists creates it and
                // returns true; the second returns false.
                Assert.False(c.Database.Exists());
                Assert.True(c.Database.CreateIfNotExists());
                Assert.True(c.Database.Exists());
                Assert.False(c.Database.CreateIfNotExists());
                // Passing true makes CompatibleWithModel throw if no model metadata is found.
                Assert.True(c.Database.CompatibleWithModel(true));
                // Delete removes the database file itself.
                c.Database.Delete();
                Assert.False(File.Exists(DbPath));
            }
            // The path names a subfolder that doesn't exist yet and uses backslashes. The test
            // expects the first save to create sub/x.db under the folder.
            using (var c = new SqliteTestContext(_dir + @"\sub\x.db"))
            {
                c.Depts.Add(new SqliteTestDept { Name = "A" });
                c.SaveChanges();
            }
            Assert.True(File.Exists(Path.Combine(_dir, "sub", "x.db")));
        }
    }
}
