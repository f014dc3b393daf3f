/*
 * Drives a registration form with account, password and confirmation boxes, plus real-name and
 * identity card rows that are collapsed, with the layout shifted, when
 * ServerController._needRealName is false. Submitting requires the agreement box, then
 * CheckFormat, then SDKController.RequestRegist with a JSON object that includes the selected
 * server id; success reports a Regist event and runs the opener's delegate. Third-party login
 * opens a modal ThirdLoginWindow whose callback reports ThirdRegist and runs the same delegate.
 * Quick registration hands QuickRegistCall to the SDK to fill the account and both password boxes;
 * it runs on load when CheckQuickRegist allows it for the selected game, and from the random
 * button.
 */
using Newtonsoft.Json.Linq;
using Forms = System.Windows.Forms;
using System;
using System.Windows;
using System.Windows.Input;
using VelleLio.Controls;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;

namespace VelleLio
{
    public partial class RegistWindow_norvefen : Window
    {
        /// <summary>
        /// Run after either a normal registration or a third-party login succeeds, with no
        /// arguments.
        /// </summary>
        private Delegate _registerDel;
        private SDKController _SDKController;
        private ServerController _serverInstance;
        /// <summary>
        /// Fixes the signatures of the callbacks handed to RequestQuickRegist and to
        /// ThirdLoginWindow.
        /// </summary>
        private delegate void QuickRegistDel(string account, string password);
        private delegate void ThirdLoginDel();

        public RegistWindow_norvefen(Delegate del)
        {
            InitializeComponent();
            _registerDel = del;
            InitUI();
        }

        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitUI()
        {
            // 初始化SDK
            _SDKController = SDKController.Instance;

            // 服务器实例
            _serverInstance = ServerController.Instance;

            ShowInTaskbar = false;
            // The agreement box always starts unchecked, so the user must tick it before each
            // submit can pass.
            ReadCheck.IsChecked = false;

            // Without real-name input the shorter background is used and the window shrinks to 415
            // in both Height and LayerGrid.Height.
            if (!_serverInstance._needRealName)
            {
                BgImage.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/res_public/bg_regist02.png"));
                Height = 415;
                LayerGrid.Height = 415;

                NameGrid.Visibility = Visibility.Collapsed;
                IdCardGrid.Visibility = Visibility.Collapsed;

                // 调整坐标
                int distance = 30;
                Btn_Close.Margin = new Thickness(Btn_Close.Margin.Left, Btn_Close.Margin.Top, Btn_Close.Margin.Right - 40, Btn_Close.Margin.Bottom);
                TitleImage.Margin = new Thickness(TitleImage.Margin.Left, TitleImage.Margin.Top + 10, TitleImage.Margin.Right, TitleImage.Margin.Bottom);
                AccountGrid.Margin = new Thickness(AccountGrid.Margin.Left, AccountGrid.Margin.Top + distance, AccountGrid.Margin.Right, AccountGrid.Margin.Bottom);
                PassWordGrid.Margin = new Thickness(PassWordGrid.Margin.Left, PassWordGrid.Margin.Top + distance, PassWordGrid.Margin.Right, PassWordGrid.Margin.Bottom);
                PassWordAffirmGrid.Margin = new Thickness(PassWordAffirmGrid.Margin.Left, PassWordAffirmGrid.Margin.Top + distance, PassWordAffirmGrid.Margin.Right, PassWordAffirmGrid.Margin.Bottom);

            }

        }

        /// <summary>
        /// 提交注册
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Send_Click(object sender, RoutedEventArgs e)
        {
            
            string account = AccountBox.Text;
            string password = PasswordBox.Password;
            string passwordAffirm = PasswordAffirmBox.Password;
            string truename = NameBox.Text;
            string idcard = IdCardBox.Text;

            // Runs before CheckFormat, so the agreement message comes first even when the boxes
            // are also invalid.
            if (ReadCheck.IsChecked == false)
            {
                MessageBox.Show("请同意用户协议!", "提示");
                return;
            }

            if (!CheckFormat()) return;

            // Name and card fields are sent even when their rows are collapsed, carrying whatever
            // the hidden boxes hold.
            JObject re = new JObject
            {
                { "account", account },
                { "password", password },
                { "name", truename },
                { "idCard" , idcard },
                { "serverId", _serverInstance._selectServerId }
            };
            // On false the window stays open and nothing is reported.
            if (_SDKController.RequestRegist(re))
            {
                // 注册登录成功上报
                _SDKController.ReportData((int)REPORT_TYPE.Regist);
                // Hidden before the callback runs, so the opener continues with this form out of
                // view, then it is closed.
                Hide();
                Dispatcher.Invoke(_registerDel);
                Close();
            }

        }

        /// <summary>
        /// 检查输入框格式
        /// </summary>
        private bool CheckFormat()
        {
            string account = AccountBox.Text;
            string password = PasswordBox.Password;
            string passwordAffirm = PasswordAffirmBox.Password;
            string truename = NameBox.Text;
            string idcard = IdCardBox.Text;

            string result = "";
            // Checks run in order and only the first failure is reported; differing passwords are
            // reported before a three-letter account's length, because the match check comes
            // earlier.
            if (account.Length < 1)
            {
                result = "请输入账号";
            } 
            else if (password.Length < 1)
            {
                result = "请输入密码";
            }
            else if (passwordAffirm.Length < 1)
            {
                result = "请输入确认密码";
            }
            else if (password != passwordAffirm)
            {
                result = "两次输入的密码不一样";
            }
            else if (!Utils.CheckRegistAccountFormat(account))
            {
                result = "账号只能由字母,下划线和数字组合";
            }
            else if (!Utils.CheckPasswordFormat(password))
            {
                result = "密码只能由字母和数字组合";
            }
            else if (account.Length < 6 || account.Length > 20)
            {
                result = "账号长度必须是6-20位";
            }
            else if (password.Length < 6 || password.Length > 20)
            {
                result = "密码长度必须是6-20位";
            }
            else if (_serverInstance._needRealName)
            {
                if (truename.Length < 1)
                {
                    result = "请输入真实姓名";
                }
                else if (idcard.Length < 1)
                {
                    result = "请输入身份证号码";
                }
                else if (!Utils.CheckPasswordFormat(idcard))
                {
                    result = "身份证格式不对";
                }
                else if (idcard.Length != 18)
                {
                    result = "身份证长度不对";
                }
            }
            

            // An empty result means the form may be sent.
            if (result.Length > 0) MessageBox.Show(result);
            return result.Length == 0;
        }

        // 手机验证（正则表达式：[^0-9]+）

        private void PhonePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            re.IsMatch(e.Text);
            // Any non-digit run in the typed text marks it handled, so only digits get in.
            e.Handled = re.IsMatch(e.Text);
        }

        public bool CheckAccount(string str)
        {
            // True only for a non-empty string of ASCII letters and digits.
            Regex re = new Regex("^[0-9a-zA-Z]+$");
            return re.IsMatch(str);
        }

        // 文本框被修改
        private void OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            OnChanged();
        }
        // 文本框被修改
        private void OnTextChanged(object sender, RoutedEventArgs e)
        {
            OnChanged();
        }
        private void OnChanged()
        {
            // All five hint labels are recomputed on every change, each hidden while its box holds
            // text.
            AccountText.Visibility = AccountBox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            PasswordText.Visibility = PasswordBox.Password.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            PasswordAffirmText.Visibility = PasswordAffirmBox.Password.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            NameText.Visibility = NameBox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            IdCardText.Visibility = IdCardBox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// 窗口拖动
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left button is down; the
                // catch ignores that.
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// 关闭按钮被点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Callback for ThirdLoginWindow: reports the third-party registration, runs the opener's
        /// delegate and closes this form.
        /// </summary>
        private void ThirdLoginSuccess()
        {
            // 注册登录成功上报
            _SDKController.ReportData((int)REPORT_TYPE.ThirdRegist);

            Dispatcher.Invoke(_registerDel);
            Close();
        }

        private void Btn_QQ_Click(object sender, MouseButtonEventArgs e)
        {
            // ShowDialog blocks until the login window closes; Owner keeps it tied to this form.
            // The QQ button passes 0, the WeiXin button 1.
            ThirdLoginWindow window = new ThirdLoginWindow(0, new ThirdLoginDel(ThirdLoginSuccess));
            window.Owner = this;
            window.ShowDialog();
        }

        private void Btn_WeiXin_Click(object sender, MouseButtonEventArgs e)
        {
            ThirdLoginWindow window = new ThirdLoginWindow(1, new ThirdLoginDel(ThirdLoginSuccess));
            window.Owner = this;
            window.ShowDialog();
        }

        private void Btn_Forget_Click(object sender, RoutedEventArgs e)
        {
            // Any exception from fetching or opening the forgotten-password URL is swallowed, so a
            // failure leaves the click without effect.
            try
            {
                Utils.OpenUrl(_SDKController.GetForgetUrl());
              

            }
            catch (Exception)
            {
              
            }
        }

        private void TextMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void TextMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void AgreementClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _SDKController.GoAgreement();
        }

        private void Btn_Random_Click(object sender, RoutedEventArgs e)
        {
            RandomAccount();
        }

        private void RandomAccount()
        {
            // This window and QuickRegistCall are handed to the SDK, which uses the callback to
            // return the generated account and password.
            _SDKController.RequestQuickRegist(this ,new QuickRegistDel(QuickRegistCall));
        }

        /// <summary>
        /// Filling the confirmation with the same password lets the match check pass without
        /// retyping.
        /// </summary>
        private void QuickRegistCall(string account , string password)
        {
            AccountBox.Text = account;
            PasswordBox.Password = password;
            PasswordAffirmBox.Password = password;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When quick registration is allowed, an account is requested once on load and the
            // button stays visible for further requests; otherwise the button is collapsed.
            if (_serverInstance.CheckQuickRegist(_serverInstance._selectGame))
            {
                RandomAccount();
                RandomButton.Visibility = Visibility.Visible;
            }
            else
            {
                RandomButton.Visibility = Visibility.Collapsed;
            }
        }
    }
}
