using NPOI.SS.UserModel;

namespace toxlsx
{
    internal class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                System.Console.WriteLine("Not found");
            }
            else
            {
                string Action = args[0];
                if (Action.Equals("AlribexSs156"))
                {
                    if (args.Length < 2)
                    {
                        System.Console.WriteLine("Not found");
                        return;
                    }

                    string inputPath = args[1];

                    if (!System.IO.File.Exists(inputPath))
                    {
                        System.Console.WriteLine("❌ File not found: " + inputPath);
                        return;
                    }

                    // Only a path ending in .csv is rewritten in place as text.
                    if (inputPath.EndsWith(".csv"))
                    {
                        // Output goes to a side file first so the input is never half-overwritten;
                        // the swap happens only after both streams close.
                        string tempPath = inputPath + ".tmp";
                        try
                        {
                            using (System.IO.StreamReader sr = new System.IO.StreamReader(inputPath, System.Text.Encoding.UTF8))
                            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(tempPath, false, System.Text.Encoding.UTF8))
                            {
                                string lineText;
                                while (!sr.EndOfStream)
                                {
                                    // ReadLine drops the line ending and WriteLine adds the
                                    // platform one, so line endings in the result are always CRLF.
                                    lineText = sr.ReadLine() ?? "";

                                    // Replace Arabic Yah/Kaf with Persian
                                    string normalized = lineText
                                        .Replace('ي', 'ی')
                                        .Replace('ك', 'ک');

                                    sw.WriteLine(normalized);
                                }
                            }

                            // Replace original file
                            System.IO.File.Delete(inputPath);
                            System.IO.File.Move(tempPath, inputPath);
                        }
                        catch (System.Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show("❌ Error: " + ex.Message);
                        }
                        return;
                    }

                    // Only the last sheet's outcome counts: a CSV-bound sheet sets this path to the
                    // .csv and a copied sheet sets it back to the .xlsx, so the file opened at the
                    // end is the one from the final sheet processed.
                    string outputPath = System.IO.Path.ChangeExtension(inputPath, ".xlsx");
                    // Large sheets after the first one add their rows to the same CSV.
                    bool csvStarted = false;
                    // The input is deleted once the read stream is closed, if a sheet went to the .xlsx.
                    bool xlsxWritten = false;
                    using (System.IO.FileStream fs = new System.IO.FileStream(inputPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        NPOI.HSSF.UserModel.HSSFWorkbook oldWb = new NPOI.HSSF.UserModel.HSSFWorkbook(fs);
                        NPOI.XSSF.UserModel.XSSFWorkbook newWb = new NPOI.XSSF.UserModel.XSSFWorkbook();
                        // One style serves every plain numeric cell of the workbook. The format shows
                        // whole thousands-grouped numbers, so 1234.56 displays as 1,235 while the
                        // stored value keeps its decimals.
                        NPOI.SS.UserModel.ICellStyle numberStyle = newWb.CreateCellStyle();
                        numberStyle.DataFormat = newWb.CreateDataFormat().GetFormat("#,##0");
                        for (int s = 0; s < oldWb.NumberOfSheets; s++)
                        {
                            NPOI.SS.UserModel.ISheet oldSheet = oldWb.GetSheetAt(s);
                            NPOI.SS.UserModel.ISheet newSheet = newWb.CreateSheet(oldSheet.SheetName);
                            newSheet.IsRightToLeft = true;

                            // Check row count
                            if (oldSheet.LastRowNum > 1000)
                            {
                                // Write to CSV (comma separated)
                                string csvPath = System.IO.Path.ChangeExtension(inputPath, ".csv");
                                outputPath = csvPath;
                                // Each sheet over the limit writes to the same path: the first one
                                // overwrites it and later ones append their rows.
                                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(csvPath, csvStarted, System.Text.Encoding.UTF8))
                                {
                                    NPOI.SS.UserModel.DataFormatter displayFormatter = new NPOI.SS.UserModel.DataFormatter(System.Globalization.CultureInfo.InvariantCulture);
                                    // The evaluator is only used by the formatter fallback; cached
                                    // results are read directly so formulas are not recomputed.
                                    NPOI.HSSF.UserModel.HSSFFormulaEvaluator csvEval = new NPOI.HSSF.UserModel.HSSFFormulaEvaluator(oldWb);

                                    for (int r = oldSheet.FirstRowNum; r <= oldSheet.LastRowNum; r++)
                                    {
                                        NPOI.SS.UserModel.IRow oldRow = oldSheet.GetRow(r);
                                        if (oldRow == null) continue;
                                        System.Collections.Generic.List<string> rowValues = new System.Collections.Generic.List<string>();
                                        // LastCellNum is one past the last cell index, so the loop
                                        // stops before it; missing cells from column 0 on become
                                        // empty fields so columns stay aligned.
                                        for (int c = 0; c < oldRow.LastCellNum; c++)
                                        {
                                            NPOI.SS.UserModel.ICell oldCell = oldRow.GetCell(c);
                                            if (oldCell == null)
                                            {
                                                rowValues.Add("");
                                                continue;
                                            }

                                            string val = GetCellTextForCsv(oldCell, displayFormatter, csvEval);

                                            // Normalize Arabic->Persian
                                            val = val.Replace('ي', 'ی').Replace('ك', 'ک');

                                            // Remove newlines and related separators first
                                            val = val.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ").Replace("\u2028", " ").Replace("\u2029", " ");

                                            // Escape and quote if contains comma or quote
                                            if (val.Contains("\"") || val.Contains(","))
                                                val = "\"" + val.Replace("\"", "\"\"") + "\"";

                                            rowValues.Add(val);
                                        }

                                        // use English comma as separator
                                        sw.WriteLine(string.Join(",", rowValues));
                                    }
                                }
                                csvStarted = true;

                                System.Windows.Forms.MessageBox.Show("فایل برای آپلود در سامانه ایجاد شد" + System.Environment.NewLine + csvPath);
                            }
                            else
                            {
                                // Normal Excel copy
                                for (int r = oldSheet.FirstRowNum; r <= oldSheet.LastRowNum; r++)
                                {
                                    NPOI.SS.UserModel.IRow oldRow = oldSheet.GetRow(r);
                                    if (oldRow == null) continue;

                                    NPOI.SS.UserModel.IRow newRow = newSheet.CreateRow(r);
                                    for (int c = oldRow.FirstCellNum; c < oldRow.LastCellNum; c++)
                                    {
                                        NPOI.SS.UserModel.ICell oldCell = oldRow.GetCell(c);
                                        if (oldCell == null) continue;

                                        NPOI.SS.UserModel.ICell newCell = newRow.CreateCell(c);
                                        // A formula cell is copied as its cached result.
                                        NPOI.SS.UserModel.CellType cellType = oldCell.CellType == NPOI.SS.UserModel.CellType.Formula ? oldCell.CachedFormulaResultType : oldCell.CellType;

                                        if (cellType == NPOI.SS.UserModel.CellType.String)
                                        {
                                            string val = oldCell.StringCellValue;
                                            val = val.Replace('ي', 'ی').Replace('ك', 'ک');
                                            newCell.SetCellValue(val);
                                        }
                                        else if (cellType == NPOI.SS.UserModel.CellType.Numeric)
                                        {
                                            if (NPOI.SS.UserModel.DateUtil.IsCellDateFormatted(oldCell))
                                            {
                                                newCell.SetCellValue(oldCell.DateCellValue.Value);
                                            }
                                            else
                                            {
                                                newCell.SetCellValue(oldCell.NumericCellValue);
                                                newCell.CellStyle = numberStyle;
                                            }
                                        }
                                        else if (cellType == NPOI.SS.UserModel.CellType.Boolean)
                                        {
                                            newCell.SetCellValue(oldCell.BooleanCellValue);
                                        }
                                        else
                                        {
                                            newCell.SetCellValue(oldCell.ToString());
                                        }
                                    }
                                }
                                // The whole workbook is written again after every sheet under the
                                // row limit, so the file on disk grows sheet by sheet and the last
                                // write holds all copied sheets.
                                outputPath = System.IO.Path.ChangeExtension(inputPath, ".xlsx");
                                using (System.IO.FileStream outFs = new System.IO.FileStream(outputPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                                {
                                    newWb.Write(outFs, false);
                                }
                                xlsxWritten = true;
                                System.Windows.Forms.MessageBox.Show("فایل برای آپلود در سامانه ایجاد شد" + System.Environment.NewLine + outputPath);
                            }// End of 1000 row
                        }
                    }
                    if (xlsxWritten)
                        System.IO.File.Delete(inputPath);
                    // Shell execution opens the file with whatever program is associated with its
                    // extension.
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = outputPath,
                        UseShellExecute = true
                    });
                }

            }
        }
        /// <summary>
        /// Get a string for CSV preserving date formatting, numeric formatting (integer style), and formula caching.
        /// </summary>
        static string GetCellTextForCsv(NPOI.SS.UserModel.ICell cell, NPOI.SS.UserModel.DataFormatter formatter, NPOI.SS.UserModel.IFormulaEvaluator evaluator)
        {
            if (cell.CellType == CellType.Formula)
            {
                var cached = cell.CachedFormulaResultType;
                if (cached == CellType.Numeric)
                {
                    if (DateUtil.IsCellDateFormatted(cell))
                        return cell.DateCellValue.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                    return FormatNumericNoSci(cell.NumericCellValue);
                }
                else if (cached == CellType.String)
                    return cell.StringCellValue;
                else if (cached == CellType.Boolean)
                    return cell.BooleanCellValue ? "1" : "0";
                else
                    return formatter.FormatCellValue(cell, evaluator);
            }
            else if (cell.CellType == CellType.Numeric)
            {
                if (DateUtil.IsCellDateFormatted(cell))
                    return cell.DateCellValue.Value.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
                return FormatNumericNoSci(cell.NumericCellValue);
            }
            else
                return formatter.FormatCellValue(cell, evaluator);
        }

        /// <summary>
        /// Format a double as plain decimal string, without scientific notation and without thousands separators.
        /// </summary>
        static string FormatNumericNoSci(double d)
        {
            // If integral-like, print as integer
            double rounded = System.Math.Round(d);
            // Values within a billionth of a whole number print as integers, so 3.0000000001 gives
            // 3 and 12345678 stays 12345678 instead of 1.2345678E+07.
            if (System.Math.Abs(d - rounded) < 1e-9)
            {
                return rounded.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
            }

            // Otherwise print plain decimal with reasonable precision
            return d.ToString("0.############################", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
