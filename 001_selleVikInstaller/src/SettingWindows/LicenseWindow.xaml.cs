/*
 * Shows the license text: on load, an RTF resource embedded in the assembly is copied to a file in
 * the installer temp folder, then read back into the licenseText box. Any failure is logged and
 * reported in a message box, leaving the text unloaded. Confirming closes the window.
 */
using selleVik.WpfToolkits.Controls;
using selleVik.WpfToolkits.SimpleMVVM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace selleVik.Installer.SettingWindows
{
    /// <summary>
    /// LicenseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LicenseWindow : WindowBase
    {
        public LicenseWindow()
        {
            InitializeComponent();
        }

        private void LoadingLicenseFile()
        {
            try
            {
                string rtfFilePath = System.IO.Path.Combine(Common.InstallerTempPath, Common.RTFFile);
                // If no resource has this name, the stream is null and CopyTo throws, which lands
                // in the catch below.
                using (var streams = Assembly.GetExecutingAssembly().GetManifestResourceStream("selleVik.Installer.Resources." + Common.RTFFile))
                {
                    // FileMode.Create overwrites a file left by an earlier run.
                    using (var fileStream = new FileStream(rtfFilePath, FileMode.Create))
                    {
                        streams.CopyTo(fileStream);
                    }
                }
                // The write stream is already disposed here, so reopening the same path for
                // reading works.
                using (FileStream fileStream = new FileStream(rtfFilePath, FileMode.Open))
                {
                    this.licenseText.Selection.Load(fileStream, System.Windows.DataFormats.Rtf); 
                }
            }
            catch (Exception ex)
            {
                Log.Error("文件加载失败。" + ex.ToString());
                MessageBox.Show("许可证文件加载失败");
                return;
            }

        }


        private void LicenseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadingLicenseFile();
        }

        /// <summary>
        /// Each read builds a new command; it only closes the window.
        /// </summary>
        public ICommand CompleteCommand => new RelayCommand(async () =>
        {
            Close();
        });
    }
}
