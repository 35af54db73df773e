using System;
using System.Windows.Forms;

namespace SantaKey
{
    public partial class InformationForm : Form
    {
        // Components from Designer
        private System.ComponentModel.IContainer? components = null;
        private Label lblProductName;
        private Label lblVersion;
        private Button btnClose;

        public InformationForm()
        {
            // InitializeComponent must run first because it creates lblVersion. Setting its Text
            // before that would throw a NullReferenceException.
            InitializeComponent();
            // Phiên bản lấy từ thông tin của chương trình
            lblVersion.Text = "Phiên bản " + Application.ProductVersion;
        }

        private void btnClose_Click(object? sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Giải phóng các tài nguyên đã sử dụng.
        /// </summary>
        /// <param name="disposing">True nếu managed resources nên được loại bỏ.</param>
        protected override void Dispose(bool disposing)
        {
            // components stays null unless the designer adds components that need disposing, so it
            // has to be checked first.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            lblProductName = new Label();
            lblVersion = new Label();
            btnClose = new Button();
            this.SuspendLayout();
            // 
            // lblProductName
            // 
            lblProductName.AutoSize = true;
            lblProductName.Font = new System.Drawing.Font("Segoe UI", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblProductName.Location = new System.Drawing.Point(40, 30);
            lblProductName.Name = "lblProductName";
            lblProductName.Size = new System.Drawing.Size(260, 38);
            lblProductName.TabIndex = 0;
            lblProductName.Text = "Santa COM Keyboard";
            // 
            // lblVersion
            // 
            lblVersion.AutoSize = true;
            lblVersion.Location = new System.Drawing.Point(40, 85);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new System.Drawing.Size(120, 30);
            lblVersion.TabIndex = 1;
            lblVersion.Text = "Phiên bản";
            // 
            // btnClose
            // 
            btnClose.Location = new System.Drawing.Point(145, 150);
            btnClose.Margin = new Padding(4);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(155, 54);
            btnClose.TabIndex = 2;
            btnClose.Text = "&Đóng";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // 
            // InformationForm
            // 
            this.AcceptButton = btnClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 30F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(445, 230);
            this.Controls.Add(btnClose);
            this.Controls.Add(lblVersion);
            this.Controls.Add(lblProductName);
            this.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InformationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Thông tin";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
