/*
 * Code-behind for the main weight-recording window: it restores the saved layout and graph options
 * on load, shows and edits one day's weight, body-fat percentage and memo, and writes those
 * options back on close. Date and data work goes through the MainWindowViewModel. The isEdit flag
 * is shared by the change handlers, save and navigation: every date move first calls
 * CheckDiscardChanges, then reloads the fields through UpdateInputItems, which clears the flag.
 * CheckRequiredSetting locks most of the UI until height, waist and target weight are all set. The
 * fat amount derived from weight and fat percentage is what UpdateBMI tests before it shows
 * anything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using WRecG.Properties;
using WRecG.Common;
using WRecG.ViewModel;

namespace WRecG.View
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : System.Windows.Controls.Ribbon.RibbonWindow
    {
        //////////
        // 定数 //
        //////////
        private const string DateHeader = "対象日：";

        ///////////
        // 変数郡 //
        ///////////
        private MainWindowViewModel _viewModel;                // ウィンドウで参照しているビューモデル
        private bool isEdit;                                //入力値比較。true:入力値が保存値から変更された

        /// <summary>
        /// Set up in SaveButton_Loaded and started in SaveButton_Click, so the save button's glow
        /// uses this one animation and effect pair.
        /// </summary>
        private DoubleAnimation glowDa = new DoubleAnimation ();
        private DropShadowEffect glowEff = new DropShadowEffect ();

        /// <summary>
        /// Result of CheckDiscardChanges. Accept means the user chose to keep the unsaved input,
        /// which stops navigation. Discard means the user agreed to drop it. No means there was
        /// nothing unsaved.
        /// </summary>
        private enum DiscardChanges
        {
            Accept,
            Discard,
            No
        }

        public MainWindow()
        {
            InitializeComponent();
            // The view model reads and writes its data under the same per-user config folder that
            // the folder-open, backup-delete and close logic use.
            _viewModel = new MainWindowViewModel(IO.GetUserConfigPath());
            isEdit = false;

            // タイトルにユーザ名を追加
            Title += " [ "+ System.Environment.UserName + " さんの記録 ]";
        }

        /// <summary>
        /// ウィンドウが開かれたあとに各種入力を行う
        /// </summary>
        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 基底クラスのビューにコードビハインド
            _viewModel.View = this;

            // アプリ設定が更新された場合は移行
            if (!Settings.Default.IsUpgrade)
            {
                // Upgrade copies user settings kept by a previous build of the application.
                // IsUpgrade is then saved as true, so this runs only while the stored flag is
                // still false.
                Settings.Default.Upgrade();
                Settings.Default.IsUpgrade = true;
                Settings.Default.Save();
            }

            // ウィンドウのレイアウト
            Double temp = Settings.Default.WindowLeft;
            // Out-of-range saved positions fall back to 0. For example, a saved Left of -8 or 2500
            // puts the window at the left edge.
            if (temp < 0 || 2000 < temp) temp = 0;
            Left = temp;

            temp = Settings.Default.WindowTop;
            if (temp < 0 || 1500 < temp) temp = 0;
            Top = temp;

            temp = Settings.Default.WindowWidgh;
            // Any saved size under 380 is treated as unusable and replaced by the default, so a
            // width of 200 becomes 1000 and a height of 200 becomes 700.
            Width = temp < 380 ? 1000 : temp;

            temp = Settings.Default.WindowHeight;
            Height = temp < 380 ? 700 : temp;

            if (Settings.Default.WindowMaximized)
            {
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowState = WindowState.Normal;
            }

            // 表示グラフの設定
            switch (Settings.Default.GraphViewRange)
            {
                // The stored value is the month count. Any value other than 2, 3, 6 or 12 selects
                // one month, which matches the fallback of 1 written in RibbonWindow_Closing.
                case 2:
                    viewMonth2Button.IsChecked = true;
                    break;
                case 3:
                    viewMonth3Button.IsChecked = true;
                    break;
                case 6:
                    viewMonth6Button.IsChecked = true;
                    break;
                case 12:
                    viewMonth12Button.IsChecked = true;
                    break;
                default:
                    viewMonth1Button.IsChecked = true;
                    break;
            }

            // 表示アイテムの設定
            switch (Settings.Default.GraphItemLine)
            {
                // 1 or any unknown value selects weight with fat percentage. This is the same code
                // RibbonWindow_Closing writes when neither of the other two buttons is checked.
                case 2:
                    weightAndFatWeightButton.IsChecked = true;
                    break;
                case 3:
                    weightWithFatWeightAndFatPercentageButton.IsChecked = true;
                    break;
                default:
                    weightAndFatPercentageButton.IsChecked = true;
                    break;
            }
            mainScaleCheck.IsChecked = Settings.Default.GraphMainScaleShow;
            subScaleCheck.IsChecked = Settings.Default.GraphSubScaleShow;
            goalWeightCheck.IsChecked = Settings.Default.GraphItemTargetWeightShow;
            markerCheck.IsChecked = Settings.Default.GraphMarkerShow;

            switch (Settings.Default.LineStrokeThickness)   // 線の太さ設定
            {
                // The stored value is the stroke thickness. 2, 3 and 5 map to line1..line3, and
                // anything else maps to line0, which RibbonWindow_Closing saves back as 1.
                case 2:
                    lineGallery.SelectedItem = line1;
                    break;
                case 3:
                    lineGallery.SelectedItem = line2;
                    break;
                case 5:
                    lineGallery.SelectedItem = line3;
                    break;
                default:
                    lineGallery.SelectedItem = line0;
                    break;
            }

            // 当日の入力データ表示
            targetDateLabel.Content = DateHeader + _viewModel.SetTodayToTargetDate();
            // Runs after the target date is set to today, so the fields show today's stored
            // values.
            UpdateInputItems();

            // 必須項目の設定チェック
            CheckRequiredSetting();

            // Ribbonのコンテキストメニュー非表示化
            Ribbon.ContextMenu = null;
            dayGroup.ContextMenu = null;
            movePrevMonthButton.ContextMenu = null;
            movePrevDayButton.ContextMenu = null;
            moveTodayButton.ContextMenu = null;
            moveNextDayButton.ContextMenu = null;
            moveNextMonthButton.ContextMenu = null;
            viewGroup.ContextMenu = null;
            viewInputDataButton.ContextMenu = null;
            rangeGroup.ContextMenu = null;
            viewMonth1Button.ContextMenu = null;
            viewMonth2Button.ContextMenu = null;
            viewMonth3Button.ContextMenu = null;
            viewMonth6Button.ContextMenu = null;
            viewMonth12Button.ContextMenu = null;
            itemGroup.ContextMenu = null;
            weightAndFatPercentageButton.ContextMenu = null;
            weightAndFatWeightButton.ContextMenu = null;
            weightWithFatWeightAndFatPercentageButton.ContextMenu = null;
            mainScaleCheck.ContextMenu = null;
            subScaleCheck.ContextMenu = null;
            goalWeightCheck.ContextMenu = null;
            markerCheck.ContextMenu = null;
            lineStrokeThicknessList.ContextMenu = null;
            optionGroup.ContextMenu = null;
            optionButton.ContextMenu = null;
            maintenanceGroup.ContextMenu = null;
            csvExportButton.ContextMenu = null;
            csvImportButton.ContextMenu = null;
            configFolderOpenButton.ContextMenu = null;
            deleteButton.ContextMenu = null;
            backupDeleteButton.ContextMenu = null;
            helpGroup.ContextMenu = null;
            helpButton.ContextMenu = null;
            aboutGroup.ContextMenu = null;
            aboutButton.ContextMenu = null;

            weight.Focus();

            // Cleared last, after every control has been filled from settings and data, so the
            // window starts with no pending edit.
            isEdit = false;
        }
        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isEdit)
            {
                // Any answer other than Yes cancels the close before anything is saved, leaving
                // the window and its unsaved input as they were.
                if (MessageBox.Show("入力データが保存されていませんが、変更を破棄しますか？", "確認", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }
            }

            // ウィンドウのサイズ、表示状態を保存
            Settings.Default.WindowLeft = Left;
            Settings.Default.WindowTop = Top;
            Settings.Default.WindowWidgh = Width;
            Settings.Default.WindowHeight = Height;
            Settings.Default.WindowMaximized = WindowState == WindowState.Maximized;

            // グラフ表示月を保存
            int temp;
            // The checked range button is mapped back to the month count read in
            // RibbonWindow_Loaded. If none is checked, 1 is stored.
            if (viewMonth1Button.IsChecked == true)
            {
                temp = 1;
            }
            else if (viewMonth2Button.IsChecked == true)
            {
                temp = 2;
            }
            else if (viewMonth3Button.IsChecked == true)
            {
                temp = 3;
            }
            else if (viewMonth6Button.IsChecked == true)
            {
                temp = 6;
            }
            else if (viewMonth12Button.IsChecked == true)
            {
                temp = 12;
            }
            else
            {
                temp = 1;
            }
            Settings.Default.GraphViewRange = temp;

            // グラフ表示体重データ種別を保存
            if (weightAndFatWeightButton.IsChecked == true)
            {
                temp = 2;
            }
            else if (weightWithFatWeightAndFatPercentageButton.IsChecked == true)
            {
                temp = 3;
            }
            else
            {
                temp = 1;
            }
            Settings.Default.GraphItemLine = temp;

            // グラフ表示体重項目表示状態を保存
            Settings.Default.GraphMainScaleShow = mainScaleCheck.IsChecked == true;
            Settings.Default.GraphSubScaleShow = subScaleCheck.IsChecked == true;
            Settings.Default.GraphItemTargetWeightShow = goalWeightCheck.IsChecked == true;

            // グラフ表示体重体・変化率線太さ種別を保存
            Settings.Default.GraphMarkerShow = markerCheck.IsChecked == true;
            if (lineGallery.SelectedItem == line1)
            {
                Settings.Default.LineStrokeThickness = 2;
            }
            else if (lineGallery.SelectedItem == line2)
            {
                Settings.Default.LineStrokeThickness = 3;
            }
            else if (lineGallery.SelectedItem == line3)
            {
                Settings.Default.LineStrokeThickness = 5;
            }
            else
            {
                Settings.Default.LineStrokeThickness = 1;
            }

            // Settings are written before the weight data. If the data save below fails, the close
            // is cancelled but these settings are already stored.
            Settings.Default.Save();

            // 体重情報を一時データとしてセーブ
            IList<string> errorMessages;
            // If writing the edited months fails, the errors are shown and the close is cancelled,
            // so the window stays open with its data still held in the view model.
            if (!_viewModel.SaveEditMonthsDataToFile(out errorMessages))
            {
                Opacity = 0.5;
                ErrorMessageWindow errorWindow = new ErrorMessageWindow();
                errorWindow.ShowDialog(errorMessages);

                e.Cancel = true;
                Opacity = 1.0;
            }
        }
        /// <summary>
        /// Opens the settings dialog and then re-applies the lock state, BMI text and navigation
        /// buttons, since height, waist, birth date and target weight may have changed.
        /// </summary>
        private void OptionButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // 基本設定画面起動
            BasicSetting basicSettingSubwindow = new BasicSetting();
            Opacity = 0.5;
            // Taken before the dialog opens, so the code can tell when this dialog is what first
            // completed the required settings.
            bool beforeCheckResult = CheckRequiredSetting();
            basicSettingSubwindow.ShowDialog();

            // 各針した活性再設定
            bool nowCheckResult = CheckRequiredSetting();

            UpdateBMI();
            SetInputDayButtonEnabled();

            if (!beforeCheckResult)
            {
                if (nowCheckResult)
                {
                    // Only when the settings have just gone from incomplete to complete is the
                    // user taken to the input tab.
                    Ribbon.SelectedIndex = 0;    //保存されたら入力タブに移動
                }
            }
            Opacity = 1.0;
        }
        /// <summary>
        /// 必須入力を満たしているかチェック
        /// </summary>
        /// <returns>true:満たしている</returns>
        private bool CheckRequiredSetting()
        {
            // A zero height, waist or target weight counts as not set. While any one is zero, the
            // input panel and the day, view, range, item and maintenance groups are disabled. The
            // option group stays enabled so the settings can still be reached.
            if (Settings.Default.Height == 0 || Settings.Default.Waist == 0 || Settings.Default.TargetWeight == 0)
            {
                firstStepGuideText.Visibility = Visibility.Visible;
                leftPanel.IsEnabled = false;
                leftPanel.Opacity = 0.2;
                dayGroup.IsEnabled = false;
                viewGroup.IsEnabled = false;
                rangeGroup.IsEnabled = false;
                itemGroup.IsEnabled = false;
                maintenanceGroup.IsEnabled = false;

                return false;
            }
            else
            {
                firstStepGuideText.Visibility = Visibility.Collapsed;
                leftPanel.IsEnabled = true;
                leftPanel.Opacity = 1.0;
                dayGroup.IsEnabled = true;
                viewGroup.IsEnabled = true;
                rangeGroup.IsEnabled = true;
                itemGroup.IsEnabled = true;
                maintenanceGroup.IsEnabled = true;

                // The graph is redrawn only when the required settings are present.
                _viewModel.ReDrawGraph();

                return true;
            }
        }
        /// <summary>
        /// Asks about unsaved input only when isEdit is set. The navigation handlers proceed on
        /// Discard or No and stay put on Accept.
        /// </summary>
        private DiscardChanges CheckDiscardChanges()
        {
            DiscardChanges ret;
            if (isEdit)
            {
                if (MessageBox.Show("入力データが保存されていませんが、変更を破棄しますか？", "確認", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ret = DiscardChanges.Discard;
                }
                else
                {
                    ret = DiscardChanges.Accept;
                }
            }
            else
            {
                ret = DiscardChanges.No;
            }
            return ret;
        }
        /// <summary>
        /// Loads the stored values for the view model's target date into the three fields. It then
        /// recomputes the fat amount, the BMI text and the date buttons, in that order, because
        /// UpdateBMI reads the fat amount label.
        /// </summary>
        private void UpdateInputItems()
        {
            double? weightValue;
            double? bodyFatPercentageValue;
            string memo;
            _viewModel.GetTargetDateParam(_viewModel.GetTargetDateString(), out weightValue, out bodyFatPercentageValue, out memo);

            weight.Value = weightValue;
            bodyFatPercentage.Value = bodyFatPercentageValue;
            memoTextBox.Text = memo;

            UpdateAmountOfFat();
            UpdateBMI();
            SetInputDayButtonEnabled();

            // Filling the fields above marks them as edited through their change handlers, so the
            // flag is cleared after loading.
            isEdit = false;
        }
        /// <summary>
        /// Limits navigation to the range from the birth date to today. The day buttons compare
        /// full dates, and the month buttons compare the first day of each month.
        /// </summary>
        private void SetInputDayButtonEnabled()
        {
            DateTime dob = Settings.Default.DateOfBirth;
            DateTime now = DateTime.Today;
            DateTime date = _viewModel.TargetDate;

            // 選択関数の設定有効状態
            if (dob >= date)
            {
                movePrevDayButton.IsEnabled = false;
            }
            else
            {
                movePrevDayButton.IsEnabled = true;
            }

            // The dates are reduced to the first of their month by formatting and parsing. For
            // example, a birth date of 1990-05-20 and a target of 1990-05-31 both become
            // 1990-05-01. Previous day stays enabled, but previous month is disabled.
            DateTime dobMonth = DateTime.Parse(dob.ToString("yyyy/MM/01"));
            DateTime dateMonth = DateTime.Parse(date.ToString("yyyy/MM/01"));
            if (dobMonth >= dateMonth)
            {
                movePrevMonthButton.IsEnabled = false;
            }
            else
            {
                movePrevMonthButton.IsEnabled = true;
            }

            // With the target at today or later, next day is disabled, so no date after today can
            // be chosen through this button.
            if (now <= date)
            {
                moveNextDayButton.IsEnabled = false;
            }
            else
            {
                moveNextDayButton.IsEnabled = true;
            }

            DateTime nowMonth = DateTime.Parse(now.ToString("yyyy/MM/01"));
            if (nowMonth <= dateMonth)
            {
                moveNextMonthButton.IsEnabled = false;
            }
            else
            {
                moveNextMonthButton.IsEnabled = true;
            }
        }
        private void MovePrevMonthButton_Click(object sender, RoutedEventArgs e)
        {
            // Navigation happens only if the user did not choose to keep unsaved input. Each move
            // updates the date label with the string the view model returns, then reloads the
            // fields.
            if (CheckDiscardChanges() != DiscardChanges.Accept)
            {
                targetDateLabel.Content = DateHeader + _viewModel.SetPrevMonthToTargetDate();
                UpdateInputItems();
            }
        }
        private void MovePrevDayButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckDiscardChanges() != DiscardChanges.Accept)
            {
                targetDateLabel.Content = DateHeader + _viewModel.SetPrevDayToTargetDate();
                UpdateInputItems();
            }
        }
        private void MoveTodayButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckDiscardChanges() != DiscardChanges.Accept)
            {
                targetDateLabel.Content = DateHeader + _viewModel.SetTodayToTargetDate();
                UpdateInputItems();
            }
        }
        private void MoveNextDayButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckDiscardChanges() != DiscardChanges.Accept)
            {
                targetDateLabel.Content = DateHeader + _viewModel.SetNextDayToTargetDate();
                UpdateInputItems();
            }
        }
        private void MoveNextMonthButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckDiscardChanges() != DiscardChanges.Accept)
            {
                targetDateLabel.Content = DateHeader + _viewModel.SetNextMonthToTargetDate();
                UpdateInputItems();
            }
        }
        /// <summary>
        /// The list dialog receives the same view model instance, so it works on the data this
        /// window holds.
        /// </summary>
        private void ViewInputDataButton_Click(object sender, RoutedEventArgs e)
        {
            Opacity = 0.5;
            ListWindow listWindow = new ListWindow();
            listWindow.ShowDialog(_viewModel);
            Opacity = 1.0;
        }
        private void Weight_KeyDown(object sender, KeyEventArgs e)
        {
            // Shift+Tab from the weight field wraps back to the save button. Together with
            // SaveButton_KeyDown this keeps Tab focus cycling within the input area.
            if (((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift) && (e.Key == Key.Tab))
            {
                e.Handled = true;
                saveButton.Focus();
            }
            else if (e.Key == Key.Return)
            {
                // Return moves through the fields in order: weight, then fat percentage, then
                // memo.
                bodyFatPercentage.Focus();
            }
        }
        private void BodyFatPercentage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                memoTextBox.Focus();
            }
        }
        private void SaveButton_KeyDown(object sender, KeyEventArgs e)
        {
            // A plain Tab on the save button wraps forward to the weight field. Shift+Tab is left
            // to normal focus handling.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift && e.Key == Key.Tab)
            {
                e.Handled = true;
                weight.Focus();
            }
        }
        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Weight is the only required value. Fat percentage may be null and is passed on as
            // is.
            if (weight.Value == null)
            {
                MessageBox.Show("体重を入力してください");
                weight.Focus();
                return;
            }

            // The save time is passed to the view model as a formatted string, in the same format
            // used for CSV import.
            _viewModel.SaveTargetDate((Double)weight.Value, bodyFatPercentage.Value, memoTextBox.Text, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));

            _viewModel.EditMonthsSave();      // 作成している体重データを一時的に保存

            UpdateBMI();
            _viewModel.ReDrawGraph();

            // 保存ボタンを が 光らせる
            glowEff.BeginAnimation(DropShadowEffect.BlurRadiusProperty, glowDa);

            // 保存したら体重入力欄にフォーカスを戻す
            weight.Focus();

            // 入力値保存済みに設定
            isEdit = false;
        }
        private void TextItem_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateAmountOfFat();
        }
        /// <summary>
        /// Fat mass in kg is weight times percentage divided by 100, rounded to one decimal with
        /// halves going up. For example, 60.0 kg at 25.0 % gives 15.0. If either value is missing,
        /// the label is emptied, and UpdateBMI treats that as "show nothing".
        /// </summary>
        private void UpdateAmountOfFat()
        {
            if (weight.Value == null || bodyFatPercentage.Value == null)
            {
                amountOfFat.Content = "";
                return;
            }

            amountOfFat.Content = Math.Round(((double)(weight.Value * bodyFatPercentage.Value) / 100), 1, MidpointRounding.AwayFromZero).ToString();
        }
        /// <summary>
        /// Clears only the main text. The footer notes stay until UpdateBMI rebuilds them.
        /// </summary>
        private void ResetBMI()
        {
            BMIText.Text = "";
        }
        /// <summary>
        /// Builds the weight line and then one of three blocks chosen by the age returned by
        /// Date.GetAge. Under 5, only the weight line is shown. From 5 to 17, the Rohrer index and
        /// a standard weight are shown. From 18, BMI, three reference weights and a possible
        /// metabolic-syndrome note are shown.
        /// </summary>
        private void UpdateBMI()
        {
            BMIText.Text = "";
            BMIFooterText.Text = "";

            // An empty fat amount means weight or fat percentage is missing, so no text is shown
            // at all. A non-empty fat amount also means weight is set, which the casts below rely
            // on.
            if ((amountOfFat.Content == null) || (amountOfFat.Content.ToString() == ""))
            {
                return;
            }

            if (_viewModel.StartWeight == 0)
            {
                BMIText.Text += "あなたの体重：" + weight.Value + " kg" + "" + "\n";
            }
            else
            {
                string weightDiffMessage = "";
                // The change from the start weight is cut toward zero to 0.1 kg rather than
                // rounded. For example, +5.37 gives 53.7, then 53, shown as (＋5.3 kg). A change of
                // -2.46 gives -24.6, then -24, shown as (－2.4 kg). A result of exactly 0 shows no
                // bracket.
                double temp = ((Double)weight.Value - _viewModel.StartWeight) * 10;
                if (0 < temp)
                {
                    temp = Math.Floor(temp);
                }
                else
                {
                    temp = Math.Ceiling(temp);
                }
                Double weightDiff = temp / 10;

                if (weightDiff < 0)
                {
                    weightDiffMessage = weightDiffMessage + " (－" + weightDiff * -1 + " kg)";
                }
                else if (0 < weightDiff)
                {
                    weightDiffMessage = weightDiffMessage + " (＋" + weightDiff + " kg)";
                }
                else
                {
                    weightDiffMessage = "";
                }

                BMIText.Text += "あなたの体重：" + weight.Value + " kg" + weightDiffMessage + "\n";
            }

            double height = Settings.Default.Height / 100;
            var age = Date.GetAge(Settings.Default.DateOfBirth);
            if (age < 5)
            {
                //5歳未満は何もしない。
            }
            else if (age < 18)
            {
                // The Rohrer index is weight divided by Settings.Default.Height cubed, times 10^7,
                // truncated to an integer. For example, 40 kg at a Height of 150 gives 40 /
                // 3,375,000 × 10^7 ≈ 118.5, so 118, which is in the 115–144 band.
                int rohrer = (int)((double)weight.Value / (Settings.Default.Height * Settings.Default.Height * Settings.Default.Height) * 10000000);
                BMIText.Text += "ローレル指数：" + rohrer;
                if (rohrer < 100)
                {
                    BMIText.Text += "＝やせすぎ" + "\n";
                }
                else if (rohrer < 115)
                {
                    BMIText.Text += "＝やせぎみ" + "\n";
                }
                else if (rohrer < 145)
                {
                    BMIText.Text += "＝ふつう" + "\n";
                }
                else if (rohrer < 160)
                {
                    BMIText.Text += "＝ふとりぎみ" + "\n";
                }
                else
                {
                    BMIText.Text += "＝ふとりすぎ" + "\n";
                }

                // The standard weight here is height cubed times 13 using the height variable. A
                // height of 1.5 gives 43.875, shown as 43.9.
                BMIText.Text += "標準体重：" + Math.Round(height * height * height * 13, 1, MidpointRounding.AwayFromZero).ToString("F1") + " kg" + "\n";

                BMIFooterText.Text += "* \"あなたの体重\"の( )内は記録開始時との差です。\n";
                BMIFooterText.Text += "* ローレル指数は身長と体重から算出しています。\n";
                BMIFooterText.Text += "* 標準体重は身長から算出しています。\n";
            }
            else
            {
                // BMI is weight divided by height squared, rounded to one decimal before it is
                // classified. For example, 70 kg and a height of 1.75 give 22.857, so 22.9, which
                // falls in the 18.5–24.9 band.
                double bmiTemp = Math.Round((((Double)weight.Value / (height * height))), 1, MidpointRounding.AwayFromZero);

                BMIText.Text += "BMI：" + bmiTemp.ToString("F1") + "＝";
                if (bmiTemp < 18.5)
                {
                    BMIText.Text += "低体重(やせ)" + "\n";
                }
                else if (bmiTemp < 25)
                {
                    BMIText.Text += "普通体重" + "\n";
                }
                else if (bmiTemp < 30)
                {
                    BMIText.Text += "肥満(1度)" + "\n";
                }
                else if (bmiTemp < 35)
                {
                    BMIText.Text += "肥満(2度)" + "\n";
                }
                else if (bmiTemp < 40)
                {
                    BMIText.Text += "高度肥満(3度)" + "\n";
                }
                else
                {
                    BMIText.Text += "高度肥満(4度)" + "\n";
                }

                // The reference weights are height squared times 22, 20 and 18. A height of 1.75
                // gives 67.4, 61.3 and 55.1.
                BMIText.Text += "標準体重：" + Math.Round((height * height * 22), 1, MidpointRounding.AwayFromZero).ToString("F1") + " kg" + "\n";
                BMIText.Text += "美容体重：" + Math.Round((height * height * 20), 1, MidpointRounding.AwayFromZero).ToString("F1") + " kg" + "\n";
                BMIText.Text += "モデル体重：" + Math.Round((height * height * 18), 1, MidpointRounding.AwayFromZero).ToString("F1") + " kg" + "\n";

                BMIFooterText.Text += "* \"あなたの体重\"の( )内は記録開始時との差です。\n";
                BMIFooterText.Text += "* BMIは身長と体重から算出しています。\n";
                BMIFooterText.Text += "* 標準体重、美容体重、モデル体重は身長から算出しています。\n";

                // The metabolic-syndrome note needs a BMI of 25 or more and a waist of at least 85
                // when Man is set, or at least 90 otherwise.
                if (bmiTemp >= 25)
                {
                    if (
                        (Settings.Default.Man && Settings.Default.Waist >= 85) ||
                        (!Settings.Default.Man && Settings.Default.Waist >= 90)
                       )
                    {
                        BMIText.Text += "メタボリックシンドローム(内臓脂肪症候群)の可能性あり" + "\n";

                        BMIFooterText.Text += "* メタボリックシンドロームは性別、BMI、腹囲から算出しています。\n";
                    }
                }
            }
        }
        private void CsvExportButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "CSV (*.csv)|*.csv";
            // Cancelling the dialog ends the export with nothing written.
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            IList<string> sMsg;
            if (!_viewModel.ExportCsvFile(dialog.FileName, out sMsg))
            {
                Opacity = 0.5;
                ErrorMessageWindow errorWindow = new ErrorMessageWindow();
                errorWindow.ShowDialog(sMsg);
                Opacity = 1.0;
            }
        }

        private void CsvImportButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "CSV (*.csv)|*.csv";
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // Imported months are written to their month files when the window closes.
            IList<string> sMsg;
            // The current time string is passed along as the save time of the imported rows.
            if (!_viewModel.ImportCsvFile(dialog.FileName, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), out sMsg))
            {
                Opacity = 0.5;
                ErrorMessageWindow errorWindow = new ErrorMessageWindow();
                errorWindow.ShowDialog(sMsg);
                Opacity = 1.0;
            }

            // The graph and the fields are refreshed even when the import reported errors.
            // Reloading the fields replaces any unsaved input for the target date.
            _viewModel.ReDrawGraph();
            UpdateInputItems();
        }

        private void ConfigFolderOpenButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(
                "設定フォルダを開きます。\nここにはあなたが今までに入力した情報が格納されています。\n" +
                "中にあるファイルを間違って削除しないように注意してください。\nよろしいですか？",
                "確認",
                MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                // Passing a folder path to Process.Start opens it in the shell's file browser.
                System.Diagnostics.Process.Start(IO.GetUserConfigPath());
            }
        }
        private void DeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Opacity = 0.5;
            DeleteWindow deleteWindow = new DeleteWindow();
            deleteWindow.ShowDialog(_viewModel);
            Opacity = 1.0;

            // If the delete dialog left the target month with no daily entries, the file for that
            // month is removed too. The view is then reset to today either way.
            var yyyymm = _viewModel.TargetDate.ToString("yyyyMM");
            if (_viewModel.GetTargetMonthDailyWeightDataCount(yyyymm) == 0)
            {
                // エラーのあるなしは戻り値(DeleteTargetMonthFileの結果)で判断する。
                IList<string> sMsg;
                if (!_viewModel.DeleteTargetMonthFile(yyyymm, out sMsg))
                {
                    Opacity = 0.5;
                    ErrorMessageWindow errorWindow = new ErrorMessageWindow();
                    errorWindow.ShowDialog(sMsg);
                    Opacity = 1.0;
                }
            }

            targetDateLabel.Content = DateHeader + _viewModel.SetTodayToTargetDate();
            UpdateInputItems();
        }

        private void BackupDeleteButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (MessageBox.Show("バックアップデータを削除します。よろしいですか？", "確認", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                IList<string> result = new List<string>();
                // Only *.bak files in the config folder are removed. A failure on one file is
                // recorded and the loop goes on to the rest, so every error is shown together at
                // the end.
                foreach (var backupFile in System.IO.Directory.GetFiles(IO.GetUserConfigPath(), "*.bak"))
                {
                    try
                    {
                        System.IO.File.Delete(backupFile);
                    }
                    catch (System.Exception ex)
                    {
                        result.Add(ex.Message);
                    }
                }

                // 処理結果表示
                if (result.Count != 0)
                {
                    Opacity = 0.5;
                    ErrorMessageWindow errorWindow = new ErrorMessageWindow();
                    errorWindow.ShowDialog(result);
                    Opacity = 1.0;
                }
            }
        }
        private void GraphRelatedButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _viewModel.ReDrawGraph();
        }
        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The help file is found by swapping the last three characters of the executable path
            // for "chm". For example, C:\App\WRecG.exe becomes C:\App\WRecG.chm.
            System.Diagnostics.Process.Start(assemblyLocation.Substring(0, assemblyLocation.Length-3) + "chm");
        }

        /// <summary>
        /// Any change to weight or fat percentage marks the input as unsaved. It also blanks the
        /// BMI text until a save or reload rebuilds it from the new values.
        /// </summary>
        private void Text_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isEdit = true;
            ResetBMI();
        }

        /// <summary>
        /// Sets the effect's blur to 0 so the button shows no glow at rest. Each flash then lasts
        /// 0.1 s up and 0.1 s back, because AutoReverse replays the animation in reverse.
        /// </summary>
        private void SaveButton_Loaded(object sender, RoutedEventArgs e)
        {
            glowEff.Color = System.Windows.Media.Colors.LightBlue;
            glowEff.BlurRadius = 0;
            glowEff.ShadowDepth = 0;
            saveButton.Effect = glowEff;

            glowDa.From = 0;
            glowDa.To = 100;
            glowDa.AutoReverse = true;
            glowDa.Duration = TimeSpan.Parse("0:0:0.1");
        }

        private void GraphCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the graph switches to the ribbon's second tab. InputArea_MouseDown switches
            // back to the first tab.
            Ribbon.SelectedIndex = 1;
        }

        private void MemoTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            isEdit = true;
        }

        private void MemoTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            memoTextBox.CaretIndex = 0;    //入力はじめの場所
            memoTextBox.ScrollToHome();    //テキスト全行ではなく、はじめの行を表示
        }

        private void RibbonWindow_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                // Focus moves to the save button before the click is raised. The field being
                // edited therefore loses focus first, and its LostFocus handling, such as the fat
                // amount update, runs before the save.
                saveButton.Focus();
                saveButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }

        private void AboutButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The version shown is the file version read from the running assembly's file.
            var asm_VerText = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;

            MessageBox.Show("体重記録・グラフ表示ツール　Version " + asm_VerText);

        }

        private void InputArea_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Ribbon.SelectedIndex = 0;
        }

        private void lineGallery_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Changing the line thickness only redraws the graph. The chosen item is stored in the
            // settings when the window closes.
            _viewModel.ReDrawGraph();
        }
    }
}
