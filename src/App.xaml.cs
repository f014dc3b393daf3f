/*
 * Rewrites the scheme and host of several service addresses at startup when the app configuration
 * has a non-empty "server" setting. Each path is kept, and base startup runs only after the
 * addresses are updated.
 */
using VelleLio.Controls;
using System.Configuration;
using System.Windows;
using System.Windows.Threading;

namespace VelleLio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 配置了 server 时，在主窗口创建前把各接口地址的协议与主机换成它，路径不变
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            string server = ConfigurationManager.AppSettings["server"];
            // A missing or empty setting leaves every address unchanged.
            if (server != null && server.Length > 0)
            {
                ServerController.Instance._url_modInfo = ReplaceHost(ServerController.Instance._url_modInfo, server);
                Define.sdk_url[Define.SDK_ID] = ReplaceHost(Define.sdk_url[Define.SDK_ID], server);
                SDKController.Instance.bgUrl = ReplaceHost(SDKController.Instance.bgUrl, server);
                SDKController.Instance._thirdUrl = ReplaceHost(SDKController.Instance._thirdUrl, server);
            }
            base.OnStartup(e);
        }

        private static string ReplaceHost(string url, string server)
        {
            // The '/' search starts just past "://", so it skips the scheme's slashes and stops at
            // the slash that begins the path. If the url has no slash after the host, IndexOf
            // gives -1 and Substring throws.
            int pathStart = url.IndexOf('/', url.IndexOf("://") + 3);
            return server.TrimEnd('/') + url.Substring(pathStart);
        }
    }
}
