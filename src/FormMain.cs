using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;

namespace SantaKey
{
    /// <summary>
    /// Main form with system tray functionality for COM keyboard wedge
    /// </summary>
    public partial class FormMain : Form
    {
        private SerialPort? comPort;
        private System.Windows.Forms.Timer _scanTimer = null!;
        private System.Windows.Forms.Timer _watchdogTimer = null!;
        private bool _isReconnecting;
        private const int DelayedSuffixMilliseconds = 150;
        private readonly BarcodeStreamParser _barcodeParser = new BarcodeStreamParser(BarcodeEncodingMode.Auto, BarcodeTerminator.Auto);
        private SocketServer socketServer = new SocketServer();

        /// <summary>
        /// Constructor - checks for admin privileges and initializes form
        /// </summary>
        public FormMain()
        {
            // Check if running as administrator
            if (!IsAdministrator())
            {
                // Attempt to restart with admin rights and exit this instance
                RestartAsAdmin();
                // Ends this non-elevated process whether or not the elevated copy started. It runs
                // inside the constructor, before Application.Run, so no window or timer ever
                // exists here.
                Environment.Exit(0);
                return;
            }

            this.InitializeComponent();
            // The form is never shown (SetVisibleCore), so Load is never raised: run its handler here.
            this.FormMain_Load(this, EventArgs.Empty);
            this.FormClosing += FormMain_FormClosing;

            // Timer that flushes a pending scan without terminator
            _scanTimer = new System.Windows.Forms.Timer();
            // A scan without a terminator is flushed 150 ms after its last chunk, the same delay
            // used before a late suffix key.
            _scanTimer.Interval = DelayedSuffixMilliseconds;
            _scanTimer.Tick += ScanTimer_Tick;

            // Timer that watches the connection and reconnects when needed
            _watchdogTimer = new System.Windows.Forms.Timer();
            _watchdogTimer.Interval = 3000;
            _watchdogTimer.Tick += WatchdogTimer_Tick;
            _watchdogTimer.Start();
            
            // Setup tray icon (NotifyIcon)
            this.SetupTrayIcon();
        }

        /// <summary>
        /// Check if application is running with administrator privileges
        /// </summary>
        private bool IsAdministrator()
        {
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                // Under UAC, an administrator account still reports false here until the process
                // is actually elevated.
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// Restart the application with administrator privileges
        /// </summary>
        private void RestartAsAdmin()
        {
            var exePath = Process.GetCurrentProcess().MainModule?.FileName;
            // Without a path no relaunch is tried; the caller still exits.
            if (string.IsNullOrEmpty(exePath)) return;

            var startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true,
                Verb = "runas" // This triggers UAC prompt
            };

            try
            {
                Process.Start(startInfo);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // User cancelled the UAC prompt
                MessageBox.Show("Phần mềm cần quyền Administrator để dán dữ liệu vào các phần mềm bán hàng đang chạy quyền Admin.", 
                    "Yêu cầu quyền Administrator", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Override to prevent window from showing initially
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            // Application.Run shows the form; the first call creates the handle but forces it
            // hidden. The form stays invisible, yet BeginInvoke from the serial thread has a
            // handle to post to.
            if (!this.IsHandleCreated)
            {
                CreateHandle();
                value = false;
            }
            base.SetVisibleCore(value);
        }

        /// <summary>
        /// Setup system tray icon
        /// </summary>
        private void SetupTrayIcon()
        {
            trayIcon.Icon = this.Icon;
            trayIcon.Text = "Santa COM Keyboard (Admin)";
            trayIcon.Visible = true;
        }

        /// <summary>
        /// Form load event
        /// </summary>
        private void FormMain_Load(object? sender, EventArgs e)
        {
            this.tsConnect.Enabled = true;
            this.tsDisconnect.Enabled = false;
            CheckForAutoConnect();
        }

        /// <summary>
        /// Form closing event
        /// </summary>
        private void FormMain_FormClosing(object? sender, FormClosingEventArgs e)
        {
            _scanTimer?.Stop();
            _scanTimer?.Dispose();
            _watchdogTimer?.Stop();
            _watchdogTimer?.Dispose();
            CloseComPort();
        }

        /// <summary>
        /// Connect automatically to the saved port after startup
        /// </summary>
        private async void CheckForAutoConnect()
        {
            await Task.Delay(2000);
            if (Properties.Settings.Default.AutoConnect && !string.IsNullOrEmpty(Properties.Settings.Default.PortName))
            {
                // After the awaited delay this continues on the UI thread, so the reconnect runs
                // there.
                AttemptReconnect(false);
            }
        }

        /// <summary>
        /// Watchdog tick - reconnect when the port was lost
        /// </summary>
        private void WatchdogTimer_Tick(object? sender, EventArgs e)
        {
            // Skips a tick that arrives while an attempt is still running.
            if (_isReconnecting)
            {
                return;
            }

            // Run when auto connect is configured or the user has opened the port
            if (Properties.Settings.Default.AutoConnect || this.tsDisconnect.Enabled)
            {
                if (comPort == null || !comPort.IsOpen)
                {
                    _isReconnecting = true;

                    // Show the connect item while the port is lost or unplugged. Disconnect stays
                    // enabled, so later ticks keep retrying until the user disconnects.
                    this.BeginInvoke(new Action(() =>
                    {
                        this.tsConnect.Enabled = true;
                    }));

                    AttemptReconnect(true);
                    _isReconnecting = false;
                }
            }
        }

        /// <summary>
        /// Try to reopen the saved COM port
        /// </summary>
        private void AttemptReconnect(bool showBalloonNotification)
        {
            string? port = Properties.Settings.Default.PortName;
            if (string.IsNullOrEmpty(port))
            {
                return;
            }

            // An unplugged adapter is not listed, so the method returns without trying to open it.
            if (!SerialPort.GetPortNames().Contains(port))
            {
                return;
            }

            if (!ConnectionForm.IsValidDevice(port, out _))
            {
                return;
            }

            try
            {
                int baud = Properties.Settings.Default.BaudRate;
                int dataBits = Properties.Settings.Default.DataBits;
                // Enum.Parse throws on a saved name it does not know; the catch below swallows it
                // and the watchdog tries again.
                Parity parity = (Parity)Enum.Parse(typeof(Parity), Properties.Settings.Default.Parity);
                StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), Properties.Settings.Default.StopBits);

                // Silent, so background retries never raise a message box.
                if (OpenComPort(port, baud, dataBits, parity, stopBits, true))
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        this.tsConnect.Enabled = false;
                        this.tsDisconnect.Enabled = true;

                        if (showBalloonNotification)
                        {
                            trayIcon.ShowBalloonTip(2000, "Santa COM Keyboard", "Đã khôi phục kết nối với " + port, ToolTipIcon.Info);
                        }
                    }));
                }
            }
            catch (Exception)
            {
                // Keep silent
            }
        }

        /// <summary>
        /// Open the COM port with the given settings
        /// </summary>
        public bool OpenComPort(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits, bool silent = false)
        {
            try
            {
                // Closing first means a reopen never leaves an older port still raising
                // DataReceived. Resetting the parser drops any partial scan from the previous
                // connection.
                CloseComPort();
                _barcodeParser.Reset();

                // The handler reads raw bytes, so Encoding does not affect the parser's input. A
                // threshold of 1 raises DataReceived for every byte batch, so a scan can arrive
                // split across several events.
                comPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits)
                {
                    Encoding = Encoding.UTF8,
                    Handshake = Handshake.None,
                    DtrEnable = false,
                    RtsEnable = false,
                    ReceivedBytesThreshold = 1,
                    WriteTimeout = 1000,
                    ReadTimeout = 3000
                };

                comPort.DataReceived += ComPort_DataReceived;
                comPort.Open();

                // Bytes already buffered at open are dropped, so they are never typed.
                comPort.DiscardInBuffer();
                comPort.DiscardOutBuffer();

                return true;
            }
            catch (Exception ex)
            {
                if (!silent)
                {
                    MessageBox.Show("Lỗi kết nối: " + ex.Message, "Lỗi", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return false;
            }
        }

        /// <summary>
        /// Close and release the COM port
        /// </summary>
        private void CloseComPort()
        {
            // The field is cleared before closing, so ComPort_DataReceived on the serial thread
            // sees null and returns.
            var portToClose = comPort;
            comPort = null;
            if (portToClose == null)
            {
                return;
            }

            try
            {
                portToClose.DataReceived -= ComPort_DataReceived;

                if (portToClose.IsOpen)
                {
                    portToClose.Close();
                }
            }
            catch (Exception)
            {
                // Keep silent
            }
            finally
            {
                // Runs even when Close throws, so the port handle is always released.
                portToClose.Dispose();
                _barcodeParser.Reset();
            }
        }

        /// <summary>
        /// Read incoming bytes and hand complete scans to the UI thread
        /// </summary>
        private void ComPort_DataReceived(object? sender, SerialDataReceivedEventArgs e)
        {
            // Works on a local copy because CloseComPort can clear the field from the UI thread at
            // any moment.
            var port = comPort;
            if (port == null || !port.IsOpen)
            {
                return;
            }

            try
            {
                int bytes = port.BytesToRead;
                if (bytes <= 0)
                {
                    return;
                }

                byte[] buffer = new byte[bytes];
                int read = port.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                {
                    return;
                }

                // Returns only scans ended by a terminator; the rest stays pending inside the
                // parser.
                IReadOnlyList<BarcodeScanResult> completedScans = _barcodeParser.Append(buffer, read);
                // BeginInvoke throws without a live handle, for example during shutdown.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke(new Action(() =>
                {
                    // Restarting the timer on every chunk measures the idle window from the latest
                    // data. Three chunks 50 ms apart flush 150 ms after the third.
                    _scanTimer.Stop();
                    ProcessScanResults(completedScans);

                    if (_barcodeParser.HasPendingData)
                    {
                        _scanTimer.Start();
                    }
                }));
            }
            catch (InvalidOperationException)
            {
                // Keep silent
            }
            catch (Exception)
            {
                // Keep silent
            }
        }

        /// <summary>
        /// Scan timer tick - flush data that arrived without terminator
        /// </summary>
        private void ScanTimer_Tick(object? sender, EventArgs e)
        {
            // Stopped first so one idle period flushes only once.
            _scanTimer.Stop();
            ProcessScanResults(_barcodeParser.FlushIdle());
        }

        private void ProcessScanResults(IReadOnlyList<BarcodeScanResult> scans)
        {
            foreach (var scan in scans)
            {
                DispatchScanData(scan);
            }
        }

        /// <summary>
        /// Clean barcode string - remove control characters and non-printable characters
        /// </summary>
        public static string CleanBarcodeString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // \p{C} removes control and format characters, including CR, LF and Tab: "ABC\r\n"
            // becomes "ABC". Null and empty input are returned unchanged.
            return System.Text.RegularExpressions.Regex.Replace(input, @"\p{C}", string.Empty);
        }

        /// <summary>
        /// Type the text as keystrokes, followed by the suffix key
        /// </summary>
        private static void SendViaKeyboardInput(string text, BarcodeScanResult scan, bool sendSuffixImmediately)
        {
            KeyboardInputSender.SendUnicodeText(text);

            if (string.IsNullOrEmpty(scan.SuffixKey))
            {
                return;
            }

            if (!sendSuffixImmediately)
            {
                // Blocks the UI thread for 150 ms, but only for terminators not listed in
                // IsImmediateSuffix.
                Thread.Sleep(DelayedSuffixMilliseconds);
            }

            if (!KeyboardInputSender.TrySendTerminator(scan.Terminator))
            {
                // Used when the terminator cannot be sent directly; SuffixKey is passed to
                // SendKeys unchanged.
                SendKeys.SendWait(scan.SuffixKey);
            }
        }

        /// <summary>
        /// Send a scan to the selected outputs
        /// </summary>
        private void DispatchScanData(BarcodeScanResult scan)
        {
            string cleanData = CleanBarcodeString(scan.Text);
            if (string.IsNullOrEmpty(cleanData))
            {
                // A scan that is empty after cleaning sends nothing, not even its suffix.
                return;
            }

            bool sendSuffixImmediately = IsImmediateSuffix(scan.Terminator);

            // Output to keyboard
            if (this.tsKeyboardOutput.Checked)
            {
                // Each output has its own try, so a keyboard failure never stops the socket
                // broadcast.
                try
                {
                    SendViaKeyboardInput(cleanData, scan, sendSuffixImmediately);
                }
                catch (Exception)
                {
                    // Keep silent
                }
            }

            // Output to socket clients
            if (this.tsPortOutput.Checked)
            {
                try
                {
                    // Clients receive only the cleaned text, never the suffix.
                    socketServer.broadcastToClients(cleanData);
                }
                catch (Exception)
                {
                    // Keep silent
                }
            }
        }

        private static bool IsImmediateSuffix(BarcodeTerminator terminator)
        {
            return terminator == BarcodeTerminator.CarriageReturn ||
                   terminator == BarcodeTerminator.LineFeed ||
                   terminator == BarcodeTerminator.CarriageReturnLineFeed ||
                   terminator == BarcodeTerminator.Tab;
        }

        /// <summary>
        /// Information menu click - show info form
        /// </summary>
        private void TsInfomation_Click(object? sender, EventArgs e)
        {
            using (var frmInfo = new InformationForm())
            {
                frmInfo.ShowDialog();
            }
        }

        /// <summary>
        /// Exit menu click - close application
        /// </summary>
        private void TsExit_Click(object? sender, EventArgs e)
        {
            this.trayIcon.Visible = false;
            // Raises FormClosing, so the timers stop and the port closes before exit.
            Application.Exit();
        }

        /// <summary>
        /// Connect menu click - show connection dialog
        /// </summary>
        private void TsConnect_Click(object? sender, EventArgs e)
        {
            using (var frmConnect = new ConnectionForm())
            {
                if (frmConnect.ShowDialog() == DialogResult.OK)
                {
                    // Get config from ConnectionForm
                    var config = frmConnect.SelectedConfig;
                    if (config != null)
                    {
                        // Try to open COM port
                        if (OpenComPort(config.PortName, config.BaudRate, config.DataBits, config.Parity, config.StopBits))
                        {
                            this.tsConnect.Enabled = false;
                            this.tsDisconnect.Enabled = true;
                            MessageBox.Show("Kết nối thành công với " + config.PortName + ".", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disconnect menu click - close COM port
        /// </summary>
        private void TsDisconnect_Click(object? sender, EventArgs e)
        {
            CloseComPort();
            // With Disconnect disabled, the watchdog leaves the port closed unless AutoConnect is
            // set.
            this.tsConnect.Enabled = true;
            this.tsDisconnect.Enabled = false;
            MessageBox.Show("Đã ngắt kết nối thành công.", "Thông báo", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
