/*
 * Collects a real name and an identity card number, checks them locally, and submits them together
 * with the user id and session id as a JSON object to SDKController.RequestBindCard. On a true
 * result it shows a success message, invokes the delegate handed to the constructor through the
 * dispatcher, then hides and closes the window. Text-change handlers toggle the hint labels over
 * the two input boxes, and mouse handlers drag the window and swap the cursor.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace VelleLio
{
    public partial class FcmWindow : Window
    {
        /// <summary>
        /// Callback from the opener, run only after a successful bind and before the window hides;
        /// it is invoked with no arguments, so it must take none.
        /// </summary>
        private Delegate _delegate;

        /// <summary>
        /// Sent as "userid", and _sessionid below as "sessionid", in the bind request.
        /// </summary>
        private string _uid;
        private string _sessionid;
        private SDKController _SDKController;
        private ServerController _serverInstance;

        public FcmWindow(string uid ,string sessionid , Delegate del)
        {
            _uid = uid;
            _sessionid = sessionid;
            _delegate = del;
            InitializeComponent();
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

            // Keeps this dialog from getting its own taskbar entry.
            ShowInTaskbar = false;
        }

        /// <summary>
        /// 提交实名
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_Send_Click(object sender, RoutedEventArgs e)
        {
            string truename = NameBox.Text;
            string idcard = IdCardBox.Text;

            // CheckFormat reads the boxes again and shows its own message, so returning here sends
            // nothing when any check fails.
            if (!CheckFormat()) return;




            JObject re = new JObject
            {
                { "userid", _uid },
                { "sessionid", _sessionid},
                { "truename", truename },
                { "id_card" , idcard }
            };
            // On false the window stays open with the typed values kept, and no message is shown
            // from here.
            if (_SDKController.RequestBindCard(re))
            {
                MessageBox.Show("你已实名绑定成功，祝您游戏愉快~");
                Dispatcher.Invoke(_delegate);
                Hide();
                Close();

            }
        }

        /// <summary>
        /// 检查输入框格式
        /// </summary>
        private bool CheckFormat()
        {
            string truename = NameBox.Text;
            string idcard = IdCardBox.Text;

            string result = "";
            // Checks run in order and only the first failure is reported; with both boxes empty
            // the user sees only the name message.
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
            // An empty result means every check passed.
            if (result.Length > 0) MessageBox.Show(result);
            return result.Length == 0;
        }

        // 手机验证（正则表达式：[^0-9]+）

        private void PhonePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex re = new Regex("[^0-9]+");
            re.IsMatch(e.Text);
            // The pattern matches any run of non-digits, so marking the event handled drops that
            // input: typing "a" is rejected, typing "5" passes through.
            e.Handled = re.IsMatch(e.Text);
        }

        /// <summary>
        /// True only when the whole string is one or more ASCII letters or digits: "abc123" passes,
        /// "abc_1" and "" fail.
        /// </summary>
        public bool CheckAccount(string str)
        {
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
            // Both hint labels are recomputed on every change, whichever box raised it; a label is
            // hidden while its box holds text.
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
                // DragMove throws InvalidOperationException when the left mouse button is not
                // down, so the empty catch makes other clicks harmless.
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

        private void TextMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = Cursors.Hand;
        }

        private void TextMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }
         private void Window_Loaded(object sender, RoutedEventArgs e)
        {
          
        }
    }
}
