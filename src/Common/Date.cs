/*
 * Static date helpers that work on text forms of dates: they turn a slash-separated date into
 * eight digits, compute an age in whole years, and find a month's last day.
 */
using System;

namespace WRecG.Common
{
    class Date
    {
        /// <summary>
        /// 年月日(スラッシュ無し)を切り出し
        /// </summary>
        /// <param name="yyyymmdd">yyyy/MM/dd のような日付文字列</param>
        /// <returns>切り出した文字列</returns>
        public static string CutYMDSlash(string yyyymmdd)
        {
            // Fixed positions: the characters at indexes 4 and 7 are dropped, so a ten-character
            // yyyy/MM/dd string becomes eight digits. A shorter string throws
            // ArgumentOutOfRangeException.
            return yyyymmdd.Substring(0, 4) + yyyymmdd.Substring(5, 2) + yyyymmdd.Substring(8, 2);
        }

        /// <summary>
        /// 誕生日から現在の年齢を取得する
        /// </summary>
        /// <param name="dateOfBirth">誕生日</param>
        /// <returns>年齢</returns>
        public static int GetAge(DateTime dateOfBirth)
        {
            int age = 0;
            int today = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
            int dob = int.Parse(dateOfBirth.ToString("yyyyMMdd"));
            // Subtracting the yyyyMMdd numbers leaves whole years in the ten-thousands place. The
            // month-day part borrows before the birthday, so a difference of 299999 floors to 29
            // and 300000 to 30.
            age = (int)Math.Floor((double)(today - dob) / 10000);

            return age;
        }

        /// <summary>
        /// 指定した年月の月末日を取得する
        /// </summary>
        /// <param name="targetDate">対象</param>
        /// <returns>最終日</returns>
        public static int GetLastDay(DateTime targetDate)
        {
            // 次月の1日取得
            DateTime nextMonthDate = targetDate.AddMonths(1);
            // Formatting and reparsing gives the first of the next month, so stepping back one day
            // lands on the target month's last day, for example 29 for February of a leap year.
            nextMonthDate = DateTime.Parse(nextMonthDate.ToString("yyyy/MM/01"));
            // 次月の1日前は前月最終日
            string lastDate = nextMonthDate.AddDays(-1).ToString("dd");
            return int.Parse(lastDate);
        }
    }
}
