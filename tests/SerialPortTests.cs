/*
 * Runs Port against a pseudo-terminal pair made by a shell script, with SerialLine as an xUnit
 * class fixture shared by the three tests. The ends appear in the working directory as COM47,
 * which Port opens, and COM47.peer, which FarEnd opens as a plain file stream for the other side.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using SOLLATRA.Communication.Serial;
using Xunit;

namespace SOLLATRA.Tests
{
    /// <summary>
    /// Opens the socat pty pair from stubs/serial as COM47 in the working directory, where Port
    /// looks for "COM"+n. The test command preloads stubs/serial/ptyshim.so.
    /// </summary>
    public class SerialLine : IDisposable
    {
        public const int N = 47;
        readonly Process socat;

        public SerialLine()
        {
            string dir = Environment.CurrentDirectory;
            var psi = new ProcessStartInfo("sh", "\"" + Path.Combine(Paths.Root, "stubs/serial/comport.sh") + "\" \"" + dir + "\" " + N)
            { UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                // The script prints the socat process id as its first line; keeping that process
                // lets Dispose kill it and delete both links.
                socat = Process.GetProcessById(int.Parse(p.StandardOutput.ReadLine()));
                p.WaitForExit();
            }
        }

        public FileStream FarEnd()
        {
            return new FileStream("COM" + N + ".peer", FileMode.Open, FileAccess.ReadWrite);
        }

        public void Dispose()
        {
            socat.Kill();
            File.Delete("COM" + N);
            File.Delete("COM" + N + ".peer");
        }
    }

    public class SerialPortTests : IClassFixture<SerialLine>
    {
        readonly SerialLine line;

        public SerialPortTests(SerialLine line)
        {
            this.line = line;
        }

        [Fact]
        public void PortOpensWritesClosesAndReopensOnTheLine()
        {
            // No link exists for 48, so Check reports false for it.
            Assert.True(Port.Check(SerialLine.N));
            Assert.False(Port.Check(SerialLine.N + 1));

            var port = new Port(SerialLine.N, 115200);
            using (var far = line.FarEnd())
            {
                Assert.True(port.Open());
                Assert.Equal(3u, port.Write(new byte[] { 1, 2, 3 }));
                var got = new byte[3];
                int n = 0;
                // Read may return fewer bytes than requested, so the loop accumulates until all
                // three arrive.
                while (n < 3)
                    n += far.Read(got, n, 3 - n);
                Assert.Equal(new byte[] { 1, 2, 3 }, got);
                Assert.True(port.Flush(true, true));
                port.Close();
                // The same Port must reopen after Close; the string Write returns 2 for "ok".
                Assert.True(port.Open());
                Assert.Equal(2u, port.Write("ok"));
                port.Close();
            }
        }

        [Fact]
        public void BytesFromTheFarEndComeOutOfRxData()
        {
            var port = new Port(SerialLine.N, 115200);
            byte[] received = null;
            port.RxData += (s, e) => received = ((Port.RXEventArgs)e).buf;
            Assert.True(port.Open());
            port.EnableRxThread();
            using (var far = line.FarEnd())
            {
                far.Write(new byte[] { 0x41, 0x42 }, 0, 2);
                far.Flush();
                // Waits up to 50 × 20 ms = 1 s for both bytes to reach the receive buffer before
                // the handler runs.
                for (int i = 0; i < 50 && port.serialPort.BytesToRead < 2; i++)
                    Thread.Sleep(20);
                // Mono never raises DataReceived, so the handler is called as the port would.
                typeof(Port).GetMethod("DataRxHandler", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(port, new object[] { port.serialPort, null });
            }
            port.Close();
            Assert.Equal(new byte[] { 0x41, 0x42 }, received);
        }

        [Fact]
        public void SetBuffersRefusesSizesThePortRefuses()
        {
            var port = new Port(SerialLine.N, 115200);
            // A first size of 0 or uint.MaxValue makes SetBuffers return false rather than throw.
            Assert.True(port.SetBuffers(8192, 4096));
            Assert.False(port.SetBuffers(0, 4096));
            Assert.False(port.SetBuffers(uint.MaxValue, 4096));
        }
    }
}
