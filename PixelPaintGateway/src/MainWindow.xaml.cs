/*
 * Main window that owns the application view model and opens the settings and about windows as
 * non-modal child windows placed at the mouse pointer. The view model is created lazily on first
 * access, which bindings can also trigger, and is disposed when the window closes. Commands are
 * built once and cached, and the settings command is enabled only while the view model reports a
 * valid configuration.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using PixelPaintGateway.ViewModel;
using System.Windows.Threading;
namespace PixelPaintGateway
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Member data

        private AppViewModel? _appViewModel = null;
        private ICommand? _settingsCommand = null;
        private ICommand? _aboutCommand = null;

        #endregion
        #region Constructor

        public MainWindow()
        {
            InitializeComponent();

            // Dispatcher need to set for notification of ViewModel to UI
            BindableBase.SetDispatcher(Dispatcher.CurrentDispatcher);
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Disposing and nulling means any later ViewModel access builds a fresh instance
            // instead of reusing the disposed one.
            DisposeViewModel();
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);

            // Read on every activation, so a change to the AlwaysOnTop setting made in the
            // settings window takes effect when focus returns here.
            Topmost = ViewModel.Engine.Configuration.Config.AlwaysOnTop;
        }
        #endregion

        #region Command binding Properties

        public AppViewModel ViewModel
        {
            get
            {
                if (_appViewModel == null)
                {
                    _appViewModel = new AppViewModel();
                }

                return _appViewModel;
            }
        }

        public ICommand SettingsCommand
        {
            get
            {
                // The ?? assignment builds the command on first read and returns the same instance
                // afterwards, so bindings always see one object.
                return _settingsCommand ?? (_settingsCommand =
                    new Command(
                        ExecuteSettingsWindowShowCommand,
                        CanExecuteSettingsWindowShowCommand));
            }
        }

        public ICommand AboutCommand
        {
            get
            {
                return _aboutCommand ?? (_aboutCommand =
                    new Command(
                        ExecuteAboutWindowShowCommand,
                        CanExecuteAboutWindowShowCommand));
            }
        }

        private void ExecuteSettingsWindowShowCommand(object parameter)
        {
            // The settings window edits the shared configuration object directly and saves or
            // reloads it itself when it closes.
            SettingsWindow settingsWindow = new SettingsWindow()
            {
                DataContext = ViewModel.Engine.Configuration,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Owner = this
            };
            // The mouse position relative to this window, converted to screen coordinates, becomes
            // the new window's top-left corner.
            settingsWindow.Left = this.PointToScreen(Mouse.GetPosition(null)).X;
            settingsWindow.Top = this.PointToScreen(Mouse.GetPosition(null)).Y;
            settingsWindow.Show();
        }

        private void ExecuteAboutWindowShowCommand(object parameter)
        {
            AboutWindow aboutWindow = new AboutWindow()
            {
                DataContext = ViewModel,
                WindowStartupLocation = WindowStartupLocation.Manual,
                Owner = this
            };
            aboutWindow.Left = this.PointToScreen(Mouse.GetPosition(null)).X;
            aboutWindow.Top = this.PointToScreen(Mouse.GetPosition(null)).Y;
            aboutWindow.Show();
        }

        #endregion

       
        #region Private Function

        private void DisposeViewModel()
        {
            if (_appViewModel != null)
            {
                _appViewModel.Dispose();
                _appViewModel = null;
            }
        }

        #endregion

        public bool CanExecuteSettingsWindowShowCommand(object parameter)
        {
            return ViewModel.IsConfigValid();
        }

        public bool CanExecuteAboutWindowShowCommand(object parameter)
        {
            return true;
        }
    }
}
