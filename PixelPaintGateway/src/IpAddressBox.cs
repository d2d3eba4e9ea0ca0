/*
 * Text box for the controller's IP address in the settings window. IpChanged tells whether the user
 * typed in it; filling it from the binding does not count.
 */
using System.Windows.Controls;

namespace PixelPaintGateway
{
    public class IpAddressBox : TextBox
    {
        public bool IpChanged { get; private set; } = false;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (IsFocused)
                IpChanged = true;
        }
    }
}
