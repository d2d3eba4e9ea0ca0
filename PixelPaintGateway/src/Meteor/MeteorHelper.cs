/*
 * Starts the print engine through PrinterInterfaceCLS and polls its state on a background thread.
 * StartPolling creates the thread once. Each cycle sleeps one period, reads PrinterStatus and
 * raises PccStateUpdated with the state and error text, on the polling thread. CancelPolling sets
 * the volatile abort flag and waits a bounded time for the thread to finish. The other methods
 * each wrap one library call and report success as a zero eRET.
 */
using System;
using Nordetia.Meteor;

using System.Diagnostics;
using System.Threading;


namespace PixelPaintGateway.Meteor
{

    internal class MeteorHelper
    {
        public event EventHandler<PccStateEventArgs>? PccStateUpdated;


        private PrinterStatus? _printerStatus;


        private DateTime LastPowerUpRequest = new DateTime(0);
        /// <summary>
        /// StopPrintEngine sends the stop call only while this is true.
        /// </summary>
        private bool bPrintEngineRunning = false;

        private int PollingPeriodMs { get; set; }
        public PrinterStatus PrinterStatus
        {
            get
            {
                if (_printerStatus == null)
                {
                    _printerStatus = new PrinterStatus();
                }
                return _printerStatus;
            }
        }

        /// <summary>
        /// Uses string.Contains, an ordinal, case-sensitive substring test, so any process whose
        /// name includes the text counts.
        /// </summary>
        public bool IsProcessOpen(string name)
        {
            foreach (var process in Process.GetProcesses())
            {
                if (process.ProcessName.Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        // Polling thread to get status messages from the print engine

        private Thread? MeteorPollingThread;
        private volatile bool AbortThread = false;

        public void StartPolling(int pollingPeriodMs)
        {
            AbortThread = false;
            PollingPeriodMs = pollingPeriodMs;
            // Calling again while a thread exists only updates the period and the flag; no second
            // thread is started.
            if (MeteorPollingThread == null)
            {
                MeteorPollingThread = new Thread(MeteorHelperMain);
                MeteorPollingThread.Start();
            }
        }

        public void CancelPolling()
        {
            AbortThread = true;

            if (MeteorPollingThread != null)
            {
                // Waits up to five periods, e.g. 500 ms for a 100 ms period, giving a thread
                // mid-sleep time to wake and see the flag. The reference is dropped even on
                // timeout.
                if (!MeteorPollingThread.Join(TimeSpan.FromMilliseconds(5 * PollingPeriodMs)))
                {
                    Console.WriteLine("*** MeteorPollingThread.Join timeout !!!");
                }
                MeteorPollingThread = null;
            }
        }

        private void MeteorHelperMain()
        {
            while (!AbortThread)
            {
                Thread.Sleep(PollingPeriodMs);

                // Checked again after sleeping so that a cancel made during the sleep skips the
                // final status read.
                if (AbortThread)
                {
                    return; // early exit
                }
                //  Read Meteor state
                if (this.PccStateUpdated != null)
                {
                    string error;
                    var pccState = PrinterStatus.GetStatus(out error);
                    this.PccStateUpdated(this, new PccStateEventArgs(PrinterStatus, pccState, error));
                }
            }
            AbortThread = false;
        }

        // ================
        // Public functions
        // ================

        public bool StopPrintEngine(bool forceExit)
        {
            eRET ret = 0;
            if (bPrintEngineRunning)
            {
                ret = PrinterInterfaceCLS.PiStopPrintEngine(forceExit ? 1 : 0);
                bPrintEngineRunning = false;
            }
            // Also returns true when no stop was sent, since ret stays 0.
            return ret == 0;
        }
       
        public bool SetHeadPower(int state)
        {
            eRET ret = PrinterInterfaceCLS.PiSetHeadPower(state);
            return ret == 0;
        }

        public bool Connect()
        {
            eRET ret = 0;
            string servicesFolderPath = null; // null is default value 
            PrinterInterfaceCLS.PiOpenPrinter();
            ret = PrinterInterfaceCLS.PiStartPrintEngine(servicesFolderPath);
            bPrintEngineRunning = ret == 0;
            return ret == 0;
        }
        public void Disconnect()
        {
            if (this.PrinterStatus.Connected)
            {
                this.PrinterStatus.Disconnect();
            }
        }

        public bool SetMeteorHomePosition()
        {
            eRET ret = PrinterInterfaceCLS.PiSetHome();
            return ret == 0;
        }
    }
}
