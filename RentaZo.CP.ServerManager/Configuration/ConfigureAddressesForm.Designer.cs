namespace RentaZo.CP.ServerManager.Configuration
{
    partial class ConfigureAddressesForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureAddressesForm));
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tpProtocol = new System.Windows.Forms.TabPage();
            this.btnBrowseCertificate = new System.Windows.Forms.Button();
            this.txtCertificateThumbprint = new System.Windows.Forms.TextBox();
            this.lblCertificateThumbprint = new System.Windows.Forms.Label();
            this.rbHttps = new System.Windows.Forms.RadioButton();
            this.rbHttp = new System.Windows.Forms.RadioButton();
            this.lblSelectProtocol = new System.Windows.Forms.Label();
            this.tpContentService = new System.Windows.Forms.TabPage();
            this.gbContentIpAddressFiltering = new System.Windows.Forms.GroupBox();
            this.iafcContentServiceAddresses = new IpAddressFilteringControl();
            this.gbContentServiceAddress = new System.Windows.Forms.GroupBox();
            this.txtContentServiceAddress = new System.Windows.Forms.TextBox();
            this.lblContentServiceAddressesDescription = new System.Windows.Forms.Label();
            this.tpManagementService = new System.Windows.Forms.TabPage();
            this.gbManagementApiKey = new System.Windows.Forms.GroupBox();
            this.managementApiKeyGenerationControl = new ApiKeyGenerationControl();
            this.gbManagementIpAddressFiltering = new System.Windows.Forms.GroupBox();
            this.iafcManagementServiceAddresses = new IpAddressFilteringControl();
            this.gbManagementServiceAddress = new System.Windows.Forms.GroupBox();
            this.txtManagementServiceAddress = new System.Windows.Forms.TextBox();
            this.lblManagementServiceAddressesDescription = new System.Windows.Forms.Label();
            this.tpCallbackApiKeys = new System.Windows.Forms.TabPage();
            this.apikeyListview = new System.Windows.Forms.ListView();
            this.columnHeaderAddress = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderApikey = new System.Windows.Forms.ColumnHeader();
            this.btnEditCallbackApiKey = new System.Windows.Forms.Button();
            this.btnDeleteApiKey = new System.Windows.Forms.Button();
            this.btnAddCallbackApiKey = new System.Windows.Forms.Button();
            this.lblCallbackApiKeysDescription = new System.Windows.Forms.Label();
            this.tpLicenses = new System.Windows.Forms.TabPage();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tpProtocol.SuspendLayout();
            this.tpContentService.SuspendLayout();
            this.gbContentIpAddressFiltering.SuspendLayout();
            this.gbContentServiceAddress.SuspendLayout();
            this.tpManagementService.SuspendLayout();
            this.gbManagementApiKey.SuspendLayout();
            this.gbManagementIpAddressFiltering.SuspendLayout();
            this.gbManagementServiceAddress.SuspendLayout();
            this.tpCallbackApiKeys.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(420, 416);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnSave.Location = new System.Drawing.Point(339, 416);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 1;
            this.btnSave.Text = "OK";
            this.btnSave.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tpProtocol);
            this.tabControl1.Controls.Add(this.tpContentService);
            this.tabControl1.Controls.Add(this.tpManagementService);
            this.tabControl1.Controls.Add(this.tpCallbackApiKeys);
            this.tabControl1.Controls.Add(this.tpLicenses);
            this.tabControl1.Location = new System.Drawing.Point(8, 8);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(569, 400);
            this.tabControl1.TabIndex = 0;
            // 
            // tpProtocol
            // 
            this.tpProtocol.Controls.Add(this.btnBrowseCertificate);
            this.tpProtocol.Controls.Add(this.txtCertificateThumbprint);
            this.tpProtocol.Controls.Add(this.lblCertificateThumbprint);
            this.tpProtocol.Controls.Add(this.rbHttps);
            this.tpProtocol.Controls.Add(this.rbHttp);
            this.tpProtocol.Controls.Add(this.lblSelectProtocol);
            this.tpProtocol.Location = new System.Drawing.Point(4, 22);
            this.tpProtocol.Name = "tpProtocol";
            this.tpProtocol.Padding = new System.Windows.Forms.Padding(3);
            this.tpProtocol.Size = new System.Drawing.Size(561, 374);
            this.tpProtocol.TabIndex = 0;
            this.tpProtocol.Text = "Protocol";
            this.tpProtocol.UseVisualStyleBackColor = true;
            // 
            // btnBrowseCertificate
            // 
            this.btnBrowseCertificate.Location = new System.Drawing.Point(440, 87);
            this.btnBrowseCertificate.Name = "btnBrowseCertificate";
            this.btnBrowseCertificate.Size = new System.Drawing.Size(75, 23);
            this.btnBrowseCertificate.TabIndex = 5;
            this.btnBrowseCertificate.Text = "Browse";
            this.btnBrowseCertificate.UseVisualStyleBackColor = true;
            this.btnBrowseCertificate.Click += new System.EventHandler(this.BtnBrowseCertificate_Click);
            // 
            // txtCertificateThumbprint
            // 
            this.txtCertificateThumbprint.Location = new System.Drawing.Point(164, 88);
            this.txtCertificateThumbprint.Name = "txtCertificateThumbprint";
            this.txtCertificateThumbprint.Size = new System.Drawing.Size(270, 20);
            this.txtCertificateThumbprint.TabIndex = 4;
            // 
            // lblCertificateThumbprint
            // 
            this.lblCertificateThumbprint.AutoSize = true;
            this.lblCertificateThumbprint.Location = new System.Drawing.Point(52, 91);
            this.lblCertificateThumbprint.Name = "lblCertificateThumbprint";
            this.lblCertificateThumbprint.Size = new System.Drawing.Size(106, 13);
            this.lblCertificateThumbprint.TabIndex = 3;
            this.lblCertificateThumbprint.Text = "Certificate thumbprint";
            // 
            // rbHttps
            // 
            this.rbHttps.AutoSize = true;
            this.rbHttps.Location = new System.Drawing.Point(34, 59);
            this.rbHttps.Name = "rbHttps";
            this.rbHttps.Size = new System.Drawing.Size(61, 17);
            this.rbHttps.TabIndex = 2;
            this.rbHttps.Text = "HTTPS";
            this.rbHttps.UseVisualStyleBackColor = true;
            this.rbHttps.CheckedChanged += new System.EventHandler(this.RbHttps_CheckedChanged);
            // 
            // rbHttp
            // 
            this.rbHttp.AutoSize = true;
            this.rbHttp.Checked = true;
            this.rbHttp.Location = new System.Drawing.Point(34, 36);
            this.rbHttp.Name = "rbHttp";
            this.rbHttp.Size = new System.Drawing.Size(54, 17);
            this.rbHttp.TabIndex = 1;
            this.rbHttp.TabStop = true;
            this.rbHttp.Text = "HTTP";
            this.rbHttp.UseVisualStyleBackColor = true;
            // 
            // lblSelectProtocol
            // 
            this.lblSelectProtocol.AutoSize = true;
            this.lblSelectProtocol.Location = new System.Drawing.Point(8, 8);
            this.lblSelectProtocol.Name = "lblSelectProtocol";
            this.lblSelectProtocol.Size = new System.Drawing.Size(258, 13);
            this.lblSelectProtocol.TabIndex = 0;
            this.lblSelectProtocol.Text = "Select which protocol should content connector use.";
            // 
            // tpContentService
            // 
            this.tpContentService.Controls.Add(this.gbContentIpAddressFiltering);
            this.tpContentService.Controls.Add(this.gbContentServiceAddress);
            this.tpContentService.Controls.Add(this.lblContentServiceAddressesDescription);
            this.tpContentService.Location = new System.Drawing.Point(4, 22);
            this.tpContentService.Name = "tpContentService";
            this.tpContentService.Padding = new System.Windows.Forms.Padding(3);
            this.tpContentService.Size = new System.Drawing.Size(561, 374);
            this.tpContentService.TabIndex = 1;
            this.tpContentService.Text = "Content service";
            this.tpContentService.UseVisualStyleBackColor = true;
            // 
            // gbContentIpAddressFiltering
            // 
            this.gbContentIpAddressFiltering.Controls.Add(this.iafcContentServiceAddresses);
            this.gbContentIpAddressFiltering.Location = new System.Drawing.Point(11, 102);
            this.gbContentIpAddressFiltering.Name = "gbContentIpAddressFiltering";
            this.gbContentIpAddressFiltering.Size = new System.Drawing.Size(540, 188);
            this.gbContentIpAddressFiltering.TabIndex = 2;
            this.gbContentIpAddressFiltering.TabStop = false;
            this.gbContentIpAddressFiltering.Text = "IP address filtering";
            // 
            // iafcContentServiceAddresses
            // 
            this.iafcContentServiceAddresses.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.iafcContentServiceAddresses.Location = new System.Drawing.Point(8, 20);
            this.iafcContentServiceAddresses.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.iafcContentServiceAddresses.Name = "iafcContentServiceAddresses";
            this.iafcContentServiceAddresses.Size = new System.Drawing.Size(525, 161);
            this.iafcContentServiceAddresses.TabIndex = 0;
            // 
            // gbContentServiceAddress
            // 
            this.gbContentServiceAddress.Controls.Add(this.txtContentServiceAddress);
            this.gbContentServiceAddress.Location = new System.Drawing.Point(11, 42);
            this.gbContentServiceAddress.Name = "gbContentServiceAddress";
            this.gbContentServiceAddress.Size = new System.Drawing.Size(540, 51);
            this.gbContentServiceAddress.TabIndex = 1;
            this.gbContentServiceAddress.TabStop = false;
            this.gbContentServiceAddress.Text = "Service address";
            // 
            // txtContentServiceAddress
            // 
            this.txtContentServiceAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtContentServiceAddress.Location = new System.Drawing.Point(8, 20);
            this.txtContentServiceAddress.Name = "txtContentServiceAddress";
            this.txtContentServiceAddress.Size = new System.Drawing.Size(525, 20);
            this.txtContentServiceAddress.TabIndex = 0;
            this.txtContentServiceAddress.Text = "http://";
            // 
            // lblContentServiceAddressesDescription
            // 
            this.lblContentServiceAddressesDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblContentServiceAddressesDescription.Location = new System.Drawing.Point(8, 8);
            this.lblContentServiceAddressesDescription.Name = "lblContentServiceAddressesDescription";
            this.lblContentServiceAddressesDescription.Size = new System.Drawing.Size(546, 40);
            this.lblContentServiceAddressesDescription.TabIndex = 0;
            this.lblContentServiceAddressesDescription.Text = "Configure the address on which the content connector server communicates with rentaZo and rentaZo TMS, and add the IP addresses from where content connector clients are allowed to access the server.";
            // 
            // tpManagementService
            // 
            this.tpManagementService.Controls.Add(this.gbManagementApiKey);
            this.tpManagementService.Controls.Add(this.gbManagementIpAddressFiltering);
            this.tpManagementService.Controls.Add(this.gbManagementServiceAddress);
            this.tpManagementService.Controls.Add(this.lblManagementServiceAddressesDescription);
            this.tpManagementService.Location = new System.Drawing.Point(4, 22);
            this.tpManagementService.Name = "tpManagementService";
            this.tpManagementService.Padding = new System.Windows.Forms.Padding(3);
            this.tpManagementService.Size = new System.Drawing.Size(561, 374);
            this.tpManagementService.TabIndex = 2;
            this.tpManagementService.Text = "Management service";
            this.tpManagementService.UseVisualStyleBackColor = true;
            // 
            // gbManagementApiKey
            // 
            this.gbManagementApiKey.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gbManagementApiKey.Controls.Add(this.managementApiKeyGenerationControl);
            this.gbManagementApiKey.Location = new System.Drawing.Point(11, 291);
            this.gbManagementApiKey.Name = "gbManagementApiKey";
            this.gbManagementApiKey.Size = new System.Drawing.Size(540, 76);
            this.gbManagementApiKey.TabIndex = 3;
            this.gbManagementApiKey.TabStop = false;
            this.gbManagementApiKey.Text = "API key";
            // 
            // managementApiKeyGenerationControl
            // 
            this.managementApiKeyGenerationControl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.managementApiKeyGenerationControl.ApiKey = "";
            this.managementApiKeyGenerationControl.IsApiKeyEnabled = false;
            this.managementApiKeyGenerationControl.Location = new System.Drawing.Point(8, 20);
            this.managementApiKeyGenerationControl.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.managementApiKeyGenerationControl.Name = "managementApiKeyGenerationControl";
            this.managementApiKeyGenerationControl.Size = new System.Drawing.Size(525, 51);
            this.managementApiKeyGenerationControl.TabIndex = 0;
            // 
            // gbManagementIpAddressFiltering
            // 
            this.gbManagementIpAddressFiltering.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gbManagementIpAddressFiltering.Controls.Add(this.iafcManagementServiceAddresses);
            this.gbManagementIpAddressFiltering.Location = new System.Drawing.Point(11, 102);
            this.gbManagementIpAddressFiltering.Name = "gbManagementIpAddressFiltering";
            this.gbManagementIpAddressFiltering.Size = new System.Drawing.Size(540, 183);
            this.gbManagementIpAddressFiltering.TabIndex = 2;
            this.gbManagementIpAddressFiltering.TabStop = false;
            this.gbManagementIpAddressFiltering.Text = "IP address filtering";
            // 
            // iafcManagementServiceAddresses
            // 
            this.iafcManagementServiceAddresses.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.iafcManagementServiceAddresses.Location = new System.Drawing.Point(8, 20);
            this.iafcManagementServiceAddresses.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.iafcManagementServiceAddresses.Name = "iafcManagementServiceAddresses";
            this.iafcManagementServiceAddresses.Size = new System.Drawing.Size(525, 161);
            this.iafcManagementServiceAddresses.TabIndex = 0;
            // 
            // gbManagementServiceAddress
            // 
            this.gbManagementServiceAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.gbManagementServiceAddress.Controls.Add(this.txtManagementServiceAddress);
            this.gbManagementServiceAddress.Location = new System.Drawing.Point(11, 42);
            this.gbManagementServiceAddress.Name = "gbManagementServiceAddress";
            this.gbManagementServiceAddress.Size = new System.Drawing.Size(540, 51);
            this.gbManagementServiceAddress.TabIndex = 1;
            this.gbManagementServiceAddress.TabStop = false;
            this.gbManagementServiceAddress.Text = "Service address";
            // 
            // txtManagementServiceAddress
            // 
            this.txtManagementServiceAddress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtManagementServiceAddress.Location = new System.Drawing.Point(8, 20);
            this.txtManagementServiceAddress.Name = "txtManagementServiceAddress";
            this.txtManagementServiceAddress.Size = new System.Drawing.Size(525, 20);
            this.txtManagementServiceAddress.TabIndex = 0;
            this.txtManagementServiceAddress.Text = "http://";
            // 
            // lblManagementServiceAddressesDescription
            // 
            this.lblManagementServiceAddressesDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblManagementServiceAddressesDescription.Location = new System.Drawing.Point(8, 8);
            this.lblManagementServiceAddressesDescription.Name = "lblManagementServiceAddressesDescription";
            this.lblManagementServiceAddressesDescription.Size = new System.Drawing.Size(546, 40);
            this.lblManagementServiceAddressesDescription.TabIndex = 0;
            this.lblManagementServiceAddressesDescription.Text = "Configure the address on which the content connector server communicates with rentaZo and rentaZo TMS, and add the IP addresses from where content connector clients are allowed to access the server.";
            // 
            // tpCallbackApiKeys
            // 
            this.tpCallbackApiKeys.Controls.Add(this.apikeyListview);
            this.tpCallbackApiKeys.Controls.Add(this.btnEditCallbackApiKey);
            this.tpCallbackApiKeys.Controls.Add(this.btnDeleteApiKey);
            this.tpCallbackApiKeys.Controls.Add(this.btnAddCallbackApiKey);
            this.tpCallbackApiKeys.Controls.Add(this.lblCallbackApiKeysDescription);
            this.tpCallbackApiKeys.Location = new System.Drawing.Point(4, 22);
            this.tpCallbackApiKeys.Name = "tpCallbackApiKeys";
            this.tpCallbackApiKeys.Padding = new System.Windows.Forms.Padding(3);
            this.tpCallbackApiKeys.Size = new System.Drawing.Size(561, 374);
            this.tpCallbackApiKeys.TabIndex = 3;
            this.tpCallbackApiKeys.Text = "Callback API keys";
            this.tpCallbackApiKeys.UseVisualStyleBackColor = true;
            // 
            // apikeyListview
            // 
            this.apikeyListview.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAddress,
            this.columnHeaderApikey});
            this.apikeyListview.FullRowSelect = true;
            this.apikeyListview.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.apikeyListview.HideSelection = false;
            this.apikeyListview.Location = new System.Drawing.Point(11, 70);
            this.apikeyListview.MultiSelect = false;
            this.apikeyListview.Name = "apikeyListview";
            this.apikeyListview.Size = new System.Drawing.Size(535, 241);
            this.apikeyListview.TabIndex = 4;
            this.apikeyListview.UseCompatibleStateImageBehavior = false;
            this.apikeyListview.View = System.Windows.Forms.View.Details;
            this.apikeyListview.SelectedIndexChanged += new System.EventHandler(this.LstCallbackAddresses_SelectedIndexChanged);
            // 
            // columnHeaderAddress
            // 
            this.columnHeaderAddress.Text = "Address";
            this.columnHeaderAddress.Width = 267;
            // 
            // columnHeaderApikey
            // 
            this.columnHeaderApikey.Text = "API key";
            this.columnHeaderApikey.Width = 246;
            // 
            // btnEditCallbackApiKey
            // 
            this.btnEditCallbackApiKey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEditCallbackApiKey.Location = new System.Drawing.Point(339, 328);
            this.btnEditCallbackApiKey.Name = "btnEditCallbackApiKey";
            this.btnEditCallbackApiKey.Size = new System.Drawing.Size(100, 23);
            this.btnEditCallbackApiKey.TabIndex = 1;
            this.btnEditCallbackApiKey.Text = "Edit";
            this.btnEditCallbackApiKey.UseVisualStyleBackColor = true;
            this.btnEditCallbackApiKey.Click += new System.EventHandler(this.BtnEditCallbackApiKey_Click);
            // 
            // btnDeleteApiKey
            // 
            this.btnDeleteApiKey.Location = new System.Drawing.Point(444, 328);
            this.btnDeleteApiKey.Name = "btnDeleteApiKey";
            this.btnDeleteApiKey.Size = new System.Drawing.Size(100, 23);
            this.btnDeleteApiKey.TabIndex = 3;
            this.btnDeleteApiKey.Text = "Remove";
            this.btnDeleteApiKey.UseVisualStyleBackColor = true;
            this.btnDeleteApiKey.Click += new System.EventHandler(this.BtnDeleteApiKey_Click);
            // 
            // btnAddCallbackApiKey
            // 
            this.btnAddCallbackApiKey.Location = new System.Drawing.Point(233, 328);
            this.btnAddCallbackApiKey.Name = "btnAddCallbackApiKey";
            this.btnAddCallbackApiKey.Size = new System.Drawing.Size(100, 23);
            this.btnAddCallbackApiKey.TabIndex = 1;
            this.btnAddCallbackApiKey.Text = "Add";
            this.btnAddCallbackApiKey.UseVisualStyleBackColor = true;
            this.btnAddCallbackApiKey.Click += new System.EventHandler(this.BtnAddCallbackApiKey_Click);
            // 
            // lblCallbackApiKeysDescription
            // 
            this.lblCallbackApiKeysDescription.Location = new System.Drawing.Point(8, 8);
            this.lblCallbackApiKeysDescription.Name = "lblCallbackApiKeysDescription";
            this.lblCallbackApiKeysDescription.Size = new System.Drawing.Size(547, 35);
            this.lblCallbackApiKeysDescription.TabIndex = 1;
            this.lblCallbackApiKeysDescription.Text = "Add the API keys that different rentaZo TMS servers use for their content connector callback endpoints.";
            // 
            // tpLicenses
            // 
            this.tpLicenses.Location = new System.Drawing.Point(4, 22);
            this.tpLicenses.Name = "tpLicenses";
            this.tpLicenses.Size = new System.Drawing.Size(561, 374);
            this.tpLicenses.TabIndex = 4;
            this.tpLicenses.Text = "Licenses";
            this.tpLicenses.UseVisualStyleBackColor = true;
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.CausesValidation = false;
            this.btnHelp.Location = new System.Drawing.Point(501, 416);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(75, 23);
            this.btnHelp.TabIndex = 3;
            this.btnHelp.Text = "Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.BtnHelp_Click);
            // 
            // ConfigureAddressesForm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(584, 451);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigureAddressesForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "rentaZo content connector configuration";
            this.Load += new System.EventHandler(this.ConfigureAddressesForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.tpProtocol.ResumeLayout(false);
            this.tpProtocol.PerformLayout();
            this.tpContentService.ResumeLayout(false);
            this.gbContentIpAddressFiltering.ResumeLayout(false);
            this.gbContentServiceAddress.ResumeLayout(false);
            this.gbContentServiceAddress.PerformLayout();
            this.tpManagementService.ResumeLayout(false);
            this.gbManagementApiKey.ResumeLayout(false);
            this.gbManagementIpAddressFiltering.ResumeLayout(false);
            this.gbManagementServiceAddress.ResumeLayout(false);
            this.gbManagementServiceAddress.PerformLayout();
            this.tpCallbackApiKeys.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tpProtocol;
        private System.Windows.Forms.TabPage tpContentService;
        private System.Windows.Forms.TabPage tpManagementService;
        private IpAddressFilteringControl iafcContentServiceAddresses;
        private System.Windows.Forms.Label lblContentServiceAddressesDescription;
        private System.Windows.Forms.TextBox txtContentServiceAddress;
        private System.Windows.Forms.Label lblManagementServiceAddressesDescription;
        private IpAddressFilteringControl iafcManagementServiceAddresses;
        private System.Windows.Forms.TextBox txtManagementServiceAddress;
        private System.Windows.Forms.RadioButton rbHttps;
        private System.Windows.Forms.RadioButton rbHttp;
        private System.Windows.Forms.Label lblSelectProtocol;
        private System.Windows.Forms.TextBox txtCertificateThumbprint;
        private System.Windows.Forms.Label lblCertificateThumbprint;
        private System.Windows.Forms.Button btnBrowseCertificate;
        private System.Windows.Forms.GroupBox gbContentIpAddressFiltering;
        private System.Windows.Forms.GroupBox gbContentServiceAddress;
        private System.Windows.Forms.GroupBox gbManagementServiceAddress;
        private System.Windows.Forms.GroupBox gbManagementApiKey;
        private ApiKeyGenerationControl managementApiKeyGenerationControl;
        private System.Windows.Forms.GroupBox gbManagementIpAddressFiltering;
        private System.Windows.Forms.TabPage tpCallbackApiKeys;
        private System.Windows.Forms.Label lblCallbackApiKeysDescription;
        private System.Windows.Forms.Button btnAddCallbackApiKey;
        private System.Windows.Forms.Button btnEditCallbackApiKey;
        private System.Windows.Forms.Button btnDeleteApiKey;
        public System.Windows.Forms.TabPage tpLicenses;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.ListView apikeyListview;
        private System.Windows.Forms.ColumnHeader columnHeaderAddress;
        private System.Windows.Forms.ColumnHeader columnHeaderApikey;
    }
}
