// Stand-in for System.IO.Ports.SerialPort, compiled into SantaKey.exe where it is not built on
// Windows (a global using alias makes it the files' SerialPort). Mono's SerialPort never raises
// DataReceived, throws on ReceivedBytesThreshold and cannot open a pseudo-terminal, such as the
// simulated scanner's. This one opens the device with libc, leaves its line settings as they are,
// reads it on a background thread and raises DataReceived there; IsOpen turns false when the
// device goes away (the scanner unplugged).
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;

namespace Stubs
{
    public class SerialPort : IDisposable
    {
        private const int O_RDWR = 2;
        private const int O_NOCTTY = 0x100;
        private const short POLLIN = 1;
        private const int TCIFLUSH = 0;
        private const int TCOFLUSH = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int open(string path, int flags);

        [DllImport("libc")]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int poll(ref PollFd fds, uint nfds, int timeout);

        [DllImport("libc", SetLastError = true)]
        private static extern int read(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int tcflush(int fd, int queueSelector);

        private readonly string portName;
        private readonly Queue<byte> received = new Queue<byte>();
        private int fd = -1;
        private Thread? reader;
        private volatile bool closing;
        private volatile bool isOpen;

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            this.portName = portName;
        }

        public Encoding Encoding { get; set; } = Encoding.ASCII;
        public Handshake Handshake { get; set; }
        public bool DtrEnable { get; set; }
        public bool RtsEnable { get; set; }
        public int ReceivedBytesThreshold { get; set; } = 1;
        public int WriteTimeout { get; set; } = -1;
        public int ReadTimeout { get; set; } = -1;
        public bool IsOpen => isOpen;

        public event SerialDataReceivedEventHandler? DataReceived;

        public static string[] GetPortNames() => System.IO.Ports.SerialPort.GetPortNames();

        public int BytesToRead
        {
            get
            {
                lock (received)
                {
                    return received.Count;
                }
            }
        }

        public void Open()
        {
            fd = open(portName, O_RDWR | O_NOCTTY);
            if (fd < 0)
            {
                throw new IOException($"The port '{portName}' could not be opened (errno {Marshal.GetLastWin32Error()}).");
            }
            // A real port takes nothing while it is closed; a pseudo-terminal keeps what was written.
            tcflush(fd, TCIFLUSH);
            closing = false;
            isOpen = true;
            reader = new Thread(ReadLoop) { IsBackground = true };
            reader.Start();
        }

        private void ReadLoop()
        {
            var buffer = new byte[4096];
            while (!closing)
            {
                var pollFd = new PollFd { fd = fd, events = POLLIN };
                int ready = poll(ref pollFd, 1, 100);
                if (ready == 0 || (ready < 0 && Marshal.GetLastWin32Error() == 4 /* EINTR */))
                {
                    continue;
                }
                // Hang-up or error without data: the device is gone.
                int count = ready > 0 && (pollFd.revents & POLLIN) != 0 ? read(fd, buffer, (IntPtr)buffer.Length) : -1;
                if (count <= 0)
                {
                    break;
                }

                int waiting;
                lock (received)
                {
                    for (int i = 0; i < count; i++)
                    {
                        received.Enqueue(buffer[i]);
                    }
                    waiting = received.Count;
                    Monitor.PulseAll(received);
                }
                if (waiting >= ReceivedBytesThreshold)
                {
                    // SerialDataReceivedEventArgs has no public constructor; the handlers read the port itself.
                    DataReceived?.Invoke(this, null!);
                }
            }
            isOpen = false;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            lock (received)
            {
                if (received.Count == 0 && !Monitor.Wait(received, ReadTimeout))
                {
                    throw new TimeoutException("The operation has timed out.");
                }
                int n = Math.Min(count, received.Count);
                for (int i = 0; i < n; i++)
                {
                    buffer[offset + i] = received.Dequeue();
                }
                return n;
            }
        }

        public void DiscardInBuffer()
        {
            tcflush(fd, TCIFLUSH);
            lock (received)
            {
                received.Clear();
            }
        }

        public void DiscardOutBuffer()
        {
            tcflush(fd, TCOFLUSH);
        }

        /// <summary>
        /// Stops the reading thread before the device is closed, so no more bytes are taken
        /// </summary>
        public void Close()
        {
            closing = true;
            reader?.Join();
            reader = null;
            if (fd >= 0)
            {
                close(fd);
                fd = -1;
            }
            isOpen = false;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
