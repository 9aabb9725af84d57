using System.Windows;
using System.Windows.Input;

namespace JX3NetAssist
{
    /// <summary>
    /// BalloonWindow.xaml 的交互逻辑: the small window shown while the main window is minimised
    /// </summary>
    public partial class BalloonWindow : Window
    {
        private MainWindow mainWindow;

        public BalloonWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            this.mainWindow = mainWindow;
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            mainWindow.Show();
            mainWindow.Activate();
        }
    }
}
