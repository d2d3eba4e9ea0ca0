/*
 * Stand-in for the RobApi2 RAPID domain: tasks and their symbols, persistents and the program
 * execution state of the in-process controller (see ControllerHost). Persistent values are RAPID
 * literals as text: TRUE, 3, "Door".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ABB.Robotics.RobApi2.Paint.Rapid.Symbol;

namespace ABB.Robotics.RobApi2.Paint.Rapid
{
    public enum ExecutionState
    {
        Stopped,
        Running
    }

    public class ExecutionStateEventArgs : EventArgs
    {
        public ExecutionStateEventArgs(ExecutionState state)
        {
            State = state;
        }

        public ExecutionState State { get; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class RapidDomain
    {
        private readonly RobApi2Connection _connection;

        internal RapidDomain(RobApi2Connection connection)
        {
            _connection = connection;
            Tasks = new TaskDomain(connection);
            Execution = new ExecutionDomain(connection);
        }

        public TaskDomain Tasks { get; }

        public ExecutionDomain Execution { get; }

        /// <summary>
        /// Null for a symbol that is not a persistent of its task.
        /// </summary>
        public Task<Persistent> GetPersistentAsync(RobSymbol symbol)
        {
            bool found = symbol.ClassName == "per" && _connection.Host.HasPersistent(symbol.Task, symbol.Name);
            return Task.FromResult(found ? new Persistent(_connection, symbol) : null);
        }
    }

    public class TaskDomain
    {
        private readonly RobApi2Connection _connection;

        internal TaskDomain(RobApi2Connection connection)
        {
            _connection = connection;
        }

        public Task<IEnumerable<RobTask>> GetTasksAsync()
        {
            return Task.FromResult(_connection.Host.TaskNames().Select(n => new RobTask(_connection, n)).ToList().AsEnumerable());
        }
    }

    public class RobTask
    {
        private readonly RobApi2Connection _connection;

        internal RobTask(RobApi2Connection connection, string name)
        {
            _connection = connection;
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Null when the task holds no symbol of that name and type ("per" for persistents).
        /// </summary>
        public Task<RobSymbol> GetTaskSymbolAsync(string symbolName, string symbolType)
        {
            bool found = symbolType == "per" && _connection.Host.HasPersistent(Name, symbolName);
            return Task.FromResult(found ? new RobSymbol(Name, symbolName, symbolType) : null);
        }
    }

    public class ExecutionDomain
    {
        private readonly RobApi2Connection _connection;

        internal ExecutionDomain(RobApi2Connection connection)
        {
            _connection = connection;
        }

        public Task<ExecutionState> GetExecutionStateAsync()
        {
            return Task.FromResult(_connection.Host.ExecutionState);
        }

        public Task AddHandlerToChangedEvent(EventHandler<ExecutionStateEventArgs> handler)
        {
            _connection.Session.Subscribe("execution", string.Empty, handler,
                v => handler(this, new ExecutionStateEventArgs(Enum.Parse<ExecutionState>(v))));
            return Task.CompletedTask;
        }

        public Task RemoveHandlerToChangedEvent(EventHandler<ExecutionStateEventArgs> handler)
        {
            _connection.Session.Unsubscribe("execution", string.Empty, handler);
            return Task.CompletedTask;
        }
    }

    public class Persistent
    {
        private readonly RobApi2Connection _connection;
        private readonly RobSymbol _symbol;

        internal Persistent(RobApi2Connection connection, RobSymbol symbol)
        {
            _connection = connection;
            _symbol = symbol;
        }

        /// <summary>
        /// The controller's current value.
        /// </summary>
        public string Value => _connection.Host.GetPersistent(_symbol.Name);

        public Task<string> GetValueAsync()
        {
            return Task.FromResult(Value);
        }

        /// <summary>
        /// False while the connection is down.
        /// </summary>
        public Task<bool> SetValueAsync(string value)
        {
            return Task.FromResult(_connection.IsConnected && _connection.Host.SetPersistent(_symbol.Name, value));
        }

        /// <summary>
        /// Writes the text as a RAPID string literal.
        /// </summary>
        public Task<bool> SetStringValueAsync(string value)
        {
            return SetValueAsync("\"" + value + "\"");
        }

        public Task AddHandlerToChangedEvent(EventHandler<ValueChangedEventArgs> handler)
        {
            _connection.Session.Subscribe("persistent", _symbol.Name, handler, v => handler(this, new ValueChangedEventArgs(v)));
            return Task.CompletedTask;
        }

        public Task RemoveHandlerToChangedEvent(EventHandler<ValueChangedEventArgs> handler)
        {
            _connection.Session.Unsubscribe("persistent", _symbol.Name, handler);
            return Task.CompletedTask;
        }
    }
}

namespace ABB.Robotics.RobApi2.Paint.Rapid.Symbol
{
    public class RobSymbol
    {
        internal RobSymbol(string task, string name, string className)
        {
            Task = task;
            Name = name;
            ClassName = className;
        }

        public string Task { get; }

        public string Name { get; }

        public string ClassName { get; }
    }
}
