/*
 * The parts the jobs rest on, each on its own: the settings file, the image command built from a
 * bitmap, and the Nordetia layer's log of the native calls.
 */
using System.IO;
using Nordetia.Meteor;
using Nordetia.Meteor.Extensions;
using PixelPaintGateway.StateMachine;
using Xunit;

namespace PixelPaintGateway.Tests
{
    /// <summary>
    /// These tests use the Rig's static folders, which its module initializer sets up, but create
    /// no Rig, so no Engine or controller runs.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void SettingsAreKeptWhenSavedAndDroppedWhenReloaded()
        {
            // Deleting the file makes ConfigDomain start from its defaults, where the controller
            // is 127.0.0.1.
            if (File.Exists(StateMachine.Path.CFGFILE_PATH))
            {
                File.Delete(StateMachine.Path.CFGFILE_PATH);
            }
            ConfigDomain domain = new ConfigDomain();
            Assert.Equal("127.0.0.1", domain.Config.Controller);
            domain.Config.User = "Painter";
            domain.SaveConfig();
            domain.Config.User = "Unsaved";
            // LoadConfig rereads the file and drops the unsaved "Unsaved", and a new ConfigDomain
            // also reads the saved value.
            domain.LoadConfig();
            Assert.Equal("Painter", domain.Config.User);
            Assert.Equal("Painter", new ConfigDomain().Config.User);
        }

        [Fact]
        public void ImageCommandPacksInkLevelsFromTheTopBitAndPadsEachLine()
        {
            // Across 3 pixels, WriteImage gives channel values x*255/2, that is 0, 127 and 255.
            Rig.WriteImage("three.bmp", 3, 2);
            MeteorBitmapImage image = new MeteorBitmapImage();
            Assert.True(image.Load(System.IO.Path.Combine(Rig.ImagesDir, "three.bmp")));
            // The header carries the arguments and the 3x2 size. At 2 bits per pixel, each line's
            // 6 bits fill one 32-bit word from its top bit, and 110100 followed by zeros is
            // 0xD0000000.
            int[] cmd = image.GetBigImageCommand(5, 2, 1, 7);
            // Black takes the most ink (3), mid grey 1, white none: 11 01 00, then padding.
            Assert.Equal(new[] { (int)CtrlCmdIds.PCMD_BIGIMAGE, 8, 1, 7, 5, 3, 2, 2, unchecked((int)0xD0000000), unchecked((int)0xD0000000) }, cmd);

            Rig.WriteImage("seventeen.bmp", 17, 3);
            Assert.True(image.Load(System.IO.Path.Combine(Rig.ImagesDir, "seventeen.bmp")));
            // 17 pixels at 2 bits per pixel need 34 bits, so 2 words per line; with 3 lines that
            // is 6 words after the 8-word header.
            Assert.Equal(8 + 3 * 2, image.GetBigImageCommand(0, 2).Length);
            Assert.False(image.Load(System.IO.Path.Combine(Rig.ImagesDir, "absent.bmp")));
        }

        [Fact]
        public void NativeCallsOutOfSequenceAreLogged()
        {
            // With Logging on, the calls are logged to PiLog.txt beside the Nordetia assembly.
            string logFile = System.IO.Path.GetDirectoryName(typeof(PrinterInterfaceCLS).Assembly.Location) + "\\PiLog.txt";
            PrinterInterfaceCLS.Logging = true;
            PrinterInterfaceCLS.PiClosePrinter();
            // A status query after PiClosePrinter fails with PI_ERR_STATUS_INVALID and is logged
            // as out of sequence.
            Assert.Equal(eRET.PI_ERR_STATUS_INVALID, PrinterInterfaceCLS.PiGetPrnStatus(out TAppStatus _));
            PrinterInterfaceCLS.PiOpenPrinter();
            PrinterInterfaceCLS.Logging = false;
            Assert.Contains("PiGetPrnStatus called out of sequence", File.ReadAllText(logFile));
        }
    }
}
