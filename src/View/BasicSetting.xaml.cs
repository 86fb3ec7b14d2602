/*
 * Loads the stored profile values (height, waist, target weight, date of birth and sex) from the
 * application settings into the window's inputs and writes them back when the save button is
 * clicked. A zero number or DateTime.MinValue marks a value as unset, and such values round-trip
 * as empty fields. The Close command is bound in the constructor so that it closes the window
 * without saving.
 */
using System;

using System.Windows;
using System.Windows.Input;

using WRecG.Properties;

namespace WRecG.View
{
    /// <summary>
    /// BasicSetting.xaml の相互作用ロジック
    /// </summary>
    public partial class BasicSetting : Window
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ(現在の設定値を表示)
        /// </summary>
        public BasicSetting()
        {
            // Binding ApplicationCommands.Close to CloseExecuted lets any control that raises the
            // Close command shut the window without saving.
            InitializeComponent();
            CommandBinding c = new CommandBinding(ApplicationCommands.Close);
            c.Executed += new ExecutedRoutedEventHandler(CloseExecuted);
            this.CommandBindings.Add(c);

            // 未設定(0、日付の初期値)は空欄で表示
            height.Value = ToInputValue(Settings.Default.Height);
            waist.Value = ToInputValue(Settings.Default.Waist);
            targetWeight.Value = ToInputValue(Settings.Default.TargetWeight);
            // DateTime.MinValue is the unset marker, so the picker keeps its null selection and
            // shows empty.
            if (Settings.Default.DateOfBirth != DateTime.MinValue)
            {
                dateOfBirth.SelectedDate = Settings.Default.DateOfBirth;
            }
            manButton.IsChecked = Settings.Default.Man;
            // Both buttons are set from the single Man flag, so one of them is always checked when
            // the window opens.
            womanButton.IsChecked = !Settings.Default.Man;
        }

        #endregion

        /// <summary>
        /// 設定値を入力欄の値に変換(0 は空欄)
        /// </summary>
        /// <param name="value">設定値</param>
        /// <returns>入力欄の値</returns>
        private static double? ToInputValue(double value)
        {
            // For example, 0 gives null (an empty field) and 170.5 gives 170.5, so a real value of
            // zero cannot be told apart from unset.
            return value == 0 ? (double?)null : value;
        }

        /// <summary>
        /// 入力値を保存して閉じる(空欄は 0 で保存)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty field is stored as 0, which ToInputValue turns back into an empty field the
            // next time the window opens.
            Settings.Default.Height = height.Value ?? 0;
            Settings.Default.Waist = waist.Value ?? 0;
            Settings.Default.TargetWeight = targetWeight.Value ?? 0;
            Settings.Default.DateOfBirth = dateOfBirth.SelectedDate ?? DateTime.MinValue;
            // IsChecked is a bool?, so comparing with true turns both null and false into false,
            // and that is saved as the woman setting.
            Settings.Default.Man = manButton.IsChecked == true;
            Settings.Default.Save();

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
