/*
 * Shows a modal dialog with one text line for each record of the main view model's target month.
 * Each line joins the date key and weight with tabs, plus body fat, memo and timestamps when they
 * are set. The close command is bound so that running it closes the window.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WRecG.Model;
using WRecG.ViewModel;

namespace WRecG.View
{
    /// <summary>
    /// ListWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ListWindow : Window
    {
        #region インスタンス変数

        private MainWindowViewModel _mainWindowViewModel;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ListWindow()
        {
            InitializeComponent();
            CommandBinding c = new CommandBinding(ApplicationCommands.Close);
            c.Executed += new ExecutedRoutedEventHandler(CloseExecuted);
            this.CommandBindings.Add(c);
        }

        #endregion

        /// <summary>
        /// 対象年月の体重データ一覧ウィンドウを表示
        /// </summary>
        /// <param name="mainWindowViewModel"></param>
        public void ShowDialog(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            ListArea.Items.Clear();     // リストの初期化
            // TargetDate is formatted as yyyyMM, the same form as DailyWeightData.YearMonth.
            IList<DailyWeightData> monthWeightDatas = mainWindowViewModel.GetTargetMonthDailyWeightDatas(mainWindowViewModel.TargetDate.ToString("yyyyMM"));
            foreach (DailyWeightData data in monthWeightDatas)
            {
                string buffer = data.Date;
                buffer += "\t体重：" + data.Weight + "kg";
                // Zero is the stored form of no body fat value, so it is left out of the line.
                if (data.BodyFatPercentage != 0)
                {
                    buffer += "\t体脂肪率：" + data.BodyFatPercentage + "%";
                }
                if (data.Memo != "")
                {
                    // Memo line breaks become spaces so each record stays on one list row.
                    buffer += "\tメモ：" + data.Memo.Replace("\r\n", " ");
                }
                if (data.RegistDateTime != "")
                {
                    buffer += "\t登録日：" + data.RegistDateTime;
                }
                if (data.UpdateDateTime != "")
                {
                    buffer += "\t更新日：" + data.UpdateDateTime;
                }

                ListArea.Items.Add(buffer);
            }

            // Calls the parameterless Window.ShowDialog, which blocks until the window closes; the
            // list is filled first, so the dialog opens already populated.
            this.ShowDialog();
        }

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void CloseExecuted(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
