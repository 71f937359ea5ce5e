/*
 * A ToggleButton switch whose template animation key frames take their values from code. The
 * unchecked frame for the thumb gets the negative of (Width - ThumbWidth), the unchecked
 * background and border frames get their colors, and the "border" element gets a brush from
 * CheckedBorder. OnApplyTemplate writes all of these once. Later changes to ThumbWidth,
 * UnCheckBackground and UnCheckBorder rewrite their frames through change callbacks, while
 * CheckedBorder and CheckBackground have no callbacks in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace selleVik.WpfToolkits.Controls
{
    [TemplatePart(Name = "PART_UncheckedStoryFrame", Type = typeof(EasingDoubleKeyFrame))]
    [TemplatePart(Name = "PART_UncheckedBackgroundStoryFrame", Type = typeof(EasingColorKeyFrame))]
    [TemplatePart(Name = "PART_UncheckedBorderStoryFrame", Type = typeof(EasingColorKeyFrame))]
    [TemplatePart(Name = "border", Type = typeof(Border))]
    public class Switch : ToggleButton
    {
        public static readonly DependencyProperty UnCheckedContentProperty =
          DependencyProperty.Register("UnCheckedContent", typeof(object), typeof(Switch), new PropertyMetadata(null));

        public object UnCheckedContent
        {
            get { return GetValue(UnCheckedContentProperty); }
            set { SetValue(UnCheckedContentProperty, value); }
        }

        /// <summary>
        /// Default thumb width 30; a change recomputes the unchecked frame's offset.
        /// </summary>
        public static readonly DependencyProperty ThumbWidthProperty =
           DependencyProperty.Register("ThumbWidth", typeof(double), typeof(Switch), new PropertyMetadata(30.0, UpdateVisualDistance));

        public double ThumbWidth
        {
            get { return (double)GetValue(ThumbWidthProperty); }
            set { SetValue(ThumbWidthProperty, value); }
        }

        /// <summary>
        /// Before the template is applied GetTemplateChild finds nothing, so no frame is written;
        /// OnApplyTemplate applies the value later.
        /// </summary>
        private static void UpdateVisualDistance(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sw = d as Switch;

            var newValue = (double)e.NewValue;
            var horizontalDistance = sw.GetTemplateChild("PART_UncheckedStoryFrame") as EasingDoubleKeyFrame;
            if (horizontalDistance != null)
            {
                // Uses the explicit Width, and runs only when ThumbWidth changes, not when Width
                // changes. Example: Width 60 and ThumbWidth 20 give a frame value of -40.
                var value = sw.Width - newValue;
                horizontalDistance.Value = value * -1;
            }
        }


        public Color CheckBackground
        {
            get { return (Color)GetValue(CheckBackgroundProperty); }
            set { SetValue(CheckBackgroundProperty, value); }
        }

        // Using a DependencyProperty as the backing store for CheckBackground.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CheckBackgroundProperty =
            DependencyProperty.Register("CheckBackground", typeof(Color), typeof(Switch), new PropertyMetadata(ColorConverter.ConvertFromString("#FF9FD3FE")));

        /// <summary>
        /// Read only in OnApplyTemplate, so a later change does not recolor the border.
        /// </summary>
        public Color CheckedBorder
        {
            get { return (Color)GetValue(CheckedBorderProperty); }
            set { SetValue(CheckedBorderProperty, value); }
        }

        public static readonly DependencyProperty CheckedBorderProperty =
            DependencyProperty.Register("CheckedBorder", typeof(Color), typeof(Switch), new PropertyMetadata(ColorConverter.ConvertFromString("#FF50ADE2")));



        public Color UnCheckBackground
        {
            get { return (Color)GetValue(UnCheckBackgroundProperty); }
            set { SetValue(UnCheckBackgroundProperty, value); }
        }

        /// <summary>
        /// The change callback copies the new color into the unchecked background key frame.
        /// </summary>
        public static readonly DependencyProperty UnCheckBackgroundProperty =
            DependencyProperty.Register("UnCheckBackground", typeof(Color), typeof(Switch), new PropertyMetadata(ColorConverter.ConvertFromString("#FFECECEC"), UncheckBackgroundChanged));


        private static void UncheckBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sw = d as Switch;
            var uncheckedBackground = (Color)e.NewValue;
            // The frame must be an EasingColorKeyFrame named exactly
            // PART_UncheckedBackgroundStoryFrame; otherwise the new color is not written.
            var unCheckedBg = sw.GetTemplateChild("PART_UncheckedBackgroundStoryFrame") as EasingColorKeyFrame;
            if (unCheckedBg != null)
            {
                unCheckedBg.Value = uncheckedBackground;
            }
        }


        public Color UnCheckBorder
        {
            get { return (Color)GetValue(UnCheckBorderProperty); }
            set { SetValue(UnCheckBorderProperty, value); }
        }

        public static readonly DependencyProperty UnCheckBorderProperty =
            DependencyProperty.Register("UnCheckBorder", typeof(Color), typeof(Switch), new PropertyMetadata(ColorConverter.ConvertFromString("#FFD0D0D0"), UncheckBorderChanged));

        private static void UncheckBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sw = d as Switch;
            var uncheckBorder = (Color)e.NewValue;
            // Same pattern as the background callback, targeting the unchecked border frame.
            var unCheckedBorder = sw.GetTemplateChild("PART_UncheckedBorderStoryFrame") as EasingColorKeyFrame;
            if (unCheckedBorder != null)
            {
                unCheckedBorder.Value = uncheckBorder;
            }
        }

        static Switch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Switch), new FrameworkPropertyMetadata(typeof(Switch)));
        }

        public override void OnApplyTemplate()
        {
            var horizontalDistance = GetTemplateChild("PART_UncheckedStoryFrame") as EasingDoubleKeyFrame;
            // Example: Width 50 and ThumbWidth 30 give a frame value of -20, the same formula the
            // ThumbWidth callback uses.
            var distance = Width - ThumbWidth;
            horizontalDistance.Value = distance * -1;

            var uncheckedBg = GetTemplateChild("PART_UncheckedBackgroundStoryFrame") as EasingColorKeyFrame;
            uncheckedBg.Value = UnCheckBackground;

            var unCheckedBorderFrame = GetTemplateChild("PART_UncheckedBorderStoryFrame") as EasingColorKeyFrame;
            unCheckedBorderFrame.Value = UnCheckBorder;

            var border = GetTemplateChild("border") as Border;
            // A new brush is built from the current CheckedBorder color; the border keeps this
            // brush until the template is applied again.
            var checkedBorder = new SolidColorBrush(this.CheckedBorder);
            border.BorderBrush = checkedBorder;

            // Every frame and brush is written before base.OnApplyTemplate runs.
            base.OnApplyTemplate();
        }

    }
}
