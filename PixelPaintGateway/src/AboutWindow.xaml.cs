/*
 * Closes the about window, saving or reverting the data context only when it is a ConfigDomain:
 * Save persists it, and every close otherwise reloads it so unsaved edits are discarded.
 */
using System.Windows;
using PixelPaintGateway.ViewModel;
using PixelPaintGateway.StateMachine;
namespace PixelPaintGateway
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConfigDomain config)
            {
                config.SaveConfig();
                // Cleared so that OnClosing, which Close triggers, does not reload and overwrite
                // what was just saved.
                DataContext = null;
            }

            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.DataContext is ConfigDomain config)
            {
                config.LoadConfig();
                DataContext = null;
            }
        }
    }
}
