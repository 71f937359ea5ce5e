using Newtonsoft.Json.Linq;
using selleVik.WpfToolkits.Controls;
using selleVik.WpfToolkits.SimpleMVVM;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace selleVik.Installer.SettingWindows
{
    /// <summary>
    /// ChannelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChannelWindow : WindowBase
    {
        private string muticastChannel;

        public string MuticastChannel
        {
            get => muticastChannel;
            set => muticastChannel = value;
        }

        public ChannelWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read builds a new command. Confirming stores the channel shown in the window (read
        /// on load, then edited) into the shared settings, then closes.
        /// </summary>
        public ICommand CompleteCommand => new RelayCommand(async () =>
        {
            Common.MuticastChannel = MuticastChannel;
            Close();
        });

        private void ChannelWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failed read is only logged, so the window still opens and MuticastChannel
                // stays null.
                MuticastChannel = Common.MuticastChannel;
            }
            catch (Exception ex)
            {
                Log.Error("ChannelWindow 异常:" + ex.ToString());
                return;
            }
        }
    }
}
