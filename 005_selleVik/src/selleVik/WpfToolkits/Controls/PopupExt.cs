/*
 * A Popup that catches Click events bubbling up from any button inside it. When CloseAfterClick is
 * true and the PlacementTarget is a CheckButton4Popup, it unchecks that button. Every click, and
 * every mouse down or up on the popup, is marked handled so it stops routing at the popup.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace selleVik.WpfToolkits.Controls
{
    public class PopupExt : Popup
    {
        public static readonly DependencyProperty CloseAfterClickProperty = DependencyProperty.Register
        (
            "CloseAfterClick"
            , typeof(bool)
            , typeof(PopupExt)
            , new PropertyMetadata(true)
        );

        static PopupExt()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupExt), new FrameworkPropertyMetadata(typeof(PopupExt)));
        }

        public PopupExt()
        {
            // Registered on the routed ButtonBase.ClickEvent, so clicks from any ButtonBase
            // descendant of the popup reach this handler.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(Popup_Click));
        }

        public bool CloseAfterClick
        {
            get { return (bool)GetValue(CloseAfterClickProperty); }
            set { SetValue(CloseAfterClickProperty, value); }
        }

        private void Popup_Click(object sender, RoutedEventArgs e)
        {

            if (CloseAfterClick)
            {
                // With a null target or a target of another type nothing is unchecked, but the
                // click is still handled below.
                if (PlacementTarget != null && PlacementTarget is CheckButton4Popup)
                {
                    (PlacementTarget as CheckButton4Popup).IsChecked = false;
                }
            }
            // Set regardless of CloseAfterClick, so no button click inside the popup bubbles
            // beyond it.
            e.Handled = true;
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marking the event handled before calling base stops mouse presses on the popup from
            // routing further to ancestors.
            e.Handled = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
            base.OnMouseUp(e);
        }
    }
}
