/*
 * Appends timestamped lines to a text file next to the executing assembly, keeping all state in
 * static fields. LogOpen must run first; until then, and after LogClose or a failed write, Log and
 * LogVerbose do nothing. Verbose lines are written only when LogOpen was given true.
 */
using System;
using System.Reflection;

using System.IO;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Timers;


using Mtr = Nordetia.Meteor;


using hModule = System.IntPtr;
using hWindow = System.IntPtr;

namespace Nordetia.Meteor
{
    internal class PILog
    {
        /// <summary>
        /// Null means logging is off, so each method checks it before use.
        /// </summary>
        private static TextWriter writer = null;
        private const String LogFile = "PiLog.txt";
        /// <summary>
        /// Set only by LogOpen after the file opens; calling LogOpen again while it is open leaves
        /// this unchanged.
        /// </summary>
        private static Boolean bVerbose = false;

        static public void LogVerbose(String text)
        {
            if (bVerbose)
                Log(text);
        }

        static public void Log(String text)
        {
            if (writer != null)
            {
                DateTime dt = DateTime.Now;

                try
                {
                    // The millisecond part is padded to three digits, so 7 ms is written as
                    // ".007".
                    writer.WriteLine(dt.ToString() + "." + dt.Millisecond.ToString("D3") + ": " + text);
                }
                catch (Exception)
                {
                    // Any write failure closes the file and turns logging off for the rest of the
                    // run; later calls do nothing until LogOpen is called again.
                    try
                    {
                        writer.Close();
                    }
                    catch (Exception)
                    {
                    }
                    writer = null;
                }
            }
        }

        static public void LogOpen()
        {
            LogOpen(false);
        }

        static public void LogOpen(Boolean bVerbose)
        {
            if (writer == null)
            {
                try
                {
                    // The second argument opens in append mode, so lines from earlier runs are
                    // kept.
                    writer = new StreamWriter(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + LogFile, true);
                    PILog.bVerbose = bVerbose;

                    Process proc = Process.GetCurrentProcess();
                    Log("LogOpen by process " + proc.ProcessName + " [" + proc.Id.ToString() + "]");
                }
                catch (Exception)
                {
                    // If opening fails, logging stays off and no error reaches the caller.
                    writer = null;
                }
            }
        }

        static public void LogClose()
        {
            if (writer != null)
            {
                Log("LogClose");
                // Checked again because the Log call above sets writer to null if its write fails.
                if (writer != null)
                {
                    try
                    {
                        writer.Close();
                    }
                    catch (Exception)
                    {
                    }
                    writer = null;
                }
            }
        }
    }
}
