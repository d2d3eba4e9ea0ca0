/*
 * The Engine's jobs, run as the program runs them on the stand-in controller and print engine.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nordetia.Meteor;
using PixelPaintGateway.Meteor;
using PixelPaintGateway.StateMachine;
using Xunit;

namespace PixelPaintGateway.Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Option 0 names none.bmp, which no test writes, and option 1 names two images. Other
        /// tests derive their bad jobs from this text with string Replace, so editing it changes
        /// them too. For example, removing the "wide.bmp", "small.bmp" pair leaves option 1 with an
        /// empty Images list.
        /// </summary>
        const string DoorJob = @"{ ""protocol"": ""pixelpaint"", ""version"": ""1"", ""job"": {
            ""Name"": ""Door"", ""Bpp"": 2, ""Xleft"": 1, ""Ytop"": 0, ""Plane"": 1, ""Width"": 60,
            ""Job_Options"": [ { ""Option"": 0, ""Images"": [ ""none.bmp"" ] },
                               { ""Option"": 1, ""Images"": [ ""wide.bmp"", ""small.bmp"" ] } ] } }";

        /// <summary>
        /// The job goes to the controller's $home/images/Door.json, and the bitmaps go to the rig's
        /// images folder, which the Rig sets as ImageLocation.
        /// </summary>
        static void WriteDoorJob()
        {
            Rig.WriteJob("Door", DoorJob);
            Rig.WriteImage("wide.bmp", 48, 10);
            Rig.WriteImage("small.bmp", 16, 4);
        }

        [Fact]
        public void StartReachesWaitForJobWithConfigCreated()
        {
            using (Rig rig = new Rig())
            {
                Assert.True(File.Exists(StateMachine.Path.CFGFILE_PATH));
                string log = rig.Log;
                // These are matched as substrings, so the third entry only proves that
                // InitConnectToPrintEngine was entered, from whichever state.
                foreach (string state in new[] { "Init -> InitConfiguration", "InitConfiguration -> InitRobApiConnection",
                    "-> InitConnectToPrintEngine", "InitConnectToPrintEngine -> WaitForStartUpReady", "WaitForStartUpReady -> WaitForJob" })
                {
                    Assert.Contains(state, log);
                }
                // This reads the print engine directly, not through the Engine; with no job it
                // must be IDLE after start-up.
                Assert.Equal(eRET.PI_OK, PrinterInterfaceCLS.PiGetPrnStatus(out TAppStatus status));
                Assert.Equal(ePRINTERSTATE.IDLE, status.PrinterState);
            }
            // A controller program without the ping and error code persistents still has its requests served.
            using (Rig rig = new Rig(without: new[] { "nPixelPaintPing", "nInkjetError" }))
            {
                // Missing has no job file, and nInkjetError is not declared, so the test only
                // checks that the request was picked up and reached GetImages.
                rig.RequestImages("Missing", "1");
                rig.WaitForLog("WaitForJob -> GetImages");
            }
        }

        [Fact]
        public void PrintJobSendsTheOptionsImagesAndFollowsThePrinterBackToWaitForJob()
        {
            WriteDoorJob();
            using (Rig rig = new Rig())
            {
                // Sampling starts before the request, so the values recorded during the job
                // include the short on phase.
                List<string> headPower = Watch(rig, "giHeadPowerState", out CancellationTokenSource stop);
                // RequestImages writes module and option first and bRequestImages TRUE last, so
                // the gateway sees a complete request.
                rig.RequestImages("Door", "1");

                Rig.WaitFor(() => rig.Host.GetSignal("diImagesLoaded") == "1");
                rig.WaitForLog("WaitForJobComplete -> WaitForJob");
                stop.Cancel();

                string log = rig.Log;
                // Each image sent is logged as "name: ". none.bmp belongs to option 0 and must not
                // appear, so only the requested option's images are sent.
                Assert.Contains("wide.bmp: ", log);
                Assert.Contains("small.bmp: ", log);
                Assert.DoesNotContain("none.bmp", log);
                Assert.Contains("WaitForPccReady -> WaitForPccPrinting", log);
                Assert.Contains("WaitForPccPrinting -> WaitForJobComplete", log);
                // The gateway resets bRequestImages after serving the request, and an error code
                // of 0 means no error was reported.
                Assert.Equal("FALSE", rig.Host.GetPersistent("bRequestImages"));
                Assert.Equal("0", rig.Host.GetPersistent("nInkjetError"));
                // Head power went on for the job and off at its end.
                Assert.Contains("1", headPower);
                // This waits instead of asserting, so power-off may land a little after the Engine
                // is back in WaitForJob.
                Rig.WaitFor(() => rig.Host.GetSignal("giHeadPowerState") == "0");
            }
        }

        [Fact]
        public void HeadPowerStaysOffWhenNotEnabledForJobs()
        {
            WriteDoorJob();
            // The configure action runs on Config before the Rig saves it, so the Engine reads
            // EnableHeadPowerOnStartJob = false at start.
            using (Rig rig = new Rig(c => c.EnableHeadPowerOnStartJob = false))
            {
                List<string> headPower = Watch(rig, "giHeadPowerState", out CancellationTokenSource stop);
                rig.RequestImages("Door", "1");
                rig.WaitForLog("WaitForJobComplete -> WaitForJob");
                stop.Cancel();
                Assert.DoesNotContain("1", headPower);
            }
        }

        [Fact]
        public void JobErrorsAreReportedToTheControllerAndAcknowledged()
        {
            // Missing has no file and Garbled is not JSON, which both give code 35. Broken names a
            // file that is not a bitmap, which gives 42. Empty leaves option 1 without images,
            // which gives 36. Option 0 of Broken names the unwritten none.bmp, which gives 42 as
            // well.
            Rig.WriteImage("wide.bmp", 48, 10);
            File.WriteAllText(System.IO.Path.Combine(Rig.ImagesDir, "broken.bmp"), "not an image");
            Rig.WriteJob("Broken", DoorJob.Replace("wide.bmp", "broken.bmp"));
            Rig.WriteJob("Empty", DoorJob.Replace(@"""wide.bmp"", ""small.bmp""", ""));
            Rig.WriteJob("Garbled", "{ protocol: ");
            using (Rig rig = new Rig())
            {
                // The RAPID program runs until it has read the error, then stops to acknowledge it.
                rig.Host.ExecutionState = ABB.Robotics.RobApi2.Paint.Rapid.ExecutionState.Running;
                rig.RequestImages("Missing", "1");
                Rig.WaitFor(() => rig.Engine.Machine.IsInState(SystemState.WaitAckError) && rig.Host.GetSignal("diImageLoadFailed") == "1");
                // For a missing job file, the first argument holds the quoted path of the .json
                // file that was looked for.
                Assert.Equal("35", rig.Host.GetPersistent("nInkjetError"));
                Assert.EndsWith("Missing.json\"", rig.Host.GetPersistent("stInkjetErrorArg1"));
                rig.Host.ExecutionState = ABB.Robotics.RobApi2.Paint.Rapid.ExecutionState.Stopped;
                rig.WaitForLog("WaitAckError -> WaitForJob");

                // ExecutionState stays Stopped from here on, so each later error passes through
                // WaitAckError without waiting. acknowledged counts those transitions, so each
                // WaitForLog waits for the next one.
                int acknowledged = 1;
                foreach (var (module, option, code, arg1) in new[] {
                    ("Garbled", "1", "35", "Garbled.json"),
                    ("Broken", "1", "42", "broken.bmp"),
                    ("Empty", "1", "36", ""),
                    ("Broken", "0", "42", "none.bmp") })
                {
                    // Resetting makes each case write its own code. The second Broken case must
                    // write 42 again, so it cannot pass on the value left by the first.
                    rig.Host.SetPersistent("nInkjetError", "0");
                    rig.RequestImages(module, option);
                    rig.WaitForLog("WaitAckError -> WaitForJob", ++acknowledged);
                    Assert.Equal(code, rig.Host.GetPersistent("nInkjetError"));
                    // The argument is stored as a quoted RAPID string, as the Rig declares the
                    // string persistents.
                    Assert.Equal("\"" + arg1 + "\"", rig.Host.GetPersistent("stInkjetErrorArg1"));
                }
            }
        }

        [Fact]
        public void EnvelopeOfAnotherProtocolIsRejectedWithoutAJob()
        {
            Rig.WriteJob("Other", DoorJob.Replace("pixelpaint", "other"));
            Rig.WriteJob("Version2", DoorJob.Replace(@"""version"": ""1""", @"""version"": ""2"""));
            using (Rig rig = new Rig())
            {
                rig.RequestImages("Other", "1");
                rig.WaitForLog("WaitAckError -> WaitForJob");
                rig.RequestImages("Version2", "1");
                rig.WaitForLog("WaitAckError -> WaitForJob", 2);
                // An envelope with a foreign protocol or version 2 never reaches PutImages and
                // writes no error code, yet it still passes through WaitAckError.
                Assert.DoesNotContain("-> PutImages", rig.Log);
                Assert.Equal("0", rig.Host.GetPersistent("nInkjetError"));
            }
        }

        [Fact]
        public void PingIsAnsweredOnPong()
        {
            using (Rig rig = new Rig())
            {
                // The pong signal echoes the ping value.
                rig.Host.SetPersistent("nPixelPaintPing", "17");
                Rig.WaitFor(() => rig.Host.GetSignal("giPixelPaintPong") == "17");
                // Going through 0 and on to 18 checks that each new ping value is echoed, not only
                // the first one.
                rig.Host.SetPersistent("nPixelPaintPing", "0");
                rig.Host.SetPersistent("nPixelPaintPing", "18");
                Rig.WaitFor(() => rig.Host.GetSignal("giPixelPaintPong") == "18");
            }
        }

        [Fact]
        public void PrinterStateIsMirroredToTheController()
        {
            using (Rig rig = new Rig())
            {
                // giPrinterState carries the numeric value of ePRINTERSTATE.
                Rig.WaitFor(() => rig.Host.GetSignal("giPrinterState") == ((int)ePRINTERSTATE.IDLE).ToString());
                // The job is started on the print engine directly, and the Engine only observes
                // the change and mirrors it.
                Assert.Equal(eRET.PI_OK, PrinterCommands.STARTJOB(1));
                Rig.WaitFor(() => rig.Host.GetSignal("giPrinterState") == ((int)ePRINTERSTATE.READY).ToString());
            }
        }

        [Fact]
        public void AbortStopsThePrintEngineJobAndReturnsToWaitForJob()
        {
            using (Rig rig = new Rig())
            {
                Assert.Equal(eRET.PI_OK, PrinterCommands.STARTJOB(1));
                rig.Engine.Abort();
                rig.WaitForLog("WaitForJob -> Abort [ TriggerAbort ]");
                rig.WaitForLog("Abort -> WaitForJob");
                // The printer is back at IDLE, so Abort stopped the job that was started directly
                // on the print engine.
                PrinterInterfaceCLS.PiGetPrnStatus(out TAppStatus status);
                Assert.Equal(ePRINTERSTATE.IDLE, status.PrinterState);

                // Aborted as the job starts to wait for READY, which the engine then never reports.
                WriteDoorJob();
                // A second "Wait for request images" shows that the WaitForJob action is running
                // again after the abort.
                rig.WaitForLog("Wait for request images", 2);
                // The handler stays registered and fires when the machine enters WaitForPccReady,
                // just before READY would be awaited.
                rig.Engine.Machine.OnTransitioned(t =>
                {
                    if (t.Destination == SystemState.WaitForPccReady)
                    {
                        rig.Engine.Abort();
                    }
                });
                rig.RequestImages("Door", "1");
                rig.WaitForLog("WaitForPccReady -> Abort [ TriggerAbort ]");
                // The count is 2 because the first abort above already logged this transition
                // once.
                rig.WaitForLog("Abort -> WaitForJob", 2);
            }
        }

        [Fact]
        public void LostControllerIsReconnectedAndServedAgain()
        {
            using (Rig rig = new Rig())
            {
                // Drop cuts the controller connection, and Restore brings it back at the same
                // address.
                rig.Host.Drop();
                // The Engine reconnects through RobApiLost, or through Error when its WaitForJob
                // action sees the cancelled token first.
                rig.WaitForLog("-><- Lost");
                rig.Host.Restore();
                // The count is 2 because start-up logged this transition once before the drop.
                rig.WaitForLog("WaitForStartUpReady -> WaitForJob", 2);
                // A ping answered after reconnecting shows that the subscriptions were made again.
                rig.Host.SetPersistent("nPixelPaintPing", "5");
                Rig.WaitFor(() => rig.Host.GetSignal("giPixelPaintPong") == "5");
            }
        }

        [Fact]
        public void MonitorGoneIsRestartedWithKeepalive()
        {
            using (Rig rig = new Rig())
            {
                rig.Engine.ExternalProcess.Kill();
                rig.WaitForLog("Restart external process...");
                // Monitor itself is started on the WPF dispatcher, which is not here.
                rig.WaitForLog("WaitForJob -> WaitForStartUpReady [ TriggerWaitForStartUpReady ]");
            }
            // With no Monitor and no start at start-up, the Engine goes to Error until one is there.
            using (Rig rig = new Rig(c => c.StartPrintEngineOnStartUp = false, false, () =>
            {
                // This runs inside the Rig constructor after its StartMonitor call, so every
                // Monitor process is gone when the Engine is made. waitForJob is false, so the
                // constructor does not wait for a state the Engine cannot reach.
                foreach (System.Diagnostics.Process monitor in System.Diagnostics.Process.GetProcessesByName("Monitor"))
                {
                    monitor.Kill();
                    monitor.WaitForExit();
                }
                return new Engine();
            }))
            {
                rig.WaitForLog("InitConnectToPrintEngine -> Error");
                // No Monitor is running now, so StartMonitor starts one, and the Engine leaves
                // Error for WaitForJob.
                Rig.StartMonitor();
                Rig.WaitFor(() => rig.Engine.Machine.IsInState(SystemState.WaitForJob));
            }
        }

        [Fact]
        public void ExitStopsThePrintEngineAndMonitorAsConfigured()
        {
            WriteDoorJob();
            // ShutDownPrintEngineOnExit = true overrides the Rig's default of false.
            using (Rig rig = new Rig(c => c.ShutDownPrintEngineOnExit = true))
            {
                // A print job switches head power on and off before the exit.
                rig.RequestImages("Door", "1");
                rig.WaitForLog("WaitForJobComplete -> WaitForJob");
                rig.WaitForLog("Wait for request images", 2);
                // The process is taken before the exit, so its end can be awaited after the Engine
                // is gone.
                var monitor = System.Diagnostics.Process.GetProcessById(rig.Engine.ExternalProcess.Id);
                // The Exit state ends in the WPF application's shutdown, which cannot load here.
                Record.Exception(() => rig.Engine.ExitApplication());
                rig.WaitForLog("WaitForJob -> Exit [ TriggerExit ]");
                // Rig.Dispose sets Engine to null, so the second Dispose at the end of the using
                // does nothing.
                rig.Dispose();

                Assert.True(monitor.WaitForExit(5000));
                // The status stays not OK even after the printer is opened again, which shows the
                // print engine was stopped; it is closed again afterwards.
                PrinterInterfaceCLS.PiOpenPrinter();
                Assert.NotEqual(eRET.PI_OK, PrinterInterfaceCLS.PiGetPrnStatus(out TAppStatus _));
                PrinterInterfaceCLS.PiClosePrinter();
            }
        }

        [Fact]
        public void ChangedLogonReconnectsToTheNewController()
        {
            using (Rig rig = new Rig(c => c.Controller = "127.0.0.2", waitForJob: false))
            {
                rig.WaitForLog("Wait for robot connection...");
                // Setting ConfigChanged before SaveConfig is what makes the Engine log on again
                // with the new controller.
                rig.Engine.Configuration.Config.Controller = "127.0.0.1";
                rig.Engine.Configuration.ConfigChanged = true;
                rig.Engine.Configuration.SaveConfig();
                rig.WaitForLog("Logon information changed");
                Rig.WaitFor(() => rig.Engine.Machine.IsInState(SystemState.WaitForJob));
                Assert.Contains("\"Controller\": \"127.0.0.1\"", File.ReadAllText(StateMachine.Path.CFGFILE_PATH));
            }
        }

        [Fact]
        public void SubscriptionsAndStateGraphAreLogged()
        {
            using (Rig rig = new Rig())
            {
                rig.Engine.LogSubscriptionDetails();
                // Only the log after the start-up wait is searched, so the start-up lines cannot
                // satisfy the check.
                Assert.Contains("nPixelPaintPing", rig.Log.Substring(rig.Log.IndexOf("Wait for request images")));
                string dot = rig.Engine.ToDotGraph();
                Assert.StartsWith("digraph", dot);
                Assert.Contains("WaitForPccPrinting", dot);
            }
        }

        /// <summary>
        /// This returns a live list that a background task fills every 20 ms until stop is
        /// cancelled. The task is not awaited, so one more sample may arrive after Cancel.
        /// </summary>
        static List<string> Watch(Rig rig, string signal, out CancellationTokenSource stop)
        {
            List<string> values = new List<string>();
            CancellationTokenSource cts = new CancellationTokenSource();
            Task.Run(() =>
            {
                while (!cts.IsCancellationRequested)
                {
                    lock (values)
                    {
                        values.Add(rig.Host.GetSignal(signal));
                    }
                    Thread.Sleep(20);
                }
            });
            stop = cts;
            return values;
        }
    }
}
