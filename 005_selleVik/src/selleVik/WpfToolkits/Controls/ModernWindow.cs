/*
 * Implements a custom-chrome WPF window whose template must supply named parts. Dependency
 * properties switch header and caption buttons on or off, and three commands close, minimize and
 * toggle maximize. OnApplyTemplate finds the parts: a header panel that drags the window, a root
 * panel whose Thumb children resize it, and two borders that host caller-supplied elements.
 * OnStateChanged pads the root panel while maximized so content stays inside the monitor's work
 * area, and RefreshResizeThumbsVisible shows or hides the thumbs after each state, template or
 * CanResize change. HiddenWhenClose turns a close into hide-and-minimize until RealClose clears
 * it.
 */
using selleVik.WpfToolkits.SimpleMVVM;
using selleVik.WpfToolkits.Src;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Screen = System.Windows.Forms.Screen;

namespace selleVik.WpfToolkits.Controls
{
    /// <summary>
    /// Every template part is optional: each lookup is null-checked, and a missing part only
    /// disables the feature it drives.
    /// </summary>
    public class ModernWindow : Window
    {
        public static readonly DependencyProperty CanResizeProperty;
        public static readonly DependencyProperty IsShowTopMostButtonProperty;
        public static readonly DependencyProperty IsShowMinButtonProperty;
        public static readonly DependencyProperty IsShowMaxButtonProperty;
        public static readonly DependencyProperty IsShowExitButtonProperty;
        public static readonly DependencyProperty IsShowWindowHeaderProperty;
        /// <summary>
        /// Read-only key: only the private IsShowMenuButton setter, called from MenuButtonChild,
        /// can change the value, so a template can bind to it but callers cannot set it.
        /// </summary>
        private static readonly DependencyPropertyKey IsShowMenuButtonPropertyKey;

        //关闭主窗体时是否隐藏窗体而不关闭
        public bool HiddenWhenClose { get; set; } = false;

        #region << IsShowTopMostButton >>

        /// <summary>
        /// 获取或设置是否显示窗体置顶按钮。<br />
        /// 默认值为 false。
        /// </summary>
        public bool IsShowTopMostButton
        {
            get
            {
                return (bool)GetValue(IsShowTopMostButtonProperty);
            }
            set
            {
                SetValue(IsShowTopMostButtonProperty, value);
            }
        }
        #endregion << IsShowTopMostButton >>

        #region << IsShowMinButton >>

        /// <summary>
        /// 获取或设置是否显示窗体最小化按钮。<br />
        /// 默认值为 true。
        /// </summary>
        public bool IsShowMinButton
        {
            get
            {
                return (bool)GetValue(IsShowMinButtonProperty);
            }
            set
            {
                SetValue(IsShowMinButtonProperty, value);
            }
        }
        #endregion << IsShowMinButton >>

        #region << IsShowMaxButton >>

        /// <summary>
        /// 获取或设置是否显示窗体最大化按钮。<br />
        /// 默认值为 true。
        /// </summary>
        public bool IsShowMaxButton
        {
            get
            {
                return (bool)GetValue(IsShowMaxButtonProperty);
            }
            set
            {
                SetValue(IsShowMaxButtonProperty, value);
            }
        }
        #endregion << IsShowMaxButton >>

        #region << IsShowExitButton >>

        /// <summary>
        /// 获取或设置是否显示窗体退出按钮。<br />
        /// 默认值为 true。
        /// </summary>
        public bool IsShowExitButton
        {
            get
            {
                return (bool)GetValue(IsShowExitButtonProperty);
            }
            set
            {
                SetValue(IsShowExitButtonProperty, value);
            }
        }
        #endregion << IsShowExitButton >>

        #region << IsShowWindowHeader >>

        /// <summary>
        /// 是否显示窗口标题栏。
        /// </summary>
        public bool IsShowWindowHeader
        {
            get
            {
                return (bool)GetValue(IsShowWindowHeaderProperty);
            }
            set
            {
                SetValue(IsShowWindowHeaderProperty, value);
            }
        }
        #endregion << IsShowWindowHeader >>

        #region << IsShowMenuButton >>

        /// <summary>
        /// True exactly when MenuButtonChild was last set to a non-null element; stays false (its
        /// registered default) if MenuButtonChild is never set.
        /// </summary>
        public bool IsShowMenuButton
        {
            get
            {
                return (bool)GetValue(IsShowMenuButtonPropertyKey.DependencyProperty);
            }
            private set
            {
                SetValue(IsShowMenuButtonPropertyKey, value);
            }
        }
        #endregion << IsShowMenuButton >>

        #region << CanResize >>

        public bool CanResize
        {
            get
            {
                return (bool)GetValue(CanResizeProperty);
            }
            set
            {
                SetValue(CanResizeProperty, value);
            }
        }

        /// <summary>
        /// Registered as the change callback of CanResize, so toggling it at run time immediately
        /// re-evaluates which resize thumbs are visible.
        /// </summary>
        private static void CanResizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ModernWindow modernWindow)
                modernWindow.RefreshResizeThumbsVisible();
        }
        #endregion << CanResize >>

        #region << MenuButtonChild >>

        /// <summary>
        /// Kept in a field so the element can be assigned before the template exists;
        /// OnApplyTemplate later moves it into PartMenuBorder.
        /// </summary>
        private UIElement _menuButtonChild;
        public UIElement MenuButtonChild
        {
            get => _menuButtonChild;
            set
            {
                _menuButtonChild = value;
                if (_partMenuBorder != null)
                {
                    // Until OnApplyTemplate runs, _partMenuBorder is null and the value is only
                    // stored.
                    _partMenuBorder.Child = _menuButtonChild;
                }
                // Keeps the read-only flag in step with the element, including clearing it when
                // null is assigned.
                IsShowMenuButton = _menuButtonChild != null;
            }
        }
        #endregion << MenuButtonChild >>

        #region << HeaderExtensionChild >>

        /// <summary>
        /// Same deferred pattern as MenuButtonChild, but without a visibility flag; OnApplyTemplate
        /// hands the stored element to Part_HeaderExtensionBorder.
        /// </summary>
        private UIElement _headerExtensionChild;
        public UIElement HeaderExtensionChild
        {
            get => _headerExtensionChild;
            set
            {
                _headerExtensionChild = value;
                if (_partHeaderExtensionBorder != null)
                {
                    _partHeaderExtensionBorder.Child = _headerExtensionChild;
                }
            }
        }
        #endregion << HeaderExtensionChild >>

        #region << 命令 Property >>
        public RelayCommand ExitCommand { get; private set; }

        public RelayCommand MinCommand { get; private set; }

        public RelayCommand MaxCommand { get; private set; }
        #endregion

        #region << 构造函数 >>
        public ModernWindow()
        {
            // ExitCommand calls Close, so it passes through OnClosing and only hides the window
            // while HiddenWhenClose is true.
            ExitCommand = new RelayCommand(Close, false);
            MinCommand = new RelayCommand(() => WindowState = WindowState.Minimized, false);
            // Restoring from Maximized always works, but maximizing happens only while
            // IsShowMaxButton is true, so hiding the button also blocks maximizing through this
            // command.
            MaxCommand = new RelayCommand(() =>
            {
                if (WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                }
                else
                {
                    if (IsShowMaxButton)
                        WindowState = WindowState.Maximized;
                }
            }, false);
        }

        /// <summary>
        /// Registers every dependency property with its default: CanResize, IsShowMinButton,
        /// IsShowMaxButton, IsShowExitButton and IsShowWindowHeader start true, while
        /// IsShowTopMostButton and IsShowMenuButton start false.
        /// </summary>
        static ModernWindow()
        {
            CanResizeProperty = DependencyProperty.Register(nameof(CanResize), typeof(bool), typeof(ModernWindow), new PropertyMetadata(true, CanResizePropertyChanged));
            IsShowTopMostButtonProperty = DependencyProperty.Register(nameof(IsShowTopMostButton), typeof(bool), typeof(ModernWindow), new PropertyMetadata(false));
            IsShowMinButtonProperty = DependencyProperty.Register(nameof(IsShowMinButton), typeof(bool), typeof(ModernWindow), new PropertyMetadata(true));
            IsShowMaxButtonProperty = DependencyProperty.Register(nameof(IsShowMaxButton), typeof(bool), typeof(ModernWindow), new PropertyMetadata(true));
            IsShowExitButtonProperty = DependencyProperty.Register(nameof(IsShowExitButton), typeof(bool), typeof(ModernWindow), new PropertyMetadata(true));
            IsShowWindowHeaderProperty = DependencyProperty.Register(nameof(IsShowWindowHeader), typeof(bool), typeof(ModernWindow), new PropertyMetadata(true));
            IsShowMenuButtonPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsShowMenuButton), typeof(bool), typeof(ModernWindow), new PropertyMetadata(false));
            // Overriding the default style key makes WPF look up the theme style keyed by
            // ModernWindow, which is where the named template parts come from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernWindow), new FrameworkPropertyMetadata(typeof(ModernWindow)));
        }
        #endregion << 构造函数 >>

        #region << 重置窗体状态 >>
        /// <summary>
        /// 窗体状态改变时。
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            // Before a template with Part_Root is applied, only the thumb refresh and the base
            // call run.
            if (_partRoot != null)
            {
                if (WindowState == WindowState.Maximized)
                {
                    _partThumbs.ForEach(item => item.Visibility = Visibility.Hidden);//最大化时隐藏拖动方块
                    Screen currentScreen = GetCurrentScreen(); //获取当前窗体所在屏幕
                    // Base margin of 8 around the content while maximized; with
                    // ResizeMode.NoResize it is 0.
                    int margin = 8;
                    if (ResizeMode == ResizeMode.NoResize) margin = 0;
                    //获取屏幕状态
                    if (currentScreen == null || !IsShowWindowHeader)
                        _partRoot.Margin = new Thickness(margin).BackChangeforDPI();
                    else
                    {
                        // Each side of the margin adds the gap between the monitor bounds and its
                        // work area to the base margin. For example, with a 40 px taskbar at the
                        // bottom, Bounds.Bottom minus WorkingArea.Bottom is 40, so the bottom
                        // margin becomes 8 + 40 = 48 before the DPI conversion; on the left and
                        // top the gap is WorkingArea minus Bounds. This keeps the content out
                        // from under the taskbar.
                        _partRoot.Margin = new Thickness(margin + currentScreen.WorkingArea.Left - currentScreen.Bounds.Left,
                                                        margin + currentScreen.WorkingArea.Top - currentScreen.Bounds.Top,
                                                        margin + currentScreen.Bounds.Right - currentScreen.WorkingArea.Right,
                                                        margin + currentScreen.Bounds.Bottom - currentScreen.WorkingArea.Bottom).BackChangeforDPI();
                        // The returned task is not awaited, so OnStateChanged finishes first and
                        // ToNormal runs after its own delay.
                        if (!AllowsTransparency) ToNormal(currentScreen).ConfigureAwait(false);
                    }
                }
                else if (WindowState != WindowState.Minimized)
                {
                    // Only the Normal state clears the padding; Minimized leaves the last margin
                    // untouched.
                    _partRoot.Margin = new Thickness(0);
                }
                // Pairs with OnClosing: a window hidden by HiddenWhenClose is minimized, so
                // restoring it to Normal or Maximized reaches this line and shows it again.
                if (WindowState != WindowState.Minimized && !IsVisible) Show();
            }
            // Runs on every state change, so the thumbs are hidden while maximized and reappear
            // after restore.
            RefreshResizeThumbsVisible();
            base.OnStateChanged(e);
        }
        #endregion << 重置窗体状态 >>

        #region << OnClosing >>
        //关闭主窗体时是否隐藏窗体而不关闭
        protected override void OnClosing(CancelEventArgs e)
        {
            // Hiding first and then minimizing leaves the window in a state from which any later
            // restore goes through OnStateChanged, which calls Show.
            if (HiddenWhenClose)
            {
                this.Hide();
                this.WindowState = WindowState.Minimized;
                e.Cancel = true;
            }
            // The base call still runs, so Closing handlers see e.Cancel already set to true when
            // the window is being hidden.
            base.OnClosing(e);
        }
        #endregion

        #region << 最大化时调整大小（禁用自动隐藏任务栏） >>
        /// <summary>
        /// After a 50 ms wait, turns a maximized window into a Normal one placed at its current
        /// top-left corner and shrunk by the monitor's non-work area. Example: a 1920x1080 screen
        /// with a 40 px bottom taskbar has a work-area height of 1040, so Height drops by 40; the
        /// width gap is 0, which Math.Max raises to 1, so Width drops by 1.
        /// </summary>
        private async Task ToNormal(Screen screen)
        {
            await Task.Delay(50);
            // If the window was restored or minimized during the delay, nothing changes.
            if (WindowState == WindowState.Maximized){
                System.Windows.Point pt = PointToScreen(default);
                Left = pt.X;
                Top = pt.Y;
                Width = ActualWidth - Math.Max(screen.Bounds.Width - screen.WorkingArea.Width, 1);  // 最小为1
                Height = ActualHeight - Math.Max(screen.Bounds.Height - screen.WorkingArea.Height, 1);   // 最小为1
                // Leaving Maximized triggers OnStateChanged again, which clears the root margin
                // and shows the thumbs.
                WindowState = WindowState.Normal;
            }
        }
        #endregion << 最大化时调整大小（禁用自动隐藏任务栏） >>

        #region << Template OnApplyTemplate >>
        /// <summary>
        /// Detaches everything taken from the previous template before reading the new one, so
        /// re-templating leaves no duplicate DragDelta or mouse handlers. The borders' Child is
        /// cleared so that MenuButtonChild and HeaderExtensionChild are free to be placed into the
        /// new borders.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (_partHeaderPanel != null)
            {
                _partHeaderPanel.MouseLeftButtonDown -= new MouseButtonEventHandler(Got_Part_HeaderPanel_MouseLeftButtonDown);
                _partHeaderPanel = null;
            }
            if (_partRoot != null)
            {
                // _partThumbs is filled only while _partRoot is non-null, so clearing it inside
                // this branch keeps the two consistent.
                _partRoot = null;
                foreach (Thumb thumb in _partThumbs)
                {
                    thumb.DragDelta -= new DragDeltaEventHandler(Got_Thumb_DragDelta);
                }
                _partThumbs.Clear();
            }
            if (_partMenuBorder != null)
            {
                _partMenuBorder.Child = null;
            }
            if (_partHeaderExtensionBorder != null)
            {
                _partHeaderExtensionBorder.Child = null;
            }
            _partHeaderPanel = GetTemplateChild("Part_HeaderPanel") as Panel;
            if (_partHeaderPanel != null)
            {
                _partHeaderPanel.MouseLeftButtonDown += new MouseButtonEventHandler(Got_Part_HeaderPanel_MouseLeftButtonDown);
            }
            _partRoot = GetTemplateChild("Part_Root") as Panel;
            if (_partRoot != null)
            {
                // Only direct children of Part_Root that are Thumbs become resize handles; nested
                // thumbs are not found.
                foreach (object obj in _partRoot.Children)
                {
                    if (obj is Thumb thumb)
                    {
                        _partThumbs.Add(thumb);
                        thumb.DragDelta += new DragDeltaEventHandler(Got_Thumb_DragDelta);
                    }
                }
            }
            _partMenuBorder = GetTemplateChild("PartMenuBorder") as Border;
            if (_partMenuBorder != null)
            {
                _partMenuBorder.Child = MenuButtonChild;
            }
            _partHeaderExtensionBorder = GetTemplateChild("Part_HeaderExtensionBorder") as Decorator;
            if (_partHeaderExtensionBorder != null)
            {
                _partHeaderExtensionBorder.Child = HeaderExtensionChild;
            }
            // Applies the current visibility rules to the newly collected thumbs.
            RefreshResizeThumbsVisible();
            base.OnApplyTemplate();
        }
        /// <summary>
        /// Finds the edge a thumb represents from its alignment; a thumb with any other alignment
        /// pair, such as a corner, moves nothing. Top and left drags shift the origin and change
        /// the size by the opposite amount so the far edge stays put, with no minimum size
        /// enforced.
        /// </summary>
        private void Got_Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (sender is Thumb)
            {
                Thumb thumb = sender as Thumb;
                //top
                if (CheckAlignment(thumb, HorizontalAlignment.Stretch, VerticalAlignment.Top))
                {
                    Top += e.VerticalChange;
                    Height -= e.VerticalChange;
                    return;
                }
                //bottom
                else if (CheckAlignment(thumb, HorizontalAlignment.Stretch, VerticalAlignment.Bottom))
                {
                    // A bottom drag is applied only when the new height is at least 100. Example:
                    // Height 150 with a change of -40 becomes 110, but Height 120 with -30 would
                    // give 90 and is ignored.
                    if (!(Height < 100 && e.VerticalChange < 0) && Height + e.VerticalChange >= 100)
                    {
                        Height += e.VerticalChange;
                    }
                    return;
                }
                //left
                else if (CheckAlignment(thumb, HorizontalAlignment.Left, VerticalAlignment.Stretch))
                {
                    Left += e.HorizontalChange;
                    Width -= e.HorizontalChange;
                    return;
                }
                //right
                else if (CheckAlignment(thumb, HorizontalAlignment.Right, VerticalAlignment.Stretch))
                {
                    // The same rule with a minimum width of 230: Width 300 with a change of -80
                    // would give 220, so the change is dropped.
                    if (!(Width < 230 && e.HorizontalChange < 0) && Width + e.HorizontalChange >= 230)
                    {
                        Width += e.HorizontalChange;
                    }
                }
            }
        }
        private void Got_Part_HeaderPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Called only from a left-button-down handler, which is the button DragMove expects to
            // be pressed.
            DragMove();
        }
        #endregion << Template OnApplyTemplate >>

        #region << GetCurrentScreen >>
        /// <summary>
        /// 获取当前窗体所在屏幕。
        /// </summary>
        private Screen GetCurrentScreen()
        {
            //只有一个屏幕
            if (System.Windows.Forms.Screen.AllScreens.Length == 1)
            {
                // With a single monitor no hit test is needed.
                return System.Windows.Forms.Screen.PrimaryScreen;
            }

            // mousePosition is not the pointer: it is the window point (100,100) converted to
            // screen coordinates, rounded to integers below for the Bounds test.
            System.Windows.Point mousePosition = PointToScreen(new System.Windows.Point(100, 100));
            int xPos = Convert.ToInt32(mousePosition.X);
            int yPos = Convert.ToInt32(mousePosition.Y);

            //获取桌面所有显示器，并遍历检查窗体内该点所在的屏幕。
            foreach (Screen desktop in System.Windows.Forms.Screen.AllScreens)
            {
                // The first monitor whose bounds contain that point wins.
                if (desktop.Bounds.Contains(xPos, yPos))
                {
                    return desktop;
                }
            }
            // Null when the point lies on no monitor; OnStateChanged then falls back to a uniform
            // margin.
            return null;
        }
        #endregion << GetCurrentScreen >>

        #region << CheckAlignment >>
        //检查控件对齐方式
        private bool CheckAlignment(System.Windows.Controls.Control control, HorizontalAlignment horizontal, VerticalAlignment vertical) =>
            control.HorizontalAlignment == horizontal && control.VerticalAlignment == vertical;
        #endregion

        #region << 刷新拖动方块是否显示 >>
        /// <summary>
        /// Hides all thumbs when the window is maximized, CanResize is false, or SizeToContent is
        /// WidthAndHeight. Hidden, unlike Collapsed, keeps the thumbs' layout space.
        /// </summary>
        private void RefreshResizeThumbsVisible()
        {
            bool visible = true;
            if ((WindowState == WindowState.Maximized || !CanResize)
                || SizeToContent == SizeToContent.WidthAndHeight)
                visible = false;

            if (visible)
            {
                // SizeToContent.Width fixes the width, so only the stretched top and bottom thumbs
                // remain visible; left, right and any other thumbs are hidden.
                if (SizeToContent == SizeToContent.Width)
                {
                    _partThumbs.ForEach(item =>
                    {
                        if (CheckAlignment(item, HorizontalAlignment.Stretch, VerticalAlignment.Top)
                       || CheckAlignment(item, HorizontalAlignment.Stretch, VerticalAlignment.Bottom))
                            item.Visibility = Visibility.Visible;
                        else
                            item.Visibility = Visibility.Hidden;
                    });
                }
                else if (SizeToContent == SizeToContent.Height)
                {
                    // SizeToContent.Height is the reverse case: the top and bottom thumbs are
                    // hidden and every other thumb is shown.
                    _partThumbs.ForEach(item =>
                    {
                        if (CheckAlignment(item, HorizontalAlignment.Stretch, VerticalAlignment.Top)
                        || CheckAlignment(item, HorizontalAlignment.Stretch, VerticalAlignment.Bottom))
                            item.Visibility = Visibility.Hidden;
                        else
                            item.Visibility = Visibility.Visible;
                    });
                }
                else
                {
                    _partThumbs.ForEach(item => item.Visibility = Visibility.Visible);
                }
            }
            else
            {
                _partThumbs.ForEach(item => item.Visibility = Visibility.Hidden);
            }
        }
        #endregion << 刷新拖动方块是否显示 >>

        #region << RealClose 彻底关闭窗体 >>
        /// <summary>
        /// Closes the window even when HiddenWhenClose is set, for example when the application
        /// really exits.
        /// </summary>
        public void RealClose()
        {
            // Must be cleared before Close, because OnClosing checks the flag to decide whether to
            // cancel.
            HiddenWhenClose = false;
            Close();
        }
        #endregion

        #region << 模板中的对象 >>

        //头部Panel
        private Panel _partHeaderPanel = null;

        //根
        private Panel _partRoot = null;

        //菜单按钮
        private Border _partMenuBorder = null;

        //头部延伸
        private Decorator _partHeaderExtensionBorder = null;

        //拖动方块
        private readonly List<System.Windows.Controls.Primitives.Thumb> _partThumbs = new List<System.Windows.Controls.Primitives.Thumb>();
        #endregion << 模板中的对象 >>
    }
}
