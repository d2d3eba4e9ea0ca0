using PixelPaintGateway.ViewModel;

namespace PixelPaintGateway
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
    }
}
