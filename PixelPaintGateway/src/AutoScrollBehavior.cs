/*
 * Attached property that keeps a ScrollViewer pinned to its newest content: setting it true hooks
 * ScrollChanged and jumps to the end, setting it false unhooks the handler, and on any other
 * element it does nothing.
 */
namespace PixelPaintGateway
{
    using System.Windows;
    using System.Windows.Controls;

    public static class AutoScrollBehavior
    {
        // is attached or not
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(AutoScrollBehavior),
                new PropertyMetadata(false, AutoScrollPropertyChanged));

        public static void AutoScrollPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var scrollViewer = obj as ScrollViewer;
            // WPF calls this only when the value actually changes, so setting true repeatedly does
            // not add the handler twice.
            if (scrollViewer is not null && (bool)args.NewValue)
            {
                scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
                scrollViewer.ScrollToEnd();
            }
            else if (scrollViewer is not null)
            {
                scrollViewer.ScrollChanged -= ScrollViewer_ScrollChanged;
            }
        }

        private static void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only scroll to bottom when new data has arrived and updated the ScrollViewer.
            if (e.ExtentHeightChange != 0)
            {
                // Manual scrolling leaves the extent unchanged, so the user can scroll up to read;
                // only content growth or shrinkage, such as a new log line, pulls the view back
                // down.
                var scrollViewer = sender as ScrollViewer;
                scrollViewer?.ScrollToBottom();
            }
        }

        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollProperty);
        }

        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }

    }
}
