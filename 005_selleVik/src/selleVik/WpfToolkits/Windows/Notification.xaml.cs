/*
 * Toast-style window that shows optional title text and a message near the bottom-right corner of
 * its owner, then fades and closes after a delay. The close timer starts on Loaded, pauses while
 * the mouse is over the root panel and resumes when it leaves. Its tick starts a 1.2-second
 * opacity animation on mBtn, and the window closes when that animation completes. The open command
 * runs the supplied action and closes at once. OnClosed reactivates the owner, stops the timer and
 * clears handlers, resources and values on the named elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace selleVik.WpfToolkits.Windows
{
    /// <summary>
    /// Notification.xaml 的交互逻辑
    /// </summary>
    public partial class Notification:Window
    {
        /// <summary>
        /// A DispatcherTimer, so Tick runs on the UI thread; its interval is the constructor's
        /// delaymore in milliseconds.
        /// </summary>
        private DispatcherTimer _closeTimer;
        private Action _clickAction = null;

        /// <summary>
        /// A null, empty or whitespace title collapses mTitle. With a null owner, no repositioning
        /// happens on Loaded.
        /// </summary>
        public Notification(Window owner,string text, string title, Action action, int delaymore)
        {
            InitializeComponent();

            if (!string.IsNullOrWhiteSpace(title))
            {
                this.mTitle.Text = title;
            }
            else
            {
                this.mTitle.Visibility = Visibility.Collapsed;
            }

            this.mTextMsg.Text = text;
            this._clickAction = action;
            _closeTimer = new DispatcherTimer();
            _closeTimer.Interval = TimeSpan.FromMilliseconds(delaymore);
            _closeTimer.Tick += GotCloseTimer_Tick;
            this.Loaded += GotNotification_Loaded;
            this.Owner = owner;
         
        }

        private void GotNotification_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once so the positioning and the timer start run only on the first
            // Loaded.
            this.Loaded -= GotNotification_Loaded;
            if (Owner != null)
            {
                // Worked example: owner origin 100,100, owner size 800x600 and a 300x100
                // notification give Left 100+800-300-30 = 570 and Top 100+600-100-30 = 570. A
                // maximized owner uses a 50 margin, so Top becomes 550.
                var pLeft = this.Owner.PointToScreen(new Point(0, 0));
                if (this.Owner.WindowState == WindowState.Maximized)
                {
                    Left = pLeft.X + this.Owner.ActualWidth - this.Width - 30;
                    Top = pLeft.Y + this.Owner.ActualHeight - this.Height - 50;
                }
                else
                {
                    Left = pLeft.X + this.Owner.ActualWidth - this.Width - 30;
                    Top = pLeft.Y + this.Owner.ActualHeight - this.Height - 30;
                }
            }
            _closeTimer.Start();
        }
        /// <summary>
        /// 关闭通知窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GotCloseTimer_Tick(object sender, EventArgs e)
        {
            // Stops and unsubscribes so the fade starts only once; a later MouseLeave restarts the
            // timer, but a tick then does nothing.
            _closeTimer.Stop();
            _closeTimer.Tick -= GotCloseTimer_Tick;
            RunCloseAnimation();
        }
        private void Got_mRootPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Pauses the countdown while hovered; the full interval runs again after MouseLeave.
            if (_closeTimer != null && _closeTimer.IsEnabled)
            {
                _closeTimer.Stop();
            }
        }

        private void Got_mRootPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (_closeTimer != null && !_closeTimer.IsEnabled)
            {
                _closeTimer.Start();
            }
        }

        /// <summary>
        /// 关闭通知窗体动画
        /// </summary>
        private void RunCloseAnimation()
        {
            // Fades mBtn from opacity 1 to 0.2 over 1200 ms. The window closes from Completed, so
            // it never becomes fully transparent.
            var gotSb = new Storyboard();
            var gotDa = new DoubleAnimation();
            gotDa.From = 1;
            gotDa.To = 0.2;
            gotDa.Duration = TimeSpan.FromMilliseconds(1200);
            Storyboard.SetTargetName(gotDa, "mBtn");
            Storyboard.SetTargetProperty(gotDa, new PropertyPath("Opacity"));
            gotSb.Children.Add(gotDa);
            gotSb.Completed += GotSb_Completed;
            gotSb.Begin(mBtn);
        }

        private void GotSb_Completed(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Activates the owner so focus returns to it, then releases the timer, handlers and
        /// element content before calling the base method.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            if (Owner != null)
            {
                Owner.Activate();
            }

            _clickAction = null;
            if (_closeTimer != null)
            {
                _closeTimer.Stop();
                _closeTimer.Tick -= GotCloseTimer_Tick;
                _closeTimer = null;
            }
            if (mBtn!=null)
            {
                mBtn.Resources.Clear();
                mBtn.Triggers.Clear();
                mBtn.ClearValue(Button.DataContextProperty);
                mBtn.ClearValue(ContentControl.ContentProperty);
                mBtn.ClearValue(Button.StyleProperty);

                mBtn = null;
            }

            if (mTitle != null)
            {
                mTitle.ClearValue(ContentControl.ContentProperty);
                mTitle = null;
            }

            if (mTextMsg != null)
            {
                mTextMsg.ClearValue(TextBlock.TextProperty);
                mTextMsg = null;
            }

            if (mRootPanel != null)
            {
                mRootPanel.MouseEnter -= Got_mRootPanel_MouseEnter;
                mRootPanel.MouseLeave -= Got_mRootPanel_MouseLeave;
                mRootPanel.Resources.Clear();
                mRootPanel.Triggers.Clear();
                mRootPanel.Children.Clear();
                mRootPanel = null;
            }

            Resources.Clear();
            CommandBindings.Clear();
            Triggers.Clear();
            ClearValue(FrameworkElement.DataContextProperty);
            ClearValue(Window.ContentProperty);
            ClearValue(FrameworkElement.StyleProperty);

            base.OnClosed(e);
        }

        /// <summary>
        /// Closes only when the mouse is not over the window.
        /// </summary>
        private void DoubleAnimationCompleted(object sender, EventArgs e)
        {
            if (!this.IsMouseOver)
            {
                Close();
            }
        }

        /// <summary>
        /// Runs the click action if one was given, then closes in either case.
        /// </summary>
        private void ExecuteOpenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (this._clickAction != null)
            {
                this._clickAction();
            }
            Close();
        }
    }
}
