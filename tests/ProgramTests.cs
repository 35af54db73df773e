/*
 * These xUnit tests drive the main form the way the program runs it, sharing one form, message
 * loop and socket server across every test in the class through the fixture. They reach private
 * fields and the watchdog handler by reflection and always touch UI state through Invoke on the
 * loop thread. Socket clients connect over loopback TCP and read newline-ended lines. Serial input
 * comes from a socat pty pair, so the tests need socat on the machine.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Xunit;

namespace SantaKey.Tests
{
    /// <summary>
    /// FormMain as Program.Main runs it: made and run by a message loop on a thread of its own.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public FormMain Form { get; private set; } = null!;

        public ProgramFixture()
        {
            // The event is set in finally, so the wait below ends even if constructing the form
            // throws.
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        Form = new FormMain();
                        // Reading Handle creates the window handle on this thread, which Invoke
                        // from test threads needs even though the form is never shown.
                        _ = Form.Handle;
                    }
                    finally
                    {
                        ready.Set();
                    }
                    // Run with no form keeps the loop alive until ExitThread is called on this
                    // thread.
                    Application.Run();
                }) { IsBackground = true };
                // WinForms controls need a single-threaded apartment.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
        }

        public T Field<T>(string name)
        {
            // An unknown name yields a null FieldInfo and a NullReferenceException; a wrong T
            // fails the cast.
            return (T)typeof(FormMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(Form);
        }

        public void Dispose()
        {
            // ExitThread acts on the calling thread's loop, so it is marshalled to the form's
            // thread.
            Form.Invoke(new Action(Application.ExitThread));
        }
    }

    public class ProgramTests : IClassFixture<ProgramFixture>
    {
        private readonly ProgramFixture program;

        public ProgramTests(ProgramFixture program)
        {
            this.program = program;
        }

        private static StreamReader ConnectClient(out TcpClient client)
        {
            // The 5000 ms timeout makes ReadLine fail with an IOException instead of hanging when
            // an expected line never arrives.
            client = new TcpClient("127.0.0.1", SocketServer.Port) { ReceiveTimeout = 5000 };
            // The server accepts clients in the background.
            Thread.Sleep(300);
            return new StreamReader(client.GetStream(), Encoding.UTF8);
        }

        [Fact]
        public void BroadcastReachesEveryClientAndSkipsAClosedOne()
        {
            var server = program.Field<SocketServer>("socketServer");
            var first = ConnectClient(out TcpClient firstClient);
            var second = ConnectClient(out TcpClient secondClient);
            using (secondClient)
            {
                server.broadcastToClients("ONE");
                server.broadcastToClients("TWO");
                Assert.Equal("ONE", first.ReadLine());
                Assert.Equal("TWO", first.ReadLine());
                Assert.Equal("ONE", second.ReadLine());
                Assert.Equal("TWO", second.ReadLine());

                // After the first client closes, the second must still get both later broadcasts
                // in order.
                firstClient.Close();
                server.broadcastToClients("THREE");
                server.broadcastToClients("FOUR");
                Assert.Equal("THREE", second.ReadLine());
                Assert.Equal("FOUR", second.ReadLine());
            }
        }

        /// <summary>
        /// A scanner on a pty pair made by socat: what is written to scanner arrives on port.
        /// </summary>
        private static Process PlugScanner(out string port, out string scanner)
        {
            // A fresh folder per call keeps the link names from colliding between tests or runs.
            string folder = Path.Combine(Path.GetTempPath(), "santakey-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            port = Path.Combine(folder, "port");
            scanner = Path.Combine(folder, "scanner");
            // The two raw ptys have echo off, so bytes such as CR pass through unchanged and
            // nothing is sent back.
            var socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={port} pty,raw,echo=0,link={scanner}") { UseShellExecute = false })!;
            // This polls for both links for at most 50 × 100 ms = 5 s and returns regardless.
            for (int i = 0; i < 50 && !(File.Exists(port) && File.Exists(scanner)); i++)
            {
                Thread.Sleep(100);
            }
            return socat;
        }

        private static void UnplugScanner(Process socat, string port)
        {
            socat.Kill();
            Directory.Delete(Path.GetDirectoryName(port)!, true);
        }

        [Fact]
        public void ScansFromThePortReachSocketClientsWhilePortOutputIsChecked()
        {
            using (var socat = PlugScanner(out string port, out string scanner))
            {
                try
                {
                    void Scan(string text) => File.WriteAllBytes(scanner, Encoding.UTF8.GetBytes(text));
                    void SetPortOutput(bool on) => program.Form.Invoke(new Action(() => program.Field<ToolStripMenuItem>("tsPortOutput").Checked = on));

                    Assert.True(program.Form.OpenComPort(port, 9600, 8, Parity.None, StopBits.One, true));
                    var client = ConnectClient(out TcpClient tcpClient);
                    using (tcpClient)
                    {
                        Scan("ABC\u0001123\r");
                        Assert.Equal("ABC123", client.ReadLine());
                        // Without terminator the scan is flushed after the idle time.
                        Scan("NOEND");
                        Assert.Equal("NOEND", client.ReadLine());

                        // The menu item belongs to the loop thread, so it is changed there.
                        SetPortOutput(false);
                        Scan("OFF\r");
                        // The pause lets "OFF" be read while output is off. The next line the
                        // client reads must be "ON", which proves "OFF" never went out.
                        Thread.Sleep(300);
                        SetPortOutput(true);
                        Scan("ON\r");
                        Assert.Equal("ON", client.ReadLine());
                    }
                }
                finally
                {
                    UnplugScanner(socat, port);
                }
            }
        }

        [Fact]
        public void WatchdogKeepsRetryingAPortThatTheUserOpenedAndLost()
        {
            using (var socat = PlugScanner(out string port, out _))
            {
                // Opened as "Kết nối..." opens it, without AutoConnect; then the adapter is unplugged.
                Assert.True(program.Form.OpenComPort(port, 9600, 8, Parity.None, StopBits.One, true));
                // The test sets Enabled on the disconnect item to mark the port as one the user
                // opened.
                program.Form.Invoke(new Action(() => program.Field<ToolStripMenuItem>("tsDisconnect").Enabled = true));
                UnplugScanner(socat, port);
                // The port sees the hang-up on its own reader thread.
                object comPort = program.Field<object>("comPort");
                var isOpen = comPort.GetType().GetProperty("IsOpen")!;
                // Waits up to 5 s for IsOpen to turn false, read by reflection since the field is
                // handled as object.
                for (int i = 0; i < 50 && (bool)isOpen.GetValue(comPort); i++)
                {
                    Thread.Sleep(100);
                }

                // This tick cannot reopen the missing port; it must leave the next ticks retrying.
                var tick = typeof(FormMain).GetMethod("WatchdogTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance)!;
                // The handler runs on the loop thread with a null sender, as a timer tick would.
                program.Form.Invoke(new Action(() => tick.Invoke(program.Form, new object?[] { null, EventArgs.Empty })));
                // Invoke returns object, so the result is unboxed to bool.
                Assert.True((bool)program.Form.Invoke(new Func<bool>(() => program.Field<ToolStripMenuItem>("tsDisconnect").Enabled)));
            }
        }
    }
}
