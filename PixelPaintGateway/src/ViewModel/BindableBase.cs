/*
 * Base for the view models: raises PropertyChanged when a property really changes, on the UI
 * dispatcher set by the main window, or directly while none is set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace PixelPaintGateway.ViewModel
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        // Held as object so that raising without a dispatcher never loads WPF.
        private static object _dispatcher;

        public event PropertyChangedEventHandler PropertyChanged;

        public static void SetDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged == null)
            {
                return;
            }
            if (_dispatcher == null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                RaiseOnDispatcher(propertyName);
            }
        }

        private void RaiseOnDispatcher(string propertyName)
        {
            Dispatcher dispatcher = (Dispatcher)_dispatcher;
            if (dispatcher.CheckAccess())
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            else
            {
                dispatcher.BeginInvoke(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
            }
        }
    }
}
