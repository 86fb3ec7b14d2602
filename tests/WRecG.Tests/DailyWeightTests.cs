/*
 * Tests month-file handling: saving days through MainWindowViewModel, reading them back with
 * DailyWeightManager, backups on rewrite and delete, start weight selection, row validation on
 * read, and the Date helpers. Each instance gets its own temp folder, which Dispose deletes
 * recursively. SaveDay is shared with CsvTests, and the other tests also write raw month files
 * directly to control the input exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WRecG.Common;
using WRecG.Model;
using WRecG.ViewModel;
using Xunit;

namespace WRecG.Tests
{
    /// <summary>
    /// 月ファイルの記録・読込・削除と日付計算のテスト(テストごとに一時フォルダを使う)
    /// </summary>
    public class DailyWeightTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "WRecG.Tests." + Guid.NewGuid().ToString("N"));

        public DailyWeightTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// 日付を移動して保存ボタンと同じ順に保存する(移動ボタンは画面が要るため TargetDate を直接設定)
        /// </summary>
        internal static void SaveDay(MainWindowViewModel viewModel, DateTime date, double weight, double? fat, string memo, string dateTime)
        {
            // The property is looked up by name, so renaming TargetDate breaks this at run time,
            // not at compile time.
            typeof(MainWindowViewModel).GetProperty("TargetDate").SetValue(viewModel, date);
            viewModel.SaveTargetDate(weight, fat, memo, dateTime);
            viewModel.EditMonthsSave();
        }

        private string[] MonthFile(string yyyymm, string ext = ".dat")
        {
            // The ext parameter lets a test read the ".dat.bak" backup beside a month file.
            return File.ReadAllLines(Path.Combine(_folder, yyyymm + ext), Encoding.UTF8);
        }

        private void WriteMonthFile(string yyyymm, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(_folder, yyyymm + ".dat"), lines, Encoding.UTF8);
        }

        [Fact]
        public void SavedDaysAreWrittenAndReadBack()
        {
            MainWindowViewModel viewModel = new MainWindowViewModel(_folder);
            // The memo holds a comma and a CRLF to test how the separator and line breaks are
            // stored.
            SaveDay(viewModel, new DateTime(2024, 3, 5), 65.4, 22.1, "朝,食後\r\n2行目", "2024/03/05 07:00:00");
            SaveDay(viewModel, new DateTime(2024, 4, 1), 64.0, null, "", "2024/04/01 07:30:00");
            IList<string> errorMessages;
            Assert.True(viewModel.SaveEditMonthsDataToFile(out errorMessages));
            Assert.Empty(errorMessages);

            DailyWeightManager manager = new DailyWeightManager(_folder);
            // Only the listed months are read.
            manager.ReadDailyWeightData(new[] { "202403", "202404" });
            Assert.Equal(2, manager.List.Count);
            DailyWeightData march = manager.List.Single(x => x.Date == "20240305");
            Assert.Equal(65.4, march.Weight);
            Assert.Equal(22.1, march.BodyFatPercentage);
            // The comma comes back as a full-width comma because the plain comma separates fields,
            // while the line break survives.
            Assert.Equal("朝，食後\r\n2行目", march.Memo);
            Assert.Equal("2024/03/05 07:00:00", march.RegistDateTime);
            Assert.Equal("2024/03/05 07:00:00", march.UpdateDateTime);
            DailyWeightData april = manager.List.Single(x => x.Date == "20240401");
            Assert.Equal(64.0, april.Weight);
            // A null body fat is saved and read back as 0.0.
            Assert.Equal(0.0, april.BodyFatPercentage);
        }

        [Fact]
        public void SecondSaveKeepsRegisteredTimeAndPreviousFileAsBackup()
        {
            MainWindowViewModel viewModel = new MainWindowViewModel(_folder);
            IList<string> errorMessages;
            SaveDay(viewModel, new DateTime(2024, 3, 5), 65.0, 20.0, "", "2024/03/05 07:00:00");
            Assert.True(viewModel.SaveEditMonthsDataToFile(out errorMessages));
            // The same day is saved again later on the same view model.
            SaveDay(viewModel, new DateTime(2024, 3, 5), 64.5, 19.5, "", "2024/03/05 21:00:00");
            Assert.True(viewModel.SaveEditMonthsDataToFile(out errorMessages));

            // The second write keeps the first registered time, takes the new updated time, and
            // leaves the previous file content in .dat.bak.
            Assert.Equal(new[] { "5,64.5,19.5,,2024/03/05 07:00:00,2024/03/05 21:00:00" }, MonthFile("202403"));
            Assert.Equal(new[] { "5,65.0,20.0,,2024/03/05 07:00:00,2024/03/05 07:00:00" }, MonthFile("202403", ".dat.bak"));
        }

        [Fact]
        public void FailedBackupLeavesThatMonthFileAndWritesTheOthers()
        {
            // The time fields are empty, and the line must stay unchanged.
            WriteMonthFile("202403", "1,70.0,0.0,,,");
            // A non-empty directory at the backup path makes the March backup fail.
            Directory.CreateDirectory(Path.Combine(_folder, "202403.dat.bak", "x"));
            MainWindowViewModel viewModel = new MainWindowViewModel(_folder);
            SaveDay(viewModel, new DateTime(2024, 2, 1), 65.0, 20.0, "", "t");
            SaveDay(viewModel, new DateTime(2024, 3, 1), 64.0, 20.0, "", "t");
            SaveDay(viewModel, new DateTime(2024, 3, 2), 63.0, 20.0, "", "t");
            SaveDay(viewModel, new DateTime(2024, 4, 1), 62.0, 20.0, "", "t");
            IList<string> errorMessages;

            // The call returns false if any month fails, but it still writes the other months.
            Assert.False(viewModel.SaveEditMonthsDataToFile(out errorMessages));

            Assert.Single(errorMessages);
            Assert.Equal(new[] { "1,65.0,20.0,,t,t" }, MonthFile("202402"));
            // The March edits are not written, and the original line stays as it was.
            Assert.Equal(new[] { "1,70.0,0.0,,," }, MonthFile("202403"));
            Assert.Equal(new[] { "1,62.0,20.0,,t,t" }, MonthFile("202404"));
        }

        [Fact]
        public void OutOfRangeInputIsClampedAndSurvivesReading()
        {
            MainWindowViewModel viewModel = new MainWindowViewModel(_folder);
            // The first call saves a weight and body fat below range, and the second saves both
            // above range.
            SaveDay(viewModel, new DateTime(2024, 3, 5), 5.0, 0.5, "", "2024/03/05 07:00:00");
            SaveDay(viewModel, new DateTime(2024, 3, 6), 900.0, 95.0, "", "2024/03/06 07:00:00");
            IList<string> errorMessages;
            Assert.True(viewModel.SaveEditMonthsDataToFile(out errorMessages));

            DailyWeightManager manager = new DailyWeightManager(_folder);
            manager.ReadDailyWeightData(new[] { "202403" });
            // The weights come back as 10.0 and 800.0, and the body fat 0.5 comes back as 0.0, a
            // value that reading accepts, while a stored 0.5 is rejected.
            Assert.Equal(new[] { 10.0, 800.0 }, manager.List.Select(x => x.Weight));
            Assert.Equal(new[] { 0.0, 90.0 }, manager.List.Select(x => x.BodyFatPercentage));
        }

        [Fact]
        public void DeletingMonthFileMovesItToBackup()
        {
            WriteMonthFile("202403", "5,65.0,20.0,,,");
            // This older backup must be replaced by the deleted month file.
            File.WriteAllText(Path.Combine(_folder, "202403.dat.bak"), "old");
            MainWindowViewModel viewModel = new MainWindowViewModel(_folder);

            IList<string> errorMessages;
            // Deleting moves 202403.dat to 202403.dat.bak and overwrites the earlier backup.
            Assert.True(viewModel.DeleteTargetMonthFile("202403", out errorMessages));

            Assert.False(File.Exists(Path.Combine(_folder, "202403.dat")));
            Assert.Equal(new[] { "5,65.0,20.0,,," }, MonthFile("202403", ".dat.bak"));
        }

        [Fact]
        public void StartWeightIsFirstValidRowOfOldestMonthFile()
        {
            WriteMonthFile("202402", "1,60.0,0");
            WriteMonthFile("202401", "x,70.0,0", "2,5.0,0", "3,70.5,0", "4,71.0,0");
            // 202312 has no valid row, so the result comes from 202401. There, day "x" and weight
            // 5.0 are rejected, which makes "3,70.5,0" the first valid row.
            WriteMonthFile("202312", "1,abc,0", "2");

            Assert.Equal(70.5, new MainWindowViewModel(_folder).StartWeight);
        }

        [Fact]
        public void ReadingSkipsRowsWithBadDayWeightOrBodyFat()
        {
            // The rows cover a valid row with a memo, the bad days x, 0 and 32, a weight of 9.9, a
            // non-numeric weight, body fat values of 0.5, 90.5 and x, a missing body fat column,
            // and a valid row with body fat 0.
            WriteMonthFile("202403",
                "1,60.0,20.0,ok",
                "x,60.0,20.0",
                "0,60.0,20.0",
                "32,60.0,20.0",
                "2,9.9,20.0",
                "3,abc,20.0",
                "4,60.0,0.5",
                "5,60.0,90.5",
                "6,60.0,x",
                "7,60.0",
                "31,61.0,0");

            DailyWeightManager manager = new DailyWeightManager(_folder);
            manager.ReadDailyWeightData(new[] { "202403" });

            // Only days 1 and 31 survive. The memo column is optional, but the body fat column is
            // required, and 0 passes while 0.5 does not.
            Assert.Equal(new[] { "20240301", "20240331" }, manager.List.Select(x => x.Date));
            Assert.Equal("ok", manager.List[0].Memo);
        }

        [Fact]
        public void DateCalculations()
        {
            // 2024 is a leap year, so February has 29 days.
            Assert.Equal(29, Date.GetLastDay(new DateTime(2024, 2, 10)));
            // A birthday that falls tomorrow, 30 years ago, gives 29, because only completed years
            // count.
            Assert.Equal(29, Date.GetAge(DateTime.Today.AddYears(-30).AddDays(1)));
        }
    }
}
