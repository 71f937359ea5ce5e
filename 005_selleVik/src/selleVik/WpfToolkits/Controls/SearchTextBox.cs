/*
 * A TextBox with a suggestion popup. The template must provide PART_Popup and PART_ListBox. The
 * popup follows keyboard focus when ItemsSource has entries, and clicking inside the box reopens
 * it. Picking a list entry clears focus, closes the popup and copies the entry into Text. While
 * the box has focus, handlers on the owning window clear focus when the window moves or when a
 * click lands outside text boxes, buttons and the list, which closes the popup through the
 * focus-within change.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace selleVik.WpfToolkits.Controls
{
    [TemplatePart(Name = "PART_Popup", Type = typeof(Popup))]
    public class SearchTextBox : TextBox
    {
        private const string PopupTemplateName = "PART_Popup";
        private Popup _dropDownPopup;
        private ListBox _listBox;

        public static readonly DependencyProperty WatermarkProperty =
          DependencyProperty.Register("Watermark", typeof(string), typeof(SearchTextBox), new PropertyMetadata(null));

        /// <summary>
        /// The list's entry count is read only when focus changes or on a click, so edits to the
        /// list do not open or close the popup by themselves.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(List<string>), typeof(SearchTextBox), new PropertyMetadata(null));

        static SearchTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public List<string> ItemsSource
        {
            get { return (List<string>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            MouseDoubleClick += SearchTextBox_MouseDoubleClick;
            _dropDownPopup = GetTemplateChild(PopupTemplateName) as Popup;
            _listBox = GetTemplateChild("PART_ListBox") as ListBox;
            // Keeps the list's selection independent of the current item of a collection view that
            // may be shared with ItemsSource.
            _listBox.IsSynchronizedWithCurrentItem = false;
            _listBox.SelectionChanged += _listBox_SelectionChanged;
        }

        private void SearchTextBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click selects all text only when there is text.
            if (!string.IsNullOrEmpty(Text))
            {
                this.SelectAll();
            }
        }

        private void _listBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives a null SelectedItem and is ignored. Clicking the entry
            // that is already selected raises no SelectionChanged, so re-picking the same entry
            // does not copy it again.
            if (_listBox.SelectedItem != null)
            {
                // Clears logical focus within the focus scope as well as keyboard focus, so focus
                // does not return to the box when the scope becomes active again.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
                Keyboard.ClearFocus(); 
                _dropDownPopup.IsOpen = false;
                this.Text = _listBox.SelectedItem.ToString();
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (e.NewValue is bool isFocusWithin)
            {
                // With a null or empty list the popup is forced closed whatever the focus state.
                if (this.ItemsSource == null || this.ItemsSource.Count == 0)
                {
                    _dropDownPopup.StaysOpen = false;
                    _dropDownPopup.IsOpen = false;
                }
                else
                {
                    // StaysOpen follows focus, so while focused the popup does not auto-close on
                    // outside clicks; closing is left to focus loss.
                    _dropDownPopup.StaysOpen = isFocusWithin;
                    _dropDownPopup.IsOpen = isFocusWithin;
                }
            }
        }


        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            // A click inside the suggestion list leaves the popup as it is; a click anywhere else
            // in the box opens it when there are suggestions.
            var anchestor = ((DependencyObject)e.OriginalSource).FindAnchestor<ListBox>();
            if (anchestor != null && anchestor == _listBox)
            {
            }
            else if (this.ItemsSource != null && this.ItemsSource.Count > 0)
                _dropDownPopup.IsOpen = true;
        }

        /// <summary>
        /// Window handlers are attached on focus and detached in OnLostFocus, so they are active
        /// only while the box has focus.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.PreviewMouseLeftButtonDown += Window_PreviewMouseLeftButtonDown;
                window.LocationChanged += Window_LocationChanged;
            }
        }

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            // Moving the window drops keyboard focus, and the focus-within handler then closes the
            // popup.
            Keyboard.ClearFocus();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.PreviewMouseLeftButtonDown -= Window_PreviewMouseLeftButtonDown;
                window.LocationChanged -= Window_LocationChanged;

            }
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Example: a click on any TextBox or Button, including this box, returns and keeps
            // focus. A click on this box's list also returns. A click on anything else, such as a
            // label, falls through and clears focus.
            if (((DependencyObject)e.OriginalSource).FindAnchestor<TextBox>() == null && ((DependencyObject)e.OriginalSource).FindAnchestor<Button>() == null)
            {
                var anchestor = ((DependencyObject)e.OriginalSource).FindAnchestor<ListBox>();
                if (anchestor != null && anchestor == _listBox)
                { return; }
            }
            else
            { return; }
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), null);
            Keyboard.ClearFocus();
        }
    }
}
