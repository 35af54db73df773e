namespace SantaKey
{
    partial class FormMain
    {
        private System.ComponentModel.IContainer? components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            trayIcon = new NotifyIcon(components);
            trayMenu = new ContextMenuStrip(components);
            tsInfomation = new ToolStripMenuItem();
            tsConnect = new ToolStripMenuItem();
            tsDisconnect = new ToolStripMenuItem();
            tsSeparator = new ToolStripSeparator();
            tsKeyboardOutput = new ToolStripMenuItem();
            tsPortOutput = new ToolStripMenuItem();
            tsOutputSeparator = new ToolStripSeparator();
            tsExit = new ToolStripMenuItem();
            trayMenu.SuspendLayout();
            SuspendLayout();
            // 
            // trayIcon
            // 
            trayIcon.ContextMenuStrip = trayMenu;
            trayIcon.Icon = (Icon)resources.GetObject("trayIcon.Icon");
            trayIcon.Text = "Santa COM Keyboard";
            trayIcon.Visible = true;
            // 
            // trayMenu
            // 
            trayMenu.ImageScalingSize = new Size(24, 24);
            trayMenu.Items.AddRange(new ToolStripItem[] { tsInfomation, tsConnect, tsDisconnect, tsSeparator, tsKeyboardOutput, tsPortOutput, tsOutputSeparator, tsExit });
            trayMenu.Name = "trayMenu";
            trayMenu.Size = new Size(214, 234);
            // 
            // tsInfomation
            // 
            tsInfomation.Name = "tsInfomation";
            tsInfomation.Size = new Size(182, 32);
            tsInfomation.Text = "Thông tin";
            tsInfomation.Click += TsInfomation_Click;
            // 
            // tsConnect
            // 
            tsConnect.Name = "tsConnect";
            tsConnect.Size = new Size(182, 32);
            tsConnect.Text = "Kết nối...";
            tsConnect.Click += TsConnect_Click;
            // 
            // tsDisconnect
            // 
            tsDisconnect.Name = "tsDisconnect";
            tsDisconnect.Size = new Size(182, 32);
            tsDisconnect.Text = "Ngắt kết nối";
            tsDisconnect.Click += TsDisconnect_Click;
            // 
            // tsSeparator
            // 
            tsSeparator.Name = "tsSeparator";
            tsSeparator.Size = new Size(210, 6);
            // 
            // tsKeyboardOutput
            // 
            tsKeyboardOutput.Checked = true;
            tsKeyboardOutput.CheckOnClick = true;
            tsKeyboardOutput.CheckState = CheckState.Checked;
            tsKeyboardOutput.Name = "tsKeyboardOutput";
            tsKeyboardOutput.Size = new Size(213, 32);
            tsKeyboardOutput.Text = "Bàn phím";
            // 
            // tsPortOutput
            // 
            tsPortOutput.Checked = true;
            tsPortOutput.CheckOnClick = true;
            tsPortOutput.CheckState = CheckState.Checked;
            tsPortOutput.Name = "tsPortOutput";
            tsPortOutput.Size = new Size(213, 32);
            tsPortOutput.Text = "Truyền vào cổng";
            // 
            // tsOutputSeparator
            // 
            tsOutputSeparator.Name = "tsOutputSeparator";
            tsOutputSeparator.Size = new Size(210, 6);
            // 
            // tsExit
            // 
            tsExit.Name = "tsExit";
            tsExit.Size = new Size(182, 32);
            tsExit.Text = "Thoát";
            tsExit.Click += TsExit_Click;
            // 
            // FormMain
            // 
            AutoScaleDimensions = new SizeF(11F, 29F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(312, 103);
            Font = new Font("Arial Narrow", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "FormMain";
            Text = "Kết nối cổng COM";
            Load += FormMain_Load;
            trayMenu.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private NotifyIcon trayIcon;
        private ContextMenuStrip trayMenu;
        private ToolStripMenuItem tsInfomation;
        private ToolStripMenuItem tsConnect;
        private ToolStripMenuItem tsDisconnect;
        private ToolStripSeparator tsSeparator;
        private ToolStripMenuItem tsKeyboardOutput;
        private ToolStripMenuItem tsPortOutput;
        private ToolStripSeparator tsOutputSeparator;
        private ToolStripMenuItem tsExit;
    }
}
