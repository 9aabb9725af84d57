/*
 * Main window of a network monitor for game zones. At startup it restores an encrypted account and
 * zone from the registry, or from a local file, and asks a web API for the zone list. Starting a
 * trace sends the chosen zone's addresses to a TaskManager, and a set of DispatcherTimers then
 * drives the graph animation, the RTT plot, a one-minute quick phase and, after it, periodic
 * uploads of statistics that come back as advice text. API callbacks never touch the advice or
 * zone controls directly: they raise private events through Dispatcher.BeginInvoke. A failed zone
 * query starts a short probe of a public host to tell a dead connection from a service error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Xml;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Win32;


namespace JX3NetAssist
{
    /// <summary>
    /// Quality levels for a monitored link; OnEmergencyTimer checks the fifth entry of a result for
    /// BROKEN to pick its message.
    /// </summary>
    public enum Grade
    {
        NULL,
        EXCELLENT,
        GOOD,
        BAD,
        BROKEN
    }

    public enum NetType
    {
        NULL,
        PRIVATE,
        PUBLIC
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // is UI inited
        private bool extraInited = false;

        /// <summary>
        /// Assembly version, passed to every EvririxAPI created in this window.
        /// </summary>
        public string versionText { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Set by InitUUID and sent with every query; it stays null if InitUUID could not write a
        /// new value to the registry.
        /// </summary>
        private string uuid { get; set; }

        public string accountName { get; set; }

        /// <summary>
        /// Only filled when the registry holds no account; it then also serves as the fallback for
        /// lastZoneName.
        /// </summary>
        public AccountInfo accountInfo = null;

        /// <summary>
        /// The getter decrypts the stored zone and falls back to the zone read from the local file.
        /// The setter writes only while rememberMe is checked, so with it unchecked the getter
        /// keeps returning the older stored value.
        /// </summary>
        private string lastZoneName {
            get {
                string zone = Crypto.AesDecrypt(registry.Read("Zone"));
                if (String.IsNullOrEmpty (zone) && accountInfo != null)
                {
                    zone = accountInfo.zone;
                }
                return zone;
            }
            set {
                if (rememberMe.IsChecked == true)
                    registry.Write("Zone", Crypto.AesEncrypt(value));
            }
        }

        /// <summary>
        /// Whatever the combo box shows; sent with each suggestion query.
        /// </summary>
        private string zoneName { get { return gameZone.Text; } }

        /// <summary>
        /// taskManager traces the selected zone, while emergencyManager only runs the short probe
        /// started by QueryCallEmergency.
        /// </summary>
        private TaskManager taskManager = new TaskManager();
        private TaskManager emergencyManager = new TaskManager();
        private ModifyRegistry registry = new ModifyRegistry();
        public BalloonWindow balloon;
        public TrayWindow tray;

        /// <summary>
        /// All timers tick on the UI thread; intervals and handlers are set in the constructor, and
        /// the tracing setter starts or stops them.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer animateTimer = new System.Windows.Threading.DispatcherTimer();
        private readonly System.Windows.Threading.DispatcherTimer plotterTimer = new System.Windows.Threading.DispatcherTimer();
        private readonly System.Windows.Threading.DispatcherTimer progressTimer = new System.Windows.Threading.DispatcherTimer();
        private readonly System.Windows.Threading.DispatcherTimer emergencyTimer = new System.Windows.Threading.DispatcherTimer();
        private readonly System.Windows.Threading.DispatcherTimer instantTimer = new System.Windows.Threading.DispatcherTimer();
        private readonly System.Windows.Threading.DispatcherTimer reportTimer = new System.Windows.Threading.DispatcherTimer();
        private readonly System.Windows.Threading.DispatcherTimer briefTimer = new System.Windows.Threading.DispatcherTimer();
        private readonly System.Windows.Threading.DispatcherTimer detailTimer = new System.Windows.Threading.DispatcherTimer();

        // zone data from response
        private List<string> zones = new List<string>();
        /// <summary>
        /// Holds only zones with at least one parsable address, keyed by the same names as zones;
        /// the tracing setter indexes it by the combo text, so that text must be a key before
        /// tracing starts.
        /// </summary>
        private Dictionary<string, List<string>> zoneIPs = new Dictionary<string, List<string>>();

        // for change button
        private BitmapImage startbtnImage1, startbtnImage2;

        // data graph
        private NetGraph graph;
        private NetPlot plot;

        // is NetGraph tracing
        private bool _tracing = false;
        /// <summary>
        /// Setting this has side effects. True starts the trace on the current zone's addresses and
        /// the animate, plotter, progress and instant timers; the report, brief and detail timers
        /// wait for OnInstantTimer. False stops the trace and those seven timers (not
        /// emergencyTimer) and resets every display.
        /// </summary>
        private bool tracing {
            get { return _tracing; }
            set {
                _tracing = value;
                if (_tracing) {
                    startbtnText.Text = "停止监测";
                    gameAccount.IsEnabled = false;
                    gameZone.IsEnabled = false;
                    // Throws KeyNotFoundException if the combo text is not a key of zoneIPs;
                    // startbtn_MouseDown checks this before toggling.
                    taskManager.StartTrace(zoneIPs[gameZone.Text]);
                    animateTimer.Start();
                    plotterTimer.Start();
                    progressTimer.Start();
                    instantTimer.Start();
                    progressBar.Visibility = Visibility.Visible;
                    progressText.Text = "";
                }
                else {
                    startbtnText.Text = "一键监测";
                    gameAccount.IsEnabled = true;
                    gameZone.IsEnabled = true;
                    taskManager.StopTrace();
                    graph.ClearAnimate();
                    animateTimer.Stop();
                    plotterTimer.Stop();
                    progressTimer.Stop();
                    instantTimer.Stop();
                    reportTimer.Stop();
                    briefTimer.Stop();
                    detailTimer.Stop();
                    rtt.Text = "";
                    lost.Text = "";
                    balloon.rtt.Text = rtt.Text;
                    balloon.lost.Text = lost.Text;
                    progressBar.Visibility = Visibility.Hidden;
                    progressBar.Value = 1;
                    progressText.Text = "";
                    suggestDetail.Document = null;
                    graph.ResetMonGraph();
                    plot.Clear();
                }
            }
        }

        // constructor
        public MainWindow()
        {
            // Must run first, since every control used below is created by it.
            InitializeComponent();
            DataContext = this;

            startbtnImage1 = new BitmapImage(new Uri("Images/start1.png", UriKind.Relative));
            startbtnImage2 = new BitmapImage(new Uri("Images/start2.png", UriKind.Relative));
            // A 25 ms tick gives about 40 animation frames per second.
            animateTimer.Interval = TimeSpan.FromMilliseconds(25);
            animateTimer.Tick += new EventHandler(OnAnimateTimer);
            plotterTimer.Interval = TimeSpan.FromMilliseconds(1000);
            plotterTimer.Tick += new EventHandler(OnPlotterTimer);
            progressTimer.Interval = TimeSpan.FromMilliseconds(1000);
            progressTimer.Tick += new EventHandler(OnProgressTimer);
            emergencyTimer.Interval = TimeSpan.FromMilliseconds(3000);
            emergencyTimer.Tick += new EventHandler(OnEmergencyTimer);
            instantTimer.Interval = TimeSpan.FromMilliseconds(60000);
            instantTimer.Tick += new EventHandler(OnInstantTimer);
            reportTimer.Interval = TimeSpan.FromMilliseconds(120000);
            briefTimer.Interval = TimeSpan.FromMilliseconds(5000);
            detailTimer.Interval = TimeSpan.FromMilliseconds(55000);
            reportTimer.Tick += new EventHandler(OnReportTimer);
            briefTimer.Tick += new EventHandler(OnBriefTimer);
            detailTimer.Tick += new EventHandler(OnDetailTimer);
            // The bar counts from 1 to 60 at one step per progressTimer second, matching the 60 s
            // instantTimer that ends the quick phase.
            progressBar.Minimum = 1;
            progressBar.Maximum = 60;
            progressBar.Value = 1;

            // Handlers are attached before anything can raise these events.
            ZoneNeedUpdate += new EventHandler(OnZoneNeedUpdate);
            SuggestNeedUpdate += new EventHandler(OnSuggestNeedUpdate);
            ExtraInit += new EventHandler(OnExtraInit);

            graph = new NetGraph(this);
            plot = new NetPlot(plotter);
            balloon = new BalloonWindow(this);
            tray = new TrayWindow();

            rtt.Text = "";
            lost.Text = "";
            balloon.rtt.Text = rtt.Text;
            balloon.lost.Text = lost.Text;
        }

        #region Program Hook: init and close

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The waiting text stays until OnExtraInit clears it.
            balloon.Hide();
            progressText.Text = "正在获取游戏帐号信息，请稍候。。。";
        }

        // ExtraInit event handler when Content rendered
        private event EventHandler ExtraInit;

        // deferred init after content rendered
        private void OnExtraInit(object sender, EventArgs e) {

            // The wait cursor covers the synchronous registry, file and setup work below.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // Must be read before InitUUID, which writes a UUID and would make every run look like
            // a repeat run.
            bool isFirstCheck = String.IsNullOrEmpty(registry.Read("UUID"));
            InitUUID();

            // read from registry first
            accountName = Crypto.AesDecrypt(registry.Read("Account"));
            // An empty registry value, or one that fails to decrypt to text, falls through to the
            // local file.
            if (String.IsNullOrEmpty(accountName))
            {
                // if nothing read, then query from local file
                accountInfo = UserData.GetAccountInfo();
                if (accountInfo != null)
                {
                    accountName = accountInfo.account;
                }
            }

            // Setting the text raises gameAccount_TextChanged, which copies it back into
            // accountName.
            gameAccount.Text = accountName;
            // first check, remember user account automatically
            if (isFirstCheck)
            {
                // Checking the box raises rememberMe_Checked, which stores the account and any
                // selected zone; the explicit writes below also store the zone read from the file.
                rememberMe.IsChecked = true;
                if (accountInfo != null)
                {
                    registry.Write("Account", Crypto.AesEncrypt(accountInfo.account));
                    registry.Write("Zone", Crypto.AesEncrypt(accountInfo.zone));
                }
            }
            // Restores the checkbox state on later runs: a stored account means the user chose to
            // be remembered.
            if (!String.IsNullOrEmpty(registry.Read("Account")))
            {
                rememberMe.IsChecked = true;
            }

            gameZone.Items.Clear();
            // Runs the false branch of the setter to put the window into its idle state before the
            // zones arrive.
            tracing = false;
            UpdateZones();

            progressText.Text = "";
            Mouse.OverrideCursor = null;
        }

        // on Content rendered
        private void Window_ContentRendered(object sender, EventArgs e) {
            // ContentRendered can fire more than once; the flag limits deferred setup to one run.
            if (extraInited) {
                return;
            }
            extraInited = true;
            // Queued rather than run inline, so the rendered window with its waiting text is
            // already on screen when setup starts.
            this.Dispatcher.BeginInvoke(ExtraInit, this, e);
        }

        // init UUID
        private void InitUUID()
        {
            // Order of sources: this program's registry value, then a machine-wide value under
            // LocalMachine, then a fresh GUID with the hyphens removed (32 hex digits). Each
            // candidate must pass Validator.IsValidUUID.
            string key = "UUID";
            string value = registry.Read(key);
            if (String.IsNullOrEmpty(value) || (!Validator.IsValidUUID(value)))
            {
                value = ModifyRegistry.ReadAbsolute(Microsoft.Win32.Registry.LocalMachine,
                    @"SOFTWARE\Braririx\JX3\zhcn_PakV3", "UUIDEx");
                if (String.IsNullOrEmpty(value) || (!Validator.IsValidUUID(value)))
                {
                    value = System.Guid.NewGuid().ToString().Replace("-", "");
                }
                // The new value is kept only if the write succeeds, so a run that cannot write the
                // registry leaves uuid null.
                if (registry.Write(key, value))
                {
                    uuid = value;
                }
            }
            else
            {
                uuid = value;
            }
        }

        // background drag
        private void titlebar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // DragMove throws unless the left button is down, hence the check.
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                this.DragMove();
            }
        }

        // prevent maximizing
        private void Window_StateChanged(object sender, EventArgs e) {
            // Restores Normal whenever the window is maximized, so it keeps its fixed layout.
            if (this.WindowState == System.Windows.WindowState.Maximized) {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }

        // close button
        private void closebtn_MouseDown(object sender, MouseButtonEventArgs e) {
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                Application.Current.Shutdown();
            }
        }

        // on exit exit all
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Shuts down the whole application so the balloon and tray windows do not outlive the
            // main window.
            Application.Current.Shutdown();
        }

        // mini button
        private void minbtn_MouseDown(object sender, MouseButtonEventArgs e) {
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                // Minimizing swaps this window for the small balloon window; Window_Activated
                // swaps back.
                this.Hide();
                balloon.Show();
            }
        }

        // zones button
        private void zones_MouseDown(object sender, MouseButtonEventArgs e) {
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                UpdateZones();
            }
        }

        // start button
        private void startbtn_MouseEnter(object sender, MouseEventArgs e) {
            startbtn.Source = startbtnImage2;
        }
        private void startbtn_MouseLeave(object sender, MouseEventArgs e) {
            startbtn.Source = startbtnImage1;
        }
        private void startbtn_MouseDown(object sender, MouseButtonEventArgs e) {
            if (Mouse.LeftButton == MouseButtonState.Pressed) {
                // zones and the combo items come from the same list, so the index maps to a name;
                // -1 means nothing is selected.
                if (gameZone.SelectedIndex > -1 && gameZone.SelectedIndex < zones.Count()) {
                    lastZoneName = zones[gameZone.SelectedIndex];
                }
                // The zone and account are saved before validation, so even a rejected attempt
                // stores them when rememberMe is checked.
                if (rememberMe.IsChecked == true) {
                    registry.Write("Account", Crypto.AesEncrypt(accountName));
                }
                if (String.IsNullOrEmpty(accountName)) {
                    gameAccount.Focus();
                    MessageBox.Show("请检查输入游戏帐号。");
                    return;
                }
                // Required by the tracing setter, which indexes zoneIPs by this text.
                if (!zoneIPs.ContainsKey(gameZone.Text)) {
                    gameZone.Focus();
                    MessageBox.Show("请刷新获取区服后再进行检测。");
                    return;
                }
                if (!Validator.IsValidAccountName(accountName)) {
                    gameAccount.Focus();
                    MessageBox.Show("请检查游戏帐号是否正确。");
                    return;
                }
                // The same button starts and stops; the inputs are disabled while tracing.
                tracing = !tracing;
                // Moves focus off the input controls.
                fakeText.Focus();
            }
        }

        #endregion

        #region Events binding: account name && account gameZone && SuggestNeedUpdate

        private void rememberMe_Checked(object sender, RoutedEventArgs e) {
            registry.Write("Account", Crypto.AesEncrypt(accountName));
            if (gameZone.SelectedIndex > -1 && gameZone.SelectedIndex < zones.Count()) {
                registry.Write("Zone", Crypto.AesEncrypt(zones[gameZone.SelectedIndex]));
            }
        }

        private void rememberMe_Unchecked(object sender, RoutedEventArgs e) {
            // With both keys gone, lastZoneName falls back to the zone from the local file, if
            // any.
            registry.DeleteKey("Account");
            registry.DeleteKey("Zone");
        }

        private void gameZone_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Only a pick made from the open list is treated as the user's choice; the
            // SelectedIndex set in OnZoneNeedUpdate happens with the list closed and stores
            // nothing.
            if (gameZone.IsDropDownOpen) {
                if (gameZone.SelectedIndex > -1 && gameZone.SelectedIndex < zones.Count()) {
                    lastZoneName = zones[gameZone.SelectedIndex];
                    if (rememberMe.IsChecked == true) {
                        registry.Write("Zone", Crypto.AesEncrypt(zones[gameZone.SelectedIndex]));
                    }
                }
                gameZone.IsDropDownOpen = false;
            }
        }

        private void gameAccount_TextChanged(object sender, TextChangedEventArgs e) {
            // Keeps accountName in step with the text box; while remembered, the account is
            // rewritten on every keystroke.
            accountName = gameAccount.Text;
            if (rememberMe.IsChecked == true) {
                registry.Write("Account", Crypto.AesEncrypt(gameAccount.Text));
            }
        }

        private event EventHandler ZoneNeedUpdate;
        private void OnZoneNeedUpdate(object sender, EventArgs e) {
            fakeText.Focus();
            if (e is ZoneNeedUpdateEventArgs) {                
                ZoneNeedUpdateEventArgs ev = e as ZoneNeedUpdateEventArgs;
                // An upgrade notice takes the place of the zone list: when it is a FlowDocument
                // made only of allowed elements it is shown and the combo box is not refilled. The
                // lower-case prefix test needs the markup to start right at the root element, with
                // no leading whitespace or XML declaration.
                if (!String.IsNullOrEmpty(ev.upgrade) && ev.upgrade.ToLower ().StartsWith("<flowdocument") && IsPlainFlowDocument(ev.upgrade)) {
                    FlowDocument doc = XamlReader.Parse(ev.upgrade) as FlowDocument;
                    Hyperlinks.SubscribeToAllHyperlinks(doc);
                    suggestDetail.Document = doc;
                    return;
                }
                gameZone.Items.Clear();
                foreach (string z in ev.zones) {
                    gameZone.Items.Add(z);
                }
                updateGameZone.Visibility = Visibility.Hidden;
                // IndexOf gives -1 when the last zone is no longer offered, which leaves nothing
                // selected.
                gameZone.SelectedIndex = zones.IndexOf(lastZoneName);
            }
            // Reached after a normal zone update, and when the notice fails the checks, so old
            // advice text is cleared.
            suggestDetail.Document = null;
        }

        // The upgrade notice comes from the network, so only these text elements, with plain
        // attribute values, are handed to XamlReader.
        private static readonly string[] upgradeElements = { "FlowDocument", "Section", "Paragraph", "List", "ListItem", "Span", "Run", "Bold", "Italic", "Underline", "Hyperlink", "LineBreak" };
        /// <summary>
        /// Every element must be in the WPF presentation namespace and on upgradeElements; every
        /// attribute must be unprefixed or a namespace declaration, and no value may start with
        /// "{". For example Paragraph FontSize="14" passes, while a Run whose Text starts with "{"
        /// or an attribute with the x: prefix returns false. Malformed XML makes XmlReader throw,
        /// and this method does not catch it.
        /// </summary>
        private static bool IsPlainFlowDocument(string xaml) {
            using (XmlReader reader = XmlReader.Create(new StringReader(xaml))) {
                while (reader.Read()) {
                    if (reader.NodeType != XmlNodeType.Element) {
                        continue;
                    }
                    if (reader.NamespaceURI != "http://schemas.microsoft.com/winfx/2006/xaml/presentation" || !upgradeElements.Contains(reader.LocalName)) {
                        return false;
                    }
                    while (reader.MoveToNextAttribute()) {
                        if ((reader.NamespaceURI != "" && reader.NamespaceURI != "http://www.w3.org/2000/xmlns/") || reader.Value.StartsWith("{")) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        private event EventHandler SuggestNeedUpdate;
        /// <summary>
        /// The text goes into a Run, so it is displayed literally and never parsed as markup.
        /// </summary>
        private void OnSuggestNeedUpdate(object sender, EventArgs e) {
            if (e is SuggestNeedUpdateEventArgs) {
                SuggestNeedUpdateEventArgs ev = e as SuggestNeedUpdateEventArgs;
                FlowDocument doc = new FlowDocument();
                Paragraph p = new Paragraph(new Run(ev.suggest));
                p.FontSize = 14;
                doc.Blocks.Add(p);
                suggestDetail.Document = doc;
            }
        }

        /// <summary>
        /// Failure callback of the suggestion query; shows the message it is given through the same
        /// event as a successful reply.
        /// </summary>
        private void QueryCallfail(string suggest) {
            // Copying the event to a local keeps the null check and the invoke on the same handler
            // list.
            EventHandler tmp = SuggestNeedUpdate;
            if (tmp != null) {
                SuggestNeedUpdateEventArgs e = new SuggestNeedUpdateEventArgs(suggest);
                this.Dispatcher.BeginInvoke(tmp, this, e);
            }
        }

        private void UpdateZonesCallback(ResponseZones response) {
            // callback
            zones.Clear();
            zoneIPs.Clear();

            // No zone list still goes on to clear the combo box, so it offers no zone without addresses.
            if (response.zones == null) {
                response.zones = new List<ResponseZones.ZoneInfo>();
            }
            foreach (ResponseZones.ZoneInfo z in response.zones) {
                List<string> IPs = new List<string>();
                foreach (string ip in z.ips) {
                    try {
                        IPs.Add(IPAddress.Parse(ip).ToString());
                    }
                    catch {
                        continue;
                    }
                }
                if (IPs.Count() > 0) {
                    zoneIPs.Add(z.name, IPs);
                    zones.Add(z.name);
                }
            }
            // Combo box changes are posted to the dispatcher rather than made here.
            EventHandler tmp = ZoneNeedUpdate;
            if (tmp != null) {
                ZoneNeedUpdateEventArgs e = new ZoneNeedUpdateEventArgs(response.upgrade, zones);
                this.Dispatcher.BeginInvoke(tmp, this, e);
            }
        }

        private void UpdateSuggestCallback(ResponseSuggest response) {
            // callback
            EventHandler tmp = SuggestNeedUpdate;
            if (tmp != null) {
                SuggestNeedUpdateEventArgs e = new SuggestNeedUpdateEventArgs(response.suggest);
                this.Dispatcher.BeginInvoke(tmp, this, e);
            }
        }

        /// <summary>
        /// A failed zone query goes to QueryCallEmergency instead of showing a message directly.
        /// </summary>
        private void UpdateZones() {
            EvririxAPI api = new EvririxAPI(versionText);
            api.QueryZones(UpdateZonesCallback, QueryCallEmergency, uuid);
        }
        #endregion

        #region Timer Operation: 1. animateTimer; 2. plotterTimer; 3. progressTimer; 4. emergencyTimer

        private void OnAnimateTimer(object sender, EventArgs e) {
            graph.DoAnimate();
        }

        private void OnPlotterTimer(object sender, EventArgs e) {
            // With no task the labels are blanked; otherwise only the first task's RTT and loss
            // are shown, mirrored to the balloon and added to the plot.
            if (taskManager.tasks.Count() == 0) {
                rtt.Text = "";
                lost.Text = "";
                balloon.rtt.Text = rtt.Text;
                balloon.lost.Text = lost.Text;
                return;
            }
            TraceTask task = taskManager.tasks[0];
            rtt.Text = String.Format("{0}", task.GetTaskLastRTT());
            lost.Text = String.Format("{0}", task.GetTaskRecentLostPercent());
            balloon.rtt.Text = rtt.Text;
            balloon.lost.Text = lost.Text;
            plot.Update((int)task.GetTaskLastRTT());
        }

        private void OnProgressTimer(object sender, EventArgs e) {
            progressBar.Value++;
            // For example, after 29 ticks the value is 30 of 60, shown as 50%.
            progressText.Text = String.Format("快速监测...{0}%", (int)(100 * progressBar.Value / progressBar.Maximum));
        }

        private void OnEmergencyTimer(object sender, EventArgs e) {
            Console.WriteLine("OnEmergencyTimer");
            // One-shot: the probe from QueryCallEmergency has had 3 s to gather results.
            emergencyTimer.Stop();
            emergencyManager.StopTrace();
            MonResult result = emergencyManager.GetMonResult();
            for (int i = 0; i < result.nets.Length; i++) {
                graph.SetGraphColor(i, result.nets[i]);
            }
            string suggest = "网络异常：请检查网络连接是否正常。";
            // Needs at least five entries in nets. A broken fifth link means the local connection
            // is down; otherwise the connection is fine and the zone service failed.
            if (result.nets[4] != Grade.BROKEN) {
                suggest = "发生错误：获取游戏区服列表失败。请稍后刷新重试。";
            }
            UpdateSuggest(suggest);
        }
        #endregion

        #region plotter timer callback function

        /// <summary>
        /// One-shot end of the quick phase at 60 s: the first upload happens here, then reports
        /// repeat every 120 s and the brief/detail cycle starts.
        /// </summary>
        private void OnInstantTimer(object sender, EventArgs e) {
            Console.WriteLine("OnInstantTimer");
            UploadAndUpdateGraph();
            progressTimer.Stop();
            instantTimer.Stop();
            reportTimer.Start();
            briefTimer.Start();
            progressText.Text = "持续监测中...";
            progressBar.Value = 1;
            progressBar.Visibility = Visibility.Hidden;
        }

        private void OnReportTimer(object sender, EventArgs e) {
            UploadAndUpdateGraph();
        }
        /// <summary>
        /// Brief and detail alternate: BriefMode holds for 55 s until OnDetailTimer, and DetailMode
        /// for 5 s until the next OnBriefTimer, a 60 s cycle.
        /// </summary>
        private void OnBriefTimer(object sender, EventArgs e) {
            taskManager.BriefMode();
            briefTimer.Stop();
            detailTimer.Start();
        }
        private void OnDetailTimer(object sender, EventArgs e) {
            taskManager.DetailMode();
            detailTimer.Stop();
            briefTimer.Start();
        }
        /// <summary>
        /// Expects at least one task, since tasks[0] is logged. The graph is coloured from the
        /// current result, then stats, lags and the result's span go to the suggestion API with the
        /// account and zone. ResetStat runs afterwards so the next report covers only the following
        /// interval.
        /// </summary>
        private void UploadAndUpdateGraph() {
            MonResult result = taskManager.GetMonResult();
            Console.WriteLine("UploadAndUpdateGraph {0}", taskManager.tasks[0].grade);

            for (int i = 0; i < result.nets.Length; i++) {
                graph.SetGraphColor(i, result.nets[i]);
            }

            List<List<string>> stats = taskManager.GetMonStats();
            List<int> lags = taskManager.GetMonLags();
            EvririxAPI api = new EvririxAPI(versionText);
            api.QuerySuggest(UpdateSuggestCallback, QueryCallfail, uuid, accountName, zoneName, result.span, stats, lags);
            taskManager.ResetStat();
        }
        private void UpdateSuggest(string suggest) {
            EventHandler tmp = SuggestNeedUpdate;
            if (tmp != null) {
                SuggestNeedUpdateEventArgs e = new SuggestNeedUpdateEventArgs(suggest);              
                this.Dispatcher.BeginInvoke(tmp, this, e);
            }
        }

        /// <summary>
        /// Tells a dead connection from a service error. A failed DNS lookup or an empty address
        /// list shows the network message at once; otherwise the first address of a public host is
        /// traced, and OnEmergencyTimer judges the result.
        /// </summary>
        private void QueryCallEmergency(string suggest) {
            Console.WriteLine("EmergencyDetect");
            string ret = "网络异常：请检查网络连接是否正常。";
            try {
                IPHostEntry entry = Dns.GetHostEntry("www.baidu.com");
                if (entry.AddressList.Count() == 0) {
                    UpdateSuggest(ret);
                    return;
                }
                List<string> testIP = new List<string>();
                testIP.Add(entry.AddressList[0].ToString());
                emergencyManager.StartTrace(testIP);
                // Stop before Start restarts the 3 s interval if a probe was already pending.
                emergencyTimer.Stop();
                emergencyTimer.Start();
            }
            catch (SocketException) {
                UpdateSuggest(ret);
            }
        }
        #endregion

        private void Window_Activated(object sender, EventArgs e)
        {
            // The main window is back in front, so the balloon shown by minbtn_MouseDown is hidden
            // again.
            balloon.Hide();
        }
    }
}
