/*
 * Enters cold-chain readings by hand, from CSV and from an xlsx workbook built in memory with
 * NPOI, then reads them back. Each test confines its reads and writes to its own random day,
 * through the list and chart pages filtered by monitoring point and that one-day window. The
 * failure test checks that a wrong file type or a bad row leaves the day empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using NPOI.XSSF.UserModel;
using Xunit;

namespace CALNELIA.Tests
{
    /// <summary>Cold-chain readings (ColdChain area) over HTTP: entry, CSV and Excel import, the chart data.</summary>
    [Collection("site")]
    public class ColdChainTests
    {
        /// <summary>
        /// The two monitoring point names are sent as the name field and as the Crteria filter.
        /// </summary>
        private const string PointA = "其他冷库温度监控", PointB = "QF205AE-TWD-203冷库温度监控";
        private readonly Browser _admin;
        // each test reads and writes its readings on a day of its own
        private readonly DateTime _day = new DateTime(2000, 1, 1).AddDays(new Random(Guid.NewGuid().GetHashCode()).Next(7000));

        public ColdChainTests(SiteFixture site)
        {
            _admin = site.Open(SiteFixture.Admin, SiteFixture.AdminPassword);
        }

        /// <summary>
        /// Limits the page to the point and to the window from _day up to the next day.
        /// </summary>
        private string Day(string page, string point) =>
            _admin.Get($"ColdChain/ColdChainRecord/{page}?Crteria={Uri.EscapeDataString(point)}&From={_day:yyyy-MM-dd}&To={_day.AddDays(1):yyyy-MM-dd}");

        /// <summary>
        /// Sends a multipart post with the point in "name" and the file under "file" with its file
        /// name.
        /// </summary>
        private string Upload(string action, string point, string fileName, byte[] bytes) =>
            _admin.Post("ColdChain/ColdChainRecord/" + action, new MultipartFormDataContent
            {
                { new StringContent(point), "name" },
                { new ByteArrayContent(bytes), "file", fileName }
            });

        /// <summary>
        /// Replaces every DAY placeholder with the test's day before encoding the text as UTF-8.
        /// </summary>
        private string Csv(string point, string text, string fileName = "r.csv") =>
            Upload("CsvBatchImport", point, fileName, Encoding.UTF8.GetBytes(text.Replace("DAY", _day.ToString("yyyy-MM-dd"))));

        [Fact]
        public void A_reading_entered_by_hand_is_listed()
        {
            var page = _admin.Post("ColdChain/ColdChainRecord/Save", new Dictionary<string, string>
            {
                ["Name"] = PointA, ["RecordTime"] = _day.ToString("yyyy-MM-dd 07:30:00"), ["Temperature"] = "-21.5", ["TemperatureSetting"] = "-20"
            });
            Assert.Contains("新建成功", page);
            var list = Day("Index", PointA);
            // Only this test's day is counted, so the single hand-entered reading gives 1.
            Assert.Contains("共 1 条", list);
            Assert.Contains("-21.5", list);
        }

        [Fact]
        public void Readings_imported_from_csv_and_xlsx_are_listed_and_charted()
        {
            // The blank line between the two rows is not counted: the list for PointB shows 2
            // rows.
            Assert.Contains("导入成功", Csv(PointB, "记录时间,温度(℃),湿度(%RH)\nDAY 08:00:00,-18.5,45\n\nDAY 09:00:00,-19,46\n"));

            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("温度");
            var header = sheet.CreateRow(0);
            header.CreateCell(0).SetCellValue("时间");
            header.CreateCell(1).SetCellValue("温度");
            header.CreateCell(2).SetCellValue("设定温度");
            // The date format makes the time cell hold a date value rather than text. The setting
            // cell below is a string instead.
            var dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
            var row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue(_day.AddHours(10));
            row.GetCell(0).CellStyle = dateStyle;
            row.CreateCell(1).SetCellValue(-20.5);
            row.CreateCell(2).SetCellValue("-20");
            var file = new MemoryStream();
            workbook.Write(file);
            Assert.Contains("导入成功", Upload("ExcelBatchImport", PointA, "r.xlsx", file.ToArray()));

            var listB = Day("Index", PointB);
            Assert.Contains("共 2 条", listB);
            Assert.Contains("-18.5", listB);
            // The workbook row lands on PointA, the point sent with the upload.
            Assert.Contains("共 1 条", Day("Index", PointA));

            var chartA = Day("ChartShow", PointA);
            Assert.Contains("设定温度(℃)", chartA);
            // _day plus 10 hours is charted as 10:00:00 on that day.
            Assert.Contains(_day.ToString("yyyy-MM-dd") + " 10:00:00", chartA);
            Assert.Contains("-20.5", chartA);
            // The humidity column of the CSV gives PointB's chart a humidity series.
            Assert.Contains("湿度(%RH)", Day("ChartShow", PointB));
        }

        [Fact]
        public void A_file_of_a_wrong_format_is_refused_and_a_bad_row_saves_nothing()
        {
            var text = Encoding.UTF8.GetBytes("时间,温度\n");
            // Each importer checks the file extension first.
            Assert.Contains("只能上传xls或xlsx格式的文件", Upload("ExcelBatchImport", PointA, "r.txt", text));
            Assert.Contains("只能上传CSV格式的文件", Upload("CsvBatchImport", PointA, "r.txt", text));
            // A header without the time column is refused.
            Assert.Contains("导入失败缺少时间列", Csv(PointA, "日期,温度\nDAY,-20\n"));
            // The second row's time can't be read, so the import fails.
            Assert.Contains("导入失败", Csv(PointA, "时间,温度\nDAY 08:00:00,-20\n昨天,-19\n"));
            // Zero rows remain: neither the good first row nor the refused files left any reading
            // on the day.
            Assert.Contains("共 0 条", Day("Index", PointA));
        }
    }
}
