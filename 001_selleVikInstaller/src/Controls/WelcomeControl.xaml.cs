/*
 * WPF control that, once loaded, fills HeaderText and ProcessText with installer welcome strings.
 * The PropertyChanged attribute adds change notification, so bindings to these properties refresh
 * when the values change.
 */
using PropertyChanged;
using System.Windows;
using System.Windows.Controls;

namespace selleVik.Installer.Controls
{
    /// <summary>
    /// WelcomeControl.xaml 的交互逻辑
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public partial class WelcomeControl : System.Windows.Controls.UserControl
    {
        public string HeaderText { get; set; }

        public string ProcessText { get; set; }

        public WelcomeControl()
        {
            InitializeComponent();
            // The texts are assigned on Loaded, after InitializeComponent, so the injected
            // notifications reach bindings that are already set up.
            this.Loaded += Welcome_Loaded;
        }

        private void Welcome_Loaded(object sender, RoutedEventArgs e)
        {
            HeaderText = "师大易教安装向导";
            ProcessText = "在线安装向导 将在计算机中安装《师大易教》。若要继续, 请单击“下一步”。";
        }
    }
}
