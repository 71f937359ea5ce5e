/*
 * Dialog that asks for an authorization code before uninstalling and reports the outcome through
 * the shared flag Common.IfCanUninstall. Opening the window clears the flag, and in this window
 * only Confirm sets it to true, so cancelling or simply closing leaves it false. Confirm hashes
 * the typed code with MD5 into uppercase hex and compares it with Common.EncryptUninstallPassword
 * after uppercasing; when that stored value is null, any non-empty code passes.
 */
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using selleVik.WpfToolkits.Controls;
using selleVik.WpfToolkits.SimpleMVVM;

namespace selleVik.Uninstaller.windows
{
    /// <summary>
    /// AuthorizationCodeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuthorizationCodeWindow : WindowBase
    {
        public string UninstallCode { get; set; }
        public string InfoText { get; }
        
        public AuthorizationCodeWindow()
        {
            InitializeComponent();
            this.Closed += AuthorizationCodeWindow_Closed;
            Common.IfCanUninstall = false;
            // The prompt text is copied once at construction, so later changes to
            // Common.UninstallPrompting do not reach an open window.
            InfoText = Common.UninstallPrompting;
        }
        public ICommand CancelCommand => new RelayCommand(async () =>
        {
            Common.IfCanUninstall = false;
            this.Close();
        });
        public ICommand VerifyCommand => new RelayCommand(() =>
        {
            Confirm();
        });

        public ICommand ConfirmCommand => new RelayCommand(async () =>
        {
            Confirm();
        });
        private void Confirm()
        {
            if(string.IsNullOrEmpty(UninstallCode))
            {
                MessageBox.Show("请输入授权码。", "提示");
                return;
            }
            string md5 = GetMd5Hash(UninstallCode);
            if(Common.EncryptUninstallPassword!=null)
            {
                // Both sides are uppercase hex here, so a stored hash in lower or upper case
                // matches the same code.
                if (md5 != Common.EncryptUninstallPassword.ToUpper())
                {
                    MessageBox.Show("授权码错误，请重新输入。", "提示");
                    return;
                }
            }
            Common.IfCanUninstall = true;
            this.Close();
        }

        private void AuthorizationCodeWindow_Closed(object sender, System.EventArgs e)
        {
            // The handler writes false only when the flag is already false, so closing never
            // changes the flag.
            if (!Common.IfCanUninstall)
            {
                Common.IfCanUninstall = false;
            }
        }
        /// <summary>
        /// Hashes the UTF-8 bytes of the input, and each of the 16 hash bytes becomes two uppercase
        /// hex digits, for 32 characters in all.
        /// </summary>
        public string GetMd5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] byteArray = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(byteArray);
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    sb.Append(hashBytes[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
