namespace RentaZo.CP.ServerManager.Configuration {
    partial class IpAddressFilteringControl {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtIpPart4 = new System.Windows.Forms.TextBox();
            this.btnRemove = new System.Windows.Forms.Button();
            this.rbLimitConnections = new System.Windows.Forms.RadioButton();
            this.txtIpPart3 = new System.Windows.Forms.TextBox();
            this.rbEnableAllConnections = new System.Windows.Forms.RadioButton();
            this.lbIpAddress = new System.Windows.Forms.ListBox();
            this.txtIpPart2 = new System.Windows.Forms.TextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.txtIpPart1 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label3.Location = new System.Drawing.Point(52, 132);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(8, 16);
            this.label3.TabIndex = 4;
            this.label3.Text = ".";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label2.Location = new System.Drawing.Point(92, 132);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(8, 16);
            this.label2.TabIndex = 6;
            this.label2.Text = ".";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txtIpPart4
            // 
            this.txtIpPart4.Location = new System.Drawing.Point(140, 128);
            this.txtIpPart4.MaxLength = 3;
            this.txtIpPart4.Name = "txtIpPart4";
            this.txtIpPart4.Size = new System.Drawing.Size(32, 20);
            this.txtIpPart4.TabIndex = 9;
            this.txtIpPart4.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtIpPart4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtIp_KeyPress);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(276, 127);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(100, 23);
            this.btnRemove.TabIndex = 11;
            this.btnRemove.Text = "&Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.BtnRemove_Click);
            // 
            // rbLimitConnections
            // 
            this.rbLimitConnections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rbLimitConnections.Location = new System.Drawing.Point(4, 28);
            this.rbLimitConnections.Name = "rbLimitConnections";
            this.rbLimitConnections.Size = new System.Drawing.Size(366, 20);
            this.rbLimitConnections.TabIndex = 1;
            this.rbLimitConnections.Text = "&Limit connections to a list of IP addresses";
            this.rbLimitConnections.UseVisualStyleBackColor = true;
            // 
            // txtIpPart3
            // 
            this.txtIpPart3.Location = new System.Drawing.Point(100, 128);
            this.txtIpPart3.MaxLength = 3;
            this.txtIpPart3.Name = "txtIpPart3";
            this.txtIpPart3.Size = new System.Drawing.Size(32, 20);
            this.txtIpPart3.TabIndex = 7;
            this.txtIpPart3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtIpPart3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtIp_KeyPress);
            // 
            // rbEnableAllConnections
            // 
            this.rbEnableAllConnections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rbEnableAllConnections.Checked = true;
            this.rbEnableAllConnections.Location = new System.Drawing.Point(4, 4);
            this.rbEnableAllConnections.Name = "rbEnableAllConnections";
            this.rbEnableAllConnections.Size = new System.Drawing.Size(366, 20);
            this.rbEnableAllConnections.TabIndex = 0;
            this.rbEnableAllConnections.TabStop = true;
            this.rbEnableAllConnections.Text = "Allow all co&nnections";
            this.rbEnableAllConnections.UseVisualStyleBackColor = true;
            this.rbEnableAllConnections.CheckedChanged += new System.EventHandler(this.RbEnableAllConnections_CheckedChanged);
            // 
            // lbIpAddress
            // 
            this.lbIpAddress.FormattingEnabled = true;
            this.lbIpAddress.Location = new System.Drawing.Point(20, 52);
            this.lbIpAddress.Name = "lbIpAddress";
            this.lbIpAddress.Size = new System.Drawing.Size(356, 69);
            this.lbIpAddress.TabIndex = 2;
            // 
            // txtIpPart2
            // 
            this.txtIpPart2.Location = new System.Drawing.Point(60, 128);
            this.txtIpPart2.MaxLength = 3;
            this.txtIpPart2.Name = "txtIpPart2";
            this.txtIpPart2.Size = new System.Drawing.Size(32, 20);
            this.txtIpPart2.TabIndex = 5;
            this.txtIpPart2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtIpPart2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtIp_KeyPress);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(176, 127);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(96, 23);
            this.btnAdd.TabIndex = 10;
            this.btnAdd.Text = "A&dd";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.BtnAdd_Click);
            // 
            // txtIpPart1
            // 
            this.txtIpPart1.Location = new System.Drawing.Point(20, 128);
            this.txtIpPart1.MaxLength = 3;
            this.txtIpPart1.Name = "txtIpPart1";
            this.txtIpPart1.Size = new System.Drawing.Size(32, 20);
            this.txtIpPart1.TabIndex = 3;
            this.txtIpPart1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtIpPart1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtIp_KeyPress);
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label4.Location = new System.Drawing.Point(132, 132);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(8, 16);
            this.label4.TabIndex = 8;
            this.label4.Text = ".";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // IpAddressFilteringControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtIpPart4);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.rbLimitConnections);
            this.Controls.Add(this.txtIpPart3);
            this.Controls.Add(this.rbEnableAllConnections);
            this.Controls.Add(this.lbIpAddress);
            this.Controls.Add(this.txtIpPart2);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.txtIpPart1);
            this.Controls.Add(this.label4);
            this.Name = "IpAddressFilteringControl";
            this.Size = new System.Drawing.Size(380, 155);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtIpPart4;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.RadioButton rbLimitConnections;
        private System.Windows.Forms.TextBox txtIpPart3;
        private System.Windows.Forms.RadioButton rbEnableAllConnections;
        private System.Windows.Forms.ListBox lbIpAddress;
        private System.Windows.Forms.TextBox txtIpPart2;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.TextBox txtIpPart1;
        private System.Windows.Forms.Label label4;
    }
}
