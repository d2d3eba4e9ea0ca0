/*
 * The gateway's settings as stored in config.txt: the controller to log on to, where the images
 * are, and the print engine and head power switches. A new Config holds the defaults, which point
 * at a controller on this machine.
 */
namespace PixelPaintGateway.StateMachine
{
    public class Config
    {
        public string Controller { get; set; } = "127.0.0.1";
        public string User { get; set; } = "Default User";
        /// <summary>
        /// Stored protected by PixelPaintGatewayDataProtection; the Engine unprotects it to log on.
        /// </summary>
        public string Password { get; set; } = PixelPaintGatewayDataProtection.Protect("robotics");
        public int Port { get; set; } = 443;
        public string ImageLocation { get; set; } = Path.CACHE_FOLDER_PATH;
        public bool AlwaysOnTop { get; set; } = false;
        public bool KeepalivePrintEngine { get; set; } = true;
        public bool StartPrintEngineOnStartUp { get; set; } = true;
        public bool EnableHeadPowerOnStartJob { get; set; } = true;
        public bool DisableHeadPowerOnEndJob { get; set; } = true;
        public bool ShutDownPrintEngineOnExit { get; set; } = true;
    }
}
