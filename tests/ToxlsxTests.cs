using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

namespace tests
{
    public class ToxlsxTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, removed
        /// in Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "toxlsx-" + Guid.NewGuid().ToString("N"));

        public ToxlsxTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        static List<string> Run(params string[] args) => Run(null, args);

        /// <summary>Runs toxlsx's Main as the accounting product runs it, calling atEachBox while each message box is open, and returns the boxes shown.</summary>
        static List<string> Run(Action atEachBox, params string[] args)
        {
            // Main is non-public, so it is reached through reflection on the loaded toxlsx
            // assembly.
            MethodInfo main = Assembly.Load("toxlsx").GetType("toxlsx.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return Dialogs.Shown(() =>
            {
                try { main.Invoke(null, new object[] { args }); }
                // Mono's shell execute cannot open the output file; everything before it has run.
                catch (TargetInvocationException e) when (e.InnerException is System.ComponentModel.Win32Exception) { }
            }, atEachBox);
        }

        static void Save(HSSFWorkbook wb, string path)
        {
            using (FileStream fs = File.Create(path)) wb.Write(fs);
        }

        [Fact]
        public void SmallSheetBecomesRightToLeftXlsxAndInputIsDeleted()
        {
            // The folder name holds ".csv": only a path ending in .csv is a CSV.
            string folder = Directory.CreateDirectory(Path.Combine(dir, "in.csv")).FullName;
            string xls = Path.Combine(folder, "report.xls");
            HSSFWorkbook wb = new HSSFWorkbook();
            ISheet sheet = wb.CreateSheet("گزارش");
            IRow row = sheet.CreateRow(0);
            // Arabic kaf and yeh here must come out in their Persian forms.
            row.CreateCell(0).SetCellValue("كتاب علي");
            ICell date = row.CreateCell(1);
            date.SetCellValue(new DateTime(2024, 3, 20));
            date.CellStyle = wb.CreateCellStyle();
            date.CellStyle.DataFormat = wb.CreateDataFormat().GetFormat("yyyy-mm-dd");
            row.CreateCell(2).SetCellValue(1234.56);
            row.CreateCell(3).SetCellValue(true);
            ICell formula = row.CreateCell(5);
            formula.SetCellFormula("C1*2");
            // The formula's value is evaluated before saving; the converter should read 1234.56 *
            // 2 = 2469.12.
            new HSSFFormulaEvaluator(wb).EvaluateFormulaCell(formula);
            sheet.CreateRow(2).CreateCell(4).SetCellValue(7);
            Save(wb, xls);

            // The first argument and the path are both required; without either, Main prints "Not
            // found".
            List<string> shown = Run("AlribexSs156", xls);

            string xlsx = Path.Combine(folder, "report.xlsx");
            // One box names the new xlsx, and the xls is gone afterwards.
            Assert.Equal(new[] { "فایل برای آپلود در سامانه ایجاد شد" + Environment.NewLine + xlsx }, shown);
            Assert.False(File.Exists(xls));
            using (FileStream fs = File.OpenRead(xlsx))
            {
                XSSFWorkbook result = new XSSFWorkbook(fs);
                XSSFSheet copy = (XSSFSheet)result.GetSheet("گزارش");
                Assert.True(copy.IsRightToLeft);
                IRow first = copy.GetRow(0);
                Assert.Equal("کتاب علی", first.GetCell(0).StringCellValue);
                Assert.Equal(new DateTime(2024, 3, 20), first.GetCell(1).DateCellValue);
                Assert.Equal(1234.56, first.GetCell(2).NumericCellValue);
                // 1234.56 keeps its value; only its display format is "#,##0".
                Assert.Equal("#,##0", first.GetCell(2).CellStyle.GetDataFormatString());
                Assert.True(first.GetCell(3).BooleanCellValue);
                Assert.Equal(2469.12, first.GetCell(5).NumericCellValue);
                Assert.Equal(7, copy.GetRow(2).GetCell(4).NumericCellValue);
                Assert.Equal("#,##0", copy.GetRow(2).GetCell(4).CellStyle.GetDataFormatString());
                // One number style for the workbook, not one per numeric cell.
                Assert.Equal(2, result.NumCellStyles);
            }
        }

        [Fact]
        public void LargeSheetsBecomeOneCsvAndASmallSheetBetweenThemStillGoesToXlsx()
        {
            string xls = Path.Combine(dir, "big.xls");
            HSSFWorkbook wb = new HSSFWorkbook();
            ISheet big = wb.CreateSheet("big");
            IRow row = big.CreateRow(0);
            row.CreateCell(0).SetCellValue("يك, \"دو\"");
            row.CreateCell(1).SetCellValue("line1\nline2");
            row.CreateCell(2).SetCellValue(12345678901234d);
            row.CreateCell(3).SetCellValue(0.25);
            ICell date = row.CreateCell(4);
            date.SetCellValue(new DateTime(2023, 1, 5));
            date.CellStyle = wb.CreateCellStyle();
            date.CellStyle.DataFormat = wb.CreateDataFormat().GetFormat("m/d/yy");
            ICell formula = row.CreateCell(5);
            formula.SetCellFormula("C1*2");
            new HSSFFormulaEvaluator(wb).EvaluateFormulaCell(formula);
            // A row whose first cells are empty keeps its columns.
            big.CreateRow(1).CreateCell(2).SetCellValue("x");
            // Row index 1001 makes "big" and "big2" large, while "small" keeps a single row.
            big.CreateRow(1001).CreateCell(0).SetCellValue(1);
            wb.CreateSheet("small").CreateRow(0).CreateCell(0).SetCellValue("ك");
            wb.CreateSheet("big2").CreateRow(1001).CreateCell(0).SetCellValue(2);
            Save(wb, xls);

            // The input stays until the whole workbook is converted.
            List<bool> inputWhileShown = new List<bool>();
            List<string> shown = Run(() => inputWhileShown.Add(File.Exists(xls)), "AlribexSs156", xls);

            string csv = Path.Combine(dir, "big.csv"), xlsx = Path.Combine(dir, "big.xlsx");
            // Boxes follow sheet order. Both large sheets append to the same big.csv, so its path
            // is reported twice.
            Assert.Equal(new[] { csv, xlsx, csv }.Select(path => "فایل برای آپلود در سامانه ایجاد شد" + Environment.NewLine + path), shown);
            Assert.Equal(new[] { true, true, true }, inputWhileShown);
            Assert.False(File.Exists(xls));
            string[] lines = File.ReadAllLines(csv, System.Text.Encoding.UTF8);
            // There are four lines: rows 0, 1 and 1001 of big, then row 1001 of big2. Rows that
            // were never created are not written.
            Assert.Equal(4, lines.Length);
            // A field with a comma or quote is quoted, with its quotes doubled. The line break
            // becomes a space, and 12345678901234 has no exponent. The date is written as
            // yyyy/MM/dd. The formula gives 12345678901234 * 2 = 24691357802468.
            Assert.Equal("\"یک, \"\"دو\"\"\",line1 line2,12345678901234,0.25,2023/01/05,24691357802468", lines[0]);
            Assert.Equal(",,x", lines[1]);
            Assert.Equal("1", lines[2]);
            Assert.Equal("2", lines[3]);
            using (FileStream fs = File.OpenRead(xlsx))
                Assert.Equal("ک", new XSSFWorkbook(fs).GetSheet("small").GetRow(0).GetCell(0).StringCellValue);
        }

        [Fact]
        public void CsvIsRewrittenInPlaceWithPersianLetters()
        {
            string csv = Path.Combine(dir, "list.csv");
            File.WriteAllText(csv, "علي,1\nكاف,2\n", System.Text.Encoding.UTF8);

            // CSV input opens no box and is rewritten through a .tmp file that is removed
            // afterwards.
            Assert.Empty(Run("AlribexSs156", csv));

            Assert.Equal(new[] { "علی,1", "کاف,2" }, File.ReadAllLines(csv));
            Assert.False(File.Exists(csv + ".tmp"));
        }

        [Fact]
        public void MissingArgumentsOrFileAreReported()
        {
            // Console.Out is process-wide, so it is restored in finally even when Run throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Run();
                Run("AlribexSs156");
                Run("AlribexSs156", Path.Combine(dir, "none.xls"));
            }
            finally { Console.SetOut(console); }

            Assert.Equal("Not found\nNot found\n❌ File not found: " + Path.Combine(dir, "none.xls") + "\n", output.ToString().Replace("\r\n", "\n"));
        }
    }
}
