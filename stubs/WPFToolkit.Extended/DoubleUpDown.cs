// Extended WPF Toolkit の DoubleUpDown の代替(スタブ)です。
// 本物のライブラリはこの環境で入手できないため、WRecG が使うメンバーだけを TextBox の上に実装しています。
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// 数値(double)入力ボックス
    /// </summary>
    public class DoubleUpDown : TextBox
    {
        #region インスタンス変数

        private bool _isSyncing;      // 値と表示文字の相互更新中

        #endregion

        #region 依存関係プロパティ

        /// <summary>
        /// 値のプロパティ
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(DoubleUpDown), new FrameworkPropertyMetadata(null, OnValueChanged));

        #endregion

        #region プロパティ

        /// <summary>
        /// 値(空欄は null)
        /// </summary>
        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// 上下キーで増減する量
        /// </summary>
        public double Increment { get; set; } = 1.0;

        /// <summary>
        /// 表示書式
        /// </summary>
        public string FormatString { get; set; } = "";

        #endregion

        #region イベント

        /// <summary>
        /// 値の変更(コードからの設定も含む)
        /// </summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged;

        #endregion

        #region メソッド

        /// <summary>
        /// 値の変更時に表示を更新し、ValueChanged を発生させる
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DoubleUpDown box = (DoubleUpDown)d;
            // 入力中の文字は書き換えない
            if (!box._isSyncing)
            {
                box.ShowValue();
            }
            // ValueChanged is raised here as a plain event with the box as sender. The toolkit
            // raises it as a bubbling routed event, so handlers attached on ancestor elements are
            // reached there but not with this stub.
            box.ValueChanged?.Invoke(box, new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue));
        }

        /// <summary>
        /// 値を書式に合わせて表示
        /// </summary>
        private void ShowValue()
        {
            _isSyncing = true;
            Text = Value.HasValue ? Value.Value.ToString(FormatString) : "";
            _isSyncing = false;
        }

        /// <summary>
        /// 入力文字から値を設定(空欄は null、数値でない文字は値を変えない)
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_isSyncing)
            {
                return;
            }
            double value;
            _isSyncing = true;
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
            }
            else if (double.TryParse(Text, out value))
            {
                Value = value;
            }
            _isSyncing = false;
        }

        /// <summary>
        /// 上下キーで値を増減
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = (Value ?? 0.0) + (e.Key == Key.Up ? Increment : -Increment);
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// フォーカスを失ったら書式どおりに表示
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            ShowValue();
            base.OnLostFocus(e);
        }

        #endregion
    }
}
