/*
 * Stand-in for the RobApi2 IO system domain: the IO signals of the in-process controller (see
 * ControllerHost).
 */
using System;
using System.Threading.Tasks;

namespace ABB.Robotics.RobApi2.Paint.IoSystem
{
    public class IoSignalChangedEventArgs : EventArgs
    {
    }

    public class IoSystemDomain
    {
        private readonly RobApi2Connection _connection;

        internal IoSystemDomain(RobApi2Connection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Null for a signal that the controller does not have.
        /// </summary>
        public Task<IoSignal> GetIoSignalAsync(string signalName)
        {
            return Task.FromResult(_connection.Host.HasSignal(signalName) ? new IoSignal(_connection, signalName) : null);
        }
    }

    public class IoSignal
    {
        private readonly RobApi2Connection _connection;

        internal IoSignal(RobApi2Connection connection, string name)
        {
            _connection = connection;
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// False while the connection is down.
        /// </summary>
        public Task<bool> SetValue(string value)
        {
            return Task.FromResult(_connection.IsConnected && _connection.Host.SetSignal(Name, value));
        }

        public Task RemoveHandlerToChangedEvent(EventHandler<IoSignalChangedEventArgs> handler)
        {
            _connection.Session.Unsubscribe("signal", Name, handler);
            return Task.CompletedTask;
        }
    }
}
