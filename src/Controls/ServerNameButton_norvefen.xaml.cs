/*
 * Shows one server as an image button with a name, a state icon, a new-server marker and a role
 * marker. SetServerInfo stores the SrvInfo, builds the label and clears the icons. RefreshState
 * then picks the state icon from the info's state code and asks the shared ServerController
 * whether a real role exists on that server. The controller instance is captured at construction.
 * The _serverState property only changes whether the state icon is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;

namespace VelleLio.Controls
{
    /// <summary>
    /// ServerNameButton_norvefen.xaml 的交互逻辑
    /// </summary>
    public partial class ServerNameButton_norvefen : UserControl
    {
        #region type

        public enum ServerState
        {
            IDLE,
            BUSY,
            CLOSE
        }

        #endregion type

        #region prop

        private ServerController _serverInstance;

        private bool _serverStateValue;

        public bool _serverState
        {
            get
            {
                return _serverStateValue;
            }
            set
            {
                _serverStateValue = value;
                // The setter only changes visibility; it leaves the icon's image source as it is.
                SetServerStateImage(value);
            }
        }

        private SrvInfo _serInfo { get; set; }

        #endregion prop

        #region ctor

        public ServerNameButton_norvefen()
        {
            InitializeComponent();
            // This one reference supplies both the white-list flag and the role lookup.
            _serverInstance = ServerController.Instance;

            InitUI();
        }

        private void InitUI()
        {
            Btn.NormalImage = "/Resources/res_norvefen/btn_sanzy_03.png";
            Btn.HoverImage = "/Resources/res_norvefen/btn_sanzy_03_1.png";
            Btn.PressedImage = "/Resources/res_norvefen/btn_sanzy_04.png";

            // state image
            SetServerStateImage(false);
        }

        #endregion ctor

        #region Function

        public void SetServerInfo(SrvInfo info)
        {
            if (null == info)
            {
                // A null info leaves the previous name, icons and stored info as they were.
                return;
            }

            _serInfo = info;
            string srvName = info.srvname;
            // content of the server name button
            if (_serverInstance._isWhiteIp)
            {
                // For name "A", id "12" and state "5", the label becomes "A(隐)(12)", and for any
                // other state it becomes "A(12)". Without the white-list flag it stays "A", even
                // when the state is "5".
                if ("5" == info.state)
                {
                    srvName += "(隐)";
                }
                srvName = string.Format("{0}({1})", srvName, info.srvid);
            }

            SetServerName(srvName);
            
            // Images are cleared first; RefreshState then sets the state and role icons again.
            SetRoleStateImage(false);
            
            SetServerStateImage(false);
            
            RefreshState(info);
        }

        public void RefreshState(SrvInfo info)
        {


            var state = info.state;

            // Only state "1" shows the new-server marker.
            NewServerImage.Visibility = "1" == state ? Visibility.Visible : Visibility.Hidden;

            string imagePath = "icon_fwqxz_01.png";
            // State "3" uses icon _1 and state "4" uses icon _2. Every other code, including "1"
            // and "5", uses the base icon, and the icon is made visible either way.
            if ("3" == state)
            {
                imagePath = "icon_fwqxz_01_1.png";
            }
            else if ("4" == state)
            {
                imagePath = "icon_fwqxz_01_2.png";
            }

            // A new BitmapImage is loaded from the application's resources on every refresh.
            this.StateImage.Source = new BitmapImage(
                new Uri(string.Format("pack://application:,,,/Resources/res_norvefen/{0}", imagePath)));
            SetServerStateImage(true);

            // local role
            bool has_role = _serverInstance.ServerHaveRealRole(info.srvid);
            // This sets the role marker again after SetServerInfo has cleared it.
            RoleImage.Visibility = has_role ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// 设置服务器名字
        /// </summary>
        /// <param name="name">名字</param>
        public void SetServerName(string name)
        {
            ServerNameText.Content = name;
        }

        /// <summary>
        /// 设置角色状态
        /// </summary>
        /// <param name="state">true角色image显示</param>
        public void SetRoleStateImage(bool state)
        {
            RoleImage.Visibility = state ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// 设置服务器状态
        /// </summary>
        /// <param name="state">true设置服务器image显示</param>
        public void SetServerStateImage(bool state)
        {
            StateImage.Visibility = state ? Visibility.Visible : Visibility.Hidden;
        }

        public void ResetState()
        {
            // This leaves the new-server marker, the stored info and the tag unchanged.
            SetServerName("");
            SetRoleStateImage(false);
            SetServerStateImage(false);
        }

        public void SetBtnClick(RoutedEventHandler ButtonEvent)
        {
            // Handlers add up, so registering the same handler twice makes it run twice per click.
            this.Btn.Click += new RoutedEventHandler(ButtonEvent);
        }

        public void SetTag(string tag)
        {
            Tag = tag;
            // With the tag on Btn, a click handler can read it from the sender.
            Btn.Tag = tag;
        }

        #endregion Function
    }
}
