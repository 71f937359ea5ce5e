/*
 * Reports exceptions through ErrorInformDialog. It offers a handler for unhandled dispatcher
 * exceptions, a static ShowErrorWithException that logs and shows the dialog, and an instance
 * ShowDialog that shows the stored exception. The stored exception is static, so SetException or
 * Init on any instance changes what every instance's ShowDialog reports. DialogOwner is shared
 * static state: a dialog without a countdown records itself there while open and clears it
 * afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace selleVik.WpfToolkits.Windows
{
    public class ExceptionWindow:Window
    {
         static Exception InnerEx = null;
        public ExceptionWindow()
        {
            
        }

        public void SetException( Exception exc)
        {
            ExceptionWindow.InnerEx = exc;
        }
        public ExceptionWindow Init(Exception exc)
        {
            ExceptionWindow.InnerEx = exc;
            return this;
        }
        /// <summary>
        /// Shows the error with a three-second countdown and marks the exception handled, so the
        /// dispatcher keeps running instead of the application terminating.
        /// </summary>
        public static void Default_Got_AppDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            int waitsecond = 3;
            ExceptionWindow.ShowErrorWithException(e.Exception, "错误",waitsecond);
            e.Handled = true;
        }

        public static System.ComponentModel.ISynchronizeInvoke DialogSynchronizeInvoke { get;set;}

        static void BeginInvoke(Delegate method)
        {
            if (System.Windows.Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    System.ComponentModel.ISynchronizeInvoke dsi = DialogSynchronizeInvoke;
                    if (dsi != null)
                    {
                        System.Windows.Forms.Form frm = dsi as System.Windows.Forms.Form;
                        if( frm == null || !frm.IsDisposed )
                            dsi.BeginInvoke(method, null);
                    }
                    method.DynamicInvoke();
                }));
            }
            else
            {
                method.DynamicInvoke();
            }
        }

        public static Window DialogOwner { get;set;}
        /// <summary>
        /// The default index 0 equals acceptButton's Tag, so an expired countdown returns true. The
        /// dialog is owned by DialogOwner when that is set, else by the main window and centred on
        /// it, else centred on screen. Any exception, including one from logging, is caught and
        /// null is returned.
        /// </summary>
        public static bool? ShowErrorWithException(Exception ex, string message,int waitsecond = -1)
        {
            bool? retdialog = null;
            try
            {
                LoggingService.Error(ex);

                string str = "“" + ex.Message + "”" + System.Environment.NewLine + System.Environment.NewLine + "发生了未处理的异常。";
                using (ErrorInformDialog errdialog = new ErrorInformDialog(str, message, ex, 0, waitsecond))
                {
                    if (errdialog != System.Windows.Application.Current.MainWindow && System.Windows.Application.Current.MainWindow != null )
                        try
                        {
                            errdialog.Owner = System.Windows.Application.Current.MainWindow;
                            errdialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        catch
                        {
                            errdialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                    else
                    {
                        errdialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    // Without a countdown, the dialog becomes DialogOwner while open, so an error
                    // reported meanwhile is owned by it; countdown dialogs are not recorded.
                    if (DialogOwner != null)
                        errdialog.Owner = DialogOwner;
                    else
                        if( waitsecond<=0)
                        DialogOwner = errdialog;

                    // ErrorInformDialog.ShowDialog treats the dialog itself as no owner. A null
                    // DialogOwner keeps the main-window Owner set above, because that method only
                    // replaces Owner when given a visible window.
                    retdialog = errdialog.ShowDialog(DialogOwner);
                    if (DialogOwner == errdialog)
                        DialogOwner = null;
                }

            }
            catch
            {

            }
            return retdialog;
        }

        /// <summary>
        /// Hides rather than overrides Window.ShowDialog, so a call through a Window reference runs
        /// the base method. Returns null without showing anything when no exception is stored.
        /// </summary>
        public bool? ShowDialog()
        {
            if (InnerEx == null)
                return null;
            int waitsecond = 3;
            return ExceptionWindow.ShowErrorWithException(InnerEx, "错误", waitsecond);
        }
    }
}
