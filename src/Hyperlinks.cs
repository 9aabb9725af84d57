/*
 * Walks the logical tree under a WPF element and attaches one static handler to the
 * RequestNavigate event of every Hyperlink found, at any depth. Calling it twice on the same tree
 * attaches the handler twice, so each click would open the link twice.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace JX3NetAssist
{
    public static class Hyperlinks
    {
        // each Hyperlink in the document opens its NavigateUri in the default browser when clicked
        public static void SubscribeToAllHyperlinks(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                Hyperlink link = child as Hyperlink;
                if (link != null)
                {
                    link.RequestNavigate += OnRequestNavigate;
                }
                // Recursion reaches links nested inside Paragraphs and other elements. Strings in
                // the logical tree are not DependencyObjects, so the walk stops there.
                if (child is DependencyObject)
                {
                    SubscribeToAllHyperlinks((DependencyObject)child);
                }
            }
        }

        private static void OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Process.Start with a URI opens it through the shell's default handler. Handled stops
            // the event from going further.
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
