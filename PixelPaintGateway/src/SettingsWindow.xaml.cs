/*
 * Settings dialog that edits a configuration object passed in as its data context. Flags set by
 * the text and password handlers decide whether Save re-encrypts the password and marks the
 * configuration changed. Save then persists the configuration, and any other close reloads it to
 * drop unsaved edits. Browse picks an image folder through a save-file dialog.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using System.Windows.Controls;
using PixelPaintGateway.StateMachine;

namespace PixelPaintGateway
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Set only by user edits; the text handlers check focus because filling the boxes from
        /// bindings also raises TextChanged.
        /// </summary>
        private bool LoginInfoChanged = false;
        public SettingsWindow()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConfigDomain config)
            {
                if (LoginInfoChanged || IP_box.IpChanged)
                {
                    // Re-encrypted from the password box whenever the login, the image folder or
                    // IP_box changed, so an empty box at that moment stores an empty string.
                    config.Config.Password = PixelPaintGatewayDataProtection.Protect(PwdBox.Password);
                    config.ConfigChanged = true;
                    LoginInfoChanged = false;
                }
                config.SaveConfig();
                // Cleared so the reload in OnClosing does not undo this save.
                DataContext = null;
            }

            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (this.DataContext is ConfigDomain config)
            {
                config.LoadConfig();
                DataContext = null;
            }
        }

        private void Username_changed(object sender, TextChangedEventArgs e)
        {
            if (Username_box.IsFocused)
                LoginInfoChanged = true;
        }

        private void Password_changed(object sender, RoutedEventArgs e)
        {
            LoginInfoChanged = true;
        }

        private void ImageLocation_box_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ImageLocation_box.IsFocused)
                LoginInfoChanged = true;
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog();
            dialog.InitialDirectory = ImageLocation_box.Text;
            dialog.Title = "Select a Folder";
            dialog.Filter = "Directory|*.this.directory";
            dialog.FileName = "select";
            if (dialog.ShowDialog() == true)
            {
                string path = dialog.FileName;
                // Choosing C:\Images returns C:\Images\select.this.directory, which becomes
                // C:\Images; a typed name such as new gives C:\Images\new, which is created below
                // if missing.
                path = path.Replace("\\select.this.directory", "");
                path = path.Replace(".this.directory", "");
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (path == string.Empty)
                {
                    path = "C:\\";
                }
                ImageLocation_box.Text = path;
            }




        }
    }
}
