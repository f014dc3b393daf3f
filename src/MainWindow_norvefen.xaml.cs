/*
 * Runs a WPF game-launcher window: it keeps per-user settings in an XML document, fetches the
 * module list, server list, game version, banner images and notices over HTTP through Command and
 * ServerController, logs the user in through SDKController, downloads or updates the game and
 * launches it with the chosen server's address. Shared state sits on the ServerController and
 * SDKController singletons (selected game, selected server id, white-IP flag, token) and in
 * _xmlRoot, which is written to disk before a launch and by the close button. Control flows from
 * the constructor (UI and user data) to Window_Loaded, which requests the module list; its success
 * path calls RefreshGame, which fires the server-list, version, image and notice requests. A
 * version result can start DownloadOrStart, and a finished download and unzip ends in
 * RequestLocalVersion and then StartGame. On a first install the same path runs without user
 * clicks: register or reuse an account, show a modal progress window, then launch.
 */
namespace VelleLio
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Text.RegularExpressions;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media.Imaging;
  using System.Windows.Threading;
  using System.Xml;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Linq;
  using VelleLio.Controls;
  using Timer = System.Windows.Forms.Timer;

  public partial class MainWindow_norvefen : Window
  {
    /// <summary>
    /// ServerController singleton holding the selected game, the selected server id, the server
    /// list, the white-IP flag and the resolution index that this window reads and writes.
    /// </summary>
    private ServerController _serverInstance;

    private SDKController _SDKController;

    /// <summary>
    /// User-data document. The root element holds account, install and last-game attributes, and
    /// each game id gets a child element holding LastLoginServer and Resolution.
    /// </summary>
    private XmlDocument _xmlDoc;

    private XmlElement _xmlRoot;

    private BackgroundWorker bgWorker;

    /// <summary>
    /// Index of the banner page in view; the swipe handlers keep it between 0 and PageImage.Count -
    /// 1.
    /// </summary>
    private int _pageIndex;

    /// <summary>
    /// Id of the chosen server, copied into _serverInstance._selectServerId whenever it changes.
    /// </summary>
    private string _selectServer;

    private string _startGame;

    /// <summary>
    /// Server whose srvip, port and srvid become the game's command-line arguments in StartGame.
    /// </summary>
    private SrvInfo _curSrvInfo;

    /// <summary>
    /// Recommended server; when Command.GetShowServerList returns none, the last entry of the shown
    /// list is used.
    /// </summary>
    private SrvInfo _recommentSrvInfo;

    /// <summary>
    /// Server matching the saved LastLoginServer id, or null when that id is not in the shown list.
    /// </summary>
    private SrvInfo _lastLoginSrvInfo;

    private ImageList _imageList;

    private NoticeList _noticeList;

    private Point _imageStartPoint;

    /// <summary>
    /// True from a banner press until the pointer moves past the system drag distance; a release
    /// opens the banner link only while it is still true.
    /// </summary>
    private bool _imageMoveState;

    /// <summary>
    /// True while a banner drag is in progress, from Content_OnMouseDown until Page_OnMouseUp.
    /// </summary>
    private bool _pageMoveState;

    private bool _serverMoveState;

    /// <summary>
    /// Separates a click on a server-group button from a drag: a move past the drag distance clears
    /// it and the release is ignored.
    /// </summary>
    private bool _serverPageMoveState;

    /// <summary>
    /// Selected server-group tab: an index into _groupList, or _haveRoleGroup for the recent-login
    /// tab.
    /// </summary>
    private int _serverPageIndex;

    private bool _needUpdate;

    private bool _needDownload;

    /// <summary>
    /// Guard against starting a second download; it is cleared in UZipSuccess, after extraction
    /// finishes.
    /// </summary>
    private bool _downloading;

    /// <summary>
    /// One-second window for counting consecutive clicks in UserClick.
    /// </summary>
    private DispatcherTimer _dispatcherTimer;

    private int _userClickTimes;

    /// <summary>
    /// Step added to the looping quick progress bar on each tick; Random.Next(1, 3) gives 1 or 2
    /// because the upper bound is exclusive.
    /// </summary>
    private int _step;

    /// <summary>
    /// True between the end of a download and the end of its extraction; it switches
    /// HandleProgressTime from timing the download to advancing an estimated unzip share.
    /// </summary>
    private bool _uZiping;

    /// <summary>
    /// Milliseconds spent downloading, accumulated at _interval per tick, and used as the divisor
    /// for the unzip progress rate.
    /// </summary>
    private int _downloadTime;

    private Timer _progresTimer;

    /// <summary>
    /// Count of failed module-list requests; after the third failure retries stop and the error is
    /// shown.
    /// </summary>
    private int _retryModTims;

    private string[] _arguments;

    /// <summary>
    /// True when the user data held no install parameters yet; it drives the automatic register,
    /// download and launch path and hides the progress bars in this window.
    /// </summary>
    private bool _firstInstall;

    /// <summary>
    /// Ensures the launcher report is sent at most once per session on a first install.
    /// </summary>
    private bool _isReport;

    /// <summary>
    /// Modal progress dialog used only on a first install; outside first install it is closed
    /// whenever a progress update sees it.
    /// </summary>
    private ProgressWindow_norvefen progressWindow;

    private SrvList _srvList { get; set; }

    /// <summary>
    /// Servers offered to the user: _allSrvList for a white-listed IP, _filterSrvList otherwise.
    /// </summary>
    private List<SrvInfo> _showSrvList = new List<SrvInfo>();

    private List<SrvInfo> _allSrvList = new List<SrvInfo>();

    private List<SrvInfo> _filterSrvList = new List<SrvInfo>();

    private List<Image> PageImage = new List<Image>();

    private Point _pageClickPoint = new Point(0.0, 0.0);

    private Point _serverClickPoint = new Point(0.0, 0.0);

    private Point _serverIndexStartPoint = new Point(0.0, 0.0);

    /// <summary>
    /// Share of UpdateProgress, in percent, given to the download; the remaining 10 points are
    /// filled during extraction.
    /// </summary>
    private int _downloadPercent = 90;

    /// <summary>
    /// Tick period in milliseconds of _progresTimer, and the time step used in the unzip progress
    /// formula.
    /// </summary>
    private int _interval = 20;

    /// <summary>
    /// Passed to Command.GetGroupData when building the server groups.
    /// </summary>
    private int _serverShowCount = 200;

    private List<GroupData> _groupList = new List<GroupData>();

    /// <summary>
    /// Largest number of game processes allowed; ServerListCallback sets 100 for a white-listed IP
    /// and 3 otherwise.
    /// </summary>
    private int _clientMax = 3;

    /// <summary>
    /// -1 while the main page is shown; from 0 upward it counts one-minute ticks spent on the
    /// server-select view, and at 10 the token is cleared.
    /// </summary>
    private int _stayTime = -1;

    /// <summary>
    /// Sentinel tab value for the recent-login tab, kept apart from group indices 0 through
    /// _groupList.Count - 1.
    /// </summary>
    private int _haveRoleGroup = 99999;

    public MainWindow_norvefen()
    {
      this.InitializeComponent();
      // Any exception that reaches the dispatcher is shown in a message box with its stack trace.
      Application.Current.DispatcherUnhandledException += this.Current_DispatcherUnhandledException;
      this._serverInstance = ServerController.Instance;
      this._SDKController = SDKController.Instance;
      this.bgWorker = new BackgroundWorker();
      this._dispatcherTimer = new DispatcherTimer();
      // The progress timer gets its handler and its 20 ms interval here; Enabled = true followed
      // by Stop leaves it stopped until ShowQuickProgress starts it.
      this._progresTimer = new Timer();
      this._progresTimer.Tick += this.HandleProgressTime;
      this._progresTimer.Interval = this._interval;
      this._progresTimer.Enabled = true;
      this._progresTimer.Stop();
      this._arguments = Environment.GetCommandLineArgs();
      // InitUI runs before InitUserData, which fills VersionLabel and decides whether this is a
      // first install.
      this.InitUI();
      this.InitUserData();
    }

    private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      MessageBox.Show(e.Exception.Message + "\r\n" + e.Exception.StackTrace, "系统信息launcher");
    }

    private void InitUI()
    {
      this.ServerListLayer.Visibility = Visibility.Hidden;
      this.MainLayer.Visibility = Visibility.Visible;
      this.GameListPanel.Visibility = Visibility.Hidden;
      // A one-minute WinForms timer drives TimerCheck; its Tick is raised on the thread that
      // created it, so the handler can touch the UI directly.
      Timer timer = new Timer();
      timer.Tick += this.TimerCheck;
      timer.Interval = 60000;
      timer.Enabled = true;
      timer.Start();
      this.InitEffect();
    }

    private void InitEffect()
    {
      List<string> frames = new List<string>();
      // Builds eight frame URIs named by a zero-padded index, e.g. i = 3 gives "0003.png", and
      // both side lights play the same frame list.
      for (int i = 0; i < 8; i++)
      {
        string framePath = string.Format("pack://application:,,,/Resources/res_norvefen/effect/{0}.png", i.ToString().PadLeft(4, '0'));
        frames.Add(framePath);
      }
      AnimManage.AddEffect(this.LeftLightImage, frames);
      AnimManage.AddEffect(this.RightLightImage, frames);
    }

    private void InitUserData()
    {
      this._xmlDoc = new XmlDocument();
      // A missing or unreadable file leaves the document empty, and a fresh UserData root is
      // created below.
      try
      {
        if (File.Exists(Utils.getUserDataPath()))
        {
          this._xmlDoc.Load(Utils.getUserDataPath());
        }
      }
      catch
      {
      }
      this._xmlRoot = this._xmlDoc.DocumentElement;
      if (this._xmlRoot == null)
      {
        this._xmlRoot = this._xmlDoc.CreateElement("UserData");
        this._xmlDoc.AppendChild(this._xmlRoot);
      }
      string installName = string.Empty;
      string installCMD = string.Empty;
      string netbar = string.Empty;
      string openFcm = string.Empty;
      // A saved InstallName means the install parameters were copied before; otherwise they are
      // read from param.ini, copied into the root and the run counts as a first install, even when
      // the INI read throws.
      if (this._xmlRoot.HasAttribute("InstallName"))
      {
        installName = this._xmlRoot.GetAttribute("InstallName");
        installCMD = this._xmlRoot.GetAttribute("CMD");
        netbar = this._xmlRoot.GetAttribute("Netbar");
        openFcm = this._xmlRoot.GetAttribute("openFcm");
      }
      else
      {
        try
        {
          installName = IniFileUtils.ReadContentValue("InstallParam", "InstallName", Utils.getRootPath() + "param.ini");
          installCMD = IniFileUtils.ReadContentValue("InstallParam", "CMD", Utils.getRootPath() + "param.ini");
          netbar = IniFileUtils.ReadContentValue("InstallParam", "NETBAR", Utils.getRootPath() + "param.ini");
          openFcm = IniFileUtils.ReadContentValue("InstallParam", "openFcm", Utils.getRootPath() + "param.ini");
          this._xmlRoot.SetAttribute("InstallName", installName);
          this._xmlRoot.SetAttribute("CMD", installCMD);
          this._xmlRoot.SetAttribute("Netbar", netbar);
          this._xmlRoot.SetAttribute("openFcm", openFcm);
        }
        catch
        {
        }
        this._firstInstall = true;
      }
      // Any non-empty netbar value turns on net-bar mode, which later skips the place-account
      // lookup in Window_Loaded.
      this._serverInstance._isNetbar = netbar != null && netbar.Length > 0;
      this._serverInstance._isOpenFcm = true;
      // agent_id and place_id are set only when Utils.GetInstallParams returns exactly two values.
      List<string> installParams = Utils.GetInstallParams(installName, installCMD, 2);
      if (installParams.Count == 2)
      {
        this._serverInstance.agent_id = installParams[0];
        this._serverInstance.place_id = installParams[1];
      }
      string mac = Utils.GetMacAddressByNetworkInformation(false);
      // The MAC attribute is refreshed on every start and reaches disk on the next save.
      this._xmlRoot.SetAttribute("MAC", mac);
      string launcherVersion = "";
      if (this._xmlRoot.HasAttribute("LauncherVersion"))
      {
        launcherVersion = this._xmlRoot.GetAttribute("LauncherVersion");
      }
      // Shows the built-in version with the saved LauncherVersion in parentheses; the parentheses
      // stay empty when the attribute is absent.
      this.VersionLabel.Content = string.Format("v{0}({1})", Define.LauncherVersion, launcherVersion);
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      try
      {
        // DragMove throws unless the left button is down, so other mouse buttons land in the empty
        // catch.
        this.DragMove();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Each minute enforces the process limit and re-requests the server list and notices. While
    /// the server-select view is open it also counts idle minutes; after ten it clears the token
    /// and returns to the main page, whose ShowPage sets _stayTime back to -1.
    /// </summary>
    private void TimerCheck(object myObject, EventArgs myEventArgs)
    {
      this.KillMuchGameProcesses();
      this.RequestServerList(this._serverInstance._selectGame);
      this.RequestNotice(this._serverInstance._selectGame);
      if (this._stayTime >= 0)
      {
        this._stayTime++;
        if (this._stayTime >= 10)
        {
          this._SDKController._token = "";
          this.ShowPage();
          this.RefreshAccount();
        }
      }
    }

    private void KillMuchGameProcesses()
    {
      string gameName = this._serverInstance.GetGameName(this._serverInstance._selectGame);
      // Once the count goes above _clientMax, every process with the game's name is killed, not
      // just the extras: with a limit of 3 and 4 running, all 4 end.
      if (Process.GetProcessesByName(gameName).ToList().Count > this._clientMax)
      {
        Process[] processesByName = Process.GetProcessesByName(gameName);
        foreach (Process process in processesByName)
        {
          process.Kill();
        }
      }
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      // On Yes the process limit is enforced, the game config file is deleted and the process
      // exits; on No the close is cancelled. This handler does not save the user data;
      // Btn_Close_Click saves it before closing.
      if (MessageBox.Show("是否退出登陆器？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        this.KillMuchGameProcesses();
        string gameConfigPath = Utils.getGameConfigPath(this._serverInstance._selectGame);
        if (File.Exists(gameConfigPath))
        {
          try
          {
            File.Delete(gameConfigPath);
          }
          catch
          {
          }
        }
        Application.Current.Shutdown();
        Environment.Exit(0);
      }
      else
      {
        e.Cancel = true;
      }
    }

    private void Btn_Close_Click(object sender, RoutedEventArgs e)
    {
      this._xmlDoc.Save(Utils.getUserDataPath());
      this.Close();
    }

    private void Btn_Mini_Click(object sender, RoutedEventArgs e)
    {
      this.WindowState = WindowState.Minimized;
    }

    /// <summary>
    /// Callback form of the module-list request. A non-200 status retries while the failure count
    /// stays under 3, so the third failure shows the exception text instead of retrying.
    /// </summary>
    private void ModelListCallback(object asyObj, string respStr, int statusCode, WebException webEx)
    {
      if (statusCode != 200)
      {
        this._retryModTims++;
        if (this._retryModTims < 3)
        {
          this.RequestModelList();
        }
        else
        {
          MessageBox.Show(webEx.Message, "提示ModList");
        }
        return;
      }
      try
      {
        // The response is passed through Utils.decodeServerInfo before JSON parsing, and the game
        // saved as LastSelectGame wins over the first module.
        this._serverInstance._modelList = JsonConvert.DeserializeObject<ModelList>(Utils.decodeServerInfo(respStr));
        this._serverInstance._modResVer = this._serverInstance._modelList.resVer;
        if (this._xmlRoot.HasAttribute("LastSelectGame"))
        {
          this._serverInstance._selectGame = this._xmlRoot.GetAttribute("LastSelectGame");
        }
        else
        {
          this._serverInstance._selectGame = this._serverInstance._modelList.modData[0].id;
        }
        this._serverInstance.RefreshRealName(this._serverInstance._selectGame);
        // The game buttons and the follow-up requests run through Dispatcher.Invoke, on the
        // window's dispatcher thread.
        this.Dispatcher.Invoke(delegate
        {
          this.ShowGameList(this._serverInstance._modelList);
          this.RefreshGame();
        });
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Synchronous module-list request with the same selection rule as ModelListCallback. A failure
    /// calls itself recursively, so three failures in a row end in a message box showing the
    /// response text.
    /// </summary>
    public void RequestModelList()
    {
      bool isOK;
      string value;
      Command.HttpRequest(this._serverInstance.GetModelURL(), out isOK, out value);
      if (isOK)
      {
        try
        {
          // An empty modData list makes the index below throw, and the catch shows the exception
          // message.
          this._serverInstance._modelList = JsonConvert.DeserializeObject<ModelList>(Utils.decodeServerInfo(value));
          this._serverInstance._modResVer = this._serverInstance._modelList.resVer;
          if (this._xmlRoot.HasAttribute("LastSelectGame"))
          {
            this._serverInstance._selectGame = this._xmlRoot.GetAttribute("LastSelectGame");
          }
          else
          {
            this._serverInstance._selectGame = this._serverInstance._modelList.modData[0].id;
          }
          this.Dispatcher.Invoke(delegate
          {
            this.ShowGameList(this._serverInstance._modelList);
            this.RefreshGame();
          });
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, "提示ModListError");
        }
        return;
      }
      try
      {
        this._retryModTims++;
        if (this._retryModTims < 3)
        {
          this.RequestModelList();
        }
        else
        {
          MessageBox.Show(value, "提示ModListError");
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Reloads everything for the selected game in this order: server list (asynchronous), version
    /// (synchronous, may start a download), banners, notices, resolution, then a reset to the first
    /// banner page and the account panel.
    /// </summary>
    private void RefreshGame()
    {
      this.RequestServerList(this._serverInstance._selectGame);
      this.RequestGameVersion(this._serverInstance._selectGame);
      this.RequestImage(this._serverInstance._selectGame);
      this.RequestNotice(this._serverInstance._selectGame);
      this.InitResolution();
      this._pageIndex = 0;
      this.ShowPage();
      this._serverInstance.RefreshRealName(this._serverInstance._selectGame);
      this.RefreshAccount();
    }

    public void RequestGameVersion(string gameId)
    {
      string gameVersionUrl = this._serverInstance.GetGameVersionUrl(gameId);
      // A game without a version URL skips the version check entirely.
      if (gameVersionUrl == null || gameVersionUrl.Length < 1)
      {
        return;
      }
      bool isOK;
      string value;
      Command.HttpRequest(gameVersionUrl, out isOK, out value);
      if (isOK)
      {
        try
        {
          this._serverInstance._gameVersion = JsonConvert.DeserializeObject<GameVersion>(value);
          this._serverInstance._localGameVersion = Utils.getLocalGameVersion(this._serverInstance._selectGame);
          this._needDownload = Command.CheckDownload(this._serverInstance._selectGame);
          // CheckUpdate runs only when a local version file was read; otherwise _needUpdate keeps
          // its previous value.
          if (this._serverInstance._localGameVersion != null)
          {
            this._needUpdate = Command.CheckUpdate(this._serverInstance._localGameVersion.version, this._serverInstance._gameVersion.version);
          }
          this.RefreshUpdatePanel();
          // A needed download or update starts at once, without waiting for the start button.
          if (this._needDownload || this._needUpdate)
          {
            this.DownloadOrStart();
          }
        }
        catch
        {
        }
      }
      else
      {
        MessageBox.Show(value, "提示GameVersion");
      }
    }

    /// <summary>
    /// Runs after extraction: it writes the local version file, reloads it, recomputes both flags
    /// against the remote version read earlier by RequestGameVersion, and then tries to launch.
    /// </summary>
    public void RequestLocalVersion(string gameId)
    {
      Command.WriteLocalVersion(gameId);
      this._serverInstance._localGameVersion = Utils.getLocalGameVersion(this._serverInstance._selectGame);
      this._needUpdate = Command.CheckUpdate(this._serverInstance._localGameVersion.version, this._serverInstance._gameVersion.version);
      this._needDownload = Command.CheckDownload(this._serverInstance._selectGame);
      this.RefreshUpdatePanel();
      this.StartGame();
    }

    private void ServerListCallback(object asyObj, string respStr, int statusCode, WebException webEx)
    {
      if (statusCode != 200)
      {
        // Once a list has loaded, later refresh failures stay silent; webEx supplies the message
        // text.
        if (this._allSrvList == null || this._allSrvList.Count == 0)
        {
          MessageBox.Show(webEx.Message, "提示ServerList");
        }
        return;
      }
      try
      {
        // Ensures the per-game element exists so LastLoginServer can be read below.
        XmlElement xmlElement = this._xmlRoot.SelectSingleNode(this._serverInstance._selectGame) as XmlElement;
        if (xmlElement == null)
        {
          xmlElement = this._xmlDoc.CreateElement(this._serverInstance._selectGame);
          this._xmlRoot.AppendChild(xmlElement);
        }
        this._srvList = JsonConvert.DeserializeObject<SrvList>(Utils.decodeServerInfo(respStr));
        this._serverInstance._srvList = this._srvList;
        this._filterSrvList.Clear();
        this._showSrvList.Clear();
        this._allSrvList.Clear();
        this._serverInstance._selfIp = Command.RequestSelfIP(this._serverInstance.GetClientIpUrl());
        // The client limit follows whether this machine's IP is in the list's whitelist; this line
        // does not change _isWhiteIp.
        this._clientMax = (this.CheckWhiteList() ? 100 : 3);
        if (this._firstInstall && !this._isReport)
        {
          this._SDKController.ReportData((int)REPORT_TYPE.Launcher);
          this._isReport = true;
        }
        // A player counts as new only on a first install with no real role, and the flag goes to
        // Command.GetShowServerList.
        bool newPlayer = this._firstInstall && !this._serverInstance.IsRealHaveRole();
        string recommentId;
        JObject recommentlist;
        Command.GetRecommentServer(this._srvList, out recommentId, out recommentlist);
        this._recommentSrvInfo = null;
        Command.GetShowServerList(this._srvList, newPlayer, recommentId, recommentlist, out this._recommentSrvInfo, out this._allSrvList, out this._filterSrvList);
        this._showSrvList = (this._serverInstance._isWhiteIp ? this._allSrvList : this._filterSrvList);
        this._groupList = Command.GetGroupData(this._showSrvList, this._srvList, this._serverShowCount);
        this._selectServer = null;
        this._curSrvInfo = null;
        this._lastLoginSrvInfo = null;
        // The saved last server is looked up in the shown list; an id that is no longer shown
        // leaves both fields null.
        if (xmlElement.HasAttribute("LastLoginServer"))
        {
          this._selectServer = xmlElement.GetAttribute("LastLoginServer");
          SrvInfo srvInfoById = Command.GetSrvInfoById(this._selectServer, this._showSrvList);
          this._curSrvInfo = srvInfoById;
          this._lastLoginSrvInfo = srvInfoById;
        }
        // Without a usable last server the last entry of the shown list becomes the selection,
        // e.g. with 12 servers shown it is index 11.
        if (this._curSrvInfo == null && this._showSrvList.Count > 0)
        {
          SrvInfo srvInfo = this._showSrvList[this._showSrvList.Count - 1];
          if (srvInfo != null)
          {
            this._selectServer = srvInfo.srvid;
            this._curSrvInfo = srvInfo;
          }
        }
        if (this._showSrvList != null && this._showSrvList.Count > 0 && this._recommentSrvInfo == null)
        {
          int index = this._showSrvList.Count - 1;
          this._recommentSrvInfo = this._showSrvList[index];
        }
        this._serverInstance._selectServerId = this._selectServer;
        // When the server-select view is open it is rebuilt; otherwise ShowPage runs, which also
        // resets the idle counter.
        this.Dispatcher.Invoke(delegate
        {
          if (this.ServerListLayer.Visibility == Visibility.Visible)
          {
            this.ShowServerSelect();
          }
          else
          {
            this.ShowPage();
          }
        });
        // On a first install each successful list load continues the automatic flow by trying to
        // start the game.
        if (this._firstInstall)
        {
          this.Dispatcher.Invoke(new OnStartGame(this.StartGameBegin));
        }
      }
      catch
      {
      }
    }

    public void RequestServerList(string gameId)
    {
      // Asynchronous GET; the result arrives in ServerListCallback.
      Command.HttpAsyncRequest(this._serverInstance.GetServerListURL(gameId), "GET", this.ServerListCallback, null, "");
    }

    public delegate void OnStartGame();

    public void StartGameBegin()
    {
      this.StartGame();
    }

    /// <summary>
    /// Banners are replaced only when the fetch returns a list, so a failed fetch keeps the current
    /// banners.
    /// </summary>
    public void RequestImage(string gameId)
    {
      string imageURL = this._serverInstance.GetImageURL(gameId);
      this._imageList = Command.RequestImage(imageURL);
      if (this._imageList != null)
      {
        this.InitImagePanel();
      }
    }

    /// <summary>
    /// Same rule as RequestImage: a null notice list leaves the existing notices on screen.
    /// </summary>
    public void RequestNotice(string gameId)
    {
      string noticeURL = this._serverInstance.GetNoticeURL(gameId);
      this._noticeList = Command.RequestNotice(noticeURL);
      if (this._noticeList != null)
      {
        this.RefreshNotice();
      }
    }

    public void RefreshNotice()
    {
      this.NoticeStack.Children.Clear();
      if (this._noticeList == null || this._noticeList.news == null)
      {
        return;
      }
      int count = this._noticeList.news.Count;
      if (count < 1)
      {
        return;
      }
      for (int i = 0; i < count; i++)
      {
        NoticeData noticeData = this._noticeList.news[i];
        NoticeCell noticeCell = new NoticeCell();
        noticeCell.SetText(noticeData.title);
        // The tag is the notice's index in _noticeList.news, which NoticeClick uses to find the
        // URL.
        noticeCell.SetTag(i);
        noticeCell.NoticeText.MouseLeftButtonDown += this.NoticeClick;
        noticeCell.NoticeText.MouseEnter += this.TextMouseEnter;
        noticeCell.NoticeText.MouseLeave += this.TextMouseLeave;
        this.NoticeStack.Children.Add(noticeCell);
      }
    }

    private void InitImagePanel()
    {
      this.PageImage.Clear();
      this.ImagePanel.Children.Clear();
      if (this._imageList == null || this._imageList.flash == null)
      {
        return;
      }
      int count = this._imageList.flash.Count;
      for (int i = 0; i < count; i++)
      {
        ImageData imageData = this._imageList.flash[i];
        Image image = new Image();
        string img = imageData.img;
        // Banners are cached in the per-game image folder under the URL's file name; a cached file
        // is loaded directly and a missing one is downloaded into the Image.
        string fileName = Path.GetFileName(img);
        string imagePath = Utils.getImagePath(this._serverInstance._selectGame);
        if (!Directory.Exists(imagePath))
        {
          Directory.CreateDirectory(imagePath);
        }
        string localImagePath = imagePath + fileName;
        if (File.Exists(localImagePath))
        {
          image.Source = new BitmapImage(new Uri(localImagePath));
        }
        else
        {
          Command.DownloadImage(img, localImagePath, image, this);
        }
        // Each image takes the panel's current rendered size, which is 0 before the panel has been
        // laid out.
        image.Width = this.ImagePanel.ActualWidth;
        image.Height = this.ImagePanel.ActualHeight;
        // The tag is the index into _imageList.flash that PageImageMouseUp uses to find the link.
        image.Tag = i;
        this.ImagePanel.Children.Add(image);
        this.PageImage.Add(image);
        image.MouseLeftButtonDown += this.PageImageMouseDown;
        image.MouseMove += this.PageImageMouseMove;
        image.MouseLeftButtonUp += this.PageImageMouseUp;
        image.MouseEnter += this.TextMouseEnter;
        image.MouseLeave += this.TextMouseLeave;
      }
      this.ImagePagePanel.Children.Clear();
      this.ImagePagePanel.ColumnDefinitions.Clear();
      // Page dots appear only with two or more banners, one grid column each; icon 04 marks
      // _pageIndex and icon 03 marks the others.
      if (count > 1)
      {
        for (int j = 0; j < count; j++)
        {
          Image pageButton = new Image();
          pageButton.Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/Resources/res_norvefen/icon_fwqxz_0{0}.png", (this._pageIndex == j) ? 4 : 3)));
          pageButton.Tag = j;
          ColumnDefinition columnDefinition = new ColumnDefinition();
          this.ImagePagePanel.ColumnDefinitions.Add(columnDefinition);
          this.ImagePagePanel.Children.Add(pageButton);
          pageButton.MouseLeftButtonDown += this.PageButtonClick;
          Grid.SetColumn(pageButton, j);
          pageButton.MouseEnter += this.TextMouseEnter;
          pageButton.MouseLeave += this.TextMouseLeave;
        }
      }
    }

    public void DownloadHttpFile(string http_url, string filePath, string gamePath, string gameId)
    {
      // Only one download runs at a time; a second request shows a wait message and returns.
      if (this._downloading)
      {
        MessageBox.Show("正在下载，请稍后", "提示");
        return;
      }
      this._downloading = true;
      string directoryName = Path.GetDirectoryName(filePath);
      if (!Directory.Exists(directoryName))
      {
        Directory.CreateDirectory(directoryName);
      }
      // Every running instance of the game is killed before the download starts.
      Process[] processesByName = Process.GetProcessesByName(this._serverInstance.GetGameName(gameId));
      foreach (Process process in processesByName)
      {
        process.Kill();
      }
      // Command.DownloadHttpFile reports back through three callbacks: DownloadBegin with the
      // total size, SetProgressBar with progress, and DownloadCompletedHandler when done.
      Command.DownloadHttpFile(http_url, this._firstInstall, this.UpdateProgress, filePath, gamePath, gameId, this, new OnDownloadBegin(this.DownloadBegin), new ProgressBarSetter(this.SetProgressBar), new DownloadCompletedAction(this.DownloadCompletedHandler));
    }

    public delegate void OnDownloadBegin(long value);

    /// <summary>
    /// Starts the looping quick bar and sets UpdateProgress.Maximum to the total reported, so later
    /// SetProgressBar values use the same units.
    /// </summary>
    public void DownloadBegin(long value)
    {
      this.ShowQuickProgress();
      if (!this._firstInstall)
      {
        this.UpdateProgress.Value = 0.0;
      }
      this.UpdateProgress.Maximum = value;
    }

    public delegate void ProgressBarSetter(long value);

    public void SetProgressBar(long value)
    {
      // Download progress is scaled to the 90 percent share in long arithmetic before conversion,
      // so it truncates: value 15 gives 1350 / 100 = 13.
      double progress = value * this._downloadPercent / 100;
      if (!this._firstInstall)
      {
        this.UpdateProgress.Value = progress;
      }
      // Percent of the whole bar, rounded up: Maximum 1000 and value 500 give progress 450 and
      // ceil(45.0) = 45.
      double percent = Math.Ceiling(progress / this.UpdateProgress.Maximum * 100.0);
      try
      {
        // Outside a first install a leftover progress window is closed; on a first install it
        // receives the percentage.
        if (!this._firstInstall && this.progressWindow != null)
        {
          this.progressWindow.Close();
          this.progressWindow = null;
        }
        if (this.progressWindow != null)
        {
          this.progressWindow.Value = percent;
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Runs every _interval milliseconds. The quick bar climbs by _step, wraps to 0 above 100 and
    /// picks a new step when it restarts. During extraction it advances the main bar; during
    /// download it only adds to _downloadTime.
    /// </summary>
    public void HandleProgressTime(object myObject, EventArgs myEventArgs)
    {
      double quickValue = this.QuickProgress.Value;
      if (quickValue <= 0.0)
      {
        Random random = new Random();
        this._step = random.Next(1, 3);
      }
      quickValue += this._step;
      if (quickValue > 100.0)
      {
        quickValue = 0.0;
      }
      if (!this._firstInstall)
      {
        this.QuickProgress.Value = quickValue;
      }
      if (this._uZiping)
      {
        // The remaining 10 points are spread over about a third of the download time: after 6000
        // ms of download the increment is 10 * 3 * 20 / 6000 = 0.1 per tick, 100 ticks or 2000 ms
        // in all. With _downloadTime at 0 the double division gives infinity, the sum clamps to
        // 100 and fails the 98 check.
        double increment = (100.0 - this._downloadPercent) * 3.0 * this._interval / this._downloadTime;
        double newValue = Math.Min(this.UpdateProgress.Value + increment, 100.0);
        // Values above 98 are not applied, so the bar stays below full until extraction ends.
        if (newValue <= 98.0 && !this._firstInstall)
        {
          this.UpdateProgress.Value = newValue;
        }
        try
        {
          if (!this._firstInstall && this.progressWindow != null)
          {
            this.progressWindow.Close();
            this.progressWindow = null;
          }
          if (this.progressWindow != null)
          {
            // The progress window advances by the same increment as the main bar and also stops at
            // 98.
            newValue = Math.Min(this.progressWindow.Value + increment, 100.0);
            if (newValue <= 98.0)
            {
              this.progressWindow.Value = newValue;
            }
          }
        }
        catch
        {
        }
      }
      else
      {
        this._downloadTime += this._interval;
      }
    }

    /// <summary>
    /// Resets the download clock and restarts the progress timer; Stop followed by Start restarts
    /// it even if it was already running.
    /// </summary>
    private void ShowQuickProgress()
    {
      if (!this._firstInstall)
      {
        this.QuickProgress.Value = 0.0;
      }
      this._downloadTime = 0;
      this._progresTimer.Stop();
      this._progresTimer.Start();
    }

    public delegate void DownloadCompletedAction(string filePath, string gamePath, string gameId);

    /// <summary>
    /// The bar switches from download units back to percent, showing the 90 percent download share,
    /// and _uZiping moves HandleProgressTime to extraction timing before the archive is unzipped
    /// into the game folder.
    /// </summary>
    public void DownloadCompletedHandler(string filePath, string gamePath, string gameId)
    {
      this.UpdateProgress.Maximum = 100.0;
      if (!this._firstInstall)
      {
        this.UpdateProgress.Value = this._downloadPercent;
      }
      this._uZiping = true;
      Command.UnzipFile(filePath, gamePath, gameId, this, new UZipSuccessDelegeate(this.UZipSuccess));
    }

    /// <summary>
    /// Ends the download cycle. It shows the main window again, since StartGame hid it for the
    /// first-install dialog, closes the dialog, then re-reads the version, which goes on to
    /// StartGame, and stops the progress timer.
    /// </summary>
    private void UZipSuccess(string gameId)
    {
      this._uZiping = false;
      this._downloading = false;
      this.Show();
      if (this.progressWindow != null)
      {
        try
        {
          this.progressWindow.Close();
          this.progressWindow = null;
          this.WindowState = WindowState.Minimized;
        }
        catch (Exception)
        {
        }
      }
      this.RequestLocalVersion(gameId);
      this._downloadTime = 0;
      this._progresTimer.Stop();
      if (this._firstInstall)
      {
        this._SDKController.ReportData((int)REPORT_TYPE.Download);
      }
    }

    /// <summary>
    /// Adds one button per module, tagged with the module id, to the existing children of
    /// GameListPanel.
    /// </summary>
    public void ShowGameList(ModelList modList)
    {
      for (int i = 0; i < modList.modData.Count; i++)
      {
        ModelData modelData = modList.modData[i];
        GameSelectButton gameSelectButton = new GameSelectButton();
        gameSelectButton.SetTag(modelData.id);
        gameSelectButton.SetBtnClick(this.Game_Clicked);
        this.GameListPanel.Children.Add(gameSelectButton);
      }
    }

    private void Game_Clicked(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      string gameId = Convert.ToString(button.Tag);
      // Selecting the game already active does nothing; a different game hides both layers and
      // reloads through RefreshGame, whose ShowPage brings the main layer back.
      if (gameId != this._serverInstance._selectGame)
      {
        this._serverInstance._selectGame = gameId;
        this.MainLayer.Visibility = Visibility.Hidden;
        this.ServerListLayer.Visibility = Visibility.Hidden;
        this.RefreshGame();
      }
    }

    /// <summary>
    /// Returns an empty string when the game can start, otherwise the message to show. The first
    /// failing check in the chain sets the message, but outside a first install the update and file
    /// checks run afterwards and overwrite it, so a missing game file wins over every other
    /// message.
    /// </summary>
    private string CheckStartGame()
    {
      string result = "";
      string gameName = this._serverInstance.GetGameName(this._serverInstance._selectGame);
      if (this._serverInstance._selectGame.Length < 1)
      {
        result = "请选择游戏";
      }
      else if (this._serverInstance._selectServerId == null || this._serverInstance._selectServerId.Length < 1)
      {
        result = "请选择服务器";
      }
      else if (Process.GetProcessesByName(gameName).ToList().Count >= this._clientMax)
      {
        result = "最多只能运行3个游戏客户端";
      }
      else if (this._curSrvInfo == null)
      {
        result = "没有选择服务器";
      }
      else if (this._curSrvInfo.state == "4" && !this._serverInstance._isWhiteIp)
      {
        result = "服务器正在维护";
      }
      else if (!this._SDKController.CheckToken() && !this.CheckAccount(false))
      {
        result = "请先登陆";
      }
      if (!this._firstInstall)
      {
        if (this._serverInstance.CheckGameUpdate(this._serverInstance._selectGame))
        {
          result = "请先更新游戏";
        }
        if (!File.Exists(Utils.getGameStartPath(this._serverInstance._selectGame, gameName)))
        {
          result = "请先下载游戏";
        }
      }
      return result;
    }

    /// <summary>
    /// Validates, persists the selection, writes the game config and launches the game exe.
    /// Failures are silent unless shotTips is true.
    /// </summary>
    private void StartGame(bool shotTips = false)
    {
      string gameName = this._serverInstance.GetGameName(this._serverInstance._selectGame);
      string gameStartPath = Utils.getGameStartPath(this._serverInstance._selectGame, gameName);
      string errorText = this.CheckStartGame();
      if (errorText.Length > 0)
      {
        if (shotTips)
        {
          MessageBox.Show(errorText, "提示");
        }
      }
      else
      {
        if (this._firstInstall)
        {
          // On a first install with a pending download or update the modal progress dialog opens
          // once while the main window hides. ShowDialog runs a nested message loop, so download
          // callbacks keep running until the dialog closes, and the launch itself comes later
          // through UZipSuccess.
          if (this._needDownload || this._needUpdate)
          {
            if (this.progressWindow == null)
            {
              this.progressWindow = new ProgressWindow_norvefen();
              this.progressWindow.Owner = this;
              this.Hide();
              this.progressWindow.ShowDialog();
            }
            try
            {
              this.WindowState = WindowState.Minimized;
            }
            catch (Exception)
            {
            }
            return;
          }
        }
        // Typed credentials without a token lead to AccountLogin first, whose success path reaches
        // StartGame again through LoginSuccess and LoginBack.
        if (this.CheckAccount(false) && !this._SDKController.CheckToken())
        {
          this.AccountLogin();
        }
        else
        {
          // _resolutionIndex is 1-based into the resolution table, which is why 1 is subtracted;
          // InitResolution keeps it at least 1.
          string resolution = Utils.getResolutionTable()[this._serverInstance._resolutionIndex - 1];
          XmlElement xmlElement = this._xmlRoot.SelectSingleNode(this._serverInstance._selectGame) as XmlElement;
          if (xmlElement == null)
          {
            xmlElement = this._xmlDoc.CreateElement(this._serverInstance._selectGame);
            this._xmlRoot.AppendChild(xmlElement);
          }
          // The server, game and resolution are saved to disk before the launch so the next start
          // restores them; a failed save is ignored.
          xmlElement.SetAttribute("LastLoginServer", this._serverInstance._selectServerId);
          this._xmlRoot.SetAttribute("LastSelectGame", this._serverInstance._selectGame);
          xmlElement.SetAttribute("Resolution", resolution);
          this._startGame = gameName;
          try
          {
            this._xmlDoc.Save(Utils.getUserDataPath());
          }
          catch (Exception)
          {
          }
          // The real-name value falls back to the SDK's fcm value when the realName field is
          // empty.
          string realName = (this._SDKController._realName != null && this._SDKController._realName.Length > 0) ? this._SDKController._realName : this._SDKController._fcm;
          JObject gameConfig = new JObject
          {
            {
              "oper_mode",
              "2"
            },
            {
              "gameId",
              this._serverInstance._selectGame
            },
            {
              "serverId",
              this._serverInstance._selectServerId
            },
            {
              "resolution",
              resolution
            },
            {
              "whitelist",
              this._serverInstance._isWhiteIp ? "1" : "0"
            },
            {
              "modlist",
              this._serverInstance._url_modInfo
            },
            {
              "channelID",
              this._serverInstance._channelId
            },
            {
              "token",
              this._SDKController._token
            },
            {
              "uid",
              this._SDKController._uid
            },
            {
              "agent_id",
              this._serverInstance.agent_id
            },
            {
              "place_id",
              this._serverInstance.place_id
            },
            {
              "gid",
              this._SDKController.GetGid()
            },
            {
              "quickSDK",
              "1"
            },
            {
              "quickSubject",
              Command.GetSDKSubject()
            },
            {
              "username",
              this._SDKController._uname
            },
            {
              "uuid",
              Utils.GetUUID()
            },
            {
              "openid",
              this._SDKController._openid
            },
            {
              "realName",
              realName
            },
            {
              "age",
              this._SDKController._age
            },
            {
              "bindPhone",
              this._SDKController._bindPhone
            }
          };
          try
          {
            Utils.saveGameConfig(gameConfig);
          }
          catch (Exception)
          {
          }
          // The game receives the server's IP, port and id as its command-line arguments.
          string[] args = new string[]
          {
            this._curSrvInfo.srvip,
            this._curSrvInfo.port,
            this._curSrvInfo.srvid
          };
          bool started = false;
          try
          {
            started = Command.StartProcess(gameStartPath, args);
          }
          catch (Exception)
          {
          }
          try
          {
            if (this._firstInstall && started)
            {
              this._SDKController.ReportData((int)REPORT_TYPE.StartGame);
            }
          }
          catch (Exception)
          {
          }
          this.ShowPage();
          if (this.progressWindow != null)
          {
            try
            {
              this.progressWindow.Close();
              this.progressWindow = null;
            }
            catch (Exception)
            {
            }
          }
          // If the process did not start the window stays as it is; otherwise it minimizes, leaves
          // first-install mode and calls Logout before refreshing the account panel.
          if (!started)
          {
            return;
          }
          try
          {
            this.WindowState = WindowState.Minimized;
          }
          catch (Exception)
          {
          }
          this._firstInstall = false;
          this._SDKController.Logout();
          this.RefreshAccount();
        }
      }
    }

    /// <summary>
    /// Picks one action in priority order: full download, then update package, then launch.
    /// </summary>
    private void DownloadOrStart()
    {
      if (this._needDownload)
      {
        string gameUrl = this._serverInstance.GetGameUrl(this._serverInstance._selectGame);
        // A full download goes to "<game path><game id>.zip.tmp" and is extracted into the game's
        // file folder; Command.RenameFontFile runs first.
        string dstFilePath = Utils.getGamePath() + this._serverInstance._selectGame + ".zip.tmp";
        string gameFilePath = Utils.getGameFilePath(this._serverInstance._selectGame);
        Command.RenameFontFile(this._serverInstance._selectGame);
        this.DownloadHttpFile(gameUrl, dstFilePath, gameFilePath, this._serverInstance._selectGame);
      }
      else if (this._needUpdate)
      {
        string updateUrl = this._serverInstance.GetUpdateUrl(this._serverInstance._selectGame);
        string updatePath = this._serverInstance.GetUpdatePath(this._serverInstance._selectGame);
        string gameFilePath = Utils.getGameFilePath(this._serverInstance._selectGame);
        this.DownloadHttpFile(updateUrl, updatePath, gameFilePath, this._serverInstance._selectGame);
      }
      else
      {
        this.StartGame(false);
      }
    }

    private void Btn_Start_Click(object sender, RoutedEventArgs e)
    {
      this.DownloadOrStart();
    }

    /// <summary>
    /// Only makes sure the game root folder exists, and only when the selected game has module
    /// data.
    /// </summary>
    private void Btn_Download_Click(object sender, RoutedEventArgs e)
    {
      string selectGame = this._serverInstance._selectGame;
      ModelData modelDataByGame = this._serverInstance.GetModelDataByGame(selectGame);
      if (modelDataByGame != null)
      {
        string gamePath = Utils.getGamePath();
        if (!Directory.Exists(gamePath))
        {
          Directory.CreateDirectory(gamePath);
        }
      }
    }

    /// <summary>
    /// Shows the server layer and requests a fresh list; ServerListCallback sees the layer visible
    /// and rebuilds it with ShowServerSelect.
    /// </summary>
    private void RefreshServer()
    {
      this.ServerListLayer.Visibility = Visibility.Visible;
      this.MainLayer.Visibility = Visibility.Hidden;
      this.RequestServerList(this._serverInstance._selectGame);
    }

    private void Btn_SelectServer_Click(object sender, RoutedEventArgs e)
    {
      if (!this.ServerListLayer.IsVisible)
      {
        this.RefreshServer();
      }
    }

    private void Btn_Back_Click(object sender, RoutedEventArgs e)
    {
      // From the page layer this goes to server selection; from anywhere else it returns to the
      // main page.
      if (this.PageLayer.IsVisible)
      {
        this.RefreshServer();
      }
      else
      {
        this.ShowPage();
      }
    }

    /// <summary>
    /// Rebuilds the group tabs. The recent-login tab comes first, tagged with the sentinel,
    /// followed by one tab per group tagged with its index. The default tab is recent-login when
    /// the player has a real role and group 0 otherwise.
    /// </summary>
    private void ShowServerSelect()
    {
      this.ServerListLayer.Visibility = Visibility.Visible;
      this.MainLayer.Visibility = Visibility.Hidden;
      this._serverPageIndex = (this._serverInstance.IsRealHaveRole() ? this._haveRoleGroup : 0);
      this.ServerIndexScroll.ScrollToHorizontalOffset(0.0);
      this.ServerIndexPanel.Children.Clear();
      this.ServerIndexScroll.ScrollToTop();
      ServerIndexButton_norvefen recentButton = new ServerIndexButton_norvefen();
      recentButton.SetText("最近登录");
      recentButton.SetTag(this._haveRoleGroup.ToString());
      recentButton.SetMouseUpClick(this.ServerIndexSelect_MouseUp);
      recentButton.SetMouseDownClick(this.ServerIndexSelect_MouseDown);
      recentButton.SetMouseMoveClick(this.ServerIndexSelect_MouseMove);
      recentButton.SetSelect(this._serverPageIndex == this._haveRoleGroup);
      this.ServerIndexPanel.Children.Add(recentButton);
      if (this._groupList.Count > 0)
      {
        for (int i = 0; i < this._groupList.Count; i++)
        {
          GroupData groupData = this._groupList[i];
          ServerIndexButton_norvefen groupButton = new ServerIndexButton_norvefen();
          groupButton.SetText(groupData.name);
          groupButton.SetTag(i.ToString());
          groupButton.SetMouseUpClick(this.ServerIndexSelect_MouseUp);
          groupButton.SetMouseDownClick(this.ServerIndexSelect_MouseDown);
          groupButton.SetMouseMoveClick(this.ServerIndexSelect_MouseMove);
          groupButton.SetSelect(this._serverPageIndex == i);
          this.ServerIndexPanel.Children.Add(groupButton);
        }
      }
      this.ShowServerList();
      this.ShowRecommendServer();
      // The idle count starts only if it is not already running, so the per-minute refreshes that
      // rebuild this view do not restart the ten-minute limit.
      if (this._stayTime < 0)
      {
        this._stayTime = 0;
      }
      this.ShowModuleChoose();
    }

    /// <summary>
    /// Lays out one button per visible module at 160 px steps (0, 160, 320, …) and shows the grid
    /// only when two or more modules are visible.
    /// </summary>
    private void ShowModuleChoose()
    {
      this.ModuleChooseGrid.Visibility = Visibility.Hidden;
      if (this._serverInstance._modelList != null && this._serverInstance._modelList.modData != null)
      {
        this.ModuleChooseGrid.Children.Clear();
        int visibleCount = 0;
        for (int i = 0; i < this._serverInstance._modelList.modData.Count; i++)
        {
          ModelData modelData = this._serverInstance._modelList.modData[i];
          if (Command.checkModuleVisible(modelData.id))
          {
            visibleCount++;
            ModuleChooseButton moduleChooseButton = new ModuleChooseButton(modelData);
            this.ModuleChooseGrid.Children.Add(moduleChooseButton);
            moduleChooseButton.SetValue(Canvas.LeftProperty, (double)((visibleCount - 1) * 160));
            moduleChooseButton.SetBtnClick(this.ModuleClick);
          }
        }
        if (visibleCount > 1)
        {
          this.ModuleChooseGrid.Visibility = Visibility.Visible;
        }
      }
    }

    /// <summary>
    /// Switches the selected game and reloads only its server list; version, banners and notices
    /// are not requested here.
    /// </summary>
    private void ModuleClick(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      this._serverInstance._selectGame = (string)button.Tag;
      this.RefreshServer();
    }

    private void ShowServerList()
    {
      this.ServerNamePanel.Children.Clear();
      this.ServerScroll.ScrollToTop();
      // The recent-login tab lists servers with roles; a group index outside _groupList leaves the
      // panel empty.
      if (this._serverPageIndex == this._haveRoleGroup)
      {
        this.ShowHaveServer();
      }
      else
      {
        GroupData groupData = (this._serverPageIndex < this._groupList.Count) ? this._groupList[this._serverPageIndex] : null;
        if (groupData != null)
        {
          // Servers are added from the end of the group backwards, so the last entry appears at
          // the top.
          for (int i = groupData.serverList.Count - 1; i > -1; i--)
          {
            SrvInfo srvInfo = groupData.serverList[i];
            if (srvInfo != null)
            {
              ServerNameButton_norvefen serverButton = new ServerNameButton_norvefen();
              serverButton.SetServerInfo(srvInfo);
              serverButton.SetTag(srvInfo.srvid);
              serverButton.SetBtnClick(this.ServerClick);
              this.ServerNamePanel.Children.Add(serverButton);
            }
          }
        }
      }
    }

    private void ShowHaveServer()
    {
      try
      {
        if (this._serverInstance._realRoleServerList != null && this._serverInstance._realRoleServerList.Count > 0)
        {
          // The first element of the role list is parsed as a JSON object keyed by server id;
          // entries whose value is "0" are skipped, and servers missing from the shown list get no
          // button.
          foreach (KeyValuePair<string, JToken> keyValuePair in JObject.Parse(this._serverInstance._realRoleServerList[0].ToString()))
          {
            if (keyValuePair.Value.ToString() != "0")
            {
              SrvInfo srvInfoById = Command.GetSrvInfoById(keyValuePair.Key.ToString(), this._showSrvList);
              if (srvInfoById != null)
              {
                ServerNameButton_norvefen serverButton = new ServerNameButton_norvefen();
                serverButton.SetServerInfo(srvInfoById);
                serverButton.SetTag(srvInfoById.srvid);
                serverButton.SetBtnClick(this.ServerClick);
                this.ServerNamePanel.Children.Add(serverButton);
              }
            }
          }
        }
      }
      catch
      {
      }
    }

    private void RefreshServerIndexState()
    {
      int count = this.ServerIndexPanel.Children.Count;
      UIElementCollection children = this.ServerIndexPanel.Children;
      for (int i = 0; i < count; i++)
      {
        ServerIndexButton_norvefen indexButton = (ServerIndexButton_norvefen)children[i];
        // Tags parse as integers, so the recent-login tab's "99999" matches the sentinel value.
        int index = Convert.ToInt32(indexButton.Tag);
        indexButton.SetSelect(this._serverPageIndex == index);
      }
    }

    /// <summary>
    /// Shows the main layer, redraws the page dots with the current page highlighted, and sets the
    /// idle counter back to -1 so TimerCheck stops counting.
    /// </summary>
    private void ShowPage()
    {
      this.ServerListLayer.Visibility = Visibility.Hidden;
      this.MainLayer.Visibility = Visibility.Visible;
      Console.WriteLine("page = {0}", this._pageIndex);
      int count = this.ImagePagePanel.Children.Count;
      for (int i = 0; i < count; i++)
      {
        ((Image)this.ImagePagePanel.Children[i]).Source = new BitmapImage(new Uri(string.Format("pack://application:,,,/Resources/res_norvefen/icon_fwqxz_0{0}.png", (this._pageIndex == i) ? 4 : 3)));
      }
      this._stayTime = -1;
    }

    /// <summary>
    /// Both bars are set to full. Outside a first install the status text reports download first,
    /// then update, then up to date.
    /// </summary>
    private void RefreshUpdatePanel()
    {
      this.QuickProgress.Minimum = 0.0;
      this.QuickProgress.Maximum = 100.0;
      this.QuickProgress.Value = 100.0;
      this.UpdateProgress.Value = 100.0;
      this.UpdateProgress.Minimum = 0.0;
      this.UpdateProgress.Maximum = 100.0;
      if (!this._firstInstall)
      {
        if (this._needDownload)
        {
          this.VersionText.Content = "需要下载游戏";
        }
        else if (this._needUpdate)
        {
          this.VersionText.Content = "需要更新游戏";
        }
        else
        {
          this.VersionText.Content = "当前已是最新版本";
        }
      }
    }

    private void ServerClick(object sender, RoutedEventArgs e)
    {
      Button button = sender as Button;
      this._selectServer = (string)button.Tag;
      // Picking a server records it, returns to the main page and tries a silent launch.
      if (this._selectServer != null)
      {
        this._serverInstance._selectServerId = this._selectServer;
        this._curSrvInfo = Command.GetSrvInfoById(this._selectServer, this._showSrvList);
        this.ShowPage();
        this.StartGame(false);
      }
    }

    private void ShowRecommendServer()
    {
      // A null server leaves the label's previous text in place.
      if (this._recommentSrvInfo != null)
      {
        this.RecommendText.Content = this._recommentSrvInfo.srvname;
      }
      if (this._lastLoginSrvInfo != null)
      {
        this.LastLoginText.Content = this._lastLoginSrvInfo.srvname;
      }
      this.ServerLoginAccountText.Content = this._SDKController._uname;
    }

    private void QuickPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // Blocks input that contains any non-digit: "12a" matches and is marked handled, while "123"
      // passes.
      Regex regex = new Regex("[^0-9]+");
      e.Handled = regex.IsMatch(e.Text);
    }

    private void Btn_Left_Click(object sender, RoutedEventArgs e)
    {
      this.JumpToServerIndex(-1);
    }

    private void Btn_Right_Click(object sender, RoutedEventArgs e)
    {
      this.JumpToServerIndex(1);
    }

    private void JumpToServerIndex(int mul)
    {
      double contentHorizontalOffset = this.ServerIndexScroll.ContentHorizontalOffset;
      // Each arrow moves the tab strip 760 px; the ScrollViewer clamps the offset to its range.
      this.ServerIndexScroll.ScrollToHorizontalOffset(contentHorizontalOffset + 760 * mul);
    }

    private void ServerIndexSelect_MouseDown(object sender, MouseButtonEventArgs e)
    {
      this._serverIndexStartPoint = e.GetPosition(null);
      this._serverPageMoveState = true;
    }

    private void ServerIndexSelect_MouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        Point position = e.GetPosition(null);
        if (Math.Abs(position.X - this._serverIndexStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - this._serverIndexStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          this._serverPageMoveState = false;
        }
      }
    }

    private void ServerIndexSelect_MouseUp(object sender, MouseButtonEventArgs e)
    {
      if (this._serverPageMoveState)
      {
        Canvas canvas = sender as Canvas;
        // The sender's tag is the tab value, either a group index or the sentinel; a tab is
        // switched only on a click without a drag, and only when it differs from the current one.
        int pageIndex = Convert.ToInt32(canvas.Tag);
        if (pageIndex != this._serverPageIndex)
        {
          this._serverPageIndex = pageIndex;
          this.RefreshServerIndexState();
          this.ShowServerList();
        }
      }
    }

    private void ServerIndex_OnMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        StackPanel stackPanel = sender as StackPanel;
        Point position = e.GetPosition(stackPanel);
        // The scroll distance is measured from the press point recorded in
        // ServerIndex_OnMouseDown.
        double offsetX = this._serverClickPoint.X - position.X;
        double offsetY = this._serverClickPoint.Y - position.Y;
        this.ServerIndexScroll.ScrollToHorizontalOffset(this.ServerIndexScroll.HorizontalOffset + offsetX);
        this.ServerIndexScroll.ScrollToVerticalOffset(this.ServerIndexScroll.VerticalOffset + offsetY);
      }
    }

    private void ServerIndex_OnMouseDown(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        StackPanel stackPanel = sender as StackPanel;
        this._serverClickPoint = e.GetPosition(stackPanel);
        this._serverMoveState = true;
        this.Cursor = Cursors.Hand;
      }
    }

    /// <summary>
    /// Ends a drag on the server tabs. A horizontal move of more than 100 px changes the banner
    /// page index, e.g. press at x = 300 and release at x = 150 gives 150 and the next page, but
    /// nothing is scrolled here.
    /// </summary>
    private void ServerIndex_OnMouseEvent(object sender, MouseEventArgs e)
    {
      this._serverMoveState = false;
      this.Cursor = Cursors.Arrow;
      StackPanel stackPanel = sender as StackPanel;
      Point position = e.GetPosition(stackPanel);
      double offsetX = this._serverClickPoint.X - position.X;
      if (offsetX > 100.0 && this._pageIndex < this.PageImage.Count - 1)
      {
        this._pageIndex++;
      }
      else if (offsetX < -100.0 && this._pageIndex > 0)
      {
        this._pageIndex--;
      }
    }

    private void ServerIndex_OnMouseUp(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Released && this._serverMoveState)
      {
        this.ServerIndex_OnMouseEvent(sender, e);
      }
    }

    private void ServerIndex_OnMouseLeave(object sender, MouseEventArgs e)
    {
      if (this._serverMoveState)
      {
        this.ServerIndex_OnMouseEvent(sender, e);
      }
    }

    private void PageImageMouseDown(object sender, MouseButtonEventArgs e)
    {
      this._imageStartPoint = e.GetPosition(null);
      this._imageMoveState = true;
    }

    private void PageImageMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        Point position = e.GetPosition(null);
        if (Math.Abs(position.X - this._imageStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(position.Y - this._imageStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          this._imageMoveState = false;
        }
      }
    }

    /// <summary>
    /// Opens the banner's link only for a click without a drag and only when the pointer is at
    /// least 45 px above the bottom of ImageScroll's height. Only absolute http or https URLs are
    /// opened; any error is swallowed.
    /// </summary>
    private void PageImageMouseUp(object sender, RoutedEventArgs e)
    {
      Point position = Mouse.GetPosition(e.Source as FrameworkElement);
      if (this._imageMoveState && this.ImageScroll.Height - position.Y >= 45.0)
      {
        try
        {
          int index = Convert.ToInt32(((Image)sender).Tag);
          ImageData imageData = this._imageList.flash[index];
          bool hasImage = imageData != null;
          Uri linkUri;
          if (hasImage && Uri.TryCreate(imageData.url, UriKind.Absolute, out linkUri) && (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
          {
            Process.Start(linkUri.AbsoluteUri);
          }
        }
        catch
        {
        }
      }
    }

    private void UIElement_OnMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        StackPanel stackPanel = sender as StackPanel;
        Point position = e.GetPosition(stackPanel);
        double offsetX = this._pageClickPoint.X - position.X;
        double offsetY = this._pageClickPoint.Y - position.Y;
        this.ImageScroll.ScrollToHorizontalOffset(this.ImageScroll.HorizontalOffset + offsetX);
        this.ImageScroll.ScrollToVerticalOffset(this.ImageScroll.VerticalOffset + offsetY);
      }
    }

    private void Content_OnMouseDown(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        StackPanel stackPanel = sender as StackPanel;
        this._pageClickPoint = e.GetPosition(stackPanel);
        this._pageMoveState = true;
        this.Cursor = Cursors.Hand;
      }
    }

    /// <summary>
    /// Ends a banner drag. A drag more than 100 px to the left goes to the next page and one to the
    /// right goes to the previous page, within range; the view then snaps to the chosen image.
    /// </summary>
    private void Page_OnMouseUp(object sender, MouseEventArgs e)
    {
      this._pageMoveState = false;
      this.Cursor = Cursors.Arrow;
      StackPanel stackPanel = sender as StackPanel;
      Point position = e.GetPosition(stackPanel);
      double offsetX = this._pageClickPoint.X - position.X;
      if (offsetX > 100.0 && this._pageIndex < this.PageImage.Count - 1)
      {
        this._pageIndex++;
      }
      else if (offsetX < -100.0 && this._pageIndex > 0)
      {
        this._pageIndex--;
      }
      this.JumpToTargetScrollView();
    }

    private void Content_OnMouseUp(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Released && this._pageMoveState)
      {
        this.Page_OnMouseUp(sender, e);
      }
    }

    private void Content_OnMouseLeave(object sender, MouseEventArgs e)
    {
      if (this._pageMoveState)
      {
        this.Page_OnMouseUp(sender, e);
      }
    }

    /// <summary>
    /// A page dot jumps to its page and redraws the dots through ShowPage.
    /// </summary>
    private void PageButtonClick(object sender, MouseEventArgs e)
    {
      int pageIndex = Convert.ToInt32(((Image)sender).Tag);
      if (pageIndex != this._pageIndex)
      {
        this._pageIndex = pageIndex;
      }
      this.JumpToTargetScrollView();
      this.ShowPage();
    }

    /// <summary>
    /// Maps the current offset from the target image's coordinates into the scroll viewer's
    /// coordinates to find where the image sits, then scrolls there; an index with no image throws
    /// into the empty catch.
    /// </summary>
    private void JumpToTargetScrollView()
    {
      try
      {
        double contentHorizontalOffset = this.ImageScroll.ContentHorizontalOffset;
        Point from = new Point(contentHorizontalOffset, 0.0);
        Point point = this.PageImage[this._pageIndex].TransformToVisual(this.ImageScroll).Transform(from);
        this.ImageScroll.ScrollToHorizontalOffset(point.X);
      }
      catch
      {
      }
    }

    private void ResolutionSuccess()
    {
      this.RefreshResolution();
    }

    private void Btn_Resolution_Click(object sender, RoutedEventArgs e)
    {
      ResolutionWindow resolutionWindow = new ResolutionWindow(new ResolutionDel(this.ResolutionSuccess));
      resolutionWindow.Owner = this;
      resolutionWindow.ShowDialog();
    }

    /// <summary>
    /// Finds the saved resolution string in the table and stores its 1-based position, e.g. a match
    /// at table[2] gives 3. Without a match the current index is kept, an index below 1 takes the
    /// default, and the result is raised to at least 1.
    /// </summary>
    private void InitResolution()
    {
      XmlElement xmlElement = this._xmlRoot.SelectSingleNode(this._serverInstance._selectGame) as XmlElement;
      if (xmlElement == null)
      {
        xmlElement = this._xmlDoc.CreateElement(this._serverInstance._selectGame);
        this._xmlRoot.AppendChild(xmlElement);
      }
      int resolutionIndex = this._serverInstance._resolutionIndex;
      string[] resolutionTable = Utils.getResolutionTable();
      if (xmlElement.HasAttribute("Resolution"))
      {
        string attribute = xmlElement.GetAttribute("Resolution");
        for (int i = 0; i < resolutionTable.Length; i++)
        {
          if (resolutionTable[i] == attribute)
          {
            resolutionIndex = i + 1;
            break;
          }
        }
      }
      if (resolutionIndex < 1)
      {
        resolutionIndex = Utils.GetDefaultResolutionIndex();
      }
      resolutionIndex = Math.Max(resolutionIndex, 1);
      this._serverInstance._resolutionIndex = resolutionIndex;
      this.RefreshResolution();
    }

    private void RefreshResolution()
    {
      string resolution = Utils.getResolutionTable()[this._serverInstance._resolutionIndex - 1];
      this.ResolutionText.Content = resolution;
    }

    private void Btn_Regist_Click(object sender, RoutedEventArgs e)
    {
      RegistWindow_norvefen registWindow = new RegistWindow_norvefen(new RegisterDel(this.RegisterSuccess));
      registWindow.Owner = this;
      registWindow.ShowDialog();
    }

    /// <summary>
    /// Stores the account and the protected password in the root element; they reach disk on the
    /// next save, then login continues in LoginBack.
    /// </summary>
    private void RegisterSuccess()
    {
      this._xmlRoot.SetAttribute("account", this._SDKController._account);
      this._xmlRoot.SetAttribute("password", Utils.ProtectPassword(this._SDKController._password));
      this.LoginBack();
    }

    private void Btn_Strategy_Click(object sender, RoutedEventArgs e)
    {
      string selectGame = this._serverInstance._selectGame;
      ModelData modelDataByGame = this._serverInstance.GetModelDataByGame(selectGame);
      if (modelDataByGame != null)
      {
        Utils.OpenUrl(modelDataByGame.strategyURL);
      }
    }

    private void Btn_Website_Click(object sender, RoutedEventArgs e)
    {
      string selectGame = this._serverInstance._selectGame;
      ModelData modelDataByGame = this._serverInstance.GetModelDataByGame(selectGame);
      if (modelDataByGame != null)
      {
        Utils.OpenUrl(modelDataByGame.homeURL);
      }
    }

    private void Btn_Recharge_Click(object sender, RoutedEventArgs e)
    {
      string selectGame = this._serverInstance._selectGame;
      ModelData modelDataByGame = this._serverInstance.GetModelDataByGame(selectGame);
      if (modelDataByGame != null)
      {
        Utils.OpenUrl(modelDataByGame.rechargeURL);
      }
    }

    private void Btn_Gift_Click(object sender, RoutedEventArgs e)
    {
      string selectGame = this._serverInstance._selectGame;
      ModelData modelDataByGame = this._serverInstance.GetModelDataByGame(selectGame);
      if (modelDataByGame != null)
      {
        Utils.OpenUrl(modelDataByGame.giftUrl);
      }
    }

    private void Btn_Help_Click(object sender, RoutedEventArgs e)
    {
      string selectGame = this._serverInstance._selectGame;
      ModelData modelDataByGame = this._serverInstance.GetModelDataByGame(selectGame);
      if (modelDataByGame != null)
      {
        Utils.OpenUrl(modelDataByGame.helpURL);
      }
    }

    private void Btn_More_Click(object sender, RoutedEventArgs e)
    {
      string selectGame = this._serverInstance._selectGame;
      ModelData modelDataByGame = this._serverInstance.GetModelDataByGame(selectGame);
      if (modelDataByGame != null)
      {
        Utils.OpenUrl(modelDataByGame.noticeMoreURL);
      }
    }

    /// <summary>
    /// Uses the label's tag as the notice index; a bad index or cast is swallowed.
    /// </summary>
    private void NoticeClick(object sender, MouseButtonEventArgs e)
    {
      if (this._noticeList != null)
      {
        if (this._noticeList.news.Count > 0)
        {
          try
          {
            int index = (int)((Label)sender).Tag;
            NoticeData noticeData = this._noticeList.news[index];
            if (noticeData != null)
            {
              Utils.OpenUrl(noticeData.url);
            }
          }
          catch
          {
          }
        }
      }
    }

    /// <summary>
    /// Six clicks, each within one second of the previous, trigger a white-list check. Every click
    /// restarts the timer, and the handler is removed before being re-added so only one
    /// subscription exists. A match sets the white-IP flag and reloads the server list so the full
    /// list is shown.
    /// </summary>
    private void UserClick(object sender, MouseButtonEventArgs e)
    {
      this._userClickTimes++;
      this._dispatcherTimer.Stop();
      this._dispatcherTimer.Tick -= this.dispatcherTimer_Tick;
      this._dispatcherTimer.Tick += this.dispatcherTimer_Tick;
      this._dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
      this._dispatcherTimer.Start();
      if (this._userClickTimes == 6)
      {
        this._userClickTimes = 0;
        if (!this._serverInstance._isWhiteIp && this._serverInstance._selfIp != null && this._serverInstance._selfIp.Length > 0)
        {
          this._serverInstance._isWhiteIp = this.CheckWhiteList();
          if (this._serverInstance._isWhiteIp)
          {
            this.RequestServerList(this._serverInstance._selectGame);
          }
        }
      }
    }

    private void dispatcherTimer_Tick(object sender, EventArgs e)
    {
      this._userClickTimes = 0;
      this._dispatcherTimer.Stop();
    }

    /// <summary>
    /// Exact string match of this machine's IP against the server list's whitelist; false when no
    /// list has loaded.
    /// </summary>
    private bool CheckWhiteList()
    {
      string selfIp = this._serverInstance._selfIp;
      if (this._srvList != null && this._srvList.whitelist != null)
      {
        foreach (string ip in this._srvList.whitelist)
        {
          if (ip == selfIp)
          {
            return true;
          }
        }
      }
      return false;
    }

    private void TextMouseEnter(object sender, MouseEventArgs e)
    {
      this.Cursor = Cursors.Hand;
    }

    private void TextMouseLeave(object sender, MouseEventArgs e)
    {
      this.Cursor = Cursors.Arrow;
    }

    /// <summary>
    /// Shows each placeholder label only while its box is empty; the second overload has the
    /// routed-event signature.
    /// </summary>
    private void OnLoginTextChanged(object sender, TextChangedEventArgs e)
    {
      this.AccountText.Visibility = ((this.AccountBox.Text.Length > 0) ? Visibility.Hidden : Visibility.Visible);
      this.PasswordText.Visibility = ((this.PasswordBox.Password.Length > 0) ? Visibility.Hidden : Visibility.Visible);
    }

    private void OnLoginTextChanged(object sender, RoutedEventArgs e)
    {
      this.AccountText.Visibility = ((this.AccountBox.Text.Length > 0) ? Visibility.Hidden : Visibility.Visible);
      this.PasswordText.Visibility = ((this.PasswordBox.Password.Length > 0) ? Visibility.Hidden : Visibility.Visible);
    }

    private void ThirdLoginSuccess()
    {
      this.LoginBack();
    }

    private void Btn_QQ_Click(object sender, MouseButtonEventArgs e)
    {
      ThirdLoginWindow thirdLoginWindow = new ThirdLoginWindow(0, new ThirdLoginDel(this.ThirdLoginSuccess));
      thirdLoginWindow.Owner = this;
      thirdLoginWindow.ShowDialog();
    }

    private void Btn_WeiXin_Click(object sender, MouseButtonEventArgs e)
    {
      ThirdLoginWindow thirdLoginWindow = new ThirdLoginWindow(1, new ThirdLoginDel(this.ThirdLoginSuccess));
      thirdLoginWindow.Owner = this;
      thirdLoginWindow.ShowDialog();
    }

    private void Btn_Forget_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Utils.OpenUrl(this._SDKController.GetForgetUrl());
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Continues after any login. If real-name data is required and both fcm and realName are
    /// missing or "0", the token is cleared and the real-name dialog opens, whose success retries
    /// AccountLogin. Otherwise a first install goes straight to a launch with messages, and other
    /// runs fetch role info and open server selection.
    /// </summary>
    private void LoginBack()
    {
      if (this._serverInstance._needRealName)
      {
        string fcm = (this._SDKController._fcm != null && this._SDKController._fcm.Length > 0) ? this._SDKController._fcm : this._SDKController._realName;
        if (fcm == null || fcm == "0")
        {
          this._SDKController._token = "";
          this.RefreshAccount();
          FcmWindow fcmWindow = new FcmWindow(this._SDKController._uid, this._SDKController._sessionid, new fcmDelegate(this.fcmSuccess));
          fcmWindow.Owner = this;
          fcmWindow.ShowDialog();
          return;
        }
      }
      this.RefreshAccount();
      if (this._firstInstall)
      {
        this.StartGame(true);
      }
      else
      {
        Command.RequestRoleInfo(this._serverInstance.GetRoleInfoUrl());
        Command.checkMultiGameModData();
        this.RefreshServer();
      }
    }

    private void fcmSuccess()
    {
      this.AccountLogin();
    }

    private void LoginSuccess()
    {
      this._xmlRoot.SetAttribute("account", this._SDKController._account);
      this._xmlRoot.SetAttribute("password", Utils.ProtectPassword(this._SDKController._password));
      this.LoginBack();
    }

    /// <summary>
    /// A valid token goes straight to a launch attempt. Otherwise the typed fields are checked with
    /// messages shown, and a successful login request continues in LoginSuccess on the dispatcher.
    /// </summary>
    private void AccountLogin()
    {
      if (this._SDKController.CheckToken())
      {
        this.StartGame(true);
      }
      else if (this.CheckAccount(true))
      {
        JObject loginParam = new JObject
        {
          {
            "account",
            this.AccountBox.Text
          },
          {
            "password",
            this.PasswordBox.Password
          },
          {
            "serverId",
            this._serverInstance._selectServerId
          }
        };
        if (this._SDKController.RequestLogin(loginParam))
        {
          this.Dispatcher.Invoke(new LoginDel(this.LoginSuccess));
        }
      }
    }

    private void Btn_Login_Click(object sender, RoutedEventArgs e)
    {
      this.AccountLogin();
    }

    /// <summary>
    /// Checks in order: empty account, empty password, then length. The length checks reject only
    /// values over 20 characters, since empty ones are caught above; a 21-character account fails
    /// and a 3-character one passes.
    /// </summary>
    private bool CheckAccount(bool showTips = false)
    {
      string account = this.AccountBox.Text;
      string password = this.PasswordBox.Password;
      string tip = "";
      if (account.Length < 1)
      {
        tip = "请输入账号";
      }
      else if (password.Length < 1)
      {
        tip = "请输入密码";
      }
      else if (account.Length < 1 || account.Length > 20)
      {
        tip = "账号长度必须是6-20位";
      }
      else if (password.Length < 1 || password.Length > 20)
      {
        tip = "密码长度必须是6-20位";
      }
      if (tip.Length > 0)
      {
        if (showTips)
        {
          MessageBox.Show(tip);
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// After load it fetches the background and the module list, which triggers RefreshGame. On a
    /// first install outside net-bar mode it looks for a place account; if one is found it is saved
    /// and a silent launch is tried, otherwise the register dialog opens.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.Dispatcher.Invoke(new Action(delegate
      {
        this.RequestBg();
        this.RequestModelList();
        if (this._firstInstall)
        {
          bool hasPlaceAccount = false;
          if (!this._serverInstance._isNetbar)
          {
            hasPlaceAccount = this._SDKController.GetPlaceAccount();
          }
          this._SDKController.SDKReportData("2");
          if (hasPlaceAccount)
          {
            this._xmlRoot.SetAttribute("account", this._SDKController._account);
            this._xmlRoot.SetAttribute("password", Utils.ProtectPassword(this._SDKController._password));
            this.RefreshAccount();
            this.StartGame(false);
          }
          else
          {
            this.Dispatcher.Invoke(new Action(delegate
            {
              RegistWindow_norvefen registWindow = new RegistWindow_norvefen(new RegisterDel(this.RegisterSuccess));
              registWindow.Owner = this;
              registWindow.ShowDialog();
            }));
          }
        }
      }));
    }

    /// <summary>
    /// Fills the login fields from saved credentials, then shows the current-user panel when a
    /// token is valid and the login panels otherwise.
    /// </summary>
    private void RefreshAccount()
    {
      if (this._xmlRoot.HasAttribute("account") && this._xmlRoot.HasAttribute("password"))
      {
        this.AccountBox.Text = this._xmlRoot.GetAttribute("account");
        this.PasswordBox.Password = Utils.UnprotectPassword(this._xmlRoot.GetAttribute("password"));
      }
      bool hasToken = this._SDKController.CheckToken();
      this.AccountGrid.Visibility = (hasToken ? Visibility.Hidden : Visibility.Visible);
      this.CurLoginGrid.Visibility = (hasToken ? Visibility.Visible : Visibility.Hidden);
      this.ThirdLoginGrid.Visibility = (hasToken ? Visibility.Hidden : Visibility.Visible);
      string uname = this._SDKController._uname;
      if (uname != null && uname.Length > 0)
      {
        this.CurLoginText.Content = uname;
      }
    }

    private void Btn_Logout_Click(object sender, RoutedEventArgs e)
    {
      this._SDKController.Logout();
      this.ShowPage();
      this.RefreshAccount();
    }

    private void Btn_Recommend_Click(object sender, RoutedEventArgs e)
    {
      // Selects the recommended server and tries to launch it with messages shown.
      if (this._recommentSrvInfo != null)
      {
        this._serverInstance._selectServerId = this._recommentSrvInfo.srvid;
        this._curSrvInfo = this._recommentSrvInfo;
        this.StartGame(true);
      }
    }

    private void Btn_LastLogin_Click(object sender, RoutedEventArgs e)
    {
      // Selects the last-login server and tries to launch it with messages shown.
      if (this._lastLoginSrvInfo != null)
      {
        this._serverInstance._selectServerId = this._lastLoginSrvInfo.srvid;
        this._curSrvInfo = this._lastLoginSrvInfo;
        this.StartGame(true);
      }
    }

    private void Btn_CurLogout_Click(object sender, RoutedEventArgs e)
    {
      this._SDKController.Logout();
      this.RefreshAccount();
      this.RefreshAccount();
    }

    /// <summary>
    /// The background is cached under the launcher background folder by file name; a cached file is
    /// used directly and a missing one is downloaded into BgImage.
    /// </summary>
    private void RequestBg()
    {
      string bgUrl = Command.RequestBgUrl();
      if (bgUrl != null && bgUrl.Length > 0)
      {
        string fileName = Path.GetFileName(bgUrl);
        string launcherBgPath = Utils.GetLauncherBgPath();
        if (!Directory.Exists(launcherBgPath))
        {
          Directory.CreateDirectory(launcherBgPath);
        }
        string localBgPath = launcherBgPath + fileName;
        if (File.Exists(localBgPath))
        {
          this.BgImage.Source = new BitmapImage(new Uri(localBgPath));
        }
        else
        {
          Command.DownloadImage(bgUrl, localBgPath, this.BgImage, this);
        }
        this.BgImage.Width = this.BgImage.ActualWidth;
        this.BgImage.Height = this.BgImage.ActualHeight;
      }
    }

    private void Btn_Fgcq_Click(object sender, RoutedEventArgs e)
    {
    }

    private void Btn_Fgfr_Click(object sender, RoutedEventArgs e)
    {
    }

    private delegate void ResolutionDel();

    private delegate void RegisterDel();

    private delegate void ThirdLoginDel();

    private delegate void LoginDel();

    private delegate void UZipSuccessDelegeate(string gameId);

    private delegate void fcmDelegate();
  }
}
