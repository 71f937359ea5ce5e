/*
 * Simulates modal dialogs in WPF and offers small window and visibility helpers. ShowLikeDialog
 * disables the owner and records the child in a private attached property. It then blocks in a
 * nested dispatcher frame until the child closes. While the child is open, activating the owner
 * shakes the innermost recorded child window. IsModal and SetDialogResult read and write
 * non-public Window fields by reflection, so a dialog result can also be reported from a window
 * shown modelessly.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace selleVik.WpfToolkits.Src
{
    public static class ViewHelper
    {
        /// <summary>
        /// Holds, on an owner window, the child currently shown through ShowLikeDialog; it is null
        /// when there is none.
        /// </summary>
        private static readonly DependencyProperty LikeDialogChildWindowProperty =
          DependencyProperty.RegisterAttached("LikeDialogChildWindow", typeof(Window),
              typeof(ViewHelper), new PropertyMetadata(null));
        /// <summary>
        /// A window is modal window or modeless window.
        /// </summary>
        /// <param name="window">The window will be detected</param>
        /// <returns></returns>
        /// <remarks>
        /// Modal window could be simulated by showing a modeless window with mathod <see cref="ShowLikeDialog"/>.
        /// </remarks>
        public static bool IsModal(this Window window)
        {
            var field = typeof(Window).GetField("_showingAsDialog", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // If the runtime's Window type has no such field, the window is reported as not modal.
            return field != null && (bool)field.GetValue(window);
        }

        public static void SetDialogResult(this Window window, bool? result)
        {
            // WPF only accepts DialogResult on a window shown with ShowDialog; for other windows
            // the private field is written and the window closed, so ShowLikeDialog can still
            // return that value after Closed.
            if (window.IsModal())
            {
                window.DialogResult = result;
            }
            else
            {
                var field = typeof(Window).GetField("_dialogResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (field != null)
                {
                    field.SetValue(window, result);
                }
                window.Close();
            }
        }

        public static void RunInAppDispatcher(Action action)
        {
            if (action is null) return;
            // Runs synchronously with no Application or on the UI thread; otherwise it is queued,
            // so the action may not have run when this returns.
            if (Application.Current == null || Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        public static bool? ShowLikeDialog(this Window window, Window owner)
        {
            if (owner != null)
            {
                window.Owner = owner;
                // The owner is disabled so input goes to the child, and its Activated handler
                // turns clicks on the owner into a shake of the child.
                owner.SetLikeDialogChildWindow(window);
                owner.IsEnabled = false;
                owner.Activated += Got_Owner_Activated;
            }

            try
            {
                // PushFrame keeps pumping messages but does not return until the Closed handler
                // sets Continue to false.
                var f = new DispatcherFrame();
                window.Show();
                window.Closed += (a, e) =>
                {
                    if (window.Owner != null)
                    {
                        window.Owner.IsEnabled = true;
                        window.Owner.Activated -= Got_Owner_Activated;
                        window.Owner.SetLikeDialogChildWindow(null);
                    }
                    f.Continue = false;
                    Common.DisposeExt(window);
                };

                Dispatcher.PushFrame(f);
            }
            catch (Exception)
            {
                // On failure the owner's state is restored and the exception is swallowed, so the
                // caller still receives window.DialogResult.
                if (owner != null)
                {
                    owner.SetLikeDialogChildWindow(null);
                    owner.IsEnabled = true;
                    owner.Activated -= Got_Owner_Activated;
                }
            }
            return window.DialogResult;
        }

        private static void Got_Owner_Activated(object sender, EventArgs e)
        {
            var owner = sender as Window;
            if (owner != null &&owner.GetLikeDialogChildWindow() != null)
            {
                // Fire-and-forget: the returned task is not awaited, so the handler returns at
                // once.
                ShakeWindow(owner.GetLikeDialogChildWindow()).ConfigureAwait(false);
            }
        }

        private static async Task ShakeWindow(Window window)
        {
            // Recurses down the recorded chain and shakes only the innermost child; two passes
            // move it +5 then back, then -5 then back, with 30 ms steps (about 120 ms).
            if (window.GetLikeDialogChildWindow() == null)
            {
                window.Activate();
                int offset = 5;
                for (int i = 0; i < 2; i++)
                {
                    window.Left += offset;
                    await Task.Delay(30);
                    window.Left -= offset;
                    await Task.Delay(30);
                    offset = -offset;
                }
            }
            else
            {
                await ShakeWindow(window.GetLikeDialogChildWindow());
            }
        }
        private static Window GetLikeDialogChildWindow(this DependencyObject obj)
        {
            return (Window)obj.GetValue(LikeDialogChildWindowProperty);
        }
        private static void SetLikeDialogChildWindow(this DependencyObject obj, Window value)
        {
            obj.SetValue(LikeDialogChildWindowProperty, value);
        }

        /// <summary>
        /// Visible becomes Collapsed; Hidden and Collapsed both become Visible. NotH does the same
        /// with Hidden.
        /// </summary>
        public static Visibility NotC(this Visibility visibility)
        {
            return visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }
        public static Visibility NotH(this Visibility visibility)
        {
            return visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }

        public static bool ToBool(this Visibility visibility)
        {
            return visibility == Visibility.Visible;
        }
    }
}
