/*
 * Keeps the assistant to one process and lets it run with three library assemblies embedded as
 * resources. Main hooks assembly resolution before the App object is built, and OnStartup then
 * claims a named mutex, ending any second instance with a message.
 */
using System;
using System.Windows;
using System.Reflection;
using System.Collections;

namespace JX3NetAssist
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {

        //底下是单实例程序实现，避免开启双份进程
        static System.Threading.Mutex _mutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            bool createNew;
            // createNew is false when another process already holds the mutex named JX3NetAssist;
            // the static field keeps this instance referenced for the whole run.
            _mutex = new System.Threading.Mutex(true, "JX3NetAssist", out createNew);
            if (!createNew)
            {
                MessageBox.Show("剑网3网络助手已经启动，请双击系统托盘的图标，打开主界面。");
                // Shutdown is only queued, so return here and skip base.OnStartup.
                Application.Current.Shutdown();
                return;
            }

            base.OnStartup(e);
        }

        [STAThread]
        public static void Main()
        {
            // Registered before new App() so that any load of those assemblies, such as while
            // InitializeComponent reads the XAML, comes here when normal probing fails.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var name = (new AssemblyName(args.Name)).Name;
                // Resource satellite requests are declined, so only the mapped names are served
                // from the embedded copies.
                if (name.EndsWith(".resources"))
                {
                    return null;
                }
                var dllMap = new Hashtable();
                dllMap["DynamicDataDisplay"] = "DynamicDataDisplay";
                dllMap["Newtonsoft.Json"] = "Newtonsoft.Json";
                dllMap["Hardcodet.Wpf.TaskbarNotification"] = "Hardcodet.Wpf.TaskbarNotification";

                var dllName = dllMap[name];
                if (dllName == null)
                {
                    return null;
                }

                // E.g. Newtonsoft.Json is read from the manifest resource
                // JX3NetAssist.DLLs.Newtonsoft.Json.dll.
                var resourceName = "JX3NetAssist.DLLs." + dllName + ".dll";
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    Byte[] data = new Byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    return Assembly.Load(data);
                }
            };

            var app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
