/*
 * Test rig: points the gateway's application-data folder and the controller's $home at a temporary
 * folder before any test runs, keeps a Monitor process alive, boots the stand-in controller with
 * the RAPID symbols that the gateway binds, and creates the Engine as the program does. The tests
 * play the RAPID program through the controller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using ABB.Robotics.RobApi2.Communication;
using PixelPaintGateway.StateMachine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PixelPaintGateway.Tests
{
    sealed class Rig : IDisposable
    {
        public static string Root;
        public static string RobotHome;
        public static string ImagesDir;

        [ModuleInitializer]
        internal static void SetUpFolders()
        {
            Root = Directory.CreateTempSubdirectory("ppg-tests").FullName;
            RobotHome = System.IO.Path.Combine(Root, "robot");
            ImagesDir = System.IO.Path.Combine(Root, "images");
            Directory.CreateDirectory(System.IO.Path.Combine(RobotHome, "images"));
            Directory.CreateDirectory(ImagesDir);
            // .NET names the application-data folder only once it exists.
            string appData = Directory.CreateDirectory(System.IO.Path.Combine(Root, "appdata")).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            Environment.SetEnvironmentVariable("APPDATA", appData);
            Environment.SetEnvironmentVariable("ROBOT_HOME", RobotHome);
        }

        public ControllerHost Host { get; }
        public Engine Engine { get; private set; }

        /// <summary>
        /// Starts from the default config.txt, with the images folder of the rig and the Monitor
        /// left running on exit unless configure says otherwise. create makes the Engine where the
        /// program's own creator is under test; without names symbols the controller's program lacks.
        /// </summary>
        public Rig(Action<Config> configure = null, bool waitForJob = true, Func<Engine> create = null, params string[] without)
        {
            StartMonitor();
            if (File.Exists(StateMachine.Path.CFGFILE_PATH))
            {
                File.Delete(StateMachine.Path.CFGFILE_PATH);
            }
            ConfigDomain domain = new ConfigDomain();
            domain.Config.ImageLocation = ImagesDir;
            domain.Config.ShutDownPrintEngineOnExit = false;
            configure?.Invoke(domain.Config);
            domain.SaveConfig();

            Host = ControllerHost.Start("127.0.0.1");
            foreach (string name in new[] { "nPixelPaintPing", "nInkjetError", "nProgramOption1" }.Except(without))
            {
                Host.DeclarePersistent("T_ROB1", name, "0");
            }
            foreach (string name in new[] { "stProgramModule", "stInkjetErrorArg1", "stInkjetErrorArg2", "stInkjetErrorArg3", "stInkjetErrorArg4", "stInkjetErrorArg5" }.Except(without))
            {
                Host.DeclarePersistent("T_ROB1", name, "\"\"");
            }
            Host.DeclarePersistent("T_ROB1", "bRequestImages", "FALSE");
            foreach (string name in new[] { "giHeadPowerState", "giPixelPaintPong", "giPrinterState", "diImagesLoaded", "diImageLoadFailed" })
            {
                Host.DeclareSignal(name);
            }

            Engine = create?.Invoke() ?? new Engine();
            if (waitForJob)
            {
                // Ready once the WaitForJob action waits for a request, with the controller symbols bound.
                WaitFor(() => Engine.Machine.IsInState(SystemState.WaitForJob) && Engine.InkjetErrorArg5 != null
                    && Log.Contains("Wait for request images"), () => $"not ready in state {Engine.Machine.State}, log:\n{Log}");
            }
        }

        public static void StartMonitor()
        {
            if (Process.GetProcessesByName("Monitor").Length == 0)
            {
                Process.Start(System.IO.Path.Combine(AppContext.BaseDirectory, "Monitor"));
            }
        }

        /// <summary>
        /// Polls the condition; on time-out fails with the text that failure makes then.
        /// </summary>
        public static void WaitFor(Func<bool> condition, Func<string> failure = null, int timeoutMs = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds >= timeoutMs)
                {
                    Assert.Fail(failure?.Invoke() ?? "timed out");
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The log so far; the Engine's threads write it while it is read, so a torn read is retried.
        /// </summary>
        public string Log
        {
            get
            {
                while (true)
                {
                    try
                    {
                        return string.Concat(Engine.Logger.Logs.ToArray().Select(i => i.Message));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the log holds the text count times in all.
        /// </summary>
        public void WaitForLog(string text, int count = 1)
        {
            WaitFor(() => Log.Split(text).Length > count, () => $"'{text}' not logged {count} times in:\n{Log}");
        }

        /// <summary>
        /// Writes the job file $home/images/module.json.
        /// </summary>
        public static void WriteJob(string module, string json)
        {
            File.WriteAllText(System.IO.Path.Combine(RobotHome, "images", module + ".json"), json);
        }

        /// <summary>
        /// Writes a 24-bit bitmap whose pixels run from black to white along each line.
        /// </summary>
        public static void WriteImage(string name, int width, int height)
        {
            int stride = (width * 3 + 3) / 4 * 4;
            using (BinaryWriter file = new BinaryWriter(File.Create(System.IO.Path.Combine(ImagesDir, name))))
            {
                file.Write((ushort)0x4D42);
                file.Write(54 + stride * height);
                file.Write(0);
                file.Write(54);
                file.Write(40);
                file.Write(width);
                file.Write(height);
                file.Write((ushort)1);
                file.Write((ushort)24);
                file.Write(new byte[24]);
                for (int y = 0; y < height; y++)
                {
                    byte[] line = new byte[stride];
                    for (int x = 0; x < width * 3; x++)
                    {
                        line[x] = (byte)(x / 3 * 255 / Math.Max(1, width - 1));
                    }
                    file.Write(line);
                }
            }
        }

        /// <summary>
        /// Acts as the RAPID program asking for the images of a module and option.
        /// </summary>
        public void RequestImages(string module, string option)
        {
            Host.SetPersistent("stProgramModule", "\"" + module + "\"");
            Host.SetPersistent("nProgramOption1", option);
            Host.SetPersistent("bRequestImages", "TRUE");
        }

        public void Dispose()
        {
            if (Engine != null)
            {
                Engine.Dispose();
                Engine = null;
            }
        }
    }
}
