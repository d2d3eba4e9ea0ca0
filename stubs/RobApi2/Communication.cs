/*
 * Stand-in for the robot controller that RobApi2 talks to: an in-process controller, one per
 * address, holding the RAPID persistents, the IO signals, the RAPID execution state and the start-up
 * flag. Whoever plays the RAPID program (a test or a run) starts a controller, declares its symbols
 * and reads and writes them here; every connection to the same address sees the same values and
 * gets the same change events. $home of the file service is the folder named by ROBOT_HOME.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ABB.Robotics.RobApi2.Paint.Rapid;

namespace ABB.Robotics.RobApi2.Communication
{
    public class ControllerHost
    {
        private static readonly Dictionary<string, ControllerHost> _hosts = new Dictionary<string, ControllerHost>();

        /// <summary>
        /// Raised with the address whenever a controller comes online, so waiting connections log on.
        /// </summary>
        internal static event Action<string> HostOnline;

        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _persistents = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _persistentTasks = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _signals = new Dictionary<string, string>();
        private ExecutionState _executionState = ExecutionState.Stopped;

        /// <summary>
        /// Raised with the kind ("persistent", "signal", "execution", "online"), the name and the new
        /// value after every change.
        /// </summary>
        internal event Action<string, string, string> Changed;

        private ControllerHost(string address)
        {
            Address = address;
        }

        public string Address { get; }

        public bool Online { get; private set; } = true;

        public bool StartupReady { get; set; } = true;

        /// <summary>
        /// Boots a fresh controller at the address; one that ran there before goes offline.
        /// </summary>
        public static ControllerHost Start(string address)
        {
            ControllerHost host = new ControllerHost(address);
            ControllerHost old;
            lock (_hosts)
            {
                _hosts.TryGetValue(address, out old);
                _hosts[address] = host;
            }
            old?.Drop();
            HostOnline?.Invoke(address);
            return host;
        }

        internal static ControllerHost Find(string address)
        {
            lock (_hosts)
            {
                _hosts.TryGetValue(address, out ControllerHost host);
                return host != null && host.Online ? host : null;
            }
        }

        /// <summary>
        /// The controller drops off the network: every connection to it is lost.
        /// </summary>
        public void Drop()
        {
            Online = false;
            Changed?.Invoke("online", Address, "false");
        }

        /// <summary>
        /// The controller is back on the network; connections waiting for it log on again.
        /// </summary>
        public void Restore()
        {
            Online = true;
            HostOnline?.Invoke(Address);
        }

        public void DeclarePersistent(string task, string name, string value)
        {
            lock (_lock)
            {
                _persistents[name] = value;
                _persistentTasks[name] = task;
            }
        }

        public void DeclareSignal(string name, string value = "0")
        {
            lock (_lock)
            {
                _signals[name] = value;
            }
        }

        public string GetPersistent(string name)
        {
            lock (_lock)
            {
                return _persistents.TryGetValue(name, out string value) ? value : null;
            }
        }

        public bool SetPersistent(string name, string value)
        {
            return Write(_persistents, "persistent", name, value);
        }

        public string GetSignal(string name)
        {
            lock (_lock)
            {
                return _signals.TryGetValue(name, out string value) ? value : null;
            }
        }

        internal bool SetSignal(string name, string value)
        {
            return Write(_signals, "signal", name, value);
        }

        public ExecutionState ExecutionState
        {
            get => _executionState;
            set
            {
                _executionState = value;
                Changed?.Invoke("execution", string.Empty, value.ToString());
            }
        }

        internal IEnumerable<string> TaskNames()
        {
            lock (_lock)
            {
                return new SortedSet<string>(_persistentTasks.Values);
            }
        }

        internal bool HasPersistent(string task, string name)
        {
            lock (_lock)
            {
                return _persistentTasks.TryGetValue(name, out string owner) && owner == task;
            }
        }

        internal bool HasSignal(string name)
        {
            lock (_lock)
            {
                return _signals.ContainsKey(name);
            }
        }

        /// <summary>
        /// Maps a controller path such as $home\images\Door.json to the folder named by ROBOT_HOME.
        /// </summary>
        internal static string LocalPath(string controllerPath)
        {
            string home = Environment.GetEnvironmentVariable("ROBOT_HOME") ?? Environment.CurrentDirectory;
            string relative = controllerPath.Replace('\\', '/');
            if (relative.StartsWith("$home", StringComparison.OrdinalIgnoreCase))
            {
                relative = relative.Substring("$home".Length).TrimStart('/');
            }
            return System.IO.Path.Combine(home, relative.Replace('/', System.IO.Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Only a declared symbol can be written; a write that changes nothing raises no event.
        /// </summary>
        private bool Write(Dictionary<string, string> values, string kind, string name, string value)
        {
            lock (_lock)
            {
                if (!values.TryGetValue(name, out string old))
                {
                    return false;
                }
                values[name] = value;
                if (old == value)
                {
                    return true;
                }
            }
            Changed?.Invoke(kind, name, value);
            return true;
        }
    }
}
