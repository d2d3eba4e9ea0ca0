/*
 * Stand-in for the RobApi2 connection to a robot controller. It logs on to the in-process
 * controller of the given address (see ControllerHost) after a short handshake, or as soon as that
 * controller comes online, and raises ConnectionChanged with Connected; Lost when the controller
 * drops off; Disconnected when the connection is disposed. Its domains read and write the
 * controller's state only while connected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ABB.Robotics.RobApi2.Communication;
using ABB.Robotics.RobApi2.Paint.FileServices;
using ABB.Robotics.RobApi2.Paint.IoSystem;
using ABB.Robotics.RobApi2.Paint.Rapid;
using ABB.Robotics.RobApi2.Paint.Sessions;

namespace ABB.Robotics.RobApi2.Paint
{
    public enum RobApi2ConnectionState
    {
        Initializing,
        Connected,
        Lost,
        Disconnected
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(RobApi2ConnectionState state)
        {
            ConnectionState = state;
        }

        public RobApi2ConnectionState ConnectionState { get; }
    }

    public class RobApi2Connection : IDisposable
    {
        private readonly object _lock = new object();
        private ControllerHost _host;
        private RobApi2ConnectionState _state = RobApi2ConnectionState.Initializing;

        public RobApi2Connection(string controller, string user, string password, int port)
        {
            Address = controller;
            Session = new Session(user);
            FileServiceDomain = new FileServiceDomain(this);
            Rapid = new RapidDomain(this);
            IoSystem = new IoSystemDomain(this);
            Controller = new ControllerDomain(this);
            ControllerHost.HostOnline += OnHostOnline;
            OnHostOnline(controller);
        }

        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;

        public string Address { get; }

        internal Session Session { get; }

        public FileServiceDomain FileServiceDomain { get; }

        public RapidDomain Rapid { get; }

        public IoSystemDomain IoSystem { get; }

        public ControllerDomain Controller { get; }

        public Task<bool> IsConnectedAsync()
        {
            return Task.FromResult(_state == RobApi2ConnectionState.Connected);
        }

        public IList<string> GetSubscriptionDetails()
        {
            return Session.Details();
        }

        /// <summary>
        /// The controller this connection is logged on to; throws while not connected.
        /// </summary>
        internal ControllerHost Host
        {
            get
            {
                ControllerHost host = _host;
                if (host == null || _state != RobApi2ConnectionState.Connected)
                {
                    throw new InvalidOperationException($"Not connected to controller {Address}.");
                }
                return host;
            }
        }

        internal bool IsConnected => _state == RobApi2ConnectionState.Connected;

        private void OnHostOnline(string address)
        {
            if (address != Address)
            {
                return;
            }
            Task.Run(async () =>
            {
                // Log-on handshake.
                await Task.Delay(100);
                ControllerHost host = ControllerHost.Find(Address);
                lock (_lock)
                {
                    if (host == null || _state == RobApi2ConnectionState.Connected || _state == RobApi2ConnectionState.Disconnected)
                    {
                        return;
                    }
                    _host = host;
                    _state = RobApi2ConnectionState.Connected;
                    host.Changed += OnHostChanged;
                }
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(RobApi2ConnectionState.Connected));
            });
        }

        private void OnHostChanged(string kind, string name, string value)
        {
            if (kind == "online")
            {
                SetState(RobApi2ConnectionState.Lost);
                return;
            }
            if (IsConnected)
            {
                Session.Raise(kind, name, value);
            }
        }

        private void SetState(RobApi2ConnectionState state)
        {
            lock (_lock)
            {
                if (_state == RobApi2ConnectionState.Disconnected)
                {
                    return;
                }
                if (_host != null)
                {
                    _host.Changed -= OnHostChanged;
                }
                _host = null;
                _state = state;
            }
            ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs(state));
        }

        public void Dispose()
        {
            ControllerHost.HostOnline -= OnHostOnline;
            SetState(RobApi2ConnectionState.Disconnected);
            Session.Clear();
        }
    }

    public class ControllerDomain
    {
        private readonly RobApi2Connection _connection;

        internal ControllerDomain(RobApi2Connection connection)
        {
            _connection = connection;
        }

        public Task<bool> IsStartupReadyAsync()
        {
            return Task.FromResult(_connection.Host.StartupReady);
        }
    }
}
