/*
 * A ComboBox whose template supplies a Popup and a CheckButton4Popup toggle. Each selection change
 * unchecks the toggle. Each template application first drops references to the previous template's
 * parts, clearing values set on them, then looks the parts up again. SelectedItemTemplate is a
 * plain DataTemplate property that the template can bind to.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace selleVik.WpfToolkits.Controls
{
    /// <summary>
    /// These names must match the template's element names exactly, including the "Part_" casing
    /// used here.
    /// </summary>
    [TemplatePart(Name = "Part_Popup", Type = typeof(System.Windows.Controls.Primitives.Popup))]
    [TemplatePart(Name = "Part_ToggleButton", Type = typeof(CheckButton4Popup))]
    public class RadioSelector : System.Windows.Controls.ComboBox
    {
        public static readonly DependencyProperty SelectedItemTemplateProperty = DependencyProperty.Register
        (
            "SelectedItemTemplate"
            , typeof(DataTemplate)
            , typeof(RadioSelector)
            , new PropertyMetadata(null)
        );

        static RadioSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadioSelector), new FrameworkPropertyMetadata(typeof(RadioSelector)));
        }

        private System.Windows.Controls.Primitives.Popup _partPopup = null;
        private CheckButton4Popup _partCheckButton = null;

        public RadioSelector()
        {

        }


        public DataTemplate SelectedItemTemplate
        {
            get { return (DataTemplate)GetValue(SelectedItemTemplateProperty); }
            set { SetValue(SelectedItemTemplateProperty, value); }
        }

        /// <summary>
        /// The toggle is unchecked before base raises SelectionChanged; before the template is
        /// applied the field is null and this step is skipped.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (_partCheckButton != null)
            {
                _partCheckButton.IsChecked = false;
            }
            base.OnSelectionChanged(e);
        }
        public override void OnApplyTemplate()
        {
            // Releasing first means that if the new template lacks a part, the field ends up null
            // rather than pointing into the old template.
            ReleaseOldTemplate();
            _partPopup = GetTemplateChild("Part_Popup") as System.Windows.Controls.Primitives.Popup;
            _partCheckButton = GetTemplateChild("Part_ToggleButton") as CheckButton4Popup;
            base.OnApplyTemplate();
        }

        private void ReleaseOldTemplate()
        {
            if (_partPopup != null)
            {
                // ClearValue removes only the local Style and Placement values on the old
                // elements, leaving style-set or template-set values in place.
                _partPopup.ClearValue(StyleProperty);
                _partPopup.ClearValue(Popup.PlacementProperty);
                _partPopup = null;
            }
            if (_partCheckButton != null)
            {
                _partCheckButton.ClearValue(StyleProperty);
                _partCheckButton = null;
            }
        }
    }
}
