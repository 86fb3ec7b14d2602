/*
 * Lists the daily weight records of the view model's target month and deletes the selected ones
 * after a Yes/No confirmation. ShowDialog(MainWindowViewModel) stores the view model that
 * DeleteButton_Click later calls. Each list item's Tag carries the record's date string, which is
 * passed to DeleteData. After deleting, the month is registered with EditMonthsSave, and the file
 * is written later by the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using WRecG.Model;
using WRecG.ViewModel;

namespace WRecG.View
{
    /// <summary>
    /// DeleteWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class DeleteWindow : Window
    {
        #region インスタンス変数

        /// <summary>
        /// Stays null until ShowDialog(MainWindowViewModel) assigns it, and DeleteButton_Click
        /// depends on that assignment.
        /// </summary>
        private MainWindowViewModel _mainWindowViewModel;

        #endregion

        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DeleteWindow()
        {
            InitializeComponent();
            CommandBinding c = new CommandBinding(ApplicationCommands.Close);
            c.Executed += new ExecutedRoutedEventHandler(CloseExecuted);
            this.CommandBindings.Add(c);
        }

        #endregion

        /// <summary>
        /// 対象年月の体重データ削除ウィンドウを表示
        /// </summary>
        /// <param name="mainWindowViewModel"></param>
        public void ShowDialog(MainWindowViewModel mainWindowViewModel)
        {
            _mainWindowViewModel = mainWindowViewModel;
            // Clearing first keeps a reopened window from showing the previous month's items
            // twice.
            ListArea.Items.Clear();     // リストの初期化
            // The month key is in yyyyMM form, so March 2024 gives "202403".
            foreach (DailyWeightData data in mainWindowViewModel.GetTargetMonthDailyWeightDatas(mainWindowViewModel.TargetDate.ToString("yyyyMM")))
            {
                // 削除対象の日付は Tag に持たせる
                ListBoxItem item = new ListBoxItem();
                // The Tag holds the record's date string, such as "20240305", and that string is
                // the key later given to DeleteData.
                item.Tag = data.Date;
                item.Content = data.Date + "\t体重：" + data.Weight + "kg";
                // A body fat value of 0 means none was recorded, so that column is left out of the
                // line.
                if (data.BodyFatPercentage != 0)
                {
                    item.Content += "\t体脂肪率：" + data.BodyFatPercentage + "%";
                }
                ListArea.Items.Add(item);
            }

            // The base ShowDialog blocks until the window is closed.
            this.ShowDialog();
        }

        /// <summary>
        /// 選択したデータを削除し、月ファイルを閉じるときに書き直すよう登録
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // 選択が無ければ何もしない
            if (ListArea.SelectedItems.Count == 0)
            {
                return;
            }
            if (MessageBox.Show("選択したデータを削除します。よろしいですか？", "確認", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }

            // Every selected item is deleted in turn by its date tag.
            foreach (ListBoxItem item in ListArea.SelectedItems)
            {
                _mainWindowViewModel.DeleteData((string)item.Tag);
            }
            // Up to this point the deletions exist only in the view model's memory, and the month
            // is written when the view model saves its edited months.
            _mainWindowViewModel.EditMonthsSave();      // 対象月を書込対象にする

            this.Close();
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
