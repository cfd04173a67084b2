namespace RentaZo.CP.ServerManager.Maintenance
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	partial class MaintenanceForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MaintenanceForm));
			this.group_Maintenance = new GroupBox();
			this.panel_Import = new Panel();
			this.lb_importHelp = new Label();
			this.icon_importHelp = new PictureBox();
			this.lb_Importwarning = new Label();
			this.lb_Importerror = new Label();
			this.lb_Importsuccess = new Label();
			this.icon_Importerror = new PictureBox();
			this.icon_Importsuccess = new PictureBox();
			this.btn_BrowseImp = new Button();
			this.lbl_FileLocationImp = new Label();
			this.icon_Importwarning = new PictureBox();
			this.tb_FileLocationImp = new TextBox();
			this.radio_Import = new RadioButton();
			this.panel_Export = new Panel();
			this.lb_exportHelp = new Label();
			this.icon_exportHelp = new PictureBox();
			this.lb_Exporterror = new Label();
			this.lb_Exportsuccess = new Label();
			this.lb_Exportinfo = new Label();
			this.icon_Exporterror = new PictureBox();
			this.icon_Exportsuccess = new PictureBox();
			this.btn_BrowseExp = new Button();
			this.lbl_FileLocationExp = new Label();
			this.icon_Exportinfo = new PictureBox();
			this.tb_FileLocationExp = new TextBox();
			this.radio_Export = new RadioButton();
			this.panel_Dbcleanup = new Panel();
			this.lb_cleanupHelp = new Label();
			this.icon_cleanupHelp = new PictureBox();
			this.tx_Cleanupcmd = new TextBox();
			this.lb_Cleanuperror = new Label();
			this.lb_Cleanupsuccess = new Label();
			this.lb_Cleanupwarning = new Label();
			this.lb_Cleanupinfo = new Label();
			this.icon_Cleanupwarning = new PictureBox();
			this.icon_Cleanuperror = new PictureBox();
			this.icon_Cleanupsuccess = new PictureBox();
			this.icon_Cleanupinfo = new PictureBox();
			this.check_Unsafe = new CheckBox();
			this.radio_Dbcleanup = new RadioButton();
			this.btn_Back = new Button();
			this.btn_Next = new Button();
			this.btn_Cancel = new Button();
			this.dlg_OpenFile = new OpenFileDialog();
			this.dlg_selectFolder = new FolderBrowserDialog();
			this.dlg_saveDialog = new SaveFileDialog();
			this.group_Maintenance.SuspendLayout();
			this.panel_Import.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.icon_importHelp)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Importerror)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Importsuccess)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Importwarning)).BeginInit();
			this.panel_Export.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.icon_exportHelp)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Exporterror)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Exportsuccess)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Exportinfo)).BeginInit();
			this.panel_Dbcleanup.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.icon_cleanupHelp)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanupwarning)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanuperror)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanupsuccess)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanupinfo)).BeginInit();
			this.SuspendLayout();
			// 
			// group_Maintenance
			// 
			this.group_Maintenance.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.group_Maintenance.Controls.Add(this.panel_Import);
			this.group_Maintenance.Controls.Add(this.panel_Export);
			this.group_Maintenance.Controls.Add(this.panel_Dbcleanup);
			this.group_Maintenance.Location = new Point(12, 12);
			this.group_Maintenance.Name = "group_Maintenance";
			this.group_Maintenance.Size = new Size(636, 471);
			this.group_Maintenance.TabIndex = 0;
			this.group_Maintenance.TabStop = false;
			this.group_Maintenance.Text = "Maintenance tools";
			// 
			// panel_Import
			// 
			this.panel_Import.Controls.Add(this.lb_importHelp);
			this.panel_Import.Controls.Add(this.icon_importHelp);
			this.panel_Import.Controls.Add(this.lb_Importwarning);
			this.panel_Import.Controls.Add(this.lb_Importerror);
			this.panel_Import.Controls.Add(this.lb_Importsuccess);
			this.panel_Import.Controls.Add(this.icon_Importerror);
			this.panel_Import.Controls.Add(this.icon_Importsuccess);
			this.panel_Import.Controls.Add(this.btn_BrowseImp);
			this.panel_Import.Controls.Add(this.lbl_FileLocationImp);
			this.panel_Import.Controls.Add(this.icon_Importwarning);
			this.panel_Import.Controls.Add(this.tb_FileLocationImp);
			this.panel_Import.Controls.Add(this.radio_Import);
			this.panel_Import.Location = new Point(6, 317);
			this.panel_Import.Name = "panel_Import";
			this.panel_Import.Size = new Size(624, 143);
			this.panel_Import.TabIndex = 2;
			this.panel_Import.Paint += new PaintEventHandler(this.panel_Import_Paint);
			this.panel_Import.MouseClick += new MouseEventHandler(this.panel_Import_MouseClick);
			// 
			// lb_importHelp
			// 
			this.lb_importHelp.Location = new Point(59, 122);
			this.lb_importHelp.Name = "lb_importHelp";
			this.lb_importHelp.Size = new Size(446, 15);
			this.lb_importHelp.TabIndex = 16;
			this.lb_importHelp.Text = "Importing an encryption key on a new server allows you to keep using the database copied from the earlier server.";
			this.lb_importHelp.MouseClick += new MouseEventHandler(this.panel_Import_MouseClick);
			// 
			// icon_importHelp
			// 
			this.icon_importHelp.Image = ((System.Drawing.Image)(resources.GetObject("icon_importHelp.Image")));
			this.icon_importHelp.Location = new Point(38, 122);
			this.icon_importHelp.Name = "icon_importHelp";
			this.icon_importHelp.Size = new Size(15, 15);
			this.icon_importHelp.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_importHelp.TabIndex = 15;
			this.icon_importHelp.TabStop = false;
			this.icon_importHelp.MouseClick += new MouseEventHandler(this.panel_Import_MouseClick);
			// 
			// lb_Importwarning
			// 
			this.lb_Importwarning.Location = new Point(59, 101);
			this.lb_Importwarning.Name = "lb_Importwarning";
			this.lb_Importwarning.Size = new Size(446, 15);
			this.lb_Importwarning.TabIndex = 14;
			this.lb_Importwarning.Text = "The imported encryption key overwrites the original one. You will not be able to decrypt connection configuration data created with the original key.";
			// 
			// lb_Importerror
			// 
			this.lb_Importerror.Location = new Point(59, 24);
			this.lb_Importerror.Name = "lb_Importerror";
			this.lb_Importerror.Size = new Size(446, 15);
			this.lb_Importerror.TabIndex = 13;
			this.lb_Importerror.Text = "Encryption key import failed. Reason: {exception}.";
			// 
			// lb_Importsuccess
			// 
			this.lb_Importsuccess.AutoSize = true;
			this.lb_Importsuccess.Location = new Point(59, 5);
			this.lb_Importsuccess.Name = "lb_Importsuccess";
			this.lb_Importsuccess.Size = new Size(183, 13);
			this.lb_Importsuccess.TabIndex = 12;
			this.lb_Importsuccess.Text = "Encryption key imported successfully.";
			// 
			// icon_Importerror
			// 
			this.icon_Importerror.Image = ((System.Drawing.Image)(resources.GetObject("icon_Importerror.Image")));
			this.icon_Importerror.Location = new Point(38, 24);
			this.icon_Importerror.Name = "icon_Importerror";
			this.icon_Importerror.Size = new Size(15, 15);
			this.icon_Importerror.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Importerror.TabIndex = 11;
			this.icon_Importerror.TabStop = false;
			// 
			// icon_Importsuccess
			// 
			this.icon_Importsuccess.Image = ((System.Drawing.Image)(resources.GetObject("icon_Importsuccess.Image")));
			this.icon_Importsuccess.Location = new Point(38, 3);
			this.icon_Importsuccess.Name = "icon_Importsuccess";
			this.icon_Importsuccess.Size = new Size(15, 15);
			this.icon_Importsuccess.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Importsuccess.TabIndex = 10;
			this.icon_Importsuccess.TabStop = false;
			// 
			// btn_BrowseImp
			// 
			this.btn_BrowseImp.Location = new Point(500, 71);
			this.btn_BrowseImp.Name = "btn_BrowseImp";
			this.btn_BrowseImp.Size = new Size(75, 23);
			this.btn_BrowseImp.TabIndex = 9;
			this.btn_BrowseImp.Text = "Browse";
			this.btn_BrowseImp.UseVisualStyleBackColor = true;
			this.btn_BrowseImp.Click += new EventHandler(this.button_BrowseImp_Click);
			// 
			// lbl_FileLocationImp
			// 
			this.lbl_FileLocationImp.AutoSize = true;
			this.lbl_FileLocationImp.Location = new Point(21, 76);
			this.lbl_FileLocationImp.Name = "lbl_FileLocationImp";
			this.lbl_FileLocationImp.Size = new Size(63, 13);
			this.lbl_FileLocationImp.TabIndex = 7;
			this.lbl_FileLocationImp.Text = "File location";
			// 
			// icon_Importwarning
			// 
			this.icon_Importwarning.Image = ((System.Drawing.Image)(resources.GetObject("icon_Importwarning.Image")));
			this.icon_Importwarning.Location = new Point(38, 101);
			this.icon_Importwarning.Name = "icon_Importwarning";
			this.icon_Importwarning.Size = new Size(15, 15);
			this.icon_Importwarning.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Importwarning.TabIndex = 6;
			this.icon_Importwarning.TabStop = false;
			// 
			// tb_FileLocationImp
			// 
			this.tb_FileLocationImp.ForeColor = System.Drawing.SystemColors.WindowText;
			this.tb_FileLocationImp.Location = new Point(90, 73);
			this.tb_FileLocationImp.Name = "tb_FileLocationImp";
			this.tb_FileLocationImp.Size = new Size(404, 20);
			this.tb_FileLocationImp.TabIndex = 8;
			this.tb_FileLocationImp.Text = noFileSelected;
			// 
			// radio_Import
			// 
			this.radio_Import.AutoCheck = false;
			this.radio_Import.AutoSize = true;
			this.radio_Import.Location = new Point(23, 50);
			this.radio_Import.Name = "radio_Import";
			this.radio_Import.Size = new Size(126, 17);
			this.radio_Import.TabIndex = 1;
			this.radio_Import.TabStop = true;
			this.radio_Import.Text = "Import encryption key";
			this.radio_Import.UseVisualStyleBackColor = true;
			this.radio_Import.Click += new EventHandler(this.radio_Import_Click);
			// 
			// panel_Export
			// 
			this.panel_Export.Controls.Add(this.lb_exportHelp);
			this.panel_Export.Controls.Add(this.icon_exportHelp);
			this.panel_Export.Controls.Add(this.lb_Exporterror);
			this.panel_Export.Controls.Add(this.lb_Exportsuccess);
			this.panel_Export.Controls.Add(this.lb_Exportinfo);
			this.panel_Export.Controls.Add(this.icon_Exporterror);
			this.panel_Export.Controls.Add(this.icon_Exportsuccess);
			this.panel_Export.Controls.Add(this.btn_BrowseExp);
			this.panel_Export.Controls.Add(this.lbl_FileLocationExp);
			this.panel_Export.Controls.Add(this.icon_Exportinfo);
			this.panel_Export.Controls.Add(this.tb_FileLocationExp);
			this.panel_Export.Controls.Add(this.radio_Export);
			this.panel_Export.Location = new Point(6, 168);
			this.panel_Export.Name = "panel_Export";
			this.panel_Export.Size = new Size(624, 143);
			this.panel_Export.TabIndex = 1;
			this.panel_Export.Paint += new PaintEventHandler(this.panel_Export_Paint);
			this.panel_Export.MouseClick += new MouseEventHandler(this.panel_Export_MouseClick);
			// 
			// lb_exportHelp
			// 
			this.lb_exportHelp.Location = new Point(59, 123);
			this.lb_exportHelp.Name = "lb_exportHelp";
			this.lb_exportHelp.Size = new Size(446, 15);
			this.lb_exportHelp.TabIndex = 12;
			this.lb_exportHelp.Text = resources.GetString("lb_exportHelp.Text");
			this.lb_exportHelp.MouseClick += new MouseEventHandler(this.panel_Export_MouseClick);
			// 
			// icon_exportHelp
			// 
			this.icon_exportHelp.Image = ((System.Drawing.Image)(resources.GetObject("icon_exportHelp.Image")));
			this.icon_exportHelp.Location = new Point(38, 123);
			this.icon_exportHelp.Name = "icon_exportHelp";
			this.icon_exportHelp.Size = new Size(15, 15);
			this.icon_exportHelp.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_exportHelp.TabIndex = 11;
			this.icon_exportHelp.TabStop = false;
			this.icon_exportHelp.MouseClick += new MouseEventHandler(this.panel_Export_MouseClick);
			// 
			// lb_Exporterror
			// 
			this.lb_Exporterror.Location = new Point(59, 26);
			this.lb_Exporterror.Name = "lb_Exporterror";
			this.lb_Exporterror.Size = new Size(446, 13);
			this.lb_Exporterror.TabIndex = 10;
			this.lb_Exporterror.Text = "Encryption key export failed. Reason: {exception}.";
			// 
			// lb_Exportsuccess
			// 
			this.lb_Exportsuccess.AutoSize = true;
			this.lb_Exportsuccess.Location = new Point(59, 5);
			this.lb_Exportsuccess.Name = "lb_Exportsuccess";
			this.lb_Exportsuccess.Size = new Size(184, 13);
			this.lb_Exportsuccess.TabIndex = 9;
			this.lb_Exportsuccess.Text = "Encryption key exported successfully.";
			// 
			// lb_Exportinfo
			// 
			this.lb_Exportinfo.Location = new Point(59, 102);
			this.lb_Exportinfo.Name = "lb_Exportinfo";
			this.lb_Exportinfo.Size = new Size(446, 15);
			this.lb_Exportinfo.TabIndex = 8;
			this.lb_Exportinfo.Text = "Encryption key is ready for export. Choose where to save the key file.";
			// 
			// icon_Exporterror
			// 
			this.icon_Exporterror.Image = ((System.Drawing.Image)(resources.GetObject("icon_Exporterror.Image")));
			this.icon_Exporterror.Location = new Point(38, 24);
			this.icon_Exporterror.Name = "icon_Exporterror";
			this.icon_Exporterror.Size = new Size(15, 15);
			this.icon_Exporterror.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Exporterror.TabIndex = 7;
			this.icon_Exporterror.TabStop = false;
			// 
			// icon_Exportsuccess
			// 
			this.icon_Exportsuccess.Image = ((System.Drawing.Image)(resources.GetObject("icon_Exportsuccess.Image")));
			this.icon_Exportsuccess.Location = new Point(38, 3);
			this.icon_Exportsuccess.Name = "icon_Exportsuccess";
			this.icon_Exportsuccess.Size = new Size(15, 15);
			this.icon_Exportsuccess.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Exportsuccess.TabIndex = 6;
			this.icon_Exportsuccess.TabStop = false;
			// 
			// btn_BrowseExp
			// 
			this.btn_BrowseExp.Location = new Point(500, 72);
			this.btn_BrowseExp.Name = "btn_BrowseExp";
			this.btn_BrowseExp.Size = new Size(75, 23);
			this.btn_BrowseExp.TabIndex = 5;
			this.btn_BrowseExp.Text = "Browse";
			this.btn_BrowseExp.UseVisualStyleBackColor = true;
			this.btn_BrowseExp.Click += new EventHandler(this.button_BrowseExp_Click);
			// 
			// lbl_FileLocationExp
			// 
			this.lbl_FileLocationExp.AutoSize = true;
			this.lbl_FileLocationExp.Location = new Point(21, 77);
			this.lbl_FileLocationExp.Name = "lbl_FileLocationExp";
			this.lbl_FileLocationExp.Size = new Size(63, 13);
			this.lbl_FileLocationExp.TabIndex = 3;
			this.lbl_FileLocationExp.Text = "File location";
			// 
			// icon_Exportinfo
			// 
			this.icon_Exportinfo.Image = ((System.Drawing.Image)(resources.GetObject("icon_Exportinfo.Image")));
			this.icon_Exportinfo.Location = new Point(38, 102);
			this.icon_Exportinfo.Name = "icon_Exportinfo";
			this.icon_Exportinfo.Size = new Size(15, 15);
			this.icon_Exportinfo.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Exportinfo.TabIndex = 2;
			this.icon_Exportinfo.TabStop = false;
			// 
			// tb_FileLocationExp
			// 
			this.tb_FileLocationExp.Location = new Point(90, 74);
			this.tb_FileLocationExp.Name = "tb_FileLocationExp";
			this.tb_FileLocationExp.Size = new Size(404, 20);
			this.tb_FileLocationExp.TabIndex = 4;
			this.tb_FileLocationExp.Text = noFileSelected;
			// 
			// radio_Export
			// 
			this.radio_Export.AutoCheck = false;
			this.radio_Export.AutoSize = true;
			this.radio_Export.Location = new Point(23, 51);
			this.radio_Export.Name = "radio_Export";
			this.radio_Export.Size = new Size(127, 17);
			this.radio_Export.TabIndex = 1;
			this.radio_Export.TabStop = true;
			this.radio_Export.Text = "Export encryption key";
			this.radio_Export.UseVisualStyleBackColor = true;
			this.radio_Export.Click += new EventHandler(this.radio_Export_Click);
			// 
			// panel_Dbcleanup
			// 
			this.panel_Dbcleanup.Controls.Add(this.lb_cleanupHelp);
			this.panel_Dbcleanup.Controls.Add(this.icon_cleanupHelp);
			this.panel_Dbcleanup.Controls.Add(this.tx_Cleanupcmd);
			this.panel_Dbcleanup.Controls.Add(this.lb_Cleanuperror);
			this.panel_Dbcleanup.Controls.Add(this.lb_Cleanupsuccess);
			this.panel_Dbcleanup.Controls.Add(this.lb_Cleanupwarning);
			this.panel_Dbcleanup.Controls.Add(this.lb_Cleanupinfo);
			this.panel_Dbcleanup.Controls.Add(this.icon_Cleanupwarning);
			this.panel_Dbcleanup.Controls.Add(this.icon_Cleanuperror);
			this.panel_Dbcleanup.Controls.Add(this.icon_Cleanupsuccess);
			this.panel_Dbcleanup.Controls.Add(this.icon_Cleanupinfo);
			this.panel_Dbcleanup.Controls.Add(this.check_Unsafe);
			this.panel_Dbcleanup.Controls.Add(this.radio_Dbcleanup);
			this.panel_Dbcleanup.Location = new Point(6, 19);
			this.panel_Dbcleanup.Name = "panel_Dbcleanup";
			this.panel_Dbcleanup.Size = new Size(624, 143);
			this.panel_Dbcleanup.TabIndex = 0;
			this.panel_Dbcleanup.Paint += new PaintEventHandler(this.panelDbCleanup_Paint);
			this.panel_Dbcleanup.MouseClick += new MouseEventHandler(this.panel_Dbcleanup_MouseClick);
			// 
			// lb_cleanupHelp
			// 
			this.lb_cleanupHelp.Location = new Point(59, 117);
			this.lb_cleanupHelp.Name = "lb_cleanupHelp";
			this.lb_cleanupHelp.Size = new Size(435, 13);
			this.lb_cleanupHelp.TabIndex = 14;
			this.lb_cleanupHelp.Text = resources.GetString("lb_cleanupHelp.Text");
			this.lb_cleanupHelp.MouseClick += new MouseEventHandler(this.panel_Dbcleanup_MouseClick);
			// 
			// icon_cleanupHelp
			// 
			this.icon_cleanupHelp.Image = ((System.Drawing.Image)(resources.GetObject("icon_cleanupHelp.Image")));
			this.icon_cleanupHelp.Location = new Point(38, 115);
			this.icon_cleanupHelp.Name = "icon_cleanupHelp";
			this.icon_cleanupHelp.Size = new Size(15, 15);
			this.icon_cleanupHelp.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_cleanupHelp.TabIndex = 13;
			this.icon_cleanupHelp.TabStop = false;
			this.icon_cleanupHelp.MouseClick += new MouseEventHandler(this.panel_Dbcleanup_MouseClick);
			// 
			// tx_Cleanupcmd
			// 
			this.tx_Cleanupcmd.BackColor = System.Drawing.Color.Black;
			this.tx_Cleanupcmd.ForeColor = System.Drawing.Color.White;
			this.tx_Cleanupcmd.Location = new Point(194, 49);
			this.tx_Cleanupcmd.Multiline = true;
			this.tx_Cleanupcmd.Name = "tx_Cleanupcmd";
			this.tx_Cleanupcmd.Size = new Size(216, 45);
			this.tx_Cleanupcmd.TabIndex = 12;
			this.tx_Cleanupcmd.Text = "Multiline";
			// 
			// lb_Cleanuperror
			// 
			this.lb_Cleanuperror.AutoSize = true;
			this.lb_Cleanuperror.Location = new Point(59, 96);
			this.lb_Cleanuperror.Name = "lb_Cleanuperror";
			this.lb_Cleanuperror.Size = new Size(360, 13);
			this.lb_Cleanuperror.TabIndex = 11;
			this.lb_Cleanuperror.Text = "Database cleanup && repair failed. See the above console output for details.";
			// 
			// lb_Cleanupsuccess
			// 
			this.lb_Cleanupsuccess.AutoSize = true;
			this.lb_Cleanupsuccess.Location = new Point(59, 29);
			this.lb_Cleanupsuccess.Name = "lb_Cleanupsuccess";
			this.lb_Cleanupsuccess.Size = new Size(234, 13);
			this.lb_Cleanupsuccess.TabIndex = 10;
			this.lb_Cleanupsuccess.Text = "Database cleanup && repair finished successfully.";
			// 
			// lb_Cleanupwarning
			// 
			this.lb_Cleanupwarning.Location = new Point(59, 10);
			this.lb_Cleanupwarning.Name = "lb_Cleanupwarning";
			this.lb_Cleanupwarning.Size = new Size(446, 19);
			this.lb_Cleanupwarning.TabIndex = 9;
			this.lb_Cleanupwarning.Text = "Unsafe mode can cause data loss. Use it only when safe mode is ineffective. The app backs up the content connector server database before this process starts. Use that backup if data loss occurs.";
			// 
			// lb_Cleanupinfo
			// 
			this.lb_Cleanupinfo.AutoSize = true;
			this.lb_Cleanupinfo.Location = new Point(59, 75);
			this.lb_Cleanupinfo.Name = "lb_Cleanupinfo";
			this.lb_Cleanupinfo.Size = new Size(335, 13);
			this.lb_Cleanupinfo.TabIndex = 8;
			this.lb_Cleanupinfo.Text = "Stop the server first, and restart it after the cleanup && repair is finished.";
			// 
			// icon_Cleanupwarning
			// 
			this.icon_Cleanupwarning.Image = ((System.Drawing.Image)(resources.GetObject("icon_Cleanupwarning.Image")));
			this.icon_Cleanupwarning.Location = new Point(38, 6);
			this.icon_Cleanupwarning.Name = "icon_Cleanupwarning";
			this.icon_Cleanupwarning.Size = new Size(15, 15);
			this.icon_Cleanupwarning.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Cleanupwarning.TabIndex = 7;
			this.icon_Cleanupwarning.TabStop = false;
			// 
			// icon_Cleanuperror
			// 
			this.icon_Cleanuperror.Image = ((System.Drawing.Image)(resources.GetObject("icon_Cleanuperror.Image")));
			this.icon_Cleanuperror.Location = new Point(38, 94);
			this.icon_Cleanuperror.Name = "icon_Cleanuperror";
			this.icon_Cleanuperror.Size = new Size(15, 15);
			this.icon_Cleanuperror.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Cleanuperror.TabIndex = 5;
			this.icon_Cleanuperror.TabStop = false;
			// 
			// icon_Cleanupsuccess
			// 
			this.icon_Cleanupsuccess.Image = ((System.Drawing.Image)(resources.GetObject("icon_Cleanupsuccess.Image")));
			this.icon_Cleanupsuccess.Location = new Point(38, 27);
			this.icon_Cleanupsuccess.Name = "icon_Cleanupsuccess";
			this.icon_Cleanupsuccess.Size = new Size(15, 15);
			this.icon_Cleanupsuccess.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Cleanupsuccess.TabIndex = 4;
			this.icon_Cleanupsuccess.TabStop = false;
			// 
			// icon_Cleanupinfo
			// 
			this.icon_Cleanupinfo.Image = ((System.Drawing.Image)(resources.GetObject("icon_Cleanupinfo.Image")));
			this.icon_Cleanupinfo.Location = new Point(38, 73);
			this.icon_Cleanupinfo.Name = "icon_Cleanupinfo";
			this.icon_Cleanupinfo.Size = new Size(15, 15);
			this.icon_Cleanupinfo.SizeMode = PictureBoxSizeMode.StretchImage;
			this.icon_Cleanupinfo.TabIndex = 3;
			this.icon_Cleanupinfo.TabStop = false;
			// 
			// check_Unsafe
			// 
			this.check_Unsafe.AutoSize = true;
			this.check_Unsafe.Location = new Point(416, 51);
			this.check_Unsafe.Name = "check_Unsafe";
			this.check_Unsafe.Size = new Size(89, 17);
			this.check_Unsafe.TabIndex = 1;
			this.check_Unsafe.Text = "Unsafe mode";
			this.check_Unsafe.UseVisualStyleBackColor = true;
			this.check_Unsafe.CheckedChanged += new EventHandler(this.check_Unsafe_CheckedChanged);
			// 
			// radio_Dbcleanup
			// 
			this.radio_Dbcleanup.AutoCheck = false;
			this.radio_Dbcleanup.AutoSize = true;
			this.radio_Dbcleanup.Location = new Point(23, 50);
			this.radio_Dbcleanup.Name = "radio_Dbcleanup";
			this.radio_Dbcleanup.Size = new Size(150, 17);
			this.radio_Dbcleanup.TabIndex = 0;
			this.radio_Dbcleanup.TabStop = true;
			this.radio_Dbcleanup.Text = "Database cleanup && repair";
			this.radio_Dbcleanup.UseVisualStyleBackColor = true;
			this.radio_Dbcleanup.Click += new EventHandler(this.radio_Dbcleanup_Click);
			// 
			// btn_Back
			// 
			this.btn_Back.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btn_Back.Location = new Point(405, 489);
			this.btn_Back.Name = "btn_Back";
			this.btn_Back.Size = new Size(75, 23);
			this.btn_Back.TabIndex = 1;
			this.btn_Back.Text = "Back";
			this.btn_Back.UseVisualStyleBackColor = true;
			this.btn_Back.Click += new EventHandler(this.btn_Back_Click);
			// 
			// btn_Next
			// 
			this.btn_Next.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btn_Next.Location = new Point(486, 489);
			this.btn_Next.Name = "btn_Next";
			this.btn_Next.Size = new Size(75, 23);
			this.btn_Next.TabIndex = 2;
			this.btn_Next.Text = "Next";
			this.btn_Next.UseVisualStyleBackColor = true;
			this.btn_Next.Click += new EventHandler(this.btn_Next_Click);
			// 
			// btn_Cancel
			// 
			this.btn_Cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.btn_Cancel.DialogResult = DialogResult.Cancel;
			this.btn_Cancel.Location = new Point(567, 489);
			this.btn_Cancel.Name = "btn_Cancel";
			this.btn_Cancel.Size = new Size(75, 23);
			this.btn_Cancel.TabIndex = 3;
			this.btn_Cancel.Text = "Cancel";
			this.btn_Cancel.UseVisualStyleBackColor = true;
			// 
			// dlg_OpenFile
			// 
			this.dlg_OpenFile.FileName = "openFileDialog1";
			this.dlg_OpenFile.Filter = "All files|*.*";
			// 
			// MaintenanceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = this.btn_Cancel;
			this.ClientSize = new Size(660, 521);
			this.Controls.Add(this.btn_Cancel);
			this.Controls.Add(this.btn_Next);
			this.Controls.Add(this.btn_Back);
			this.Controls.Add(this.group_Maintenance);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MaintenanceForm";
			this.Text = "rentaZo content connector maintenance tools";
			this.Load += new EventHandler(this.MaintenanceForm_Load);
			this.group_Maintenance.ResumeLayout(false);
			this.panel_Import.ResumeLayout(false);
			this.panel_Import.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.icon_importHelp)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Importerror)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Importsuccess)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Importwarning)).EndInit();
			this.panel_Export.ResumeLayout(false);
			this.panel_Export.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.icon_exportHelp)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Exporterror)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Exportsuccess)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Exportinfo)).EndInit();
			this.panel_Dbcleanup.ResumeLayout(false);
			this.panel_Dbcleanup.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.icon_cleanupHelp)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanupwarning)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanuperror)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanupsuccess)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.icon_Cleanupinfo)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		private GroupBox group_Maintenance;
		private Panel panel_Dbcleanup;
		private Panel panel_Import;
		private Panel panel_Export;
		private Button btn_Back;
		private Button btn_Next;
		private Button btn_Cancel;
		private RadioButton radio_Dbcleanup;
		private RadioButton radio_Import;
		private RadioButton radio_Export;
		private CheckBox check_Unsafe;
		private PictureBox icon_Exportinfo;
		private Label lbl_FileLocationExp;
		private TextBox tb_FileLocationExp;
		private PictureBox icon_Cleanupinfo;
		private Button btn_BrowseExp;
		private Button btn_BrowseImp;
		private Label lbl_FileLocationImp;
		private PictureBox icon_Importwarning;
		private TextBox tb_FileLocationImp;
		private PictureBox icon_Cleanuperror;
		private PictureBox icon_Cleanupsuccess;
		private PictureBox icon_Importerror;
		private PictureBox icon_Importsuccess;
		private PictureBox icon_Exporterror;
		private PictureBox icon_Exportsuccess;
		private PictureBox icon_Cleanupwarning;
		private OpenFileDialog dlg_OpenFile;
		private Label lb_Cleanupinfo;
		private Label lb_Cleanupwarning;
		private Label lb_Cleanupsuccess;
		private Label lb_Cleanuperror;
		private TextBox tx_Cleanupcmd;
		private Label lb_Exportinfo;
		private Label lb_Exporterror;
		private Label lb_Exportsuccess;
		private Label lb_Importwarning;
		private Label lb_Importerror;
		private Label lb_Importsuccess;
		private FolderBrowserDialog dlg_selectFolder;
		private SaveFileDialog dlg_saveDialog;
		private Label lb_cleanupHelp;
		private PictureBox icon_cleanupHelp;
		private Label lb_exportHelp;
		private PictureBox icon_exportHelp;
		private Label lb_importHelp;
		private PictureBox icon_importHelp;
	}
}
