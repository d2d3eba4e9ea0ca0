using System;
using System.Threading;
using Xunit;
using Xunit.Abstractions;
using PixelPaintGateway.StateMachine;

namespace PixelPaintGateway.Tests
{
    public class ProbeTests
    {
        readonly ITestOutputHelper _out;
        public ProbeTests(ITestOutputHelper o) { _out = o; }
        [Fact]
        public void Probe()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ppg-probe");
            Environment.SetEnvironmentVariable("APPDATA", dir);
            Environment.SetEnvironmentVariable("ROBOT_HOME", dir);
            var engine = new Engine();
            Thread.Sleep(5000);
            _out.WriteLine(engine.Machine.State.ToString());
            _out.WriteLine(engine.Logger.GetAllLogTexts());
        }
    }
}
