/*
 * Drives the Material area through an administrator browser and reads stock back from the JSON
 * lists that the bill pages load. Helpers create fresh data for each test. Unique keeps names
 * apart, MainRepository reuses or creates the main repository, Catalogue makes a category with one
 * goods kind under two producers, and Bill posts a bill and recovers its id from the list page.
 * Stock moves only when Audit is called, so each test compares Stock before and after its audits
 * and looks for the already-audited or short-of-stock text in the returned page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CALNELIA.DTO;
using CALNELIA.Service;
using Newtonsoft.Json.Linq;
using Xunit;
using static CALNELIA.Tests.SiteFixture;

namespace CALNELIA.Tests
{
    /// <summary>
    /// The Material area over HTTP: the catalogue (categories, producers, goods), repositories, stock, and
    /// the bills whose audit moves the stock.
    /// </summary>
    [Collection("site")]
    public class MaterialTests
    {
        /// <summary>
        /// Captures one GUID in group 1; RowId uses it to pull entity ids out of links in the HTML.
        /// </summary>
        private const string G = "([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})";
        /// <summary>
        /// The audit page contains this text when a bill is audited a second time, which the
        /// repeat-audit assertions check.
        /// </summary>
        private const string Audited = "该订单已经审核。";
        private readonly Browser _admin;

        public MaterialTests(SiteFixture site)
        {
            // xUnit creates a class instance per test, so each test signs in anew.
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Appends the first eight hex digits of a new GUID, for example "分类" plus eight
        /// characters, so names stay distinct across tests and runs.
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>The id in the first link to /{action}/{id} in the row that shows text (the first row when text is null).</summary>
        private static string RowId(string page, string text, string action)
        {
            // Splitting on "<tr" and skipping the first piece leaves one string per table row.
            // With null text, the first row holding any /{action}/ link is taken.
            var row = page.Split(new[] { "<tr" }, StringSplitOptions.None).Skip(1).FirstOrDefault(r => text == null ? r.Contains("/" + action + "/") : r.Contains(text));
            Assert.True(row != null, $"no row with {text}");
            // If the row has no matching link, the match fails and an empty string is returned
            // rather than an exception.
            return Regex.Match(row, "/" + action + "/" + G).Groups[1].Value;
        }

        private string MainRepository()
        {
            // Reads repositories through the service layer, not over HTTP, so a main repository
            // made by an earlier test is reused.
            var main = ServiceManagerFactory.CreateRepositoryService().GetRepositories().FirstOrDefault(r => r.IsMain);
            if (main != null) return main.Id.ToString();
            // Only reached when no main repository exists; the code R000 then serves as the filter
            // that finds the new row.
            _admin.Post("Material/Repository/Create", Form("Name", "主仓库", "Code", "R000", "IsMain", "true", "Available", "true"));
            return RowId(_admin.Get("Material/Repository?Crteria=R000"), "主仓库", "Edit");
        }

        private string DeptRepository()
        {
            var name = Unique("科室库");
            _admin.Post("Material/Repository/Create", Form("Name", name, "Code", name, "Available", "true"));
            return RowId(_admin.Get("Material/Repository?Crteria=" + name), name, "Edit");
        }

        /// <summary>A new category with one goods kind from two producers: (category id, goods id of each producer).</summary>
        private (string Category, string[] Goods) Catalogue()
        {
            var category = Unique("分类");
            _admin.Post("Material/Category/Create", Form("Code", category, "Name", category));
            var categoryId = RowId(_admin.Get("Material/Category?Crteria=" + category), category, "Edit");
            var producers = new[] { Unique("厂商"), Unique("厂商") };
            var ids = producers.Select(p =>
            {
                _admin.Post("Material/Producer/Create", Form("Code", p, "Name", p));
                return RowId(_admin.Get("Material/Producer?Crteria=" + p), p, "Edit");
            }).ToList();
            var goods = Unique("物资");
            // The third line carries an empty producer id; the catalogue test expects the list to
            // hold only the two real producers' goods.
            _admin.Post("Material/Goods/Create", Form("CategoryId", categoryId, "Code", goods, "Name", goods, "Unit", "个",
                "Goodses[0].ProducerId", ids[0], "Goodses[1].ProducerId", ids[1], "Goodses[2].ProducerId", Guid.Empty.ToString()));
            var list = JArray.Parse(_admin.Get("Material/Goods/GoodsList?categoryId=" + categoryId));
            // Single throws unless exactly one listed goods has the producer's name. The array
            // therefore lines up with the producers: index 0 for the first producer, 1 for the
            // second.
            return (categoryId, producers.Select(p => (string)list.Single(g => (string)g["ProductorName"] == p)["GoodsId"]).ToArray());
        }

        /// <summary>The stock of the goods in the repository, from the list the bill pages load.</summary>
        private float Stock(string repositoryId, string categoryId, string goodsId) =>
            JArray.Parse(_admin.Get($"Material/Goods/RepositoryGoodsList?repositoryId={repositoryId}&categoryId={categoryId}"))
                .Where(g => (string)g["GoodsId"] == goodsId).Sum(g => (float)g["Quantity"]);

        /// <summary>Creates a bill with a line per (goods, batch, quantity) and returns its id (the newest bill of the list).</summary>
        private string Bill(string controller, string repositoryId, params (string Goods, string Batch, float Quantity)[] lines)
        {
            // PurchasingIn and DeptIn post RepositoryInDetails lines. Every other controller,
            // including DeptOut, Consume and Scrap, posts RepositoryOutDetails lines.
            var prefix = controller.EndsWith("In") ? "RepositoryInDetails" : "RepositoryOutDetails";
            var form = Form("RepositoryId", repositoryId, "Handler", "经手人", "InDate", DateTime.Today.ToString("yyyy-MM-dd"));
            for (var i = 0; i < lines.Length; i++)
            {
                var p = $"{prefix}[{i}].";
                form[p + "GoodsId"] = lines[i].Goods;
                form[p + "Batch"] = lines[i].Batch;
                form[p + "Quantity"] = lines[i].Quantity.ToString();
                form[p + "Price"] = "2.5";
                form[p + "ProducedDate"] = "2024-01-01";
                form[p + "ExpiredDate"] = "2027-01-01";
            }
            _admin.Post($"Material/{controller}/Create", form);
            // The new bill's id comes from the first row with an Audit link on the list page,
            // which relies on the list showing the newest bill first.
            return RowId(_admin.Get($"Material/{controller}"), null, "Audit");
        }

        private string Audit(string controller, string id) =>
            _admin.Post($"Material/{controller}/Audit", Form("Id", id), $"Material/{controller}/Audit/{id}");

        [Fact]
        public void The_catalogue_refuses_duplicates_and_lists_a_goods_per_producer()
        {
            var category = Unique("分类");
            _admin.Post("Material/Category/Create", Form("Code", category, "Name", category));
            // Reusing a category's code under a different name is enough for a refusal.
            Assert.Contains("分类编码,分类编码名字已存在", _admin.Post("Material/Category/Create", Form("Code", category, "Name", Unique("分类"))));
            var producer = Unique("厂商");
            _admin.Post("Material/Producer/Create", Form("Code", producer, "Name", producer));
            // For producers, reusing the name under a new code is enough for a refusal.
            Assert.Contains("生产厂商编码,生产厂商名字已存在", _admin.Post("Material/Producer/Create", Form("Code", Unique("P"), "Name", producer)));

            var (categoryId, goods) = Catalogue();
            Assert.Equal(2, goods.Distinct().Count());
            var goodsName = (string)JArray.Parse(_admin.Get("Material/Goods/GoodsList?categoryId=" + categoryId))[0]["Name"];
            Assert.Contains("物资编码,物资名已存在", _admin.Post("Material/Goods/Create", Form("CategoryId", categoryId, "Code", Unique("G"), "Name", goodsName)));
            // The refused goods must not have added a third entry to the category.
            Assert.Equal(2, JArray.Parse(_admin.Get("Material/Goods/GoodsList?categoryId=" + categoryId)).Count);

            // Editing an unknown repository id must redirect back to the repository list.
            _admin.Get("Material/Repository/Edit/" + Guid.NewGuid());
            Assert.EndsWith("/Material/Repository", _admin.Last.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void Purchasing_in_raises_the_main_stock_once()
        {
            var main = MainRepository();
            var (category, goods) = Catalogue();
            var bill = Bill("PurchasingIn", main, (goods[0], "B1", 10));
            // Creating the bill alone leaves the stock at 0; only the audit adds the 10.
            Assert.Equal(0, Stock(main, category, goods[0]));

            Audit("PurchasingIn", bill);
            Assert.Equal(10, Stock(main, category, goods[0]));
            // A second audit returns the already-audited text and must not add another 10.
            Assert.Contains(Audited, Audit("PurchasingIn", bill));
            Assert.Equal(10, Stock(main, category, goods[0]));
            Assert.Contains("<td>10</td>", _admin.Get($"Material/Inventory?Id={main}&CategoryId={category}"));
        }

        [Fact]
        public void Requisition_moves_stock_to_the_department_and_a_return_moves_it_back()
        {
            var main = MainRepository();
            var dept = DeptRepository();
            var (category, goods) = Catalogue();
            Audit("PurchasingIn", Bill("PurchasingIn", main, (goods[0], "B1", 10)));

            // Auditing a DeptIn of 4 moves stock: the main repository goes from 10 to 6 and the
            // department from 0 to 4.
            Audit("DeptIn", Bill("DeptIn", dept, (goods[0], "B1", 4)));
            Assert.Equal(6, Stock(main, category, goods[0]));
            Assert.Equal(4, Stock(dept, category, goods[0]));

            var back = Bill("DeptOut", dept, (goods[0], "B1", 1));
            Audit("DeptOut", back);
            // A DeptOut of 1 returns stock: the department goes from 4 to 3 and the main
            // repository from 6 to 7. Its repeat audit changes nothing.
            Assert.Equal(7, Stock(main, category, goods[0]));
            Assert.Equal(3, Stock(dept, category, goods[0]));
            Assert.Contains(Audited, Audit("DeptOut", back));
            Assert.Equal(3, Stock(dept, category, goods[0]));
        }

        [Fact]
        public void Out_bills_take_stock_and_a_bill_short_of_stock_moves_nothing()
        {
            var main = MainRepository();
            var dept = DeptRepository();
            var (category, goods) = Catalogue();
            Audit("PurchasingIn", Bill("PurchasingIn", main, (goods[0], "B1", 10), (goods[1], "B2", 10)));
            Audit("DeptIn", Bill("DeptIn", dept, (goods[0], "B1", 6), (goods[1], "B2", 2)));

            Audit("PurchasingOut", Bill("PurchasingOut", main, (goods[0], "B1", 3)));
            Audit("Consume", Bill("Consume", dept, (goods[0], "B1", 2)));
            Audit("Scrap", Bill("Scrap", dept, (goods[0], "B1", 1)));
            // For goods[0], the main repository holds 10 - 6 - 3 = 1 and the department holds 6 -
            // 2 - 1 = 3.
            Assert.Equal(1, Stock(main, category, goods[0]));
            Assert.Equal(3, Stock(dept, category, goods[0]));

            var scrap = Bill("Scrap", dept, (goods[0], "B1", 1), (goods[1], "B2", 5));
            // The second line asks for 5 of goods[1] where the department holds 2, so the whole
            // bill is refused. The first line's 1 is not taken either.
            Assert.Contains("超出库存", Audit("Scrap", scrap));
            Assert.Equal(3, Stock(dept, category, goods[0]));
            Assert.Equal(2, Stock(dept, category, goods[1]));
            // A requisition of 9 exceeds the main repository's 10 - 2 = 8 of goods[1], so the
            // audit is refused and the main repository stays at 8.
            Assert.Contains("超出库存", Audit("DeptIn", Bill("DeptIn", dept, (goods[1], "B2", 9))));
            Assert.Equal(8, Stock(main, category, goods[1]));
        }

        [Fact]
        public void Audited_bills_are_kept_and_others_deleted()
        {
            var main = MainRepository();
            var (category, goods) = Catalogue();
            var audited = Bill("PurchasingIn", main, (goods[0], "B1", 5));
            Audit("PurchasingIn", audited);
            // Deleting an audited bill is refused.
            Assert.Contains("未删除", _admin.Post($"Material/PurchasingIn/Delete/{audited}", Form(), $"Material/PurchasingIn/Edit/{audited}"));
            var open = Bill("PurchasingIn", main, (goods[0], "B1", 5));
            _admin.Post($"Material/PurchasingIn/Delete/{open}", Form(), $"Material/PurchasingIn/Edit/{open}");
            // An unaudited bill is deleted, so its id no longer appears in the list.
            Assert.DoesNotContain(open, _admin.Get("Material/PurchasingIn"));

            var consumed = Bill("Consume", main, (goods[0], "B1", 1));
            Audit("Consume", consumed);
            Assert.Contains("未删除", _admin.Post($"Material/Consume/Delete/{consumed}", Form(), "Material/Consume/Create"));
            Assert.Contains(audited, _admin.Get("Material/PurchasingIn"));
            // The audited consumption bill is kept too, and the stock is 5 - 1 = 4.
            Assert.Equal(4, Stock(main, category, goods[0]));
        }

        [Fact]
        public void A_purchase_plan_is_audited_once()
        {
            var (_, goods) = Catalogue();
            _admin.Post("Material/PurchasePlans/Create", Form("Planner", "计划员", "PlanningDate", DateTime.Today.ToString("yyyy-MM-dd"),
                "Created", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "PurchasePlanDetails[0].GoodsId", goods[0],
                "PurchasePlanDetails[0].Price", "3", "PurchasePlanDetails[0].Quantity", "5", "PurchasePlanDetails[0].NeedDate", "2030-01-01"));
            var plan = RowId(_admin.Get("Material/PurchasePlans"), null, "Audit");
            // The plan line shows price times quantity: 3 × 5 = 15.
            Assert.Contains("<td>15</td>", _admin.Get("Material/PurchasePlans"));

            Audit("PurchasePlans", plan);
            Assert.EndsWith("/Material/PurchasePlans", _admin.Last.RequestMessage.RequestUri.AbsolutePath);
            Audit("PurchasePlans", plan);
            // The first audit redirected to the plan list. The second stays on the audit page, so
            // a plan is audited only once.
            Assert.Contains("/Material/PurchasePlans/Audit/" + plan, _admin.Last.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void Stock_shows_batches_only_under_lot_number_management()
        {
            var main = MainRepository();
            var (category, goods) = Catalogue();
            Audit("PurchasingIn", Bill("PurchasingIn", main, (goods[0], "L1", 5), (goods[0], "L2", 3)));
            var url = $"Material/Inventory?Id={main}&CategoryId={category}&ShowDetail=true";
            var settings = ServiceManagerFactory.CreateSettingService();
            // The two batches of goods[0], 5 and 3, show as a combined 8 while lot number
            // management is off.
            Assert.Contains("<td>8</td>", _admin.Get(url));
            try
            {
                // This setting is shared by the whole site, so the finally block sets it back to
                // false for the other tests.
                settings.UpdateSetting(new SettingDTO { Key = "UseLotnumberManagement", Value = "true" });
                var page = _admin.Get(url);
                Assert.Contains("<td>L1</td>", page);
                Assert.Contains("<td>3</td>", page);
            }
            finally
            {
                settings.UpdateSetting(new SettingDTO { Key = "UseLotnumberManagement", Value = "false" });
            }
        }
    }
}
