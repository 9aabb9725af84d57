// Stand-in for Hardcodet.Wpf.TaskbarNotification, the WPF tray icon library, which no registry here
// serves. It holds only what TrayWindow uses: the icon's image, its double-click event and Dispose.
// It puts no icon into the notification area, so Dispose has nothing to remove and nothing raises
// the double-click.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayMouseDoubleClickEvent = EventManager.RegisterRoutedEvent(
            "TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public ImageSource IconSource { get; set; }

        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        public void Dispose()
        {
        }
    }
}
