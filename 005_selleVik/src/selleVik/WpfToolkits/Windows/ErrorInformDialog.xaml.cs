/*
 * Shows a modal message dialog whose visible buttons follow a MessageBoxButton layout, with an
 * optional button that opens a nested dialog holding an exception's full text and an optional
 * countdown that closes the dialog by itself. The constructor gives each button an integer Tag.
 * When the countdown in timer_tick runs out, the stored waitDefaultButtonIndex is matched against
 * those Tags to choose the DialogResult. ShowDialog settles ownership and size, centres the window
 * through LocateToCenter and makes it topmost through Win32. With no owner, it hooks the window
 * procedure so the dialog is activated again whenever the application regains focus; the Loaded
 * handler starts the timer and retries that hook.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using StringParser = selleVik.WpfToolkits.Src.StringParser;
using StringTagPair = selleVik.WpfToolkits.Src.StringTagPair;
using MultiScreenExtensionMethod = selleVik.WpfToolkits.Src.MultiScreenExtensionMethod;
using System.Windows.Interop;
using Win32 = selleVik.WpfToolkits.Src.Win32;
using System.Windows.Threading;

namespace selleVik.WpfToolkits.Windows
{
    /// <summary>
    /// ErrorInformDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorInformDialog : Window, IDisposable
    {
        public void Dispose()
        {
        }
        
        /// <summary>
        /// Passing the dialog itself, null or a hidden window leaves Owner as it was. A visible
        /// owner becomes Owner and, when useownersize is true, lends its current ActualWidth and
        /// ActualHeight so the dialog covers it. With an Owner, Topmost is cleared. Without one,
        /// the WndProc hook is added at most once, guarded by hookadded.
        /// </summary>
        public bool? ShowDialog(Window owner, bool useownersize = true)
        {
            if (owner == this)
            {
                owner = null;
            }
            else
            {
                if (owner == null || !owner.IsVisible)
                    owner = null;
            }
            if (owner != null)
            {
                Owner = ( owner ?? Application.Current.MainWindow );
            }
            if (owner != null && useownersize)
            {
                this.Width = owner.ActualWidth;
                this.Height = owner.ActualHeight;
                LocateToCenter();
            }

            if( Owner != null)
            {
                this.Topmost = false;
                LocateToCenter();
            }
            else
            {
                LocateToCenter();
                if (!hookadded)
                {
                    // PresentationSource.FromVisual returns null while the window has no
                    // presentation source yet; hookadded then stays false and
                    // ErrorInformDialog_Loaded tries again.
                    HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                    if (source != null)
                    {
                        source.AddHook(WndProc);
                        hookadded = true;
                    }
                }
            }
            // EnsureHandle creates the native window before it is shown, so there is a handle to
            // pass to Win32.SetTopmost.
            Win32.SetTopmost(new WindowInteropHelper(this).EnsureHandle());

            return base.ShowDialog();
        }

        const int WM_ACTIVATEAPP = 0x1C;

        /// <summary>
        /// WM_ACTIVATEAPP with wParam 1 means the application is being activated, so the dialog
        /// calls Activate to come forward again. Every message is left unhandled and zero is
        /// returned.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case (WM_ACTIVATEAPP):
                    switch (wParam.ToInt32())
                    {
                        case (1):
                            {
                                Activate();
                                break;
                            }
                    }

                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// The countdown timer is created only in the Loaded handler when waitSecond is positive.
        /// Whichever of ShowException, timer_tick or the Closed handler runs first stops it,
        /// unsubscribes it, disposes it and sets it to null.
        /// </summary>
        System.Windows.Forms.Timer msgTimer = null;
        System.Exception exceptionGot = null;
        
        public ErrorInformDialog(string message, string dialogName, System.Exception exceptionGot, MessageBoxButton msgbutton = MessageBoxButton.OK)
            :this(message, dialogName, exceptionGot, -1, -1, msgbutton)
        {
        }


        bool hookadded = false;

        /// <summary>
        /// waitSecond drops by one on each tick, and a value of zero or less means no countdown.
        /// waitDefaultButtonIndex is compared with the button Tags once waitSecond falls below
        /// zero.
        /// </summary>
        int waitSecond = -1;
        int waitDefaultButtonIndex = -1;
        /// <summary>
        /// acceptButton's Tag is 0 in every layout. refuseButton's Tag is 1 when it is shown and -1
        /// otherwise. cancelButton's Tag is 1 in OKCancel, 2 in YesNoCancel, -1 in YesNo and -2 in
        /// OK. For example, with OKCancel and waitdefaultbuttonindex 1, an expired countdown
        /// matches neither accept nor refuse, so DialogResult becomes null, the same as clicking
        /// cancel.
        /// </summary>
        public ErrorInformDialog(string message, string dialogName, System.Exception exceptionGot, int waitdefaultbuttonindex, int waitsecond = -1, MessageBoxButton msgbutton = MessageBoxButton.OK)
        {
            waitSecond = waitsecond;
            waitDefaultButtonIndex = waitdefaultbuttonindex;
            this.Title = StringParser.Parse(dialogName);
            this.exceptionGot = exceptionGot;

            // Runs before any button is touched, because the named elements only exist after it.
            InitializeComponent();

            if (msgbutton == MessageBoxButton.YesNo)
            {
                this.acceptButton.Content = "是";
                this.refuseButton.Content = "否";
                this.refuseButton.Visibility = Visibility.Visible;

                this.acceptButton.Tag = 0;
                this.refuseButton.Tag = 1;
                this.cancelButton.Tag = -1;
            }
            else if (msgbutton == MessageBoxButton.YesNoCancel)
            {
                this.acceptButton.Content = "是";
                this.refuseButton.Content = "否";
                this.cancelButton.Content = "取消";
                this.refuseButton.Visibility = Visibility.Visible;
                this.cancelButton.Visibility = Visibility.Visible;

                this.acceptButton.Tag = 0;
                this.refuseButton.Tag = 1;
                this.cancelButton.Tag = 2;
            }
            else if (msgbutton == MessageBoxButton.OKCancel)
            {
                this.acceptButton.Content = "确定";
                this.cancelButton.Content = "取消";
                this.cancelButton.Visibility = Visibility.Visible;

                this.acceptButton.Tag = 0;
                this.refuseButton.Tag = -1;
                this.cancelButton.Tag = 1;
            }
            else
            {
                this.acceptButton.Tag = 0;
                this.refuseButton.Tag = -1;
                this.cancelButton.Tag = -2;
            }

            var str = "";
            if (exceptionGot != null)
            {
                // A StringTagPair named Exception, carrying the exception's full type name, is
                // handed to StringParser.Parse along with the message.
                str = StringParser.Parse(message , new StringTagPair( "Exception" , exceptionGot.GetType().FullName ));
                this.exceptionButton.Visibility = Visibility.Visible;
                this.exceptionButton.Content = "显示异常";
                this.exceptionButton.Click += ShowException;
            }
            else
            {
                str = StringParser.Parse(message);
            }
            this.descriptionLabel.Text = str;

            if (waitsecond > 0)
                this.timeLabel.Visibility = Visibility.Visible;
            // Timer setup waits for Loaded so the countdown begins only once the window is shown.
            this.Loaded += ErrorInformDialog_Loaded;

        }



        private void ErrorInformDialog_Loaded(object sender, RoutedEventArgs e)
        {
            if (waitSecond > 0)
            {
                msgTimer = new System.Windows.Forms.Timer();

                msgTimer.Interval = 1000;// 设置每1000 毫秒，做一个循环
                msgTimer.Enabled = true;//开启循环
                msgTimer.Start();

                msgTimer.Tick += new EventHandler(timer_tick);//到时间后处理事件
                // Disposes the timer if the window is closed by a button before the countdown
                // ends.
                this.Closed += new EventHandler(ErrorInformDialog_Closed);
                this.timeLabel.Text = waitSecond.ToString();
            }
            if (Owner != null)
            {
                this.Topmost = false;
            }
            else
            {
                if (!hookadded)
                {
                    HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
                    if (source != null)
                    {
                        source.AddHook(WndProc);
                        hookadded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stops and hides the countdown first, so this dialog cannot close itself while the
        /// exception is being read. It then shows a nested dialog, owned by this one and without a
        /// countdown, containing exceptionGot.ToString(). Any exception from that is ignored.
        /// </summary>
        void ShowException(object sender, EventArgs e)
        {
            if (msgTimer?.Enabled == true)
            {
                this.timeLabel.Visibility = Visibility.Collapsed;
                msgTimer.Stop();
                msgTimer.Tick -= new EventHandler(timer_tick);//到时间后处理事件
                msgTimer.Dispose();
                msgTimer = null;
            }
            try
            {
                using (ErrorInformDialog err = new ErrorInformDialog(exceptionGot.ToString(), "Exception got", null))
                {
                    err.ShowDialog(this);
                }
                return;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Worked example: waitSecond 3 is shown on load, ticks one to three display 2, 1 and 0,
        /// and tick four reaches -1 and closes the dialog, which takes about four seconds in all.
        /// </summary>
        void timer_tick(object sender, EventArgs e)
        {
            waitSecond--;
            if (waitSecond < 0){
                msgTimer.Stop();
                msgTimer.Tick -= new EventHandler(timer_tick);//到时间后处理事件
                msgTimer.Dispose();
                msgTimer = null;

                // Unboxing with (int) succeeds because the constructor assigns an int Tag to every
                // button.
                if (waitDefaultButtonIndex == (int)acceptButton.Tag)
                {
                    DialogResult = true;
                }
                else if (waitDefaultButtonIndex == (int)refuseButton.Tag)
                {
                    DialogResult = false;
                }
                else
                {
                    DialogResult = null;
                }
                Close();
                return;
            }
            this.timeLabel.Text = waitSecond.ToString();
        }
        private void ErrorInformDialog_Closed(object sender, EventArgs e)
        {
            if (msgTimer != null)
            {
                msgTimer.Stop();
                msgTimer.Tick -= new EventHandler(timer_tick);//到时间后处理事件
                msgTimer.Dispose();
                msgTimer = null;
            }

        }

        /// <summary>
        /// Manual startup location stops WPF from overriding the position that
        /// RelocateWindowForMultiScreen sets.
        /// </summary>
        public void LocateToCenter()
        {
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            MultiScreenExtensionMethod.RelocateWindowForMultiScreen(this);
        }

        /// <summary>
        /// Accept, refuse and cancel map to DialogResult true, false and null, which ShowDialog
        /// returns.
        /// </summary>
        private void acceptButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void refuseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = null;
            Close();
        }

    }
}
