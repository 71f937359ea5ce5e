/*
 * Wraps content with a loading state, held in dependency properties that a control template can
 * bind to, and runs a synchronous action while that state is shown. For a non-null action, the
 * core method shows the loading state, waits 100 ms, and runs the action. After another 100 ms it
 * clears the text and hides the state, even if the action throws. A call made while the state is
 * already Visible only replaces the text and runs the action, and leaves the hiding to the call
 * that showed it.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace selleVik.WpfToolkits.Controls
{
    /// <summary>
    /// 提供了基础的异步加载状态
    /// </summary>
    public class LoadingContentControl : ContentControl
    {
        public static readonly DependencyProperty LoadingBackgroundProperty;
        public static readonly DependencyProperty LoadingStyleProperty;
        public static readonly DependencyProperty LoadingTextProperty;

        // Using a DependencyProperty as the backing store for LoadingVisiblity.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty LoadingVisibilityProperty;

        static LoadingContentControl()
        {
            // Using a DependencyProperty as the backing store for LoadingBackground.  This enables animation, styling, binding, etc...
            LoadingBackgroundProperty =
                DependencyProperty.Register("LoadingBackground",
                    typeof(Brush),
                    typeof(LoadingContentControl),
                    new PropertyMetadata(null));

            // Without this override the control would use ContentControl's default style, so the
            // theme template that displays the loading properties would not apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingContentControl), new FrameworkPropertyMetadata(typeof(LoadingContentControl)));

            LoadingStyleProperty =
                DependencyProperty.Register("LoadingStyle",
                    typeof(Style),
                    typeof(LoadingContentControl),
                    new PropertyMetadata(null));

            LoadingTextProperty =
                DependencyProperty.Register("LoadingText",
                    typeof(string),
                    typeof(LoadingContentControl),
                    new PropertyMetadata("正在加载，请稍候"));

            // Hidden is the idle default, and the core method treats any value other than Visible,
            // including Collapsed, as idle.
            LoadingVisibilityProperty =
                DependencyProperty.Register("LoadingVisibility",
                    typeof(Visibility),
                    typeof(LoadingContentControl),
                    new PropertyMetadata(Visibility.Hidden));
        }

        public Brush LoadingBackground
        {
            get { return (Brush)GetValue(LoadingBackgroundProperty); }
            set { SetValue(LoadingBackgroundProperty, value); }
        }

        public Style LoadingStyle { get => (Style)GetValue(LoadingStyleProperty); set => SetValue(LoadingStyleProperty, value); }
        public string LoadingText { get => (string)GetValue(LoadingTextProperty); set => SetValue(LoadingTextProperty, value); }
        public Visibility LoadingVisibility { get => (Visibility)GetValue(LoadingVisibilityProperty); set => SetValue(LoadingVisibilityProperty, value); }

        /// <summary>
        /// 异步执行给定的操作
        /// </summary>
        /// <param name="action">要执行的操作</param>
        /// <param name="text">要显示的文本</param>
        /// <returns>完成或带着操作异常失败的任务</returns>
        public Task StartLoadingByAction(Action action, string text)
        {
            if (action == null) return Task.CompletedTask;

            // The task is returned, not awaited. This call returns once the first delay starts,
            // the action runs afterwards, and an exception it throws faults the returned task.
            return this.StartLoadingByActionCore(action, text);
        }

        /// <summary>
        /// 异步执行给定的操作
        /// </summary>
        /// <param name="action">要执行的操作</param>
        /// <param name="text">要显示的文本</param>
        private async Task StartLoadingByActionCore(Action action, string text)
        {
            if (this.LoadingVisibility != Visibility.Visible)
            {
                this.LoadingText = text;
                this.LoadingVisibility = Visibility.Visible;
                // The delay gives the loading state a chance to render before the action runs.
                // When called on the UI thread, the continuation resumes there, so the action runs
                // on that thread.
                await Task.Delay(100);
                try
                {
                    action.Invoke();
                }
                finally
                {
                    await Task.Delay(100);
                    // The text is cleared to null rather than restored, so any LoadingText set
                    // before the call is gone afterwards.
                    this.LoadingText = null;
                    this.LoadingVisibility = Visibility.Hidden;
                }
            }
            else
            {
                // This text stays until the outer call's finally clears it. An exception thrown by
                // this action faults only this call's task and does not hide the loading state.
                this.LoadingText = text;
                action.Invoke();
            }
        }
    }
}
