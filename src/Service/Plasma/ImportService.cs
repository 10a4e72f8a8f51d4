/*
 * Reads an Excel sheet or a CSV stream into a DataTable of strings, then saves its rows as
 * cold-chain records under the given point name. Both readers take their column names from the
 * first row and build rows through AddRow. Both then hand the table to Save, which finds the
 * columns by their header words and writes every row in a single SaveChanges. The filled table is
 * returned.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CALNELIA.Database.Entity;
using NPOI.SS.UserModel;

namespace CALNELIA.Service.Plasma
{
    public interface IImportService
    {
        DataTable ExcelImport(DataTable dt, IWorkbook workbook, string name);
        DataTable CsvImport(Stream stream, string name);
    }

    /// <summary>
    /// Imports the readings of a cold-chain monitoring point (name) from a table whose first row names the
    /// columns: the one whose name holds 时间 is the reading time, 设定 the set temperature, 温度 the
    /// temperature, 湿度 the humidity, 备注 the remark. Blank rows are skipped; a row whose time can't be read
    /// fails the whole import.
    /// </summary>
    public class ImportService : ServiceBase, IImportService
    {
        public ImportService(Guid userId) : base(userId) { }

        /// <summary>Reads the first sheet into dt and saves its rows.</summary>
        public DataTable ExcelImport(DataTable dt, IWorkbook workbook, string name)
        {
            var sheet = workbook.GetSheetAt(0);
            var header = sheet.GetRow(sheet.FirstRowNum);
            // Header cells pass through Text, so a numeric or date header becomes its invariant
            // text.
            foreach (var cell in header.Cells) dt.Columns.Add(Text(cell));
            for (var r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                var row = sheet.GetRow(r);
                // Cells are read from the header's first column, so a sheet whose header starts at
                // column C (FirstCellNum 2) fills column 0 from cell 2. Absent rows are skipped,
                // and absent cells become "".
                if (row != null) AddRow(dt, Enumerable.Range(0, dt.Columns.Count).Select(i => Text(row.GetCell(header.FirstCellNum + i))).ToArray());
            }
            return Save(dt, name);
        }

        /// <summary>Reads comma-separated UTF-8 lines into a table and saves its rows.</summary>
        public DataTable CsvImport(Stream stream, string name)
        {
            var dt = new DataTable();
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                var header = reader.ReadLine();
                // An empty stream returns an empty table without calling Save, so nothing is
                // written and the time column is never checked.
                if (header == null) return dt;
                foreach (var column in Split(header)) dt.Columns.Add(column);
                string line;
                while ((line = reader.ReadLine()) != null) AddRow(dt, Split(line));
            }
            return Save(dt, name);
        }

        /// <summary>
        /// Splits on every comma, quoted or not, then trims spaces and surrounding double quotes: `
        /// "-5.2" ` becomes -5.2.
        /// </summary>
        private static string[] Split(string line) => line.Split(',').Select(v => v.Trim().Trim('"').Trim()).ToArray();

        private static void AddRow(DataTable dt, string[] values)
        {
            // A row of only "" values is dropped. Values beyond the header's count are cut off,
            // and a shorter row leaves its last columns null.
            if (values.Any(v => v != "")) dt.Rows.Add(values.Take(dt.Columns.Count).Cast<object>().ToArray());
        }

        private static string Text(ICell cell)
        {
            if (cell == null) return "";
            // Date-formatted cells use a fixed pattern that Save's DateTime.Parse reads back.
            // Other numbers use invariant text, so 36.5 never turns into "36,5".
            if (cell.CellType == CellType.Numeric)
                return DateUtil.IsCellDateFormatted(cell)
                    ? cell.DateCellValue.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    : cell.NumericCellValue.ToString(CultureInfo.InvariantCulture);
            return cell.ToString().Trim();
        }

        private DataTable Save(DataTable dt, string name)
        {
            // Gives the ordinal of the first column whose name matches, or -1 when none does.
            Func<Func<string, bool>, int> column = match =>
                dt.Columns.Cast<DataColumn>().Where(c => match(c.ColumnName)).Select(c => c.Ordinal).DefaultIfEmpty(-1).First();
            var time = column(h => h.Contains("时间"));
            if (time < 0) throw new FormatException("缺少时间列");
            var setting = column(h => h.Contains("设定"));
            // A header such as 设定温度 holds both words, so it is excluded here and taken as the set
            // temperature.
            var temperature = column(h => h.Contains("温度") && !h.Contains("设定"));
            var humidity = column(h => h.Contains("湿度"));
            var remark = column(h => h.Contains("备注"));
            // A missing column (-1) or a null cell gives null.
            Func<DataRow, int, string> value = (row, i) => i < 0 || row.IsNull(i) ? null : (string)row[i];
            using (var db = NewContext())
            {
                // DateTime.Parse throws on a blank or unreadable time before SaveChanges is
                // reached, so no record of the import is saved.
                foreach (DataRow row in dt.Rows)
                    db.ColdChainRecords.Add(new ColdChainRecord
                    {
                        Id = Guid.NewGuid(), Name = name, RecordTime = DateTime.Parse(value(row, time), CultureInfo.InvariantCulture),
                        Temperature = value(row, temperature), TemperatureSetting = value(row, setting), Humidity = value(row, humidity),
                        Remark = value(row, remark), Create = DateTime.Now, CreatorId = UserId
                    });
                db.SaveChanges();
            }
            return dt;
        }
    }
}
