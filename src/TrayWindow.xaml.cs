/*
 * Hosts the tray icon. Double-clicking it shows and brings forward the application's main window,
 * and closing this window disposes the icon and shuts down the whole application.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace JX3NetAssist
{
    /// <summary>
    /// TrayWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrayWindow : Window
    {
        public TrayWindow()
        {
            InitializeComponent();
        }

        private void TrayIcon_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Activate();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            TrayIcon.Dispose();
            base.OnClosing(e);
            // Runs after the base closing handler, so closing the tray window ends the entire
            // application.
            Application.Current.Shutdown();
        }
    }
}
