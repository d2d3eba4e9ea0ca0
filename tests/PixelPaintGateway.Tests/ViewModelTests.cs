/*
 * The main and about windows' view model, without the windows: its commands reach the Engine and
 * Logger jobs they name.
 */
using System.IO;
using PixelPaintGateway.StateMachine;
using PixelPaintGateway.ViewModel;
using Xunit;

namespace PixelPaintGateway.Tests
{
    /// <summary>
    /// AppViewModel creates its own Engine, and the create delegate hands it to the Rig. The Rig
    /// then waits for WaitForJob and disposes that Engine at the end.
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void ViewModelStartsTheEngineAndShowsItsLogAndVersion()
        {
            AppViewModel model = null;
            // The Rig constructor runs the lambda, so model is already set when the using body
            // starts.
            using (Rig rig = new Rig(create: () => (model = new AppViewModel()).Engine))
            {
                Assert.True(model.IsConfigValid());
                Assert.Contains("Wait for request images", model.LogText);
                Assert.Equal("1.0.1.0", model.PrintEngineVersion);
            }
        }

        [Fact]
        public void LogCommandsSaveClearAndListSubscriptions()
        {
            AppViewModel model = null;
            using (Rig rig = new Rig(create: () => (model = new AppViewModel()).Engine))
            {
                // The backup is removed so that the check at the end sees only this test's second
                // save.
                if (File.Exists(StateMachine.Path.LOG_BAK_FILE_PATH))
                {
                    File.Delete(StateMachine.Path.LOG_BAK_FILE_PATH);
                }
                model.SaveLogCommand.Execute(null);
                Assert.Contains("Wait for request images", File.ReadAllText(StateMachine.Path.LOGFILE_PATH));

                // Clearing empties LogText, and listing the subscriptions then makes it hold only
                // those details.
                model.ClearLogCommand.Execute(null);
                Assert.Equal(string.Empty, model.LogText);
                model.LogSubscriptionDetailsCommand.Execute(null);
                Assert.Contains("nPixelPaintPing", model.LogText);

                // The second save puts the earlier log file's text into the backup and writes the
                // current log, which no longer holds the start-up lines.
                model.SaveLogCommand.Execute(null);
                Assert.Contains("Wait for request images", File.ReadAllText(StateMachine.Path.LOG_BAK_FILE_PATH));
                Assert.DoesNotContain("Wait for request images", File.ReadAllText(StateMachine.Path.LOGFILE_PATH));
            }
        }

        [Fact]
        public void AbortAndExitCommandsDriveTheEngine()
        {
            AppViewModel model = null;
            using (Rig rig = new Rig(create: () => (model = new AppViewModel()).Engine))
            {
                model.AbortCommand.Execute(null);
                // Abort from WaitForJob comes back to WaitForJob.
                rig.WaitForLog("Abort -> WaitForJob");
                // The Exit state ends in the WPF application's shutdown, which cannot load here.
                Record.Exception(() => model.ExitCommand.Execute(null));
                rig.WaitForLog("WaitForJob -> Exit [ TriggerExit ]");
            }
        }
    }
}
