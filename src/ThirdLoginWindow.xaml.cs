/*
 * A sign-in window for QQ or WeChat. It opens the login page from SDKController in its Browser
 * and, after each page load, hands the address to CheckQQLoginParams. Once that check accepts the
 * address, the caller's delegate runs and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace VelleLio
{
    public partial class ThirdLoginWindow : Window
    {
        private Delegate _delegate;
        private SDKController _SDKController;

        /// <summary>
        /// 第三方登录：type 0 为QQ，1 为微信；登录成功后在界面线程调用 del，其他方式关闭不调用
        /// </summary>
        public ThirdLoginWindow(int type, Delegate del)
        {
            InitializeComponent();
            ShowInTaskbar = false;
            _delegate = del;
            _SDKController = SDKController.Instance;
            // Any type other than 1 opens the QQ page.
            Browser.Navigate(type == 1 ? _SDKController.GetWXLoginUrl() : _SDKController.GetQQLoginUrl());
        }

        /// <summary>
        /// 每次页面加载完成后检查地址中的登录结果
        /// </summary>
        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.Uri != null && _SDKController.CheckQQLoginParams(e.Uri.ToString()))
            {
                // The delegate is invoked with no arguments, so del must take none.
                Dispatcher.Invoke(_delegate);
                Close();
            }
        }

        /// <summary>
        /// 窗口拖动
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is down; the catch ignores presses of
                // other buttons.
                DragMove();
            }
            catch { }
        }

        /// <summary>
        /// 关闭按钮被点击
        /// </summary>
        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
