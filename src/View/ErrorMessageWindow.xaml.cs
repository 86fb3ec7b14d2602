/*
 * Shows a list of error message strings, one list entry per message, in a modal window that the
 * Close command shuts.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;

namespace WRecG.View
{
    /// <summary>
    /// ErrorMessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class ErrorMessageWindow : Window
    {
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ErrorMessageWindow()
        {
            InitializeComponent();
            CommandBinding c = new CommandBinding(ApplicationCommands.Close);
            c.Executed += new ExecutedRoutedEventHandler(CloseExecuted);
            this.CommandBindings.Add(c);
        }

        #endregion

        /// <summary>
        /// エラーメッセージ一覧ウィンドウを表示
        /// </summary>
        /// <param name="messages">エラーメッセージリスト</param>
        public void ShowDialog(IList<string> messages)
        {
            // Clearing first keeps messages from an earlier call out of the list, and an empty
            // list opens an empty window.
            ListArea.Items.Clear();     // リストの初期化
            foreach (string message in messages)
            {
                ListArea.Items.Add(message);
            }

            // The base ShowDialog blocks until the user closes the window.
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
