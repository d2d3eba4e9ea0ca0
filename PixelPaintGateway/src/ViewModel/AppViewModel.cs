/*
 * View model of the main and about windows. Creating it creates the Engine, which starts the state
 * machine on its own. It shows the Engine's log as one text, refreshed on every LogChanged, and
 * gives the main window's commands for the Engine and Logger jobs; disposing it exits and tears
 * down the Engine.
 */
using System;
using System.Windows.Input;
using PixelPaintGateway.StateMachine;

namespace PixelPaintGateway.ViewModel
{
    public class AppViewModel : BindableBase, IDisposable
    {
        private Engine _engine;
        private string _logText = string.Empty;
        private ICommand _abortCommand = null;
        private ICommand _exitCommand = null;
        private ICommand _saveLogCommand = null;
        private ICommand _clearLogCommand = null;
        private ICommand _logSubscriptionDetailsCommand = null;

        public AppViewModel()
        {
            _engine = new Engine();
            _engine.Logger.LogChanged += Logger_LogChanged;
        }

        internal Engine Engine => _engine;

        public string LogText
        {
            get => _logText;
            private set => SetProperty(ref _logText, value);
        }

        public string PrintEngineVersion => Engine.PiGetVersion();

        public ICommand AbortCommand =>
            _abortCommand ?? (_abortCommand = new Command(p => Engine.Abort(), p => true));

        public ICommand ExitCommand =>
            _exitCommand ?? (_exitCommand = new Command(p => Engine.ExitApplication(), p => true));

        public ICommand SaveLogCommand =>
            _saveLogCommand ?? (_saveLogCommand = new Command(p => Engine.Logger.SaveLogs(), p => true));

        public ICommand ClearLogCommand =>
            _clearLogCommand ?? (_clearLogCommand = new Command(p =>
            {
                // ClearLog raises no LogChanged, so the text is refreshed here.
                Engine.Logger.ClearLog();
                RefreshLogText();
            }, p => true));

        public ICommand LogSubscriptionDetailsCommand =>
            _logSubscriptionDetailsCommand ?? (_logSubscriptionDetailsCommand =
                new Command(p => Engine.LogSubscriptionDetails(), p => true));

        /// <summary>
        /// The settings can only be edited once InitConfiguration has loaded them.
        /// </summary>
        public bool IsConfigValid()
        {
            return Engine.Configuration != null && Engine.Configuration.Config != null;
        }

        private void Logger_LogChanged(object sender, EventArgs e)
        {
            RefreshLogText();
        }

        private void RefreshLogText()
        {
            try
            {
                LogText = Engine.Logger.GetAllLogTexts();
            }
            catch (InvalidOperationException)
            {
                // Another thread wrote meanwhile; its own LogChanged refreshes the text.
            }
        }

        public void Dispose()
        {
            if (_engine != null)
            {
                _engine.Logger.LogChanged -= Logger_LogChanged;
                _engine.ExitApplication();
                _engine.Dispose();
                _engine = null;
            }
        }
    }
}
