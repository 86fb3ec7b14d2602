/*
 * Keeps an in-memory list of day records and moves it to and from monthly files named yyyyMM.dat
 * in one folder. Each file row holds day, weight, body fat, memo, registration time and update
 * time. A month is read only while the list has no record for it, edits merge through
 * AddDailyWeightData, and writing rewrites whole month files after renaming each old file to a
 * .bak copy. CSV import loads the affected months before merging, so a later write keeps the rows
 * that the import did not touch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;

using WRecG.Common;

namespace WRecG.Model
{
    /// <summary>
    /// 日別体重管理クラス
    /// </summary>
    public class DailyWeightManager
    {
        #region 定数

        private const string DataExt = ".dat";             // データファイル区分
        private const string BackupExt = ".bak";           // バックアップファイル区分

        #endregion

        #region インスタンス変数

        private string _folderPath;     // フォルダパス
        /// <summary>
        /// Holds records from every month read or added so far, in no set order; the writer and the
        /// CSV export sort by date themselves.
        /// </summary>
        private IList<DailyWeightData> _list = new List<DailyWeightData>();     // 日別体重データリスト
        /// <summary>
        /// Stays 0 when the folder is missing or no row on disk has a valid day and weight.
        /// </summary>
        private double _startWeight;     // 開始体重

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="folderPath">フォルダパス</param>
        public DailyWeightManager(String folderPath)
        {
            _folderPath = folderPath;       // フォルダパス
            _list.Clear();
            setStartWeight();       // 開始時の現在体重を設定
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 開始体重の設定
        /// </summary>
        private void setStartWeight()
        {
            _startWeight = 0;       // 初期化
            if (!Directory.Exists(_folderPath))
            {
                return;
            }

            // ファイル情報の取得
            string[] fileList = Directory.GetFiles(_folderPath, "??????.dat");
            Array.Sort(fileList);
            foreach (string file in fileList)
            {
                string[] line = File.ReadAllLines(file, Encoding.UTF8);
                foreach (string row in line)
                {
                    // 値取得
                    string[] columns = row.Split(',');
                    // Rows with fewer than three columns, a day outside 1 to 31 or a weight
                    // outside 10 to 800 are skipped. Body fat is not checked here, unlike in
                    // ReadDailyWeightData.
                    if (3 > columns.Length)
                    {
                        continue;
                    }
                    // 日数チェック
                    int day = 0;
                    if (int.TryParse(columns[0], out day))
                    {
                        if (32 <= day || day < 1)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                    // 体重チェック
                    double weight = 0;
                    if (double.TryParse(columns[1], out weight))
                    {
                        if (weight < 10.0 || 800.0 < weight)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }

                    // Returns at the first accepted row, so later months never change the start
                    // weight.
                    _startWeight = weight;       // 開始体重
                    return;
                }
            }
        }

        /// <summary>
        /// 開始体重
        /// </summary>
        public double StartWeight
        {
            get { return _startWeight; }
        }

        /// <summary>
        /// 日別体重データリスト
        /// </summary>
        public IList<DailyWeightData> List
        {
            // Callers get the list object itself, not a copy, so changes they make to it do not
            // pass through the timestamp handling in AddDailyWeightData.
            get { return _list; }
        }

        /// <summary>
        /// 日別体重データリストの追加
        /// </summary>
        /// <param name="data">日別体重データ</param>
        /// <param name="dateTime">登録・更新日時</param>
        public void AddDailyWeightData(DailyWeightData data, string dateTime)
        {
            // The incoming record always gets the new update time. Its registration time depends
            // on whether its date is already in the list.
            data.UpdateDateTime = dateTime;
            // リスト内に追加しようとしている日付が既に登録されているか
            if (_list.Where(x => x.Date == data.Date).Any())
            {
                // 上書き処理
                for (int i = 0; i < _list.Count; i++)
                {
                    if (_list[i].Date == data.Date)
                    {
                        data.RegistDateTime = _list[i].RegistDateTime;  // 最初の登録日だけ残す
                        _list[i] = data;
                        break;
                    }
                }
            }
            else
            {
                // 登録処理
                data.RegistDateTime = dateTime;     // 新規登録
                _list.Add(data);
            }
        }

        /// <summary>
        /// 体重ファイルの読み込みを行う
        /// </summary>
        /// <param name="yyyymmList">読込対象年月リスト</param>
        /// <returns></returns>
        public void ReadDailyWeightData(string[] yyyymmList)
        {
            string filePath = "";

            foreach (string yyyymm in yyyymmList)
            {
                // yyyymm is used verbatim as the file name, so yyyyMM becomes yyyyMM.dat in the
                // folder.
                filePath = Path.Combine(_folderPath, yyyymm) + DataExt;
                // 読込対象月のファイルリストにあるか
                if (!_list.Where(x => x.Date.StartsWith(yyyymm)).Any())
                {
                    // ファイルが存在しているか
                    if (File.Exists(filePath))
                    {
                        string[] line = File.ReadAllLines(filePath, Encoding.UTF8);
                        foreach (string row in line)
                        {
                            string buffer = "";
                            // 値取得
                            string[] columns = row.Split(',');
                            // データを取り込んでみる
                            if (columns.Length < 3)
                            {
                                continue;
                            }
                            // 日数チェック
                            int day = 0;
                            if (int.TryParse(columns[0], out day))
                            {
                                // Any day from 1 to 31 passes without a check against the month's
                                // length. It is zero-padded onto the year-month, so day 5 appends
                                // "05".
                                if (day < 1 || 31 < day)
                                {
                                    continue;
                                }
                                else
                                {
                                    buffer = string.Format(yyyymm + "{0:D2}", day);
                                }
                            }
                            else
                            {
                                continue;
                            }
                            // 体重・体脂肪率チェック
                            double weight = 0;
                            double bodyFatPercentage = 0;
                            // Rows with a weight or body fat that fails to parse or is out of
                            // range are dropped rather than being clamped by the record's setters.
                            if (!TryParseWeightColumns(columns, out weight, out bodyFatPercentage))
                            {
                                continue;
                            }

                            // メモ
                            string memo = "";
                            if (columns.Length >= 4)
                            {
                                memo = columns[3];
                                // Turns the stored line-break marker back into CRLF, reversing the
                                // replacement made when writing.
                                memo = memo.Replace("[↓]", "\r\n");
                            }
                            // 最終更新情報
                            string registDateTime = "";
                            string updateDateTime = "";
                            // Both times are taken only when all six columns are present; rows
                            // with four or five columns keep empty registration and update times.
                            if (columns.Length >= 6)
                            {
                                registDateTime = columns[4];
                                updateDateTime = columns[5];
                            }

                            // データ登録
                            _list.Add(new DailyWeightData(buffer, weight, bodyFatPercentage, memo, registDateTime, updateDateTime));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 体重・体脂肪率の列チェックを行う
        /// </summary>
        /// <param name="columns">列(1:体重, 2:体脂肪率)</param>
        /// <param name="weight">体重</param>
        /// <param name="bodyFatPercentage">体脂肪率</param>
        /// <returns>どちらも範囲内なら true</returns>
        private static bool TryParseWeightColumns(string[] columns, out double weight, out double bodyFatPercentage)
        {
            // Assigned first because every out parameter must be set before the early return.
            bodyFatPercentage = 0;
            // 体重チェック
            if (!double.TryParse(columns[1], out weight) || weight < 10.0 || 800.0 < weight)
            {
                return false;
            }
            // 体脂肪率チェック
            // Zero is the stored form of no body fat value, so only nonzero values are range
            // checked.
            return double.TryParse(columns[2], out bodyFatPercentage)
                && (bodyFatPercentage == 0 || (1.0 <= bodyFatPercentage && bodyFatPercentage <= 90.0));
        }

        /// <summary>
        /// 日別体重ファイルの書き込みを行う
        /// </summary>
        /// <param name="yyyymmList">書込対象年月リスト</param>
        /// <param name="errorMessages">エラーメッセージリスト</param>
        /// <returns>書込成功可否</returns>
        public bool WriteDailyWeightData(string[] yyyymmList, out IList<string> errorMessages)
        {
            bool ret = true;

            errorMessages = new List<string>();

            string writeFilePath = "";
            string backupFilePath = "";
            string bufferYearMonth = "";
            // Only one writer is open at a time, for the month being written. It is swapped
            // whenever the sorted records cross into a new month.
            StreamWriter sw = null;

            // Only records whose year-month is in the list are written, sorted by date string, so
            // each month's rows arrive together and each file is opened once. A listed month with
            // no records in memory gets no new file, and its existing file is left as it was.
            var result = _list.Where(x => WhereInMonth(x.YearMonth, yyyymmList))
                .OrderBy(x => x.Date);

            foreach (var data in result)
            {
                try
                {
                    if (bufferYearMonth != data.YearMonth)
                    {
                        bufferYearMonth = data.YearMonth;       // 年月バッファに保存
                        // The previous month's file is closed first, so a failed backup below
                        // leaves no writer open for this month's rows.
                        if (sw != null)
                        {
                            sw.Flush();
                            sw.Close();
                            sw = null;
                        }
                        writeFilePath = Path.Combine(_folderPath, bufferYearMonth) + DataExt;       // 書き込みファイル
                        if (File.Exists(writeFilePath))
                        {
                            // Any older backup is deleted first because File.Move fails when the
                            // destination exists. After the move, the backup holds the file as it
                            // was before this write.
                            backupFilePath = writeFilePath + BackupExt;       // バックアップファイル
                            if (File.Exists(backupFilePath))
                            {
                                File.Delete(backupFilePath);        // バックアップが存在している場合は削除
                            }
                            File.Move(writeFilePath, backupFilePath);   // 以前のデータを取得ファイルの名称でバックアップ
                        }
                        // false means overwrite: the month file is rebuilt only from the records
                        // in the list, so rows of that month that were never loaded are not
                        // carried over.
                        sw = new StreamWriter(writeFilePath, false, Encoding.UTF8);
                    }

                    // Weights and body fat are written with one decimal place; the memo's commas
                    // were already replaced when set, so the columns stay aligned. A month whose
                    // file could not be backed up or opened has no writer, so its rows are skipped.
                    if (sw != null)
                        sw.WriteLine("{0},{1:F1},{2:F1},{3},{4},{5}", data.DayNumber, data.Weight, data.BodyFatPercentage, data.Memo.Replace("\r\n","[↓]"), data.RegistDateTime, data.UpdateDateTime);
                }
                catch (IOException e)
                {
                    // An IO failure on one row or month file is recorded and the loop goes on with
                    // the next row.
                    errorMessages.Add(e.Message);
                    ret = false;
                }
                catch (Exception e)
                {
                    // Any non-IO exception stops the loop: months already written stay written,
                    // and later months are not touched.
                    errorMessages.Add(e.Message);
                    ret = false;
                    break;
                }
            }
            // 最後
            if (sw != null)
            {
                // Flushes and closes the last month's writer, including one left open when the
                // loop stopped on an exception.
                sw.Close();
            }

            return ret;
        }

        /// <summary>
        /// 日別体重ファイルの削除を行う
        /// </summary>
        /// <param name="yyyymm">削除対象年月</param>
        /// <param name="errorMessages">エラーメッセージリスト</param>
        /// <returns>削除成功可否</returns>
        public bool DeleteDailyWeightData(string yyyymm, out IList<string> errorMessages)
        {
            bool ret = true;    // 戻り値

            errorMessages = new List<string>();       // 初期化

            string filePath = "";
            string backupFilePath = "";

            // Deleting renames the month file to its .bak name rather than removing it, replacing
            // any earlier backup. The in-memory list is not changed.
            filePath = Path.Combine(_folderPath, yyyymm) + DataExt;
            
            // 削除ファイル
            try
            {
                // A missing month file is not an error; nothing happens and the method returns
                // true.
                if (File.Exists(filePath))
                {
                    backupFilePath = filePath + BackupExt;       // バックアップファイル
                    if (File.Exists(backupFilePath))
                    {
                        File.Delete(backupFilePath);        // バックアップが存在している場合は削除
                    }
                    File.Move(filePath, backupFilePath);   // 以前のデータを取得ファイルの名称でバックアップ
                }
            }
            catch (Exception ex)
            {
                errorMessages.Add(ex.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 全期間の日別体重データをCSVファイルに書き出す
        /// </summary>
        /// <param name="filePath">CSVファイルパス</param>
        /// <param name="errorMessages">エラーメッセージリスト</param>
        /// <returns>書込成功可否</returns>
        public bool WriteCsvFile(string filePath, out IList<string> errorMessages)
        {
            bool ret = true;

            errorMessages = new List<string>();

            try
            {
                // 全ての月ファイルを読み込む(読込済みの月は未書込の入力を含めてそのまま)
                if (Directory.Exists(_folderPath))
                {
                    // Passes every yyyyMM name found on disk. Months already in the list are
                    // skipped by ReadDailyWeightData, so unsaved edits are exported instead of the
                    // file contents.
                    ReadDailyWeightData(Directory.GetFiles(_folderPath, "??????.dat").Select(x => Path.GetFileNameWithoutExtension(x)).ToArray());
                }
                // 1日1行、古い順(yyyy/MM/dd,体重,体脂肪率,メモ,登録日時,更新日時)
                var lines = _list.OrderBy(x => x.Date)
                    .Select(x => string.Format("{0}/{1}/{2},{3:F1},{4:F1},{5},{6},{7}", x.Date.Substring(0, 4), x.Date.Substring(4, 2), x.Day, x.Weight, x.BodyFatPercentage, x.Memo.Replace("\r\n", "[↓]"), x.RegistDateTime, x.UpdateDateTime));
                // Each line rebuilds a slashed date from the eight-digit key and follows the
                // column order that ReadCsvFile parses, with memo line breaks replaced by the
                // marker. Any file already at the path is overwritten.
                File.WriteAllLines(filePath, lines, Encoding.UTF8);
            }
            catch (Exception e)
            {
                errorMessages.Add(e.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// CSVファイルの日別体重データを取り込む
        /// </summary>
        /// <param name="filePath">CSVファイルパス</param>
        /// <param name="dateTime">登録・更新日時</param>
        /// <param name="editMonths">取り込んだ年月を加える書込対象年月</param>
        /// <param name="errorMessages">エラーメッセージリスト</param>
        /// <returns>取込成功可否</returns>
        public bool ReadCsvFile(string filePath, string dateTime, ICollection<string> editMonths, out IList<string> errorMessages)
        {
            bool ret = true;

            errorMessages = new List<string>();

            try
            {
                // Rows are collected first and merged only after every row is parsed, so an error
                // while reading leaves the list unchanged.
                IList<DailyWeightData> importList = new List<DailyWeightData>();
                foreach (string row in File.ReadAllLines(filePath, Encoding.UTF8))
                {
                    string[] columns = row.Split(',');
                    DateTime date;
                    double weight;
                    double bodyFatPercentage;
                    // 日付(yyyy/MM/dd)・体重・体脂肪率チェック、見出し行もここで除く
                    if (columns.Length < 3
                        || !DateTime.TryParseExact(columns[0], "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                        || !TryParseWeightColumns(columns, out weight, out bodyFatPercentage))
                    {
                        // TryParseExact with the invariant culture accepts only yyyy/MM/dd with
                        // two-digit month and day. A header row or a date such as yyyy/M/d is
                        // therefore skipped, and accepted dates fit CutYMDSlash's fixed positions.
                        continue;
                    }
                    string memo = columns.Length >= 4 ? columns[3].Replace("[↓]", "\r\n") : "";
                    // Imported records start with no registration or update time;
                    // AddDailyWeightData stamps them with dateTime below.
                    importList.Add(new DailyWeightData(Date.CutYMDSlash(columns[0]), weight, bodyFatPercentage, memo));
                }

                // 取込月の月ファイルを先に読み込む(書込時に取込分だけの月ファイルにしないため)
                ReadDailyWeightData(importList.Select(x => x.YearMonth).Distinct().ToArray());
                foreach (DailyWeightData data in importList)
                {
                    // Each record replaces any record for the same day and keeps that day's
                    // registration time. If the CSV has the same day twice, the later row wins.
                    AddDailyWeightData(data, dateTime);
                    // Called once per imported row, so the same month is added repeatedly unless
                    // the caller's collection ignores duplicates. A later WriteDailyWeightData
                    // with these months rewrites them.
                    editMonths.Add(data.YearMonth);
                }
            }
            catch (Exception e)
            {
                errorMessages.Add(e.Message);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// where句の記述に入れて年月確認
        /// </summary>
        /// <param name="targetYearMonth">対象年月</param>
        /// <param name="yyyymmList">条件！年月リスト</param>
        /// <returns>見つかったら true, 見つからなかったら false</returns>
        private bool WhereInMonth(string targetYearMonth, string[] yyyymmList)
        {
            // Exact string match, so targetYearMonth must have the same six-character form as the
            // entries.
            if (yyyymmList.Any(x => x == targetYearMonth))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
