/*
 * A dialog that collects serial port settings, checks that the chosen COM port belongs to a USB
 * device on a fixed VID/PID list, and hands back a SerialPortConfig. On Load the combo boxes are
 * filled with defaults, which saved application settings then overwrite. On Connect the port is
 * checked first, then the device through a WMI query, then each remaining field. Only when every
 * check passes is SelectedConfig built, saved to settings and the dialog closed with OK. Cancel
 * closes without setting SelectedConfig.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Windows.Forms;

namespace SantaKey
{
    public partial class ConnectionForm : Form
    {
        // --- Định nghĩa Lớp lưu trữ ID của Thiết bị ĐƯỢC PHÉP ---
        public struct DeviceId
        {
            public string VID;
            public string PID;
            public string Description; 

            /// <summary>
            /// Upper-cases VID and PID so that entries match the upper-cased IDs that IsValidDevice
            /// extracts; a null vid or pid throws here.
            /// </summary>
            public DeviceId(string vid, string pid, string desc)
            {
                VID = vid.ToUpper();
                PID = pid.ToUpper();
                Description = desc;
            }
        }
        // -----------------------------------------------------
        
        // --- Danh sách ID CHÍNH THỨC (BÌNH THƯỜNG) ---
        public static readonly DeviceId[] AllowedDevices = new DeviceId[]
        {
            // iMarcone MC-9103L
            new DeviceId("0525", "A4A7", "iMarcone MC-9103L"),
            // iMarcone MC-9103E
            new DeviceId("AF99", "8003", "iMarcone MC-9103E"),
            // iMarcone MC-3303L
            new DeviceId("152A", "880F", "iMarcone MC-3303L"),
            // iMarcone MC-3003HRB
            new DeviceId("1A86", "7523", "iMarcone MC-3003HRB"),

            // Heroje H2900
            new DeviceId("0483", "5740", "Heroje H2900"),

            // Heroje C1271
            new DeviceId("1A86", "7523", "Heroje C1271"),
            
            // HPRT P410
            new DeviceId("E851", "2102", "HPRT P410"),

            // HPRT N101
            new DeviceId("18D1", "1009", "HPRT N101"),
        };
        // -----------------------------------------------------
        
        /// <summary>
        /// Thuộc tính để lưu trữ cấu hình kết nối mà người dùng đã chọn.
        /// </summary>
        public SerialPortConfig SelectedConfig { get; private set; }

        // Components from Designer
        private System.ComponentModel.IContainer components = null;
        private ComboBox cboComPort;
        private Label lblComPort;
        private Label lblBaudrate;
        private ComboBox cboBaudrate;
        private ComboBox cboDataBits;
        private Label lblDatabits;
        private ComboBox cboStopBits;
        private Label lblStopBits;
        private ComboBox cboParity;
        private Label lblParity;
        private Button btnCancel;
        private Button btnConnect;
        private CheckBox chkAutoConnect;

        public ConnectionForm()
        {
            InitializeComponent();
        }

        private void ConnectionForm_Load(object sender, EventArgs e)
        {
            // Lấy danh sách các cổng COM có sẵn trên hệ thống
            string[] ports = SerialPort.GetPortNames();
            // Port names are read from the system at load time; if there are none the COM combo
            // stays unselected and Connect rejects the click.
            cboComPort.Items.AddRange(ports);

            // Thiết lập các giá trị mặc định
            if (ports.Length > 0) cboComPort.SelectedIndex = 0;
            cboBaudrate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            cboBaudrate.SelectedIndex = 0;

            cboDataBits.Items.AddRange(new object[] { "5", "6", "7", "8" });
            // Index 3 selects "8" data bits, and index 0 above selects 9600 baud.
            cboDataBits.SelectedIndex = 3;

            // Items are boxed Parity values, which is why btnConnect_Click can cast SelectedItem
            // straight back to Parity.
            cboParity.DataSource = Enum.GetValues(typeof(Parity));
            cboParity.SelectedItem = Parity.None;

            // StopBits.None is filtered out, leaving One, Two and OnePointFive as StopBits values
            // that btnConnect_Click casts back the same way.
            cboStopBits.DataSource = Enum.GetValues(typeof(StopBits)).Cast<StopBits>().Where(sb => sb != StopBits.None).ToList();
            cboStopBits.SelectedItem = StopBits.One;

            // Tải cài đặt đã lưu
            LoadSavedSettings();
        }

        /// <summary>
        /// Tải lại thông số kết nối từ Properties.Settings.Default
        /// </summary>
        private void LoadSavedSettings()
        {
            // Settings are applied one by one inside a single try, so a failure stops at that
            // line. For example, a stored Parity string that Enum.Parse rejects leaves port, baud
            // and data bits restored but stop bits and auto-connect at their defaults.
            try
            {
                // Kiểm tra xem có settings nào đã lưu chưa (VD: PortName)
                if (!string.IsNullOrEmpty(Properties.Settings.Default.PortName))
                {
                    // BaudRate and DataBits are turned into strings because those combo items are
                    // strings.
                    cboComPort.SelectedItem = Properties.Settings.Default.PortName;
                    cboBaudrate.SelectedItem = Properties.Settings.Default.BaudRate.ToString();
                    cboDataBits.SelectedItem = Properties.Settings.Default.DataBits.ToString();
                    cboParity.SelectedItem = (Parity)Enum.Parse(typeof(Parity), Properties.Settings.Default.Parity);
                    cboStopBits.SelectedItem = (StopBits)Enum.Parse(typeof(StopBits), Properties.Settings.Default.StopBits);
                    chkAutoConnect.Checked = Properties.Settings.Default.AutoConnect;
                }
                else
                {
                    // Nếu không có settings, dùng giá trị mặc định đã set trong Load
                    if (cboComPort.Items.Count > 0) cboComPort.SelectedIndex = 0;
                    // These are the same defaults as ConnectionForm_Load, reapplied when no port
                    // name has been saved.
                    cboBaudrate.SelectedIndex = 0;
                    cboDataBits.SelectedIndex = 3;
                }
            }
            catch
            {
                // Bỏ qua lỗi nếu settings bị lỗi hoặc file config không tồn tại
            }
        }

        /// <summary>
        /// Checks run in a fixed order and return at the first failure after a message, so nothing
        /// is saved and the dialog stays open until all pass.
        /// </summary>
        private void btnConnect_Click(object sender, EventArgs e)
        {
            // 2. Validation (Kiểm tra tính hợp lệ)
            string? selectedComPort = cboComPort.SelectedItem?.ToString();

            // 2.1. Kiểm tra nếu Cổng COM chưa được chọn
            if (string.IsNullOrWhiteSpace(selectedComPort))
            {
                MessageBox.Show("Vui lòng chọn cổng COM.", "Lỗi Cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            
            // *** KIỂM TRA THIẾT BỊ ĐƯỢC PHÉP ***
            if (!IsValidDevice(selectedComPort, out string detectedDeviceName))
            {
                 // detectedDeviceName holds either the unsupported VID/PID text or the no-device
                 // text from IsValidDevice. The device check comes before the field checks, so an
                 // unlisted device is refused whatever the other settings are.
                 MessageBox.Show($"Lỗi: {detectedDeviceName}.\nKết nối bị từ chối vì lý do bảo mật.", "Thiết bị không hợp lệ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                 return; // Ngăn chặn kết nối
            }
            // ******************************************************************************

            // 2.2. Kiểm tra và chuyển đổi Baudrate
            if (cboBaudrate.SelectedItem == null || !int.TryParse(cboBaudrate.SelectedItem.ToString(), out int baudRate) || baudRate <= 0)
            {
                // The parse and the > 0 test cover both an empty selection and a non-numeric item.
                MessageBox.Show("Vui lòng chọn Tốc độ Baud Rate hợp lệ.", "Lỗi Cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 2.3. Kiểm tra và chuyển đổi DataBit
            if (cboDataBits.SelectedItem == null || !int.TryParse(cboDataBits.SelectedItem.ToString(), out int dataBit))
            {
                // Only parsing is checked here; the 5 to 8 range comes from the fixed list filled
                // in ConnectionForm_Load.
                MessageBox.Show("Vui lòng chọn Data Bits hợp lệ.", "Lỗi Cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // 2.4. Kiểm tra và chuyển đổi Parity
            if (cboParity.SelectedItem == null)
            {
                MessageBox.Show("Vui lòng chọn giá trị Parity.", "Lỗi Cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Parity parity = (Parity)cboParity.SelectedItem;

            // 2.5. Kiểm tra và chuyển đổi Stopbit
            if (cboStopBits.SelectedItem == null)
            {
                MessageBox.Show("Vui lòng chọn giá trị Stop Bits.", "Lỗi Cấu hình", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            StopBits stopBit = (StopBits)cboStopBits.SelectedItem;

            // 3. Tạo đối tượng Cấu hình an toàn và hoàn chỉnh
            SelectedConfig = new SerialPortConfig
            {
                PortName = selectedComPort,
                BaudRate = baudRate,
                DataBits = dataBit,
                Parity = parity,
                StopBits = stopBit
            };

            // Lưu lại thông số kết nối
            Properties.Settings.Default.PortName = SelectedConfig.PortName;
            // Settings are written only after every check passes. Parity and StopBits are stored
            // as enum names so LoadSavedSettings can Enum.Parse them back, and Save keeps them for
            // the next run.
            Properties.Settings.Default.BaudRate = SelectedConfig.BaudRate;
            Properties.Settings.Default.DataBits = SelectedConfig.DataBits;
            Properties.Settings.Default.Parity = SelectedConfig.Parity.ToString();
            Properties.Settings.Default.StopBits = SelectedConfig.StopBits.ToString();
            Properties.Settings.Default.AutoConnect = chkAutoConnect.Checked;
            Properties.Settings.Default.Save();
            

            // 5. ĐẶT DIALOG RESULT LÀ OK và ĐÓNG FORM.
            DialogResult = DialogResult.OK;
            // DialogResult is set before Close so the caller sees OK and can then read
            // SelectedConfig.
            Close();
        }


        /// <summary>
        /// Tìm thiết bị Plug and Play sau cổng COM qua WMI và kiểm tra VID/PID với AllowedDevices
        /// </summary>
        public static bool IsValidDevice(string portName, out string deviceName)
        {
            // Matches Plug and Play entities whose Caption contains the port name in parentheses;
            // for example, portName COM3 gives the pattern '%(COM3)%'.
            string query = "SELECT * FROM Win32_PnPEntity WHERE Caption LIKE '%(" + portName + ")%'";
            using (var searcher = new ManagementObjectSearcher(query))
            {
                // Only the first entity returned is examined, because both paths inside the loop
                // return.
                foreach (ManagementBaseObject device in searcher.Get())
                {
                    // VD: USB\VID_1A86&PID_7523\5&2B8F0A3C&0&2
                    string pnpDeviceId = (device["PNPDeviceID"]?.ToString() ?? string.Empty).ToUpper();
                    // Group 1 holds the four hex digits after VID_ or PID_, so the example ID
                    // above gives vid 1A86 and pid 7523. An ID without that part yields an empty
                    // string, which no allowed entry matches.
                    string vid = System.Text.RegularExpressions.Regex.Match(pnpDeviceId, "VID_([0-9A-F]{4})").Groups[1].Value;
                    string pid = System.Text.RegularExpressions.Regex.Match(pnpDeviceId, "PID_([0-9A-F]{4})").Groups[1].Value;

                    // Entries are checked in array order and the first matching pair wins, so
                    // 1A86/7523, listed twice, reports iMarcone MC-3003HRB.
                    foreach (DeviceId allowed in AllowedDevices)
                    {
                        if (allowed.VID == vid && allowed.PID == pid)
                        {
                            deviceName = allowed.Description;
                            return true;
                        }
                    }

                    deviceName = $"Thiết bị VID_{vid} PID_{pid} không được hỗ trợ";
                    return false;
                }
            }

            // This is reached when the WMI query returns no entity for the port.
            deviceName = "Không tìm thấy thiết bị trên cổng " + portName;
            return false;
        }

        private void btnCancel_Click(object? sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Giải phóng các tài nguyên đã sử dụng.
        /// </summary>
        /// <param name="disposing">True nếu managed resources nên được loại bỏ.</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose, and Form then releases
            // the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds the controls and wires btnConnect_Click, btnCancel_Click and ConnectionForm_Load.
        /// Every combo uses DropDownList, so only listed items can be chosen.
        /// </summary>
        private void InitializeComponent()
        {
            cboComPort = new ComboBox();
            lblComPort = new Label();
            lblBaudrate = new Label();
            cboBaudrate = new ComboBox();
            cboDataBits = new ComboBox();
            lblDatabits = new Label();
            cboStopBits = new ComboBox();
            lblStopBits = new Label();
            cboParity = new ComboBox();
            lblParity = new Label();
            btnCancel = new Button();
            btnConnect = new Button();
            chkAutoConnect = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // cboComPort
            // 
            cboComPort.DropDownStyle = ComboBoxStyle.DropDownList;
            cboComPort.FormattingEnabled = true;
            cboComPort.Location = new System.Drawing.Point(207, 45);
            cboComPort.Margin = new Padding(4);
            cboComPort.Name = "cboComPort";
            cboComPort.Size = new System.Drawing.Size(184, 38);
            cboComPort.TabIndex = 0;
            // 
            // lblComPort
            // 
            lblComPort.AutoSize = true;
            lblComPort.Location = new System.Drawing.Point(73, 45);
            lblComPort.Margin = new Padding(4, 0, 4, 0);
            lblComPort.Name = "lblComPort";
            lblComPort.Size = new System.Drawing.Size(126, 30);
            lblComPort.TabIndex = 1;
            lblComPort.Text = "Cổng COM:";
            lblComPort.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblBaudrate
            // 
            lblBaudrate.AutoSize = true;
            lblBaudrate.Location = new System.Drawing.Point(94, 116);
            lblBaudrate.Margin = new Padding(4, 0, 4, 0);
            lblBaudrate.Name = "lblBaudrate";
            lblBaudrate.Size = new System.Drawing.Size(105, 30);
            lblBaudrate.TabIndex = 2;
            lblBaudrate.Text = "Baudrate:";
            lblBaudrate.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboBaudrate
            // 
            cboBaudrate.DropDownStyle = ComboBoxStyle.DropDownList;
            cboBaudrate.FormattingEnabled = true;
            cboBaudrate.Location = new System.Drawing.Point(207, 116);
            cboBaudrate.Margin = new Padding(4);
            cboBaudrate.Name = "cboBaudrate";
            cboBaudrate.Size = new System.Drawing.Size(184, 38);
            cboBaudrate.TabIndex = 3;
            // 
            // cboDataBits
            // 
            cboDataBits.DropDownStyle = ComboBoxStyle.DropDownList;
            cboDataBits.FormattingEnabled = true;
            cboDataBits.Location = new System.Drawing.Point(207, 191);
            cboDataBits.Margin = new Padding(4);
            cboDataBits.Name = "cboDataBits";
            cboDataBits.Size = new System.Drawing.Size(184, 38);
            cboDataBits.TabIndex = 5;
            // 
            // lblDatabits
            // 
            lblDatabits.AutoSize = true;
            lblDatabits.Location = new System.Drawing.Point(97, 191);
            lblDatabits.Margin = new Padding(4, 0, 4, 0);
            lblDatabits.Name = "lblDatabits";
            lblDatabits.Size = new System.Drawing.Size(102, 30);
            lblDatabits.TabIndex = 4;
            lblDatabits.Text = "Data bits:";
            lblDatabits.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboStopBits
            // 
            cboStopBits.DropDownStyle = ComboBoxStyle.DropDownList;
            cboStopBits.FormattingEnabled = true;
            cboStopBits.Location = new System.Drawing.Point(207, 264);
            cboStopBits.Margin = new Padding(4);
            cboStopBits.Name = "cboStopBits";
            cboStopBits.Size = new System.Drawing.Size(119, 38);
            cboStopBits.TabIndex = 7;
            // 
            // lblStopBits
            // 
            lblStopBits.AutoSize = true;
            lblStopBits.Location = new System.Drawing.Point(97, 264);
            lblStopBits.Margin = new Padding(4, 0, 4, 0);
            lblStopBits.Name = "lblStopBits";
            lblStopBits.Size = new System.Drawing.Size(102, 30);
            lblStopBits.TabIndex = 6;
            lblStopBits.Text = "Stop Bits:";
            lblStopBits.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cboParity
            // 
            cboParity.DropDownStyle = ComboBoxStyle.DropDownList;
            cboParity.FormattingEnabled = true;
            cboParity.Location = new System.Drawing.Point(207, 337);
            cboParity.Margin = new Padding(4);
            cboParity.Name = "cboParity";
            cboParity.Size = new System.Drawing.Size(119, 38);
            cboParity.TabIndex = 9;
            // 
            // lblParity
            // 
            lblParity.AutoSize = true;
            lblParity.Location = new System.Drawing.Point(128, 337);
            lblParity.Margin = new Padding(4, 0, 4, 0);
            lblParity.Name = "lblParity";
            lblParity.Size = new System.Drawing.Size(71, 30);
            lblParity.TabIndex = 8;
            lblParity.Text = "Parity:";
            lblParity.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnCancel
            // 
            btnCancel.Location = new System.Drawing.Point(73, 460);
            btnCancel.Margin = new Padding(4);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(155, 54);
            btnCancel.TabIndex = 10;
            btnCancel.Text = "&Hủy bỏ";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // btnConnect
            // 
            btnConnect.Location = new System.Drawing.Point(274, 460);
            btnConnect.Margin = new Padding(4);
            btnConnect.Name = "btnConnect";
            btnConnect.Size = new System.Drawing.Size(155, 54);
            btnConnect.TabIndex = 11;
            btnConnect.Text = "&Kết nối";
            btnConnect.UseVisualStyleBackColor = true;
            btnConnect.Click += btnConnect_Click;
            // 
            // chkAutoConnect
            // 
            this.chkAutoConnect.AutoSize = true;
            this.chkAutoConnect.Location = new System.Drawing.Point(207, 396);
            this.chkAutoConnect.Name = "chkAutoConnect";
            this.chkAutoConnect.Size = new System.Drawing.Size(195, 34);
            this.chkAutoConnect.TabIndex = 12;
            this.chkAutoConnect.Text = "Tự động Kết nối";
            this.chkAutoConnect.UseVisualStyleBackColor = true;
            // 
            // ConnectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 30F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(498, 544);
            this.Controls.Add(this.chkAutoConnect);
            this.Controls.Add(btnConnect);
            this.Controls.Add(btnCancel);
            this.Controls.Add(cboParity);
            this.Controls.Add(lblParity);
            this.Controls.Add(cboStopBits);
            this.Controls.Add(lblStopBits);
            this.Controls.Add(cboDataBits);
            this.Controls.Add(lblDatabits);
            this.Controls.Add(cboBaudrate);
            this.Controls.Add(lblBaudrate);
            this.Controls.Add(lblComPort);
            this.Controls.Add(cboComPort);
            this.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4);
            this.Name = "ConnectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ConnectionForm";
            this.Load += new System.EventHandler(this.ConnectionForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
