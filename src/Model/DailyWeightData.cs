/*
 * Holds one day's weight record, keyed by an eight-digit yyyyMMdd string from which the year-month
 * and the day are cut. The setters normalise input: weight is clamped to 10–800, body fat above 90
 * becomes 90 and below 1 becomes 0, and the memo has commas and the line-break marker replaced so
 * the record fits in one comma-separated row. The registration and update times are plain strings
 * that the caller supplies.
 */
using System;

namespace WRecG.Model
{
    /// <summary>
    /// 日別体重データクラス
    /// </summary>
    public class DailyWeightData
    {
        #region インスタンス変数

        /// <summary>
        /// Must be exactly eight digits. YearMonth, Day and DayNumber slice it by position and
        /// throw on shorter strings, and the Date setter does not check it.
        /// </summary>
        private string _yyyymmdd;              // 年月日
        private double _weight;         // 体重
        private double _bodyFatPercentage;      // 体脂肪率
        private string _memo;                   // メモ

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="yyyymmdd">yyyyMMddのような対象日(8文字)</param>
        /// <param name="weight">体重</param>
        /// <param name="bodyFatPercentage">体脂肪率</param>
        /// <param name="memo">メモ</param>
        /// <param name="registDateTime">登録日時</param>
        /// <param name="updateDateTime">最終更新日時</param>
        public DailyWeightData(string yyyymmdd, double weight, double bodyFatPercentage = 0.0, string memo = "", string registDateTime = "", string updateDateTime = "")
        {
            _yyyymmdd = yyyymmdd;
            this.Weight = weight;
            this.BodyFatPercentage = bodyFatPercentage;
            this.Memo = memo;
            this.RegistDateTime = registDateTime;
            this.UpdateDateTime = updateDateTime;
        }

        #endregion

        #region メソッド

        /// <summary>
        /// 日付
        /// </summary>
        public string Date
        {
            get { return _yyyymmdd; }
            set { _yyyymmdd = value; }
        }

        /// <summary>
        /// データ登録日
        /// </summary>
        public string RegistDateTime
        {
            get;
            set;
        }

        /// <summary>
        /// 最終データ更新日
        /// </summary>
        public string UpdateDateTime
        {
            get;
            set;
        }

        /// <summary>
        /// 年月
        /// </summary>
        public string YearMonth
        {
            get
            {
                // The first six characters, yyyyMM, match the month file names the manager reads
                // and writes.
                return _yyyymmdd.Substring(0, 6);
            }
        }

        /// <summary>
        /// 日
        /// </summary>
        public string Day
        {
            get
            {
                return _yyyymmdd.Substring(6, 2);
            }
        }

        /// <summary>
        /// 日(数値)
        /// </summary>
        public int DayNumber
        {
            get
            {
                // Turns the two-digit day into a number, so "05" gives 5; this is the form written
                // as the first column of a month file.
                return int.Parse(this.Day);
            }
        }

        /// <summary>
        /// 体重
        /// </summary>
        public double Weight
        {
            get { return _weight; }
            set
            {
                // Values outside 10 to 800 are clamped; the constructor also sets the weight
                // through this setter.
                if (value < 10.0)
                {
                    _weight = 10.0;
                }
                else if (800.0 < value)
                {
                    _weight = 800.0;
                }
                else
                {
                    _weight = value;
                }
            }
        }

        /// <summary>
        /// 体脂肪率
        /// </summary>
        public double BodyFatPercentage
        {
            get { return _bodyFatPercentage; }
            set
            {
                // Anything below 1, negatives included, is stored as 0, which means no body fat
                // value, so 0.5 becomes 0 rather than 1.
                if (value < 1.0)
                {
                    _bodyFatPercentage = 0.0;
                }
                else if (90.0 < value)
                {
                    _bodyFatPercentage = 90.0;
                }
                else
                {
                    _bodyFatPercentage = value;
                }
            }
        }

        /// <summary>
        /// 体脂肪量
        /// </summary>
        public double AmountOfFat
        {
            get
            {
                // Weight can never be 0 after the clamping setter, so in practice only a zero body
                // fat returns 0 here.
                if (this.Weight == 0 || this.BodyFatPercentage == 0)
                {
                    return 0;
                }
                // Rounds to one decimal with halves away from zero: 65.0 kg at 22.5% gives 14.625,
                // which becomes 14.6.
                return System.Math.Round(this.Weight * this.BodyFatPercentage / 100, 1, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// メモ
        /// </summary>
        public string Memo
        {
            get
            {
                return _memo;
            }
            set
            {
                // A null memo throws here because Replace is called on it. The full-width comma
                // stops the memo from splitting a file row into extra columns. The bracketed arrow
                // is escaped because the file format uses it to stand for a line break.
                _memo = value.Replace(",", "，");       // 半角カンマはNG
                _memo = _memo.Replace("[↓]", "［↓］");  // 管理記号はNG
            }
        }

        #endregion
    }
}
