/*
 * Shows a count badge: a change to Num, MaxNum or HiddenWhenZero re-runs Refresh, which either
 * hides the template's PartRoot border or writes the number into the TextBlock inside it. A value
 * above MaxNum is shown as "+MaxNum". Refresh does nothing until OnApplyTemplate has found both
 * parts, so property values set before the template loads only take effect when OnApplyTemplate
 * calls Refresh itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace selleVik.WpfToolkits.Controls
{
    public class NumTag : Control
    {
        /// <summary>
        /// 为零时是否隐藏
        /// </summary>
        public static readonly DependencyProperty HiddenWhenZeroProperty = DependencyProperty.Register
        (
            "HiddenWhenZero"
            , typeof(bool)
            , typeof(NumTag)
            , new PropertyMetadata(true, CommonPropertyChanged)
        );
        public bool HiddenWhenZero { get => (bool)GetValue(HiddenWhenZeroProperty); set => SetValue(HiddenWhenZeroProperty, value); }
        /// <summary>
        /// 数字
        /// </summary>
        public static readonly DependencyProperty NumProperty = DependencyProperty.Register
        (
            "Num"
            , typeof(int)
            , typeof(NumTag)
            , new PropertyMetadata(0, CommonPropertyChanged)
        );
        public int Num { get => (int)GetValue(NumProperty); set => SetValue(NumProperty, value); }

        /// <summary>
        /// 最大数值限制
        /// </summary>
        public static readonly DependencyProperty MaxNumProperty = DependencyProperty.Register
        (
            "MaxNum"
            , typeof(int)
            , typeof(NumTag)
            , new PropertyMetadata(99, CommonPropertyChanged)
        );
        public int MaxNum { get => (int)GetValue(MaxNumProperty); set => SetValue(MaxNumProperty, value); }

        /// <summary>
        /// The text block is not a named part; it must be the direct Child of the PartRoot Border,
        /// or it stays null.
        /// </summary>
        private Border _partRoot = null;
        private TextBlock _partTextBlock = null;
        private bool PartsFound() => _partRoot != null && _partTextBlock != null;

        static NumTag()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumTag), new FrameworkPropertyMetadata(typeof(NumTag)));
        }

        /// <summary>
        /// Shared change callback for all three properties, so any one of them changing redraws the
        /// whole badge from the current values.
        /// </summary>
        private static void CommonPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var numTag = d as NumTag;
            numTag?.Refresh();
        }

        private void Refresh()
        {
            // Before the template is applied both parts are null and the call is a no-op.
            if (PartsFound())
            {
                if (HiddenWhenZero && Num == 0)
                {
                    // Hidden keeps the badge's layout space, unlike Collapsed.
                    _partRoot.Visibility = Visibility.Hidden;
                }
                else
                {
                    _partRoot.Visibility = Visibility.Visible;
                    // Example: Num 150 with MaxNum 99 shows "+99", Num 99 shows "99", and a
                    // negative Num is shown as is because only the upper bound is checked.
                    if (Num > MaxNum)
                    {
                        _partTextBlock.Text = $"+{MaxNum}";
                    }
                    else
                    {
                        _partTextBlock.Text = Num.ToString();
                    }
                }
            }
        }

        public override void OnApplyTemplate()
        {
            _partRoot = GetTemplateChild("PartRoot") as Border;
            if (_partRoot != null)
            {
                _partTextBlock = _partRoot.Child as TextBlock;
            }
            // Pushes values that were set before the template existed, since their change
            // callbacks found no parts.
            Refresh();
            base.OnApplyTemplate();
        }
    }
}
