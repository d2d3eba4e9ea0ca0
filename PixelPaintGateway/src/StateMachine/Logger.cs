/*
 * Keeps an in-memory list of timestamped entries and raises LogChanged after writes so a view can
 * refresh. Plain writes append a new entry. Spinner writes reuse the latest entry that contains
 * the same text, move it to the end and cycle a spinner character before its newline to show
 * ongoing progress. SaveLogs backs up the previous file and rewrites it from the whole list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PixelPaintGateway.StateMachine
{
    class Logger
    {
        /// <summary>
        /// The Logs getter returns this same list, not a copy, so callers see it and can change it
        /// directly.
        /// </summary>
        private List<LogItem> _logs = new List<LogItem>();
        public event EventHandler LogChanged;
        private int _counter = 0;
        public Logger()
        {

        }
        internal void LogStart()
        {
            this.WriteLine("****************************************");
        }

        /// <summary>
        /// Entries normally end in \n. UpdateSpinner relies on that newline to place its character,
        /// and GetAllLogTexts relies on it to separate lines.
        /// </summary>
        internal void WriteLine(string line, bool newline = true)
        {
            LogItem item = null;
            if (newline)
            {
                item = new LogItem(line + "\n");
            }
            else
            {
                item = new LogItem(line);
            }
            this._logs.Add(item);

            if (this.LogChanged != null)
            {
                this.LogChanged(this, new EventArgs());
            }
        }

        internal void WriteLineWithSpinner(string line)
        {
            try
            {
                // Matches by containment, not equality: the line "Loading" also finds "Loading
                // images", and the newest match wins.
                LogItem item = this._logs.Where(l => l.Message.LastIndexOf(line) != -1).LastOrDefault();

                if (item == null) 
                {
                    item = new LogItem(line + "\n");
                    this._logs.Add(item);
                }
                else
                {
                    // Moves the match to the end with a fresh time so the spinner stays on the
                    // newest line; if the match is already last, its time is left unchanged.
                    if (this._logs.Last() != item)
                    {
                        int index = this._logs.LastIndexOf(item);
                        this._logs.RemoveAt(index);
                        item.Time = DateTime.Now;
                        this._logs.Add(item);
                    }
                    
                }
                UpdateSpinner(item);
                if (this.LogChanged != null)
                {
                    this.LogChanged(this, new EventArgs());
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdateSpinner(LogItem item)
        {
            char[] spinner = new[] { '|', '/', '─', '\\' };

            if(item != null)
            {
            string itemMessage = item.Message;
            if (itemMessage == null) return;
            int lastIndex = itemMessage.LastIndexOf('\n');
                if (lastIndex != -1)
                {
                    // The first call inserts " |" before the newline, so "Wait\n" becomes "Wait
                    // |\n". Later calls replace the character before the newline with
                    // spinner[_counter % 4], and _counter is shared by all spinner lines.
                    if(lastIndex > 1 && itemMessage[lastIndex - 2] == ' ' && spinner.Contains(itemMessage[lastIndex - 1]))
                    {
                        item.Message = itemMessage.Remove(lastIndex - 1, 1).Insert(lastIndex - 1, spinner[this._counter++ % 4].ToString());
                    }
                    else
                        item.Message = itemMessage.Insert(lastIndex, " |");

                    if (this.LogChanged != null)
                    {
                        this.LogChanged(this, new EventArgs());
                        
                    }

                }
            }
        }


        /// <summary>
        /// string.Format treats braces in line as placeholders, so a line that refers to {1} with
        /// only one argument throws FormatException.
        /// </summary>
        internal void WriteLine(string line, object obj)
        {
            this._logs.Add(new LogItem(string.Format(line, obj) + "\n"));

            if (this.LogChanged != null)
            {
                this.LogChanged(this, new EventArgs());
            }
        }

        internal void WriteLine(string line, object obj1, object obj2)
        {
            this._logs.Add(new LogItem(string.Format(line, obj1, obj2) + "\n"));

            if (this.LogChanged != null)
            {
                this.LogChanged(this, new EventArgs());
            }
        }

        internal void LogEnd()
        {
            this.WriteLine("****************************************");
        }

        /// <summary>
        /// LogTitle, LogDescription and LogAction all add the same "*** " prefix, so their entries
        /// look alike in the log.
        /// </summary>
        internal void LogTitle(string line)
        {
            this.WriteLine(string.Format("*** {0}", line));
        }

        internal void LogDescription(string line)
        {
            this.WriteLine(string.Format("*** {0}", line));
        }

        internal void LogAction(string line)
        {
            this.WriteLine(string.Format("*** {0}", line));
        }

        internal void LogWarning(string line)
        {
            this.WriteLine(string.Format("WARNING: {0}", line));
        }

        /// <summary>
        /// Listeners are not notified, because LogChanged is not raised here.
        /// </summary>
        internal void ClearLog()
        {
            this.Logs.Clear();
        }

        /// <summary>
        /// Path here is this namespace's class, not System.IO.Path. An existing log.txt is first
        /// copied over log.bak, so one earlier save survives. The file is then deleted and
        /// rewritten with all entries.
        /// </summary>
        internal void SaveLogs()
        {
            // create directory if not exists
            
            if (!Directory.Exists(Path.LOG_FOLDER_PATH))
            {
                Directory.CreateDirectory(Path.LOG_FOLDER_PATH);
            }
            // create backup if file exists
            if (File.Exists(Path.LOGFILE_PATH))
            {
                File.Copy(Path.LOGFILE_PATH, Path.LOG_BAK_FILE_PATH, true);
            }
            // remove file
            File.Delete(Path.LOGFILE_PATH);

            // append logs
            File.AppendAllText(Path.LOGFILE_PATH, this.GetAllLogTexts(), Encoding.UTF8);
        }

        // getter
        public List<LogItem> Logs
        {
            get
            {
                return this._logs;
            }
        }

        internal string GetAllLogTexts()
        {
            var strList = this.Logs.Select(i => i.ToString()).ToList();
            return string.Join("", strList);
        }
    }
}
