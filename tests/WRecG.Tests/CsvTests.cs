/*
 * Tests CSV export and import through MainWindowViewModel. For each test, xUnit constructs a new
 * instance, which creates a unique temp folder with subfolders a and b, and Dispose deletes that
 * folder afterwards. Records are saved or written as raw month files, exported or imported, and
 * the resulting month file lines are compared as text. The Import helper passes a fixed timestamp
 * so that the registered and updated times of imported rows are predictable, and then writes the
 * edited months.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using WRecG.ViewModel;
using Xunit;

namespace WRecG.Tests
{
    /// <summary>
    /// CSV出力・取込のテスト(ハンドラと同じくビューモデルから呼ぶ)
    /// </summary>
    public class CsvTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every instance gets its own
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "WRecG.Tests." + Guid.NewGuid().ToString("N"));

        public CsvTests()
        {
            Directory.CreateDirectory(Path.Combine(_folder, "a"));
            Directory.CreateDirectory(Path.Combine(_folder, "b"));
        }

        public void Dispose()
        {
            // The true argument deletes the folder recursively, together with all month files and
            // backups.
            Directory.Delete(_folder, true);
        }

        private string Csv(params string[] lines)
        {
            string path = Path.Combine(_folder, "import.csv");
            // Every call overwrites the same import.csv.
            File.WriteAllLines(path, lines, Encoding.UTF8);
            return path;
        }

        private string[] MonthFile(string folder, string yyyymm)
        {
            // Month files are named yyyymm.dat inside the given data folder.
            return File.ReadAllLines(Path.Combine(_folder, folder, yyyymm + ".dat"), Encoding.UTF8);
        }

        private static void Import(MainWindowViewModel viewModel, string csvPath)
        {
            IList<string> errorMessages;
            // The timestamp becomes the time of every imported row. The second call writes the
            // month files that this test then reads.
            Assert.True(viewModel.ImportCsvFile(csvPath, "2024/05/01 12:00:00", out errorMessages));
            Assert.True(viewModel.SaveEditMonthsDataToFile(out errorMessages));
        }

        [Fact]
        public void ExportThenImportIntoEmptyFolderGivesSameRecords()
        {
            string a = Path.Combine(_folder, "a");
            MainWindowViewModel source = new MainWindowViewModel(a);
            DailyWeightTests.SaveDay(source, new DateTime(2024, 3, 5), 65.4, 22.1, "朝\r\n夜", "2024/03/05 07:00:00");
            IList<string> errorMessages;
            Assert.True(source.SaveEditMonthsDataToFile(out errorMessages));
            // 保存済み・未書込の記録も出力される
            source = new MainWindowViewModel(a);
            DailyWeightTests.SaveDay(source, new DateTime(2024, 2, 29), 66.0, null, "", "2024/02/29 07:00:00");
            string csvPath = Path.Combine(_folder, "export.csv");
            Assert.True(source.ExportCsvFile(csvPath, out errorMessages));
            // Rows come out in date order even though February was saved after March. A missing
            // body fat value is written as 0.0, and the memo's line break becomes [↓].
            Assert.Equal(new[] { "2024/02/29,66.0,0.0,,2024/02/29 07:00:00,2024/02/29 07:00:00", "2024/03/05,65.4,22.1,朝[↓]夜,2024/03/05 07:00:00,2024/03/05 07:00:00" },
                File.ReadAllLines(csvPath, Encoding.UTF8));

            Import(new MainWindowViewModel(Path.Combine(_folder, "b")), csvPath);

            // Imported rows take the import timestamp for both times rather than the CSV's times,
            // and the month file keeps only the day number.
            Assert.Equal(new[] { "29,66.0,0.0,,2024/05/01 12:00:00,2024/05/01 12:00:00" }, MonthFile("b", "202402"));
            Assert.Equal(new[] { "5,65.4,22.1,朝[↓]夜,2024/05/01 12:00:00,2024/05/01 12:00:00" }, MonthFile("b", "202403"));
        }

        [Fact]
        public void ImportKeepsOtherDaysOfMonthFileAndSkipsBadRows()
        {
            // The existing March file holds days 1 and 2, and the import must leave day 1 alone.
            File.WriteAllLines(Path.Combine(_folder, "a", "202403.dat"), new[] { "1,60.0,20.0,,2024/03/01 07:00:00,2024/03/01 07:00:00", "2,61.0,0.0,,2024/03/02 07:00:00,2024/03/02 07:00:00" }, Encoding.UTF8);
            // After the header, the rows test the following cases in order: an overwrite of day 2,
            // an impossible date, a date that is not zero-padded, a weight of 9.0, a body fat of
            // 95.0, a row with no body fat column, and a body fat of 0.
            string csvPath = Csv(
                "日付,体重,体脂肪率,メモ,登録日時,更新日時",
                "2024/03/02,62.0,21.0,上書き",
                "2024/02/30,62.0,21.0",
                "2024/3/4,62.0,21.0",
                "2024/03/06,9.0,21.0",
                "2024/03/07,62.0,95.0",
                "2024/03/08,62.0",
                "2024/03/09,63.0,0");

            Import(new MainWindowViewModel(Path.Combine(_folder, "a")), csvPath);

            // Only days 1, 2 and 9 remain, so the import skips bad rows rather than clamping them.
            // Day 2 keeps its registered time and takes the import time as its updated time.
            Assert.Equal(new[]
            {
                "1,60.0,20.0,,2024/03/01 07:00:00,2024/03/01 07:00:00",
                "2,62.0,21.0,上書き,2024/03/02 07:00:00,2024/05/01 12:00:00",
                "9,63.0,0.0,,2024/05/01 12:00:00,2024/05/01 12:00:00",
            }, MonthFile("a", "202403"));
        }
    }
}
