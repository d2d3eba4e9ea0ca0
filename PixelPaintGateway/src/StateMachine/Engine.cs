/*
 * Runs the gateway as a Stateless state machine whose entry actions load configuration, connect to
 * the robot controller, find or start the Monitor print-engine process and wait for it to report
 * IDLE or READY. WaitForJob then waits for the controller's image request, GetImages reads the job
 * JSON through the controller file service and starts a print job, and PutImages sends each image
 * as FDOC, IMAGE and ENDDOC. The machine then waits for READY, PRINTING and a drained head before
 * going back to WaitForJob. Each entry action ends by firing its next trigger. Waits share
 * ManualResetEvents set by controller and print-engine handlers, and one CancellationTokenSource.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using ABB.Robotics.RobApi2.Paint;
using ABB.Robotics.RobApi2.Paint.Rapid;
using ABB.Robotics.RobApi2.Paint.Rapid.Symbol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PixelPaintGateway.Meteor;
using Stateless;
using Nordetia.Meteor;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.ConstrainedExecution;
using ABB.Robotics.RobApi2.Paint.IoSystem;
using ABB.Robotics.RobApi2.Paint.FileServices;
using ABB.Robotics.RobApi2.Paint.Sessions;
using System.Diagnostics;
using System.IO.Packaging;
using System.Printing;
using static PixelPaintGateway.Meteor.PrinterCommands;
using Nordetia.Meteor.Extensions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace PixelPaintGateway.StateMachine
{
    /// <summary>
    /// This class handles the state machine for the whole application.
    /// </summary>
    class Engine : IDisposable
    {
        /// <summary>
        /// Statemachine object.
        /// </summary>
        private StateMachine<SystemState, TriggerEvent> _machine;

        /// <summary>
        /// Connection object to the PCC-e.
        /// </summary>
        private RobApi2Connection _robApi2Connection;

        /// <summary>
        /// Persistent entity declaration of the ABB controller program.
        /// </summary>
        private Persistent _programOption1;
        /// <summary>
        /// These persistents and signals are bound by symbol name in GetVariablesAsync once the
        /// controller reports Connected. A persistent whose symbol cannot be found stays null,
        /// because GetPersistentAsync returns null in that case.
        /// </summary>
        private Persistent _programModule;
        private Persistent _requestImages;
        private Persistent _ping;
        private Persistent _inkjetError;
        private Persistent _inkjetErrorArg1;
        private Persistent _inkjetErrorArg2;
        private Persistent _inkjetErrorArg3;
        private Persistent _inkjetErrorArg4;
        private Persistent _inkjetErrorArg5;
        /// <summary>
        /// Signals written by the gateway: diImagesLoaded is set to "1" after the job is closed.
        /// The head power and printer state group signals receive the last polled print-engine
        /// state when the controller disconnects. The pong group signal echoes each nonzero ping
        /// value.
        /// </summary>
        private IoSignal _imagesLoaded;
        private IoSignal _imagesLoadedFailed;
        private IoSignal _headPower;
        private IoSignal _printerState;
        private IoSignal _pong;

        /// <summary>
        /// Handle to the Monitor print-engine process. The ExternalProcess property keeps the
        /// Exited handler attached to whatever handle is stored here, so the process ending can
        /// trigger a restart.
        /// </summary>
        private Process _externalProcess;

        private object _lockObject = new object();
        /// <summary>
        /// Guards creation, replacement and disposal of the external process handle together with
        /// its Exited subscription.
        /// </summary>
        private object _lockExternalProcessObject = new object();

        /// <summary>
        /// References to all persistent we have created handlers for.
        /// </summary>
        private List<Persistent> lstPersistents = new List<Persistent>();

        /// <summary>
        /// References to all IoSignal we have created handlers for.
        /// </summary>
        private List<IoSignal> lstIoSignals = new List<IoSignal>();

        /// <summary>
        /// Set in the InitConfiguration state. It is read by most later states for controller
        /// logon, the image location and the head-power, keepalive and shutdown switches, so no
        /// state after InitConfiguration can run without it.
        /// </summary>
        private ConfigDomain _configuration;

        private Logger _logger;

        /// <summary>
        /// The current job including images.
        /// </summary>
        private Job _job;

        /// <summary>
        /// Error message from printer.
        /// </summary>
        string _printerErrorMessage = "";

        /// <summary>
        /// Manual reset events.
        /// </summary>
        private ManualResetEvent _waitEventInitializing = new ManualResetEvent(false);
        /// <summary>
        /// Set by the bRequestImages handler when a request arrives and no job is in progress.
        /// ExecuteAbort and the process-exit handler also set it to wake the WaitForJob loop. It is
        /// reset on every entry to WaitForJob, and set again there while bRequestImages reads TRUE.
        /// </summary>
        private ManualResetEvent _waitEventRequestImages = new ManualResetEvent(false);
        /// <summary>
        /// Set by OnExecutionStateChanged when RAPID execution reports Stopped. ExecuteWaitAckError
        /// blocks on it while the controller program is still running.
        /// </summary>
        private ManualResetEvent _waitEventStopped = new ManualResetEvent(false);
        /// <summary>
        /// Set whenever nInkjetError reads "0", either at symbol binding or through its change
        /// handler. SetErrorCode waits up to one second on it and resets it before writing the next
        /// code.
        /// </summary>
        private ManualResetEvent _waitErrorCodeReset = new ManualResetEvent(false);
        /// <summary>
        /// This event and the next are reset when PutImages starts. The state handlers in
        /// ExecuteWaitForPccReady and ExecuteWaitForPccPrinting set them when the engine reports
        /// READY and PRINTING.
        /// </summary>
        private ManualResetEvent _waitEventReady = new ManualResetEvent(false);
        private ManualResetEvent _waitEventPrinting = new ManualResetEvent(false);

        /// <summary>
        /// Cancelation token source, for async tasks.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Error code to store in the persistent variable nInkjetError.
        /// </summary>
        private const int ERR_JOB_FILE_NOT_FOUND = 35;
        /// <summary>
        /// SetErrorCode maps each of these numbers to a logged title, description and action. A
        /// number with no mapping is logged as unhandled but is still written to the controller.
        /// </summary>
        private const int ERR_IMAGE_FILE_NOT_FOUND = 36;
        private const int ERR_INKJET_PROTOCOL_ERROR = 37;
        private const int ERR_FAILED_TO_CREATE_CONFIGURATION = 38;

        /// <summary>
        /// For codes in this group the second error argument carries the engine's return value.
        /// SetBpp, STARTFDOC and IMAGE failures pass it as an integer, while ENDDOC and command
        /// failures pass the enum name.
        /// </summary>
        private const int ERR_FAILED_TO_START_PRINTENGINE = 39;
        private const int ERR_FAILED_TO_SET_BPP = 40;
        private const int ERR_FAILED_TO_START_FDOC = 41;
        private const int ERR_FAILED_TO_LOAD_BITMAP = 42;
        private const int ERR_FAILED_TO_SET_IMAGE = 43;
        private const int ERR_FAILED_TO_ENDDOC = 44;
        private const int ERR_COMMAND_FAILED = 45;

        private const int ERR_NON_RECOVERABLE_ERROR = 46;

        private const int WARN_ABORTING_EXISTING_JOB = 60;
        /// <summary>
        /// Created on first read of the MeteorHelper property. The constructor reads that property
        /// before the machine starts.
        /// </summary>
        MeteorHelper _meteorHelper = null;

        #region DOCUMENT AND JOB IDS

        // Count +1 for every new document.
        private int _docId = 1000;
        /// <summary>
        /// STARTJOB receives this value and then increments it, so the first job is sent with 21845
        /// and the next with 21846. _docId works the same way per image, starting at 1000.
        /// </summary>
        private int _jobId = 21845;

        #endregion

        /// <summary>
        /// Returns at once. State configuration and activation run on a thread-pool task, so the
        /// first states run after construction has finished. A fault of that task is written to the
        /// log.
        /// </summary>
        public Engine()
        {
            try
            {
                Task.Run(async () =>
                {
                    // Reading the property creates the MeteorHelper before any state action needs
                    // it.
                    MeteorHelper.PccStateUpdated += MeteorHelper_PccStateUpdated;
                    // Configuration has to finish before ActivateAsync, because the Init state's
                    // activation action, which starts the whole chain, is registered inside
                    // ConfigureStateMachine.
                    await ConfigureStateMachine();
                    await Machine.ActivateAsync();

                }, _cts.Token).ContinueWith(t => Logger.WriteLine(t.Exception.ToString(), true), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch { }
        } 

        private string _mirroredPrinterState = null;
        private string _mirroredHeadPower = null;

        /// <summary>
        /// Mirrors each polled printer state and head power state to giPrinterState and
        /// giHeadPowerState as the integer values of their enums, writing only changes.
        /// </summary>
        private async void MeteorHelper_PccStateUpdated(object sender, PccStateEventArgs e)
        {
            try
            {
                string printerState = ((int)e.PccState).ToString();
                string headPower = ((int)e.Status.LastAppStatus.GetValueOrDefault().HeadPowerState).ToString();
                if (PrinterState != null && printerState != _mirroredPrinterState && await PrinterState.SetValue(printerState))
                {
                    _mirroredPrinterState = printerState;
                }
                if (HeadPower != null && headPower != _mirroredHeadPower && await HeadPower.SetValue(headPower))
                {
                    _mirroredHeadPower = headPower;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message, true);
            }
        }

        /// <summary>
        /// Registered as the Init state's activation action. Firing TriggerInitConfiguration here
        /// moves the machine into InitConfiguration and runs ExecuteInitConfiguration.
        /// </summary>
        private async Task OnMachineActivated()
        {
            await Machine.FireAsync(TriggerEvent.TriggerInitConfiguration);
        }

        /// <summary>
        /// Every state has an OnEntryAsync action that does its work and then fires the next
        /// trigger, so the application advances only through these actions. A trigger that the
        /// current state does not permit reaches the OnUnhandledTrigger handler at the end, which
        /// only logs it. The machine then stays where it is.
        /// </summary>
        private async Task ConfigureStateMachine()
        {
            //
            // Add a delay to make it possible for the window to subscribe the events from 
            // this state machine. Otherwise some states may be missed.
            //
            await Task.Delay(10);


            //
            // Application initialization states.
            //
            Machine.Configure(SystemState.Init)
                .OnActivateAsync(OnMachineActivated)
                .Permit(TriggerEvent.TriggerInitConfiguration, SystemState.InitConfiguration);

            // A configuration failure leads to Error. That state fires TriggerInitConfiguration
            // straight away, so a failing configuration is retried repeatedly.
            Machine.Configure(SystemState.InitConfiguration)
                .Permit(TriggerEvent.TriggerInitRobApiConnection, SystemState.InitRobApiConnection)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .OnEntryAsync(ExecuteInitConfiguration);

            // PermitReentry lets a logon change re-run ExecuteInitRobApiConnection from the
            // beginning without leaving the state.
            Machine.Configure(SystemState.InitRobApiConnection)
                .PermitReentry(TriggerEvent.TriggerInitRobApiConnection)
                .Permit(TriggerEvent.TriggerInitConnectToPrintEngine, SystemState.InitConnectToPrintEngine)
                .Permit(TriggerEvent.TriggerExit, SystemState.Exit)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .OnEntryAsync(ExecuteInitRobApiConnection);

            // PermitReentry allows TriggerInitConnectToPrintEngine to be fired again in this
            // state. That happens when the controller's Connected event arrives while the
            // print-engine check is already running.
            Machine.Configure(SystemState.InitConnectToPrintEngine)
                .PermitReentry(TriggerEvent.TriggerInitConnectToPrintEngine)
                .Permit(TriggerEvent.TriggerWaitForStartUpReady, SystemState.WaitForStartUpReady)
                .Permit(TriggerEvent.TriggerWaitForJob, SystemState.WaitForJob)
                .Permit(TriggerEvent.TriggerExit, SystemState.Exit)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .OnEntryAsync(ExecuteInitConnectToPrintEngine);

            // This state is also entered from WaitForJob when the print engine reports
            // DISCONNECTED, and from the process-exit handler when Monitor is restarted.
            Machine.Configure(SystemState.WaitForStartUpReady)
                .Permit(TriggerEvent.TriggerInitConnectToPrintEngine, SystemState.InitConnectToPrintEngine)
                .Permit(TriggerEvent.TriggerWaitForJob, SystemState.WaitForJob)
                .Permit(TriggerEvent.TriggerExit, SystemState.Exit)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .OnEntryAsync(ExecuteWaitForStartUpReady);

            // ExecuteInitRapidSubscription: is called by _robApi2Connection_ConnectionChanged
            // which handles connect/disconnect robot


            //
            // Wait for request/get/put images states.
            //
            Machine.Configure(SystemState.WaitForJob)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerGetImages, SystemState.GetImages)
                .Permit(TriggerEvent.TriggerWaitForStartUpReady, SystemState.WaitForStartUpReady)
                .Permit(TriggerEvent.TriggerExit, SystemState.Exit)
                .Permit(TriggerEvent.TriggerAbort, SystemState.Abort)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitAckError, SystemState.WaitAckError)
                .OnEntryAsync(ExecuteWaitForJob);

            // Get JSON file.
            Machine.Configure(SystemState.GetImages)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerPutImages, SystemState.PutImages)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitAckError, SystemState.WaitAckError)
                .OnEntryAsync(ExecuteGetImages);

            // Call FDOC->IMAGE->ENDOC for every image.
            Machine.Configure(SystemState.PutImages)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerAckImagesLoaded, SystemState.AckImagesLoaded)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitAckError, SystemState.WaitAckError)
                .OnEntryAsync(ExecutePutImages);

            // Start printing.
            Machine.Configure(SystemState.AckImagesLoaded)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerWaitForReady, SystemState.WaitForPccReady)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitAckError, SystemState.WaitAckError)
                .OnEntryAsync(ExecuteAckImagesLoaded);

            // From this state onward, TriggerAbort is permitted. GetImages, PutImages and
            // AckImagesLoaded do not permit it, so firing it there is only logged.
            Machine.Configure(SystemState.WaitForPccReady)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerWaitForPccPrinting, SystemState.WaitForPccPrinting)
                .Permit(TriggerEvent.TriggerAbort, SystemState.Abort)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitAckError, SystemState.WaitAckError)
                .OnEntryAsync(ExecuteWaitForPccReady);

            // TriggerWaitForJob is taken when the shared token is cancelled while waiting for
            // PRINTING. TriggerWaitForJobComplete is taken when PRINTING arrives.
            Machine.Configure(SystemState.WaitForPccPrinting)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerWaitForJobComplete, SystemState.WaitForJobComplete)
                .Permit(TriggerEvent.TriggerWaitForJob, SystemState.WaitForJob)
                .Permit(TriggerEvent.TriggerAbort, SystemState.Abort)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitAckError, SystemState.WaitAckError)
                .OnEntryAsync(ExecuteWaitForPccPrinting);

            // Fired with TriggerWaitForJob once the head buffer count reaches zero, which
            // completes the job cycle.
            Machine.Configure(SystemState.WaitForJobComplete)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerWaitForJob, SystemState.WaitForJob)
                .Permit(TriggerEvent.TriggerAbort, SystemState.Abort)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitAckError, SystemState.WaitAckError)
                .OnEntryAsync(ExecuteWaitForJobComplete);

            //
            // Error handling states.
            //
            Machine.Configure(SystemState.Error)
                .Permit(TriggerEvent.TriggerInitConfiguration, SystemState.InitConfiguration)
                .OnEntryAsync(ExecuteError);

            // ExecuteAbort wakes any waiter on the request event and returns to WaitForJob.
            Machine.Configure(SystemState.Abort)
                .Permit(TriggerEvent.TriggerWaitForJob, SystemState.WaitForJob)
                .OnEntryAsync(ExecuteAbort);

            // Acknowledging an error returns to WaitForJob without reconnecting or reloading
            // configuration. Only the Error state restarts from InitConfiguration.
            Machine.Configure(SystemState.WaitAckError)
                .Permit(TriggerEvent.TriggerAckError, SystemState.WaitForJob)
                .OnEntryAsync(ExecuteWaitAckError);

            // Both TriggerWaitForJob and TriggerAckRobApiLost lead to WaitForJob.
            // ExecuteRobApiLost fires the first one from its finally block.
            Machine.Configure(SystemState.RobApiLost)
                .Permit(TriggerEvent.TriggerError, SystemState.Error)
                .Permit(TriggerEvent.TriggerWaitForJob, SystemState.WaitForJob)
                .Permit(TriggerEvent.TriggerAckRobApiLost, SystemState.WaitForJob)
                .OnEntryAsync(ExecuteRobApiLost);

            //
            // Application exit state.
            //
            Machine.Configure(SystemState.Exit)
                .OnEntryAsync(ExecuteExit);

            //
            // General event handling.
            //
            Machine.OnTransitioned((t)
                => Logger.WriteLine($"-> {t.Source} -> {t.Destination} [ {t.Trigger} ]", true));
            // Illegal triggers are logged with the state and trigger rather than thrown, so
            // callers firing from other threads never see an exception for them.
            Machine.OnUnhandledTrigger((s, t) => Logger.WriteLine($"INTERNAL ERROR: Illegal trigger. state:{s} trigger:{t}", true));
        }

        /// <summary>
        /// Execute RobApi2 Disconnect and Connect
        /// </summary>
        private async Task ExecuteRobApiLost()
        {
            // Disposes the old connection, pauses one second and builds a new connection. When the
            // new one reports Connected, its ConnectionChanged handler binds the controller
            // symbols again.
            try
            {
                await RobApi2Disconnect();

                await Task.Delay(1000);

                // RobApi2Connect returns early if the connection still reports connected.
                // Otherwise it replaces the disposed instance.
                await RobApi2Connect();
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.ToString(), true);
            }
            finally
            {
                // Runs even when reconnecting throws, so the machine always leaves RobApiLost for
                // WaitForJob.
                await Machine.FireAsync(TriggerEvent.TriggerWaitForJob);
            }
        }

        /// <summary>
        /// Writes each subscription detail line of the current robot connection to the log, or a
        /// notice when no connection exists. Exceptions from the query are logged instead of
        /// thrown.
        /// </summary>
        internal void LogSubscriptionDetails()
        {
            try
            {
                if (RobApi2Connection != null)
                {
                    IList<string> details = RobApi2Connection.GetSubscriptionDetails();
                    if (details != null)
                    {
                        foreach (string s in details)
                        {
                            Logger.WriteLine(s, true);
                        }
                    }
                }
                else
                {
                    Logger.WriteLine("There is no robot connection!", true);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.ToString(), true);
            }
        }

        /// <summary>
        /// Fires TriggerExit on a worker task and waits at most one second for it. Only
        /// InitRobApiConnection, InitConnectToPrintEngine, WaitForStartUpReady and WaitForJob
        /// permit TriggerExit, so in any other state the trigger is only logged and the application
        /// keeps running.
        /// </summary>
        internal void ExitApplication()
        {
            // Ends the WaitForJob loop, which holds the machine until it returns.
            _waitEventRequestImages?.Set();
            Task exitTask = Task.Run(async () =>
            {
                await Machine.FireAsync(TriggerEvent.TriggerExit);
            });
            exitTask.Wait(1000);
        }

        /// <summary>
        /// Cancels the shared token so every waiting loop ends, disposes the robot connection and
        /// pauses briefly. The finally block shuts down the WPF application even when disposal
        /// throws.
        /// </summary>
        private async Task ExecuteExit()
        {
            //
            // Cancel all worker tasks and close robot connection.
            //
            try
            {
                _cts.Cancel();

                //
                // Close robot connection
                //
                _robApi2Connection.Dispose();

                //
                // Make sure the cancel call has taken effect.
                //
                await Task.Delay(10);
            }
            finally
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Creates the logger on first use. Every state action and handler logs through this
        /// property.
        /// </summary>
        internal Logger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = new Logger();
                }
                return _logger;
            }
        }

        /// <summary>
        /// Holds the job read by the last GetImages. It is null after a failed read, and PutImages
        /// reads its images and placement values.
        /// </summary>
        public Job Job { get => _job; set => _job = value; }

        #region DOCUMENT AND JOB IDS
        /// <summary>
        /// ExecutePutImages passes the current value to STARTFDOC and then increments it, so
        /// consecutive images get consecutive document ids across jobs.
        /// </summary>
        public int DocId
        {
            get => _docId;
            set => _docId = value;
        }

        public int JobId
        {
            get => _jobId;
            set => _jobId = value;
        }
        #endregion

        /// <summary>
        /// Read by ExecutePutImages as the index into Job_Options when the job defines options.
        /// </summary>
        public Persistent ProgramOption1 => _programOption1;

        /// <summary>
        /// Holds the job name that GetJsonFile turns into "&lt;name&gt;.json" under the images home
        /// path.
        /// </summary>
        public Persistent ProgramModule => _programModule;

        /// <summary>
        /// The controller sets this to TRUE to request images. ExecuteWaitForJob writes FALSE back
        /// before loading the job.
        /// </summary>
        public Persistent RequestImages => _requestImages;

        public IoSignal ImagesLoaded => _imagesLoaded;

        public IoSignal ImagesLoadedFailed => _imagesLoadedFailed;

        public Persistent InkjetErrorArg1 => _inkjetErrorArg1;

        public Persistent InkjetErrorArg2 => _inkjetErrorArg2;

        public Persistent InkjetErrorArg3 => _inkjetErrorArg3;

        public Persistent InkjetErrorArg4 => _inkjetErrorArg4;

        public Persistent InkjetErrorArg5 => _inkjetErrorArg5;

        /// <summary>
        /// SetErrorCode writes the error number here after all argument persistents, so the
        /// arguments are in place when the code changes.
        /// </summary>
        public Persistent InkjetError => _inkjetError;

        /// <summary>
        /// Written with each change of the polled head power state, and with the last one when the
        /// controller connection reports Disconnected.
        /// </summary>
        public IoSignal HeadPower
        {
            get => _headPower;
            set => _headPower = value;
        }

        /// <summary>
        /// Written with each change of the polled printer state, and with the last one when the
        /// controller connection reports Disconnected.
        /// </summary>
        public IoSignal PrinterState
        {
            get => _printerState;
            set => _printerState = value;
        }

        /// <summary>
        /// Controller-side ping value. Each nonzero change is copied to Pong by the handler set up
        /// in AddHandlersToChangedEvents.
        /// </summary>
        public Persistent Ping
        {
            get => _ping;
            set => _ping = value;
        }

        public IoSignal Pong
        {
            get => _pong;
            set => _pong = value;
        }

        /// <summary>
        /// The getter creates an unstarted Process with its Exited handler on first read. The
        /// setter first unsubscribes and disposes the previous handle, then stores the new one and
        /// subscribes to it, so only one handle reports exits at a time. Assigning null disposes
        /// the current handle, and the next read then creates a fresh, unstarted Process.
        /// </summary>
        public System.Diagnostics.Process ExternalProcess
        { 
            get 
            {
                if (_externalProcess == null)
                {
                    lock (_lockExternalProcessObject)
                    {
                        _externalProcess = new System.Diagnostics.Process();
                        _externalProcess.EnableRaisingEvents = true;
                        _externalProcess.Exited += _externalProcess_Exited;
                    }
                }

                return _externalProcess; 
            }
            set 
            {
                if (_externalProcess != null)
                {
                    lock (_lockExternalProcessObject)
                    {
                        _externalProcess.Exited -= _externalProcess_Exited;
                        _externalProcess.EnableRaisingEvents = false;
                        _externalProcess.Dispose();
                    }
                }
                _externalProcess = value;
                if (_externalProcess != null)
                {
                    lock (_lockExternalProcessObject)
                    {
                        _externalProcess.EnableRaisingEvents = true;
                        _externalProcess.Exited += _externalProcess_Exited;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the watched Monitor process ends and does nothing more than log once the
        /// engine is disposed. With KeepalivePrintEngine on, it wakes the WaitForJob loop, fires
        /// TriggerWaitForStartUpReady and starts a new Monitor. That trigger is permitted only from
        /// InitConnectToPrintEngine and WaitForJob, so in other states it is only logged but the
        /// restart still happens. Exceptions are logged here because an async void handler has no
        /// caller to receive them.
        /// </summary>
        private async void _externalProcess_Exited(object sender, EventArgs e)
        {
            Logger.WriteLine("External process exited.", true);

            if (disposedValue)
                return;
            Process proc = sender as Process;
            if (proc != null)
            {
                try
                {
                    if (Configuration.Config.KeepalivePrintEngine)
                    {
                        if (ExternalProcess != null && ExternalProcess.HasExited == true)
                        {
                            this.Logger.WriteLine("Restart external process...", true);
                            _waitEventRequestImages.Set();
                            await Machine.FireAsync(TriggerEvent.TriggerWaitForStartUpReady);
                            await StartMonitorApp();
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.Logger.WriteLine(ex.ToString(), true);
                }
            }
        }

        /// <summary>
        /// Waits two seconds, then builds a Process for Monitor.exe in the gateway executable's own
        /// folder. It stores the process through ExternalProcess so its exit is watched, and starts
        /// it on the WPF dispatcher at background priority. A failed start is logged and fires
        /// TriggerError from the dispatcher thread. The awaited task completes after the dispatcher
        /// has run the start.
        /// </summary>
        private async Task StartMonitorApp()
        {
            await Task.Delay(2000);
            string installPath = string.Empty;
            try
            {
                installPath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                string fullPath = System.IO.Path.Combine(installPath, "Monitor.exe");
                proc.StartInfo.FileName = fullPath;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                ExternalProcess = proc;
                this.Logger.WriteLine($"{fullPath}", true);

                await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    try
                    {
                        this.Logger.WriteLine("Starting external process...", true);
                        ExternalProcess.Start();
                    }
                    catch (Exception e)
                    {
                        this.Logger.WriteLine(e.ToString(), true);
                        Machine.Fire(TriggerEvent.TriggerError);
                    }
                }));
            }
            catch (Exception ex)
            {
                this.Logger.WriteLine(ex.ToString(), true);
            }
        }

        #region RobAPI2
        /// <summary>
        /// Null until the first RobApi2Connect call. After RobApiLost it may briefly refer to a
        /// disposed instance until the reconnect replaces it.
        /// </summary>
        internal RobApi2Connection RobApi2Connection => _robApi2Connection;
        
        /// <summary>
        /// Keeps an existing connection that reports connected. Otherwise it builds a new
        /// connection from the configured controller, user, unprotected password and port, and
        /// subscribes to ConnectionChanged. Exceptions are logged and leave the field unchanged.
        /// </summary>
        private async Task RobApi2Connect()
        {
            try
            {
                if (_robApi2Connection != null && await _robApi2Connection.IsConnectedAsync())
                {
                    Logger.WriteLine("IsConnectedAsync()", true);
                    return;
                }

                Config cfg = Configuration.Config;
                // Note that the password can be protected or non-protected in this call.
                _robApi2Connection = new RobApi2Connection(cfg.Controller, cfg.User, PixelPaintGatewayDataProtection.Unprotect(cfg.Password), cfg.Port);
                _robApi2Connection.ConnectionChanged += _robApi2Connection_ConnectionChanged;
            }
            catch(Exception ex)
            {
                Logger.WriteLine(ex.ToString(), true);
            }
        }

        /// <summary>
        /// Binds every controller symbol the gateway uses, subscribes handlers and is run again
        /// after each reconnect. Ping and nInkjetError are looked up with errors suppressed and may
        /// stay null. Any other missing persistent writes ERR_INKJET_PROTOCOL_ERROR with its name.
        /// Handlers are added last because AddHandlersToChangedEvents dereferences _requestImages.
        /// </summary>
        private async Task GetVariablesAsync()
        {
            //
            // Get all io signals.
            //
            _headPower = await GetIOSignalAsync("giHeadPowerState");
            _pong = await GetIOSignalAsync("giPixelPaintPong");
            _mirroredPrinterState = _mirroredHeadPower = null;

            //
            // Get all persistents.
            //
            _ping = await GetPersistentAsync("nPixelPaintPing", "per", true);
            _printerState = await GetIOSignalAsync("giPrinterState");
            _inkjetError = await GetPersistentAsync("nInkjetError", "per", true);
            _programOption1 = await GetPersistentAsync("nProgramOption1", "per");
            _programModule = await GetPersistentAsync("stProgramModule", "per");
            _requestImages = await GetPersistentAsync("bRequestImages", "per");
            _imagesLoaded = await GetIOSignalAsync("diImagesLoaded");
            _imagesLoadedFailed = await GetIOSignalAsync("diImageLoadFailed");
            _inkjetErrorArg1 = await GetPersistentAsync("stInkjetErrorArg1", "per");
            _inkjetErrorArg2 = await GetPersistentAsync("stInkjetErrorArg2", "per");
            _inkjetErrorArg3 = await GetPersistentAsync("stInkjetErrorArg3", "per");
            _inkjetErrorArg4 = await GetPersistentAsync("stInkjetErrorArg4", "per");
            _inkjetErrorArg5 = await GetPersistentAsync("stInkjetErrorArg5", "per");

            // An nInkjetError that already reads "0" releases the reset event, so the first
            // SetErrorCode call does not wait its full second.
            string inkjetErr = _inkjetError == null ? null : await _inkjetError.GetValueAsync();
            if (inkjetErr?.ToLower() == "0")
            {
                _waitErrorCodeReset.Set();
            }

            //
            // Add event handling for events we are interested in.
            //
            await AddHandlersToChangedEvents();
        }

        /// <summary>
        /// Subscribes to changes of three controller persistents. Ping values are echoed to the
        /// pong group signal. nInkjetError becoming "0" releases SetErrorCode. bRequestImages
        /// becoming true either wakes WaitForJob or, when doAbort reports a job in progress, aborts
        /// the print engine.
        /// </summary>
        private async Task AddHandlersToChangedEvents()
        {
            Logger.WriteLine("<<<<<<<<<<<<<   AddHandlersToChangedEvents >>>>>>>>>>>>>>>>", true);

            if (_ping != null)
            {
                await _ping.AddHandlerToChangedEvent(async (object sender, ValueChangedEventArgs arg) =>
                {
                    Logger.WriteLine("_ping : {0} ", arg.Value ?? "arg == null");
                    // Empty and "0" values are skipped, so the pong signal keeps the last nonzero
                    // ping. For example, a ping of 17 sets the pong signal to 17.
                    if (arg.Value != null && arg.Value.Length > 0 && arg.Value != "0")
                    {
                        if(_pong != null)
                        {
                            if (!await _pong.SetValue(arg.Value))
                            {
                                this.Logger.WriteLine("Failed to set pong group signal!", true);
                            }
                        }
                    }
                });
            }

            if (_inkjetError != null)
            {
                await _inkjetError.AddHandlerToChangedEvent((object sender, ValueChangedEventArgs arg) =>
                {
                    Logger.WriteLine("_inkjetError : {0} ", arg.Value ?? "arg == null");
                    // The comparison is on the text "0" after lower-casing. Any other code leaves the
                    // event as it was.
                    if (arg.Value != null && arg.Value.ToLower() == "0")
                    {
                        _waitErrorCodeReset.Set();
                    }
                });
            }

            await _requestImages.AddHandlerToChangedEvent((object sender, ValueChangedEventArgs arg) =>
            {
                Logger.WriteLine("_requestImages : {0} ", arg.Value ?? "arg == null");
                if (arg.Value != null && arg.Value.ToLower() == "true")
                {
                    // doAbort decides by the current state. Outside a running job the request only
                    // wakes the WaitForJob loop.
                    if(doAbort() == false)
                    {
                        _waitEventRequestImages.Set();
                    }
                    else
                    {
                        this.Logger.WriteLine("Current state: {0}", Machine.State.ToString());
                        this.Logger.WriteLine("A new request job was triggered when PCC-e had a job running. Aborting...", true);
                        eRET abortError = Meteor.PrinterCommands.Abort();

                        // Only a successful abort cancels the shared token. The cancelled token
                        // ends the waits for PRINTING and job completion, which then go back to
                        // WaitForJob. There the token is replaced and Error is fired.
                        if (abortError == eRET.NO_ERROR)
                        {
                            _cts.Cancel();
                        }
                    }
                }
            });

        }

        /// <summary>
        /// Removes the ConnectionChanged subscription so events from the old connection no longer
        /// drive the machine. It then empties the tracked signal and persistent lists and disposes
        /// the connection. The field keeps the disposed instance until RobApi2Connect replaces it.
        /// </summary>
        private async Task RobApi2Disconnect()
        {
            Logger.WriteLine("<<<<<<<<<<<<<   RobApi2Disconnect >>>>>>>>>>>>>>>>", true);

            _robApi2Connection.ConnectionChanged -= _robApi2Connection_ConnectionChanged;

            // Remove event handlers and ioSignals
            for (int index = lstIoSignals.Count - 1; index >= 0; index--)
            {
                IoSignal ioSignal = lstIoSignals[index];

                EventHandler<IoSignalChangedEventArgs> iohandler = (object sender, IoSignalChangedEventArgs arg) =>
                {
                };

                await ioSignal.RemoveHandlerToChangedEvent(iohandler);

                lstIoSignals[index] = null;
                lstIoSignals.RemoveAt(index);
            }

            lstIoSignals = new List<IoSignal>();

            // Remove event handlers and persistents
            for (int index = lstPersistents.Count - 1; index >= 0; index--)
            {
                Persistent pers = lstPersistents[index];

                EventHandler<ValueChangedEventArgs> handler = (object sender, ValueChangedEventArgs arg) =>
                {
                };

                await pers.RemoveHandlerToChangedEvent(handler);

                lstPersistents[index] = null;
                lstPersistents.RemoveAt(index);
            }

            lstPersistents = new List<Persistent>();

            _robApi2Connection.Dispose();
        }

        /// <summary>
        /// This is a event handler that is called when there are changes in the robot connection.
        /// 
        /// Ack -> responseId:4844 heartbeatCount:2 timeout:30000 connectionState:Initializing
        /// Ack -> responseId:4852 heartbeatCount:19, timeout:12000 connectionState:Connected
        /// Ack -> responseId:4856 heartbeatCount:23 timeout:60000, connectionState:LogOff
        /// Ack -> responseId:0 timeout:12000, controllerState:MotorsOff, operatingMode:Auto, connectionState:Connected
        /// </summary>
        private void _robApi2Connection_ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // The connection states this handler reacts to are Lost, Connected and Disconnected.
            // Other states are only logged.
            Logger.WriteLine("-><- {0}", e.ConnectionState.ToString());

            // Cancelling first ends every polling loop that checks the token. The trigger is fired
            // on a separate task, so this handler returns without waiting for the reconnect.
            if (e.ConnectionState == RobApi2ConnectionState.Lost)
            {
                _cts.Cancel();
                Task.Run(async () =>
                {
                    await Machine.FireAsync(TriggerEvent.TriggerAckRobApiLost);
                });
            }
            else if (e.ConnectionState == RobApi2ConnectionState.Connected)
            {
                // Connected binds the controller symbols and fires
                // TriggerInitConnectToPrintEngine. After a reconnect the machine is in WaitForJob,
                // which does not permit that trigger, so it is only logged while the symbols are
                // still bound again.
                Task.Run(async () =>
                {
                    await ExecuteInitRapidSubscription();
                });
            }
            else if (e.ConnectionState == RobApi2ConnectionState.Disconnected)
            {
                // On Disconnected, the last polled head power and printer state are written to the
                // controller group signals as the integer values of their enums. Nothing is
                // written when no print-engine status has been received yet.
                if (this.MeteorHelper.PrinterStatus.LastAppStatus.HasValue)
                {
                    try
                    {
                        int headPowerState = (int)this.MeteorHelper.PrinterStatus.LastAppStatus.Value.HeadPowerState;
                        int printerState = (int)this.MeteorHelper.PrinterStatus.LastAppStatus.Value.PrinterState;
                        Task.Run(async () =>
                        {
                            await HeadPower.SetValue(headPowerState.ToString());
                            await PrinterState.SetValue(printerState.ToString());
                        });
                    }
                    catch
                    {
                        // We ignore exceptions at this point there is a window being closed..
                    }
                }
            }
        }


        #endregion




        #region EXECUTE ACTIONS
        /// <summary>
        /// Builds the job path from stProgramModule with surrounding quotes trimmed. For example, a
        /// value of "Door" including its quotes gives Door.json under IMAGES_HOME_PATH. A missing
        /// file writes ERR_JOB_FILE_NOT_FOUND with the full path, and unreadable or malformed JSON
        /// writes the same code with the file name. Returns null on every failure and when GetJob
        /// rejects the content.
        /// </summary>
        internal async Task<Job> GetJsonFile()
        {
            string name = await ProgramModule.GetValueAsync();
            string path = System.IO.Path.Combine(Path.IMAGES_HOME_PATH, string.Format("{0}.json", name.Trim('\"')));

            FsFile fileInfo;
            try
            {
                fileInfo = await RobApi2Connection.FileServiceDomain.GetFileAsync(path);
            }
            catch
            {
                await SetErrorCode(ERR_JOB_FILE_NOT_FOUND, path);
                return null;
            }

            if (fileInfo == null)
                return null;

            Logger.WriteLine("JSON File Name: " + fileInfo.Name, true);

            try
            {
                string res = await fileInfo.ContentReadAsStringAsync();
                return GetJob(res);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message, true);
                Logger.WriteLine("Json Job File Could Have Wrong Format", true);
                await SetErrorCode(ERR_JOB_FILE_NOT_FOUND, fileInfo.Name);
                return null;
            }
        }

        /// <summary>
        /// Writes a diagnostic to the controller in a fixed order. It first waits up to one second
        /// for nInkjetError to read "0"; a timeout is only logged. It then writes each supplied
        /// argument and clears any unsupplied one that still holds text, logs text for the code,
        /// and writes the code last. For example, ERR_FAILED_TO_SET_BPP with "2" and "5" sets Arg1
        /// and Arg2, clears Arg3 to Arg5, then writes 40.
        /// </summary>
        private async Task SetErrorCode(int errno, string errorArg1 = null, string errorArg2 = null, string errorArg3 = null, string errorArg4 = null, string errorArg5 = null)
        {
            if (_waitErrorCodeReset.WaitOne(1000) == false)
            {
                Logger.WriteLine("INTERNAL_ERROR, Waiting for controller to reset error code timed out!", true);
            }
            _waitErrorCodeReset.Reset();

            if (_inkjetErrorArg1 != null)
            {
                if (errorArg1 != null)
                {
                    if (!await _inkjetErrorArg1.SetStringValueAsync(errorArg1))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg1", true);
                    }
                }
                else if (_inkjetErrorArg1.Value != null && _inkjetErrorArg1.Value.Length > 0)
                {
                    if (!await _inkjetErrorArg1.SetStringValueAsync(string.Empty))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg1", true);
                    }
                }
            }
            if (_inkjetErrorArg2 != null)
            {
                if (errorArg2 != null)
                {
                    if (!await _inkjetErrorArg2.SetStringValueAsync(errorArg2))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg2", true);
                    }
                }
                else if (_inkjetErrorArg2.Value != null && _inkjetErrorArg2.Value.Length > 0)
                {
                    if (!await _inkjetErrorArg2.SetStringValueAsync(string.Empty))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg2", true);
                    }
                }
            }
            if (_inkjetErrorArg3 != null)
            {
                if (errorArg3 != null)
                {
                    if (!await _inkjetErrorArg3.SetStringValueAsync(errorArg3))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg3", true);
                    }
                }
                else if (_inkjetErrorArg3.Value != null && _inkjetErrorArg3.Value.Length > 0)
                {
                    if (!await _inkjetErrorArg3.SetStringValueAsync(string.Empty))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg3", true);
                    }
                }
            }
            if (_inkjetErrorArg4 != null)
            {
                if (errorArg4 != null)
                {
                    if (!await _inkjetErrorArg4.SetStringValueAsync(errorArg4))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg4", true);
                    }
                }
                else if (_inkjetErrorArg4.Value != null && _inkjetErrorArg4.Value.Length > 0)
                {
                    if (!await _inkjetErrorArg4.SetStringValueAsync(string.Empty))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg4", true);
                    }
                }
            }
            if (_inkjetErrorArg5 != null)
            {
                if (errorArg5 != null)
                {
                    if (!await _inkjetErrorArg5.SetStringValueAsync(errorArg5))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg5", true);
                    }
                }
                else if (_inkjetErrorArg5.Value != null && _inkjetErrorArg5.Value.Length > 0)
                {
                    if (!await _inkjetErrorArg5.SetStringValueAsync(string.Empty))
                    {
                        Logger.WriteLine("INTERNAL APP ERROR: Failed to set: _inkjetErrorArg5", true);
                    }
                }
            }

            // Only the log text depends on the code; the argument handling above is the same for
            // every code.
            switch (errno)
            {
                case ERR_JOB_FILE_NOT_FOUND:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("The job file '{0}' could not be found. Either the job file or folder is missing.", errorArg1));
                        Logger.LogAction("Check the file name, cancel the program and try again.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_IMAGE_FILE_NOT_FOUND:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("The image file '{0}' could not be found. Either the image file or folder is missing.", errorArg1));
                        Logger.LogAction("Check the file name, cancel the program and try again.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_INKJET_PROTOCOL_ERROR:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("The persistent variable '{0}' could not be found. Controller and external image loading application will not communicate properly.", errorArg1));
                        Logger.LogAction("Restore a backup or re-install system.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_FAILED_TO_CREATE_CONFIGURATION:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription("External image loading application failed to create the default configuration file.");
                        Logger.LogAction("Check error logs on device running the external image loading application.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_FAILED_TO_START_PRINTENGINE:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription("The print engine serving the printer head failed to start.");
                        Logger.LogAction("Terminate other print engines and restart the external image loading application.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_FAILED_TO_SET_BPP:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("Setting bits per pixel to '{0}' returned error code '{1}'.", errorArg1, errorArg2));
                        Logger.LogAction("Check that actual image bpp info and bpp parameter is the same.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_FAILED_TO_START_FDOC:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("Setting the FIFO for image id '{0}' returned error code '{1}'.", errorArg1, errorArg2));
                        Logger.LogAction("Check if a FIFO job is already executing and cancel the job.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_FAILED_TO_LOAD_BITMAP:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("API failed to load the bitmap image '{0}' from path '{1}'.", errorArg1, errorArg2));
                        Logger.LogAction("Check if the image file is a valid bitmap.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_FAILED_TO_SET_IMAGE:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("API failed to set image '{0}' to inkjet controller board and returned error code '{1}'.", errorArg1, errorArg2));
                        Logger.LogAction("Check if inkjet controller board is working properly.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_FAILED_TO_ENDDOC:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("API failed sending the 'EndDoc' command for image id '{0}' to inkjet controller board and returned error code '{1}'.", errorArg1, errorArg2));
                        Logger.LogAction("Check if inkjet controller board is working properly.");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_COMMAND_FAILED:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription(string.Format("API failed sending the '{0}' command and returned error code '{1}'.", errorArg1, errorArg2));
                        Logger.LogAction("Check if inkjet controller board is working properly.");
                        Logger.LogEnd();
                        break;
                    }

                case WARN_ABORTING_EXISTING_JOB:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading warning.");
                        Logger.LogDescription(string.Format("Aborting '{0}' queued images on inkjet controller board.", errorArg1));
                        Logger.LogAction("");
                        Logger.LogEnd();
                        break;
                    }

                case ERR_NON_RECOVERABLE_ERROR:
                    {
                        Logger.LogStart();
                        Logger.LogTitle("Inkjet image loading error.");
                        Logger.LogDescription("A non recoverable error state has occurred!");
                        Logger.LogAction("Check error logs on device running the external image loading application.");
                        Logger.LogEnd();
                        break;
                    }

                default:
                    {
                        Logger.LogStart();
                        Logger.WriteLine($"Unhandled error! errno: {errno}", true);
                        Logger.LogEnd();
                        break;
                    }
            }
            
            // The code is written after the arguments, so its change is the last write the
            // controller sees for this error. Before the controller symbols are bound, InkjetError
            // is null and the error is only logged.
            if (InkjetError != null)
            {
                await InkjetError.SetValueAsync(errno.ToString());
            }
        }

        /// <summary>
        /// Accepts only an envelope whose protocol is "pixelpaint" and version is "1", and
        /// deserializes its job object into Job. Any other protocol or version, or a missing job
        /// object, returns null. A missing protocol or version key leaves a null string whose
        /// Equals call throws, and GetJsonFile catches that as a format error.
        /// </summary>
        private Job GetJob(string jsonText)
        {
            JObject o = JObject.Parse(jsonText);
            string protocol = (string)o["protocol"];
            if (protocol.Equals("pixelpaint"))
            {
                string version = (string)o["version"];
                if (version.Equals("1"))
                {
                    JObject job = (JObject)o["job"];
                    if (job != null)
                    {
                        return JsonConvert.DeserializeObject<Job>(job.ToString());
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches RAPID tasks in the order the controller returns them and takes the first task
        /// holding a symbol with that name and type. A missing symbol returns null and writes
        /// ERR_INKJET_PROTOCOL_ERROR with the name, unless ignoreError is set. A symbol that cannot
        /// be resolved to a persistent always writes that code, with the symbol's class name.
        /// </summary>
        internal async Task<Persistent> GetPersistentAsync(string symbolName, string symbolType, bool ignoreError = false)
        {
            RobSymbol symbol = null;
            IEnumerable<RobTask> tasks = await RobApi2Connection.Rapid.Tasks.GetTasksAsync();
            foreach (var task in tasks)
            {
                symbol = await task.GetTaskSymbolAsync(symbolName, symbolType);
                if (symbol != null)
                {
                    break;
                }
            }

            if (symbol == null)
            {
                if (!ignoreError)
                {
                    await SetErrorCode(ERR_INKJET_PROTOCOL_ERROR, symbolName);
                    Logger.WriteLine(symbolName, true);
                }
                return null;
            }

            Persistent pers = await RobApi2Connection.Rapid.GetPersistentAsync(symbol);
            if (pers == null)
            {
                await SetErrorCode(ERR_INKJET_PROTOCOL_ERROR, symbol.ClassName);
                Logger.WriteLine(symbol.Name, true);
                return null;
            }

            return pers;
        }
        #endregion

        /// <summary>
        /// Created in the Init state on first read. All state actions and outside callers fire
        /// triggers through this one instance.
        /// </summary>
        public StateMachine<SystemState, TriggerEvent> Machine
        {
            get
            {
                if (_machine == null)
                {
                    _machine = new StateMachine<SystemState, TriggerEvent>(SystemState.Init);
                }
                return _machine;
            }
        }

        /// <summary>
        /// An exception while creating the configuration writes ERR_FAILED_TO_CREATE_CONFIGURATION
        /// and fires TriggerError. Error then fires TriggerInitConfiguration again, so this action
        /// repeats until it succeeds. At this point no controller symbols are bound yet, so
        /// SetErrorCode only waits its second and logs.
        /// </summary>
        private async Task ExecuteInitConfiguration()
        {
            try
            {
                _configuration = new ConfigDomain();
                Config cfg = _configuration.Config;
            }
            catch
            {
                await SetErrorCode(ERR_FAILED_TO_CREATE_CONFIGURATION);
                await Machine.FireAsync(TriggerEvent.TriggerError);
                return;
            }

            // A configuration whose Config is null fires nothing and leaves the machine in
            // InitConfiguration.
            if (_configuration != null && _configuration.Config != null)
            {
                await Machine.FireAsync(TriggerEvent.TriggerInitRobApiConnection);
            }
        }

        /// <summary>
        /// Called from the ConnectionChanged handler on Connected rather than from a state entry,
        /// so symbol binding follows the connection and not the machine's state.
        /// </summary>
        private async Task ExecuteInitRapidSubscription()
        {
            await GetVariablesAsync();
            await Machine.FireAsync(TriggerEvent.TriggerInitConnectToPrintEngine);
        }

        /// <summary>
        /// Returns whatever the controller IO system gives for the name. No error code is written
        /// for a missing signal.
        /// </summary>
        private async Task<IoSignal> GetIOSignalAsync(string signalName)
        {
            return await RobApi2Connection.IoSystem.GetIoSignalAsync(signalName);
        }

        /// <summary>
        /// True in GetImages, PutImages, AckImagesLoaded, WaitForPccPrinting, WaitForJobComplete
        /// and Error. In those states a new image request aborts the engine instead of waking
        /// WaitForJob; in every other state it only wakes the WaitForJob loop.
        /// </summary>
        private bool doAbort()
        {
            bool retVal = false;
            switch (Machine.State)
            {
                case SystemState.GetImages:
                case SystemState.PutImages:
                case SystemState.AckImagesLoaded:
                case SystemState.WaitForPccPrinting:
                case SystemState.WaitForJobComplete:
                case SystemState.Error:
                    {
                        retVal = true;
                        break;
                    }
            }
            return retVal;
        }

        private async Task ExecuteInitConnectToPrintEngine()
        {
            // With no Monitor process running, one is started only when StartPrintEngineOnStartUp
            // is set. With one running, the first match is adopted as ExternalProcess so that its
            // exit is watched.
            Process[] processes = Process.GetProcessesByName("Monitor");
            if (processes.Length == 0)
            {
                // Need to start the external application
                if (Configuration.Config.StartPrintEngineOnStartUp)
                {
                    await StartMonitorApp();
                }
                else
                {
                    Logger.WriteLine("Monitor print engine app is not running!", true);
                }
            }
            else
            {
                string processName = "Monitor";
                try
                {
                    lock (_lockExternalProcessObject)
                    {
                        // Adopting the process replaces any earlier handle through the
                        // ExternalProcess setter, which disposes the old handle and subscribes to
                        // the new one.
                        ExternalProcess = Process.GetProcessesByName(processName)[0];
                    }
                    if (ExternalProcess != null && ExternalProcess.HasExited == true)
                    {
                        await StartMonitorApp();
                    }
                    else
                    {
                        Logger.WriteLine("Monitor print engine app already running.", true);
                    }
                }
                catch (Exception)
                {
                    Logger.WriteLine(string.Format("Failed to get external process: {0}", processName), true);
                }
            }
            try
            {
                this.Logger.WriteLine(string.Format("External process: {0}, id: {1}, pri: {2}, start time: {3} ", ExternalProcess.ProcessName, ExternalProcess.Id, ExternalProcess.BasePriority, ExternalProcess.StartTime), true);
            }
            catch (InvalidOperationException)
            {
                // No Monitor was found or started, so the process has no name, id or start time.
            }
            // Polling every 250 ms produces the PccStateUpdated events that every later wait
            // depends on. It is started each time this state is entered.
            MeteorHelper.StartPolling(250);
            Logger.WriteLine("Print engine polling started.", true);

            // Connect
            processes = Process.GetProcessesByName("Monitor");
            // The process list is read again because StartMonitorApp has attempted a start by now.
            // A Monitor process found here is connected to and leads to WaitForStartUpReady; none,
            // or an engine that fails to start, leads to Error.
            if (processes.Length != 0)
            {
                if (!MeteorHelper.Connect())
                {
                    await SetErrorCode(ERR_FAILED_TO_START_PRINTENGINE);
                    await Machine.FireAsync(TriggerEvent.TriggerError);
                    return;
                }
                await Machine.FireAsync(TriggerEvent.TriggerWaitForStartUpReady);
                return;
            }
            else
            {
                await Machine.FireAsync(TriggerEvent.TriggerError);
                return;
            }
        }

        /// <summary>
        /// Subscribes to print-engine state updates and polls in 250 ms steps. The wait ends when a
        /// status reports IDLE or READY, the token is cancelled, or the machine has left this
        /// state. The handler removes itself on success and keeps the engine's error text while the
        /// engine reports ERROR; that text is appended to the wait message.
        /// </summary>
        private async Task ExecuteWaitForStartUpReady()
        {
            try
            {
                EventHandler<PccStateEventArgs> handler = null;
                handler = (object sender, PccStateEventArgs e) =>
                {
                    if (e.Status.LastAppStatus.HasValue)
                    {
                        if (e.Status.LastAppStatus.Value.PrinterState == ePRINTERSTATE.IDLE ||
                            e.Status.LastAppStatus.Value.PrinterState == ePRINTERSTATE.READY)
                        {
                            MeteorHelper.PccStateUpdated -= handler;
                            _waitEventInitializing.Set();
                        }
                    }

                    if (e.PccState == ePRINTERSTATE.ERROR)
                        _printerErrorMessage = e.ErrorText;
                    else
                        _printerErrorMessage = "";
                };
                MeteorHelper.PccStateUpdated += handler;

                _waitEventInitializing.Reset();
                
                Logger.WriteLine("Wait for Pcc-e to be initialized..." + _printerErrorMessage, true); 
                // Each pass blocks up to 250 ms on the event and then delays 250 ms, so a cycle
                // takes about half a second unless the event is already set.
                while (!_cts.IsCancellationRequested &&
                       _waitEventInitializing.WaitOne(250) == false &&
                       Machine.IsInState(SystemState.WaitForStartUpReady))
                {
                    Logger.WriteLineWithSpinner("Wait for Pcc-e to be initialized..." + _printerErrorMessage);
                    await Task.Delay(250);
                }
                // Cancellation throws here and leads to Error, which restarts from configuration.
                // Leaving the state some other way still fires TriggerWaitForJob below.
                _cts.Token.ThrowIfCancellationRequested();

                await Machine.FireAsync(TriggerEvent.TriggerWaitForJob);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message, true);
                await Machine.FireAsync(TriggerEvent.TriggerError);
            }
        }

        /// <summary>
        /// Polls every 250 ms until the connection reports connected, the token is cancelled, or
        /// the configuration reports changed logon data. It then polls the controller's start-up
        /// flag every 500 ms before moving to the print-engine check. Any exception, including
        /// cancellation, waits one second and fires TriggerError, which restarts from
        /// configuration.
        /// </summary>
        private async Task ExecuteInitRobApiConnection()
        {
            try
            {
                _cts.Token.ThrowIfCancellationRequested();

                Logger.WriteLine("Wait for robot connection...", true);
                await RobApi2Connect();
                while (!_cts.IsCancellationRequested && !(await RobApi2Connection.IsConnectedAsync()) && !Configuration.ConfigChanged)
                {
                    Logger.WriteLineWithSpinner("Wait for robot connection...");
                    await Task.Delay(250);
                }

                // A logon change re-enters this state through PermitReentry. The flag is cleared
                // after the trigger is fired.
                if(Configuration.ConfigChanged)
                {
                    Logger.WriteLine("Logon information changed", true);
                    await Machine.FireAsync(TriggerEvent.TriggerInitRobApiConnection);
                    Configuration.ConfigChanged = false;
                    return;

                }

                _cts.Token.ThrowIfCancellationRequested();

                Logger.WriteLine("Wait for start-up ready...", true);
                while (!_cts.IsCancellationRequested && (await RobApi2Connection.Controller.IsStartupReadyAsync()) == false)
                {
                    Logger.WriteLineWithSpinner("Wait for start-up ready...");
                    await Task.Delay(500);
                }

                _cts.Token.ThrowIfCancellationRequested();

                await Machine.FireAsync(TriggerEvent.TriggerInitConnectToPrintEngine);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message, true);
                await Task.Delay(1000);
                await Machine.FireAsync(TriggerEvent.TriggerError);
            }
        }

        /// <summary>
        /// Resets the print parameters to their defaults before each job. A failure writes
        /// ERR_COMMAND_FAILED with "SetDEFAULTS" and the return name, and fires TriggerError, but
        /// the caller continues to GetImages.
        /// </summary>
        private async Task SetDefaults()
        {
            Logger.WriteLine("Set defaults.", true);
            eRET rval = PrinterParam.SetDEFAULTS();
            if (rval != eRET.NO_ERROR)
            {
                await SetErrorCode(ERR_COMMAND_FAILED, "SetDEFAULTS", rval.ToString());
                await Machine.FireAsync(TriggerEvent.TriggerError);
                return;
            }
        }

        /// <summary>
        /// Waits for the controller's image request while watching the print engine for a
        /// disconnect. The loop ends on cancellation, when the request event is set, when the
        /// machine leaves this state, or when a status reports DISCONNECTED.
        /// </summary>
        private async Task ExecuteWaitForJob()
        {
            try
            {
                bool PCC_connected = true;
                EventHandler<PccStateEventArgs> handler = (object sender, PccStateEventArgs e) =>
                {
                    if (e.Status.LastAppStatus.HasValue)
                    {
                        if (e.Status.LastAppStatus.Value.PrinterState == ePRINTERSTATE.DISCONNECTED)
                        {
                            PCC_connected = false;
                        }
                    }

                    if (e.PccState == ePRINTERSTATE.ERROR)
                        _printerErrorMessage = e.ErrorText;
                    else
                        _printerErrorMessage = "";
                };
                MeteorHelper.PccStateUpdated += handler;

                _waitEventRequestImages.Reset();
                // A request made while the last job was still running reads TRUE already. A
                // persistent of a lost connection cannot be read; the wait then goes on as before.
                try
                {
                    if (RequestImages?.Value == "TRUE")
                    {
                        _waitEventRequestImages.Set();
                    }
                }
                catch (Exception)
                {
                }

                Logger.WriteLine("Wait for request images...", true);
                // The null checks keep the loop from throwing while Dispose clears the request
                // event. A set event ends the wait at once; otherwise each pass takes about half a
                // second.
                while (_cts != null && !_cts.IsCancellationRequested && _waitEventRequestImages != null && !_waitEventRequestImages.WaitOne(250) && Machine != null && Machine.IsInState(SystemState.WaitForJob) && PCC_connected == true)
                {
                    Logger.WriteLineWithSpinner("Wait for request images...");
                    await Task.Delay(250);
                }
                MeteorHelper.PccStateUpdated -= handler;

                // A cancelled token is replaced here so that later waits can run, and the machine
                // is sent to Error, which restarts from InitConfiguration.
                if (_cts != null && _cts.Token.IsCancellationRequested == true)
                {
                    _cts = new CancellationTokenSource();
                    await Machine.FireAsync(TriggerEvent.TriggerError);
                }

                // A job starts only when the persistent itself still reads TRUE. An event set by
                // ExecuteAbort or the process-exit handler therefore ends this action without a
                // job. Writing FALSE lets the next request show up as a change to true.
                if (RequestImages.Value == "TRUE")
                {
                    await RequestImages.SetValueAsync("FALSE");
                    await SetDefaults();
                    await Machine.FireAsync(TriggerEvent.TriggerGetImages);
                }

                // A disconnected engine sends the machine back to wait for IDLE or READY.
                if(PCC_connected == false && _waitEventRequestImages != null)
                {
                    await Machine.FireAsync(TriggerEvent.TriggerWaitForStartUpReady);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an unbound RequestImages persistent, goes to
                // WaitAckError. That state then waits for the controller program to stop.
                Logger.WriteLine(ex.Message, true);
                await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
            }
        }

        /// <summary>
        /// Reads the job, clears anything queued or open in the engine, switches head power on when
        /// configured, starts a new engine job and sets bits per pixel. Every failure writes an
        /// error code and goes to WaitAckError.
        /// </summary>
        private async Task ExecuteGetImages()
        {
            try
            {
                Job = await GetJsonFile();
            }
            catch (Exception ex)
            {
                Logger.WriteLine("Error: Function ExecuteGetImages() Failed. Could not read Json file.", true);
                Logger.WriteLine(ex.Message, true);
                Job = null;
            }

            if (Job == null)
            {
                await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                return;
            }

            // An abort is sent only when the last polled status shows documents still queued on
            // lane 1. A failed abort is reported with "Abort" and its return name.
            if (MeteorHelper.PrinterStatus.LastAppStatus.HasValue &&
                MeteorHelper.PrinterStatus.LastAppStatus.Value.DocsQueuedLane1 > 0)
            {
                // Abort any existing job
                eRET abortResult = PrinterCommands.Abort();
                if (abortResult != eRET.NO_ERROR)
                {
                    await SetErrorCode(ERR_COMMAND_FAILED, "Abort", abortResult.ToString());
                    await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                    return;
                }
            }

            // ENDJOB before sending a new job.
            eRET res = PrinterCommands.ENDJOB();
            // ENDJOB closes any job left open in the engine before STARTJOB is sent.
            if (res != eRET.NO_ERROR)
            {
                await SetErrorCode(ERR_COMMAND_FAILED, "ENDJOB", res.ToString());
                await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                return;
            }

            //
            // Turn the head power on.
            //
            if (Configuration.Config.EnableHeadPowerOnStartJob)
            {
                Nordetia.Meteor.PrinterInterfaceCLS.PiGetContinuousPrintStatus(out _);
                if (!MeteorHelper.PrinterStatus.HeadPowerEnabled)
                {
                    this.Logger.WriteLine("Setting head power on...", true);
                    Nordetia.Meteor.PrinterInterfaceCLS.PiSetHeadPower(1);

                    // We dont want to poll and wait for the headPowerState,
                    // just set our local state to true
                    MeteorHelper.SetHeadPower(1);
                }
            }

            // We give the HeadPower a start and sleep some so that HeadPowerEnabled may proceed to
            // true if we are starting the PCC-e recently.
            await Task.Delay(1000);

            // STARTJOB
            res = PrinterCommands.STARTJOB(JobId++, Job.Width);
            // On success, bits per pixel are changed only when the last status reports a different
            // value. For example, a reported 1 with a job Bpp of 2 calls SetBpp(2). With no status
            // received yet, the setting is left unchanged.
            if (res != eRET.NO_ERROR)
            {
                await SetErrorCode(ERR_COMMAND_FAILED, "STARTJOB", res.ToString());
                await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                return;
            }
            else
            {
                // Set Bits Per Pixel
                if (MeteorHelper.PrinterStatus.LastAppStatus.HasValue &&
                    MeteorHelper.PrinterStatus.LastAppStatus.Value.BitsPerPixel != Job.Bpp)
                {

                    res = PrinterParam.SetBpp(Job.Bpp);
                    if (res != eRET.NO_ERROR)
                    {
                        await SetErrorCode(ERR_FAILED_TO_SET_BPP, Job.Bpp.ToString(), ((int)res).ToString());
                        await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                        return;
                    }
                }
            }

            // We are ready to loop through all images and send them to the print engine.
            await Machine.FireAsync(TriggerEvent.TriggerPutImages);
        }

        /// <summary>
        /// Chooses the image list, then sends each image as its own engine document and reports
        /// images loaded. Any failure writes an error code and goes to WaitAckError, and the
        /// remaining images are not sent.
        /// </summary>
        private async Task ExecutePutImages()
        {
            Stopwatch stopwatch = new Stopwatch();

            // Clearing both events before any image is sent means that only READY and PRINTING
            // states reported after this point can release the later waits.
            _waitEventReady.Reset();
            _waitEventPrinting.Reset();

            string option = await ProgramOption1.GetValueAsync();

            // Determine what images to use
            string[] images;
            if (this.Job.Job_Options == null)
            {
                images = this.Job.Images;
                this.Logger.WriteLine("No job options found, using default images", true);
            }
            else
            {
                // nProgramOption1 is parsed as a zero-based index, so "2" selects the third entry
                // of Job_Options. A value that is not an integer, or that is outside the list,
                // throws here.
                images = this.Job.Job_Options[int.Parse(option)].Images;
                this.Logger.WriteLine("Job option: " + option + " selected", true);
            }

            // An empty image list writes ERR_IMAGE_FILE_NOT_FOUND with no file name argument.
            if (images == null || images.Length == 0)
            {
                this.Logger.WriteLine("Error: No images found in job file.", true);
                await SetErrorCode(ERR_IMAGE_FILE_NOT_FOUND);
                await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                return;
            }

            // Loop through all images
            foreach (var imgName in images)
            {
                // The stopwatch measures each image from STARTFDOC through ENDDOC and is reset
                // after every image.
                stopwatch.Start();

                // Each image becomes one document, sent as STARTFDOC, IMAGE and ENDDOC. The first
                // image of the first job uses document id 1000.
                eRET rval = PrinterCommands.STARTFDOC(DocId++);
                if(rval != eRET.NO_ERROR)
                {
                    await SetErrorCode(ERR_FAILED_TO_START_FDOC, (DocId - 1).ToString(), ((int)rval).ToString());
                    await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                    return;
                }

                using (MeteorBitmapImage img = new MeteorBitmapImage())
                {
                    string imagePath = Configuration.Config.ImageLocation;
                    string path = System.IO.Path.Combine(imagePath, imgName);
                    // Images are loaded from the configured ImageLocation joined with the name
                    // listed in the job file.
                    if (img.Load(path) == false)
                    {
                        // A load failure reports the image name and full path, goes to
                        // WaitAckError and also aborts the engine job.
                        await SetErrorCode(ERR_FAILED_TO_LOAD_BITMAP, imgName, path);
                        await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                        PrinterCommands.Abort();
                        Logger.WriteLine("Failed to load image, aborting printer job", true);
                        return;
                    }

                    // Ytop, Bpp, Plane and Xleft come from the job file and apply to every image
                    // of the job.
                    rval = PrinterCommands.IMAGE(img, this.Job.Ytop, this.Job.Bpp, this.Job.Plane, this.Job.Xleft);
                    if (rval != eRET.NO_ERROR)
                    {
                        await SetErrorCode(ERR_FAILED_TO_SET_IMAGE, imgName, ((int)rval).ToString());
                        await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                        return;
                    }

                    rval = PrinterCommands.ENDDOC();
                    if (rval != eRET.NO_ERROR)
                    {
                        await SetErrorCode(ERR_FAILED_TO_ENDDOC, (DocId - 1).ToString(), rval.ToString());
                        await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                        return;
                    }
                }

                // The per-image time in milliseconds is logged next to the image name.
                stopwatch.Stop();
                Logger.WriteLine(imgName + ": " + string.Format("{0}ms", stopwatch.ElapsedMilliseconds), true);
                stopwatch.Reset();
            }

            // It is assumed that all images loaded successfully on the robot
            await Machine.FireAsync(TriggerEvent.TriggerAckImagesLoaded);
        }

        private async Task ExecuteError()
        {
            // Every error restarts from InitConfiguration. That path reconnects to the controller
            // only if the link is down, because RobApi2Connect keeps a connection that reports
            // connected.
            await Machine.FireAsync(TriggerEvent.TriggerInitConfiguration);
        }

        /// <summary>
        /// Sets diImageLoadFailed, waits until the controller program has stopped, then
        /// acknowledges the error.
        /// </summary>
        private async Task ExecuteWaitAckError()
        {
            if (ImagesLoadedFailed != null)
            {
                await ImagesLoadedFailed.SetValue("1");
            }
            // Check id controller execution state. If it is stopped there is really nothing to do.
            ExecutionState state = await RobApi2Connection.Rapid.Execution.GetExecutionStateAsync();
            // The event is reset before the handler is attached, so only a Stopped state reported
            // during this wait, or read once the handler is attached, releases it.
            _waitEventStopped.Reset();
            if (state == ExecutionState.Running)
            {
                // While RAPID runs, this blocks the calling thread without a timeout until
                // OnExecutionStateChanged sees Stopped. The gateway accepts no new job until the
                // controller program stops.
                await RobApi2Connection.Rapid.Execution.AddHandlerToChangedEvent(OnExecutionStateChanged);
                // A stop between the first read and the subscription reports no change.
                if (await RobApi2Connection.Rapid.Execution.GetExecutionStateAsync() == ExecutionState.Stopped)
                {
                    _waitEventStopped.Set();
                }
                // A token cancelled by an abort or a lost connection is replaced in both branches,
                // so the next WaitForJob loop can wait again.
                if (_cts.Token.IsCancellationRequested)
                {
                    _cts = new CancellationTokenSource();
                }

                _waitEventStopped.WaitOne();

                await RobApi2Connection.Rapid.Execution.RemoveHandlerToChangedEvent(OnExecutionStateChanged);
            }
            else
            {
                if (_cts.Token.IsCancellationRequested)
                {
                    _cts = new CancellationTokenSource();
                }
            }
            // Acknowledging the error leads back to WaitForJob.
            await Machine.FireAsync(TriggerEvent.TriggerAckError);
        }

        /// <summary>
        /// Releases ExecuteWaitAckError on Stopped and ignores every other execution state.
        /// </summary>
        private void OnExecutionStateChanged(object sender, ExecutionStateEventArgs arg)
        {
            if (arg.State == ExecutionState.Stopped)
            {
                _waitEventStopped.Set();
            }
        }

        /// <summary>
        /// Closes the engine job between two 100 ms pauses, sets diImagesLoaded to "1" for the
        /// controller and moves on to wait for READY. A failed ENDJOB is reported and skips the
        /// signal.
        /// </summary>
        private async Task ExecuteAckImagesLoaded()
        {
            await Task.Delay(100); // Improves pixel alignment
            eRET res = PrinterCommands.ENDJOB();
            await Task.Delay(100); // Improves pixel alignment
            if (res != eRET.NO_ERROR)
            {
                await SetErrorCode(ERR_COMMAND_FAILED, "ENDJOB", res.ToString());
                await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
                return;
            }
            await ImagesLoaded.SetValue("1");
            await Machine.FireAsync(TriggerEvent.TriggerWaitForReady);
        }

        /// <summary>
        /// Setting the request event makes the WaitForJob loop end at once. No job is started
        /// unless bRequestImages still reads TRUE.
        /// </summary>
        private async Task ExecuteAbort()
        {
            Logger.WriteLine("Aborted!", true);
            _waitEventRequestImages.Set();
            await Machine.FireAsync(TriggerEvent.TriggerWaitForJob);
        }

        /// <summary>
        /// Subscribes a handler that removes itself when a status reports READY. This state then
        /// blocks in 250 ms WaitOne steps until that handler sets the event or the token is
        /// cancelled; WaitForPccPrinting then returns a cancelled wait to WaitForJob.
        /// </summary>
        private async Task ExecuteWaitForPccReady()
        {
            EventHandler<PccStateEventArgs> handler = null;
            handler = (object sender, PccStateEventArgs e) =>
            {
                if (e.Status.LastAppStatus.HasValue &&
                    e.Status.LastAppStatus.Value.PrinterState == ePRINTERSTATE.READY)
                {
                    MeteorHelper.PccStateUpdated -= handler;
                    _waitEventReady.Set();
                }
            };
            MeteorHelper.PccStateUpdated += handler;

            Logger.WriteLine("Wait for Pcc-e to be ready...", true);
            while (!_cts.IsCancellationRequested && _waitEventReady.WaitOne(250) == false)
            {
                Logger.WriteLineWithSpinner("Wait for Pcc-e to be ready...");
            }

            await Machine.FireAsync(TriggerEvent.TriggerWaitForPccPrinting);
        }

        /// <summary>
        /// Waits in 250 ms steps for a PRINTING status or a cancelled token. On cancellation it
        /// returns to WaitForJob, where the token is replaced and Error is fired. Exceptions go to
        /// Error.
        /// </summary>
        private async Task ExecuteWaitForPccPrinting()
        {
            try
            {
                EventHandler<PccStateEventArgs> handler = null;
                handler = (object sender, PccStateEventArgs e) =>
                {
                    if (e.Status.LastAppStatus.HasValue &&
                        e.Status.LastAppStatus.Value.PrinterState == ePRINTERSTATE.PRINTING)
                    {
                        MeteorHelper.PccStateUpdated -= handler;
                        _waitEventPrinting.Set();
                    }
                };
                MeteorHelper.PccStateUpdated += handler;

                Logger.WriteLine("Wait for Pcc-e to start printing...", true);
                while (!_cts.IsCancellationRequested &&
                       _waitEventPrinting.WaitOne(250) == false)
                {
                    Logger.WriteLineWithSpinner("Wait for Pcc-e to start printing...");
                    await Task.Delay(250);
                }

                if (_cts.Token.IsCancellationRequested == true)
                {
                    await Machine.FireAsync(TriggerEvent.TriggerWaitForJob);
                }
                else
                {
                    await Machine.FireAsync(TriggerEvent.TriggerWaitForJobComplete);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message, true);
                await Machine.FireAsync(TriggerEvent.TriggerError);
            }
        }

        /// <summary>
        /// Polls head status every 250 ms until the DdramDwordsA count reaches zero or the token is
        /// cancelled. When configured it then switches head power off, and in every case it returns
        /// to WaitForJob. Exceptions go to WaitAckError.
        /// </summary>
        private async Task ExecuteWaitForJobComplete()
        {
            try
            {
                TAppHeadStatus headStatus = new TAppHeadStatus();
                Nordetia.Meteor.PrinterInterfaceCLS.PiGetHeadStatus(1, 1, out headStatus);
                Logger.WriteLine("Wait for job to complete...", true);
                while (!_cts.IsCancellationRequested &&
                       headStatus.DdramDwordsA > 0)
                {
                    Logger.WriteLineWithSpinner("Wait for job to complete...");
                    await Task.Delay(250);
                    Nordetia.Meteor.PrinterInterfaceCLS.PiGetHeadStatus(1, 1, out headStatus);
                }

                //
                // Turn the head power off.
                //
                if (Configuration.Config.DisableHeadPowerOnEndJob)
                {
                    if (MeteorHelper.PrinterStatus.HeadPowerEnabled)
                    {
                        Logger.WriteLine("Setting head power off...", true);
                        MeteorHelper.SetHeadPower(0);
                    }
                }

                //
                // Indicate job complete by going back to WaitForJob state.
                //
                await Machine.FireAsync(TriggerEvent.TriggerWaitForJob);
            }
            catch (Exception ex)
            {
                Logger.WriteLine(ex.Message, true);
                await Machine.FireAsync(TriggerEvent.TriggerWaitAckError);
            }
        }

        #region NON ASYNC
        /// <summary>
        /// Returns the configured states and triggers as DOT graph text from Stateless. The graph
        /// is only complete after ConfigureStateMachine has run.
        /// </summary>
        public string ToDotGraph()
        {
            return Stateless.Graph.UmlDotGraph.Format(Machine.GetInfo());
        }

        /// <summary>
        /// Created on first read. Polling, status, head power and disconnect for the print engine
        /// all go through this one instance.
        /// </summary>
        internal MeteorHelper MeteorHelper
        {
            get
            {
                if(_meteorHelper == null)
                {
                    _meteorHelper = new MeteorHelper();
                }
                return _meteorHelper;
            }
        }

        /// <summary>
        /// Null until InitConfiguration has run, so reading Configuration.Config before then
        /// throws.
        /// </summary>
        internal ConfigDomain Configuration
        {
            get
            {
                return _configuration;
            }
            set
            {
                _configuration = value;
            }
        }

        /// <summary>
        /// Sends an abort to the engine, fires TriggerAbort and cancels the shared token whatever
        /// the result, which ends the waiting loops. On failure, a task writes the numeric return code through
        /// SetErrorCode and then ERR_COMMAND_FAILED. The return code is logged as unhandled unless
        /// it equals one of the codes above.
        /// </summary>
        internal void Abort()
        {
            eRET rval = PrinterCommands.Abort();
            if (rval != eRET.NO_ERROR)
            {
                Task.Run(async () =>
                {
                    await SetErrorCode((int)rval, null);
                    await SetErrorCode(ERR_COMMAND_FAILED);
                });
            }
            // Queued before the cancel, so the cancelled wait hands over to the Abort state.
            _ = Machine.FireAsync(TriggerEvent.TriggerAbort);
            _cts.Cancel();
        }
        #endregion

        /// <summary>
        /// Splits the engine version into hundreds and remainder, then appends the build number and
        /// a fourth field that stays 0. For example, a version of 312 gives major 3 and minor 12.
        /// </summary>
        internal string PiGetVersion()
        {
            uint MajorVersion = 0;
            uint MinorVersion = 0;
            uint BuildNumSource = 0;

            uint BuildNum = Nordetia.Meteor.PrinterInterfaceCLS.PiGetBuildNumber();
            uint Version = Nordetia.Meteor.PrinterInterfaceCLS.PiGetVersion();

            MajorVersion = Version / 100;
            MinorVersion = Version - (MajorVersion * 100);

            return string.Format("{0}.{1}.{2}.{3}", MajorVersion, MinorVersion, BuildNum, BuildNumSource);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Runs only once, guarded by disposedValue. The robot connection and two wait events are
        /// released only when disposing. Print-engine teardown runs in any case: stop polling,
        /// disconnect, switch head power off if it is on, stop the print engine and, with
        /// ShutDownPrintEngineOnExit, kill Monitor.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Close robot connection
                    if (_robApi2Connection != null)
                    {
                        _robApi2Connection.Dispose();
                        _robApi2Connection = null;
                    }

                    if (_waitEventRequestImages != null)
                    {
                        _waitEventRequestImages.Dispose();
                        _waitEventRequestImages = null;
                    }

                    if (_waitEventStopped != null)
                    {
                        _waitEventStopped.Dispose();
                        _waitEventStopped = null;
                    }
                }

                MeteorHelper.CancelPolling();
                MeteorHelper.Disconnect();

                if(MeteorHelper.PrinterStatus.HeadPowerEnabled)
                {
                    MeteorHelper.SetHeadPower(0);
                }

                //
                // Stop auto printing.
                //
                MeteorHelper.StopPrintEngine(true);

                if(this.Configuration.Config.ShutDownPrintEngineOnExit)
                {
                    if(this.ExternalProcess != null)
                    {
                        try
                        {
                            // Raising events is switched off before Kill, so the exit does not
                            // reach the keepalive restart in _externalProcess_Exited.
                            this.ExternalProcess.EnableRaisingEvents = false;
                            this.ExternalProcess.Kill();
                            // Assigning null through the setter disposes the killed process
                            // handle.
                            this.ExternalProcess = null;
                        }
                        catch (Exception ex)
                        {
                            this.Logger.WriteLine(ex.ToString(), true);
                        }
                    }
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// No finalizer is declared, so the print engine is only torn down when this method is
        /// called.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
