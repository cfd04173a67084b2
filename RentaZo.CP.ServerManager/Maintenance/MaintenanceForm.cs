/*
 * Drives a three-task maintenance wizard. At the start the user checks one task tile; after that,
 * Back and Next move a state object through the state machine. Every move ends in ArrangeControls,
 * which shows, hides and positions controls from the state's tool name and step name. Cleanup
 * calls the repair method synchronously and streams its messages into the console box through the
 * NewMessage event. Export and import pass the chosen path to the key migration object, and the
 * outcome picks a Success or Failure transition.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Bridarix.Utils;
using RentaZo.CP.KeyMigrationTool.Lib;
using RentaZo.CP.LogDatabaseCleanup.Lib;

namespace RentaZo.CP.ServerManager.Maintenance
{
	public partial class MaintenanceForm : Form
	{
		/// <summary>
		/// Current wizard state. It is null until Load assigns the initial state, and it is
		/// replaced by every Back, Next or action result.
		/// </summary>
		private MaintenanceState maintenanceState;
		private MaintenanceStateMachine maintenanceStateMachine;
		/// <summary>
		/// Time of load or of the last Invalidate call; radio_Dbcleanup_Click ignores a click that
		/// arrives within 5 ms of it.
		/// </summary>
		private DateTime loadTime;
		/// <summary>
		/// Tool key of the checked tile, handed to InitialNext when Next is pressed at the start.
		/// </summary>
		private string activeTool = string.Empty;
		private const string noFileSelected = "No file selected";
		/// <summary>
		/// Designer heights and tops of each panel, keyed by tool name, so ControlsToInitialState
		/// can undo the resizing and moving done by ActivatePanel.
		/// </summary>
		private Dictionary<string, int> startupPanelHeightPerTool = new Dictionary<string, int>();
		private Dictionary<string, int> startupPanelTopPerTool = new Dictionary<string, int>();
		/// <summary>
		/// Pixels an info or warning label sits below the top of its icon.
		/// </summary>
		private int labelOffsetToIcon = 3;
		private KeyMigration keyMigration = new KeyMigration();
		private DatabaseMaintainanceTool databaseMaintainanceTool;

		public MaintenanceForm()
		{
			InitializeComponent();

			maintenanceStateMachine = new MaintenanceStateMachine();

			// Captured right after InitializeComponent and before any ActivatePanel call, so the
			// stored values are the designer layout.
			startupPanelHeightPerTool.Add(maintenanceStateMachine.Tool_Cleanup, panel_Dbcleanup.Height);
			startupPanelHeightPerTool.Add(maintenanceStateMachine.Tool_Export, panel_Export.Height);
			startupPanelHeightPerTool.Add(maintenanceStateMachine.Tool_Import, panel_Import.Height);

			startupPanelTopPerTool.Add(maintenanceStateMachine.Tool_Cleanup, panel_Dbcleanup.Top);
			startupPanelTopPerTool.Add(maintenanceStateMachine.Tool_Export, panel_Export.Top);
			startupPanelTopPerTool.Add(maintenanceStateMachine.Tool_Import, panel_Import.Top);

			keyMigration = new KeyMigration();

			// The database file sits in a fixed folder under the machine-wide application data
			// folder, not under a per-user folder.
			var RentaZoCpServerDirectory = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "rentaZo content connector server");
			var databaseFilePath = System.IO.Path.Combine(RentaZoCpServerDirectory, "MemoQCPServer.sdf");
			databaseMaintainanceTool = new DatabaseMaintainanceTool(databaseFilePath);
			// Repair messages are appended to the console box as they arrive.
			databaseMaintainanceTool.NewMessage += DatabaseMaintainanceTool_NewMessage;
		}

		private void InitDialogUi()
		{
			this.radio_Dbcleanup.Checked = false;
			this.radio_Export.Checked = false;
			this.radio_Import.Checked = false;

			// Stacks each radio at y=30 and its help icon one and a half radio heights lower; a
			// 17-pixel radio gives 30 + (int)25.5 = 55. Help labels get four icon heights, 60
			// pixels for a 15-pixel icon.
			this.radio_Dbcleanup.Top = 30;
			this.radio_Import.Top = 30;
			this.radio_Export.Top = 30;
			this.icon_cleanupHelp.Top = this.radio_Dbcleanup.Top + (int)(1.5 * this.radio_Dbcleanup.Height);
			this.icon_importHelp.Top = this.radio_Import.Top + (int)(1.5 * this.radio_Import.Height);
			this.icon_exportHelp.Top = this.radio_Export.Top + (int)(1.5 * this.radio_Export.Height);
			this.lb_cleanupHelp.Top = this.icon_cleanupHelp.Top;
			this.lb_exportHelp.Top = this.icon_exportHelp.Top;
			this.lb_importHelp.Top = this.icon_importHelp.Top;
			this.lb_cleanupHelp.Height = 4 * this.icon_cleanupHelp.Height;
			this.lb_exportHelp.Height = 4 * this.icon_exportHelp.Height;
			this.lb_importHelp.Height = 4 * this.icon_importHelp.Height;
		}

		private void MaintenanceForm_Load(object sender, EventArgs e)
		{
			this.InitDialogUi();

			// The state must be set before ArrangeControls, which reads it in both branches.
			maintenanceState = maintenanceStateMachine.InitialState;

			loadTime = DateTime.Now;
			ArrangeControls();

			Log.Initialize(String.Empty, String.Empty);
		}

		private void panelDbCleanup_Paint(object sender, PaintEventArgs e)
		{
			var borderColor = radio_Dbcleanup.Checked ? System.Drawing.Color.Gray : System.Drawing.Color.LightGray;
			ControlPaint.DrawBorder(e.Graphics, panel_Dbcleanup.ClientRectangle, borderColor, ButtonBorderStyle.Solid);
		}

		private void panel_Export_Paint(object sender, PaintEventArgs e)
		{
			var borderColor = radio_Export.Checked ? System.Drawing.Color.Gray : System.Drawing.Color.LightGray;
			ControlPaint.DrawBorder(e.Graphics, panel_Export.ClientRectangle, borderColor, ButtonBorderStyle.Solid);
		}

		private void panel_Import_Paint(object sender, PaintEventArgs e)
		{
			var borderColor = radio_Import.Checked ? System.Drawing.Color.Gray : System.Drawing.Color.LightGray;
			ControlPaint.DrawBorder(e.Graphics, panel_Import.ClientRectangle, borderColor, ButtonBorderStyle.Solid);
		}

		private void radio_Dbcleanup_Click(object sender, EventArgs e)
		{
			// Tile selection is frozen once a task has started; Back to the initial state unlocks
			// it.
			if (!IsInitialState())
			{
				return;
			}

			activeTool = string.Empty;
			// Invalidate refreshes loadTime, so a second toggle within 5 ms of the previous one,
			// or of Load, is dropped.
			if ((DateTime.Now - loadTime).TotalMilliseconds < 5)
			{
				return;
			}

			// AutoCheck is off in the designer, so the radios act as toggles kept here. Clicking
			// the checked tile unchecks it, and the other two are always cleared.
			radio_Dbcleanup.Checked = !radio_Dbcleanup.Checked;
			radio_Export.Checked = false;
			radio_Import.Checked = false;

			if (radio_Dbcleanup.Checked)
			{
				activeTool = maintenanceStateMachine.Tool_Cleanup;
			}

			// Repaints the borders so the checked tile turns gray, then rearranges, which enables
			// Next only while a tile is checked.
			Invalidate();
			ArrangeControls();
		}

		private void radio_Export_Click(object sender, EventArgs e)
		{
			if (!IsInitialState())
			{
				return;
			}

			radio_Export.Checked = !radio_Export.Checked;
			radio_Dbcleanup.Checked = false;
			radio_Import.Checked = false;

			if (radio_Export.Checked)
			{
				activeTool = maintenanceStateMachine.Tool_Export;
			}

			Invalidate();
			ArrangeControls();
		}

		private void radio_Import_Click(object sender, EventArgs e)
		{
			if (!IsInitialState())
			{
				return;
			}

			radio_Import.Checked = !radio_Import.Checked;
			radio_Export.Checked = false;
			radio_Dbcleanup.Checked = false;

			if (radio_Import.Checked)
			{
				activeTool = maintenanceStateMachine.Tool_Import;
			}

			Invalidate();
			ArrangeControls();
		}

		private bool IsInitialState()
		{
			return maintenanceState == maintenanceStateMachine.InitialState;
		}

		/// <summary>
		/// The designer routes clicks on the panel, its help icon and its help label here, so the
		/// whole tile behaves like its radio.
		/// </summary>
		private void panel_Dbcleanup_MouseClick(object sender, MouseEventArgs e)
		{
			if (IsInitialState())
			{
				radio_Dbcleanup_Click(this, EventArgs.Empty);
			}
		}

		private void panel_Export_MouseClick(object sender, MouseEventArgs e)
		{
			if (IsInitialState())
			{
				radio_Export_Click(this, EventArgs.Empty);
			}
		}

		private void panel_Import_MouseClick(object sender, MouseEventArgs e)
		{
			if (IsInitialState())
			{
				radio_Import_Click(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Hides Form.Invalidate for calls made in this class. It repaints only the three panels,
		/// rerunning their Paint handlers, and resets loadTime for the click filter.
		/// </summary>
		private new void Invalidate()
		{
			loadTime = DateTime.Now;

			panel_Dbcleanup.Invalidate();
			panel_Export.Invalidate();
			panel_Import.Invalidate();
		}

		/// <summary>
		/// Single render entry point, called after every state change. The initial state restores
		/// the tile layout; any other state hides the help text and lets the active tool's renderer
		/// pick controls by step name.
		/// </summary>
		private void ArrangeControls()
		{
			if (IsInitialState())
			{
				ControlsToInitialState();
			}
			else
			{
				btn_Back.Enabled = true;
				icon_cleanupHelp.Visible = false;
				icon_importHelp.Visible = false;
				icon_exportHelp.Visible = false;
				lb_cleanupHelp.Visible = false;
				lb_importHelp.Visible = false;
				lb_exportHelp.Visible = false;

				// The tool name selects the panel. Step names are then matched by substring, so a
				// state's name must contain the step word for its controls to show.
				if (maintenanceState.toolName == maintenanceStateMachine.Tool_Cleanup)
				{
					ActivatePanel(panel_Dbcleanup, new List<Panel> { panel_Export, panel_Import });
					RenderCleanupPanel();
				}
				else if (maintenanceState.toolName == maintenanceStateMachine.Tool_Export)
				{
					ActivatePanel(panel_Export, new List<Panel> { panel_Dbcleanup, panel_Import });
					RenderExportPanel();
				}
				else if (maintenanceState.toolName == maintenanceStateMachine.Tool_Import)
				{
					ActivatePanel(panel_Import, new List<Panel> { panel_Export, panel_Dbcleanup });
					RenderImportPanel();
				}
			}

			// The Next caption always comes from the state, in both branches.
			btn_Next.Text = maintenanceState.currentOkButtonText;
		}

		private void RenderCleanupPanel()
		{
			check_Unsafe.Visible = true;

			// Wait4Check unchecks the unsafe box and clears the console text, so coming back here
			// with Back starts in safe mode with an empty log.
			if (maintenanceState.stateName.Contains("Wait4Check"))
			{
				// With a 17-pixel radio, the info icon lands at 30 + (int)42.5 = 72 and its label
				// at 75.
				icon_Cleanupinfo.Top = radio_Dbcleanup.Top + (int)(2.5 * radio_Dbcleanup.Height);
				icon_Cleanupinfo.Visible = true;
				lb_Cleanupinfo.Visible = true;
				lb_Cleanupinfo.Top = this.icon_Cleanupinfo.Top + labelOffsetToIcon;
				tx_Cleanupcmd.Visible = false;
				check_Unsafe.Checked = false;
				tx_Cleanupcmd.Text = string.Empty;
			}
			else
			{
				icon_Cleanupinfo.Visible = false;
				lb_Cleanupinfo.Visible = false;
				icon_Cleanupwarning.Visible = false;
				lb_Cleanupwarning.Visible = false;
			}

			// StartCleanupScript runs the repair synchronously, then advances the state and calls
			// ArrangeControls itself. The Success and Failure checks below therefore read the
			// result state, not Running.
			if (maintenanceState.stateName.Contains("Running"))
			{
				tx_Cleanupcmd.Visible = true;
				tx_Cleanupcmd.Top = icon_Cleanupinfo.Top;
				tx_Cleanupcmd.Left = icon_Cleanupinfo.Left;
				// The console box takes the info icon's place and is eight icon heights tall, 120
				// pixels for a 15-pixel icon. Next and Back stay off until the repair returns, as
				// its messages let clicks through.
				tx_Cleanupcmd.Height = 8 * this.icon_Cleanupinfo.Height;
				tx_Cleanupcmd.Width = lb_Cleanupwarning.Width;
				btn_Next.Enabled = false;
				btn_Back.Enabled = false;
				StartCleanupScript(check_Unsafe.Checked);
			}

			if (maintenanceState.stateName.Contains("Success"))
			{
				tx_Cleanupcmd.Visible = true;
				icon_Cleanupsuccess.Visible = true;
				lb_Cleanupsuccess.Visible = true;
				// The result line goes one radio height below the console box: 72 + 120 + 17 = 209
				// with the sizes above.
				lb_Cleanupsuccess.Top = tx_Cleanupcmd.Top + tx_Cleanupcmd.Height + radio_Dbcleanup.Height;
				icon_Cleanupsuccess.Top = lb_Cleanupsuccess.Top;
			}
			else
			{
				icon_Cleanupsuccess.Visible = false;
				lb_Cleanupsuccess.Visible = false;
			}

			if (maintenanceState.stateName.Contains("Failure"))
			{
				tx_Cleanupcmd.Visible = true;
				icon_Cleanuperror.Visible = true;
				lb_Cleanuperror.Visible = true;
				lb_Cleanuperror.Top = tx_Cleanupcmd.Top + tx_Cleanupcmd.Height + radio_Dbcleanup.Height;
				icon_Cleanuperror.Top = lb_Cleanuperror.Top;
			}
			else
			{
				icon_Cleanuperror.Visible = false;
				lb_Cleanuperror.Visible = false;
			}
		}

		private void check_Unsafe_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged can fire before Load sets the state, and again when
			// ControlsToInitialState unchecks the box, so null and non-cleanup states are skipped.
			if (maintenanceState == null || maintenanceState.toolName != maintenanceStateMachine.Tool_Cleanup)
			{
				return;
			}

			// Checking shows the warning, two icon heights under the info icon (72 + 30 = 102), and
			// unchecking hides it. The render methods hide it once the state leaves Wait4Check or
			// returns to the start.
			if (check_Unsafe.Checked)
			{
				icon_Cleanupwarning.Top = this.icon_Cleanupinfo.Top + (2 * this.icon_Cleanupinfo.Height);
				icon_Cleanupwarning.Visible = true;
				lb_Cleanupwarning.Visible = true;
				lb_Cleanupwarning.Top = this.icon_Cleanupwarning.Top + labelOffsetToIcon;
				lb_Cleanupwarning.Height = 4 * this.icon_Cleanupinfo.Height;
			}
			else
			{
				icon_Cleanupwarning.Visible = false;
				lb_Cleanupwarning.Visible = false;
			}
		}

		private void RenderExportPanel()
		{
			btn_BrowseExp.Visible = true;
			lbl_FileLocationExp.Visible = true;
			tb_FileLocationExp.Visible = true;

			// The file row sits 2.5 radio heights under the radio, at the same y as the cleanup
			// info icon.
			lbl_FileLocationExp.Top = this.radio_Export.Top + (int)(2.5 * this.radio_Export.Height);
			tb_FileLocationExp.Top = lbl_FileLocationExp.Top;
			btn_BrowseExp.Top = lbl_FileLocationExp.Top;

			// SelectFile empties the path and keeps Next off until button_BrowseExp_Click sets a
			// path and advances the state. The info icon goes 2.5 label heights below the row: 72
			// + (int)32.5 = 104 for a 13-pixel label.
			if (maintenanceState.stateName.Contains("SelectFile"))
			{
				icon_Exportinfo.Top = lbl_FileLocationExp.Top + (int)(2.5 * this.lbl_FileLocationExp.Height);
				lb_Exportinfo.Top = icon_Exportinfo.Top + labelOffsetToIcon;
				icon_Exportinfo.Visible = true;
				lb_Exportinfo.Visible = true;
				btn_Next.Enabled = false;
				tb_FileLocationExp.Text = string.Empty;
				tb_FileLocationExp.Enabled = true;
				btn_BrowseExp.Enabled = true;
				lb_Exportinfo.Text = "Encryption key is ready for export. Choose where to save the key file.";
			}
			else
			{
				tb_FileLocationExp.Enabled = false;
				btn_BrowseExp.Enabled = false;
			}

			// The ExportFile step replaces the info text with the plaintext-file notice;
			// ControlsToInitialState puts the original text back.
			if (maintenanceState.stateName.Contains("ExportFile"))
			{
				lb_Exportinfo.Text = "You are exporting your encryption key to an unencrypted file. Make sure that only authorized people can access it.";
			}

			if (maintenanceState.stateName.Contains("Success"))
			{
				lb_Exportinfo.Visible = false;
				icon_Exportinfo.Visible = false;
				icon_Exportsuccess.Visible = true;
				lb_Exportsuccess.Visible = true;
				// Result lines start two label heights below the row's top: 72 + 13 + 13 = 98.
				lb_Exportsuccess.Top = lbl_FileLocationExp.Top + lbl_FileLocationExp.Height + lbl_FileLocationExp.Height;
				icon_Exportsuccess.Top = lb_Exportsuccess.Top;
			}
			else
			{
				icon_Exportsuccess.Visible = false;
				lb_Exportsuccess.Visible = false;
			}

			if (maintenanceState.stateName.Contains("Failure"))
			{
				lb_Exportinfo.Visible = false;
				icon_Exportinfo.Visible = false;
				icon_Exporterror.Visible = true;
				lb_Exporterror.Visible = true;
				lb_Exporterror.Top = lbl_FileLocationExp.Top + lbl_FileLocationExp.Height + lbl_FileLocationExp.Height;
				icon_Exporterror.Top = lb_Exporterror.Top;
				// error is filled by ExecuteAtomicAction from the exception message.
				lb_Exporterror.Text = "Encryption key export failed. Reason " + maintenanceState.error;
			}
			else
			{
				icon_Exporterror.Visible = false;
				lb_Exporterror.Visible = false;
			}
		}

		private void RenderImportPanel()
		{
			btn_BrowseImp.Visible = true;
			lbl_FileLocationImp.Visible = true;
			tb_FileLocationImp.Visible = true;

			lbl_FileLocationImp.Top = radio_Import.Top + (int)(2.5 * radio_Import.Height);
			tb_FileLocationImp.Top = lbl_FileLocationImp.Top;
			btn_BrowseImp.Top = lbl_FileLocationImp.Top;

			// Unlike export, the warning stays hidden during SelectFile. It appears only in the
			// ImportFile step or right after a file is picked.
			if (maintenanceState.stateName.Contains("SelectFile"))
			{
				btn_Next.Enabled = false;
				tb_FileLocationImp.Text = string.Empty;
				tb_FileLocationImp.Enabled = true;
				btn_BrowseImp.Enabled = true;
				icon_Importwarning.Top = lbl_FileLocationImp.Top + (int)(2.5 * lbl_FileLocationImp.Height);
				lb_Importwarning.Top = icon_Importwarning.Top + labelOffsetToIcon;
				icon_Importwarning.Visible = false;
				lb_Importwarning.Visible = false;
			}
			else
			{
				tb_FileLocationImp.Enabled = false;
				btn_BrowseImp.Enabled = false;
			}

			if (maintenanceState.stateName.Contains("ImportFile"))
			{
				icon_Importwarning.Visible = true;
				lb_Importwarning.Visible = true;
			}

			if (maintenanceState.stateName.Contains("Success"))
			{
				icon_Importsuccess.Visible = true;
				lb_Importsuccess.Visible = true;
				lb_Importsuccess.Top = lbl_FileLocationImp.Top + lbl_FileLocationImp.Height + lbl_FileLocationImp.Height;
				icon_Importsuccess.Top = lb_Importsuccess.Top;
				icon_Importwarning.Visible = false;
				lb_Importwarning.Visible = false;
			}
			else
			{
				icon_Importsuccess.Visible = false;
				lb_Importsuccess.Visible = false;
			}

			if (maintenanceState.stateName.Contains("Failure"))
			{
				icon_Importerror.Visible = true;
				lb_Importerror.Visible = true;
				lb_Importerror.Top = lbl_FileLocationImp.Top + lbl_FileLocationImp.Height + lbl_FileLocationImp.Height;
				icon_Importerror.Top = lb_Importerror.Top;
				lb_Importerror.Text = "Encryption key import failed. Reason " + maintenanceState.error;
				icon_Importwarning.Visible = false;
				lb_Importwarning.Visible = false;
			}
			else
			{
				icon_Importerror.Visible = false;
				lb_Importerror.Visible = false;
			}
		}

		/// <summary>
		/// Make panel visible and turn off visibility for other panels (avoid overlap).
		/// </summary>
		private void ActivatePanel(Panel panelToActivate, List<Panel> panelsToHide)
		{
			panelToActivate.Visible = true;
			// Draws the border in the form's back color to erase the gray tile outline. The panel
			// then grows to 80% of the group box (376 for a 471-pixel group) and moves to the
			// cleanup panel's top, the first slot.
			using (var graphics = panelToActivate.CreateGraphics())
			{
				ControlPaint.DrawBorder(graphics, panelToActivate.ClientRectangle, this.BackColor, ButtonBorderStyle.Solid);
			}
			panelToActivate.Height = (int)(group_Maintenance.Height * 0.8);
			panelToActivate.Top = panel_Dbcleanup.Top;
			panelsToHide.ForEach(p => { p.Visible = false; });
			panelToActivate.Invalidate();
		}

		/// <summary>
		/// Restores the tile view. It hides every step control, resets both path boxes to the
		/// placeholder, restores panel geometry from the startup dictionaries, and enables Next
		/// only if a tile is checked.
		/// </summary>
		private void ControlsToInitialState()
		{
			btn_BrowseExp.Visible = false;
			btn_BrowseImp.Visible = false;

			tx_Cleanupcmd.Visible = false;
			tx_Cleanupcmd.Text = string.Empty;
			icon_Cleanuperror.Visible = false;
			icon_Cleanupinfo.Visible = false;
			icon_Cleanupsuccess.Visible = false;
			icon_Cleanupwarning.Visible = false;
			lb_Cleanuperror.Visible = false;
			lb_Cleanupinfo.Visible = false;
			lb_Cleanupsuccess.Visible = false;
			lb_Cleanupwarning.Visible = false;
			lbl_FileLocationExp.Visible = false;
			lbl_FileLocationImp.Visible = false;

			tb_FileLocationExp.Visible = false;
			tb_FileLocationExp.Text = noFileSelected;
			icon_Exporterror.Visible = false;
			icon_Exportinfo.Visible = false;
			icon_Exportsuccess.Visible = false;
			lb_Exporterror.Visible = false;
			lb_Exportinfo.Visible = false;
			lb_Exportsuccess.Visible = false;

			tb_FileLocationImp.Visible = false;
			tb_FileLocationImp.Text = noFileSelected;
			icon_Importerror.Visible = false;
			icon_Importsuccess.Visible = false;
			icon_Importwarning.Visible = false;
			lb_Importerror.Visible = false;
			lb_Importsuccess.Visible = false;
			lb_Importwarning.Visible = false;

			panel_Dbcleanup.Top = startupPanelTopPerTool[maintenanceStateMachine.Tool_Cleanup];
			panel_Dbcleanup.Height = startupPanelHeightPerTool[maintenanceStateMachine.Tool_Cleanup];
			panel_Dbcleanup.Visible = true;

			panel_Import.Top = startupPanelTopPerTool[maintenanceStateMachine.Tool_Import];
			panel_Import.Height = startupPanelHeightPerTool[maintenanceStateMachine.Tool_Import];
			panel_Import.Visible = true;

			panel_Export.Top = startupPanelTopPerTool[maintenanceStateMachine.Tool_Export];
			panel_Export.Height = startupPanelHeightPerTool[maintenanceStateMachine.Tool_Export];
			panel_Export.Visible = true;

			this.lb_Exportinfo.Height = 4 * this.icon_Exportinfo.Height;
			this.lb_Exporterror.Height = 4 * this.icon_Exporterror.Height;
			this.lb_Importerror.Height = 4 * this.icon_Importerror.Height;
			this.lb_Importwarning.Height = 4 * this.icon_Importwarning.Height;

			btn_Back.Enabled = false;
			btn_Next.Enabled = radio_Import.Checked || radio_Export.Checked || radio_Dbcleanup.Checked;
			this.check_Unsafe.Visible = false;
			this.check_Unsafe.Checked = false;
			this.icon_cleanupHelp.Visible = true;
			this.icon_importHelp.Visible = true;
			this.icon_exportHelp.Visible = true;
			this.lb_cleanupHelp.Visible = true;
			this.lb_importHelp.Visible = true;
			this.lb_exportHelp.Visible = true;
			this.lb_Exportinfo.Text = "Encryption key is ready for export. Choose where to save the key file.";

			// Repaints the borders last, after the panels are visible again and back at their
			// designer size.
			Invalidate();
		}

		private void btn_Back_Click(object sender, EventArgs e)
		{
			// At the start there is nothing to go back to.
			if (IsInitialState())
			{
				return;
			}

			maintenanceState = maintenanceStateMachine.Back(maintenanceState);
			ArrangeControls();
		}

		private void btn_Next_Click(object sender, EventArgs e)
		{
			if (IsInitialState())
			{
				// At the start, the checked tile's tool key chooses the first state of that task.
				maintenanceState = maintenanceStateMachine.InitialNext(activeTool);
			}
			else if (maintenanceState.IsFinalState())
			{
				// Setting DialogResult on a form shown with ShowDialog closes it and reports OK to
				// the caller.
				this.DialogResult = DialogResult.OK;
			}
			else
			{
				// State names are built as tool name plus step. In these two steps Next runs the
				// key action, which advances and renders on its own, so this method returns before
				// a second ArrangeControls.
				if (maintenanceState.stateName.Contains(maintenanceStateMachine.Tool_Export + "ExportFile"))
				{
					StartExportEncryptionKey();
					return;
				}
				else if (maintenanceState.stateName.Contains(maintenanceStateMachine.Tool_Import + "ImportFile"))
				{
					StartImportEncryptionKey();
					return;
				}
				else
				{
					// Any other step moves on as a success without running anything.
					maintenanceState = maintenanceStateMachine.Next(maintenanceState, MaintenanceStateMachine.TransitionStatus.Success);
				}
			}

			ArrangeControls();
		}

		private void button_BrowseExp_Click(object sender, EventArgs e)
		{
			this.dlg_saveDialog.FileName = string.Empty;
			DialogResult result = this.dlg_saveDialog.ShowDialog();
			// Cancelling leaves the state and the path untouched.
			if (result != DialogResult.OK)
			{
				return;
			}

			// An existing file only triggers a warning; the choice is still accepted.
			if (System.IO.File.Exists(dlg_saveDialog.FileName))
			{
				MessageBox.Show("Warning. File already exists.");
			}

			icon_Exportinfo.Visible = true;
			lb_Exportinfo.Visible = true;

			tb_FileLocationExp.Text = dlg_saveDialog.FileName;
			btn_Next.Enabled = true;
			// The next state is rendered at once. The chosen path survives because only a
			// SelectFile render or the reset to the start rewrites it.
			maintenanceState = maintenanceStateMachine.Next(maintenanceState, MaintenanceStateMachine.TransitionStatus.Success);
			ArrangeControls();
		}

		private void button_BrowseImp_Click(object sender, EventArgs e)
		{
			// The dialog result is not checked. The name is emptied first, so a cancelled dialog
			// leaves an empty string; File.Exists returns false for it and nothing changes.
			dlg_OpenFile.FileName = string.Empty;
			this.dlg_OpenFile.ShowDialog();

			if (System.IO.File.Exists(dlg_OpenFile.FileName))
			{
				icon_Importwarning.Visible = true;
				lb_Importwarning.Visible = true;
				tb_FileLocationImp.Text = dlg_OpenFile.FileName;
				btn_Next.Enabled = true;
				maintenanceState = maintenanceStateMachine.Next(maintenanceState, MaintenanceStateMachine.TransitionStatus.Success);
				ArrangeControls();
			}
		}

		/// <summary>
		/// Blocks this thread until Repair returns, and any exception becomes a Failure transition.
		/// The failure label points to the console output, and no exception message is stored on
		/// the state.
		/// </summary>
		private void StartCleanupScript(bool unSafePurge)
		{
			try
			{
				this.databaseMaintainanceTool.Repair(unSafePurge);
				maintenanceState = maintenanceStateMachine.Next(maintenanceState, MaintenanceStateMachine.TransitionStatus.Success);
			}
			catch
			{
				maintenanceState = maintenanceStateMachine.Next(maintenanceState, MaintenanceStateMachine.TransitionStatus.Failure);
			}
			finally
			{
				// Runs on both outcomes. It re-enables Next, which RenderCleanupPanel turned off
				// for Running, and renders the result state, which enables Back again.
				this.btn_Next.Enabled = true;
				ArrangeControls();
			}
		}

		private void StartExportEncryptionKey()
		{
			ExecuteAtomicAction(keyMigration.Export, this.tb_FileLocationExp.Text);
		}

		private void StartImportEncryptionKey()
		{
			ExecuteAtomicAction(keyMigration.Import, this.tb_FileLocationImp.Text);
		}

		/// <summary>
		/// Runs an export or import on the path box text and maps its outcome to a Success or
		/// Failure transition.
		/// </summary>
		private void ExecuteAtomicAction(Action<string> action, string value)
		{
			try
			{
				action(value);
				maintenanceState = maintenanceStateMachine.Next(maintenanceState, MaintenanceStateMachine.TransitionStatus.Success);
			}
			catch (Exception e)
			{
				maintenanceState = maintenanceStateMachine.Next(maintenanceState, MaintenanceStateMachine.TransitionStatus.Failure);
				// Set after the transition, so the message lands on the failure state that
				// RenderExportPanel or RenderImportPanel reads.
				maintenanceState.error = e.Message;
			}
			finally
			{
				btn_Next.Enabled = true;
				ArrangeControls();
			}
		}

		private void UpdateCleanupCmd(string line)
		{
			// Messages that arrive while another tool is active are dropped.
			if (maintenanceState.toolName == maintenanceStateMachine.Tool_Cleanup)
			{
				this.tx_Cleanupcmd.Text += line + Environment.NewLine;
				// Moving the caret to the end and scrolling to it keeps the newest line in view.
				tx_Cleanupcmd.SelectionStart = tx_Cleanupcmd.Text.Length;
				tx_Cleanupcmd.ScrollToCaret();
			}
		}

		private void DatabaseMaintainanceTool_NewMessage(object sender, NewMessageEventArgs e)
		{
			UpdateCleanupCmd(e.Message);
			// Processes pending window messages so the appended text can paint while the
			// synchronous repair started by StartCleanupScript is still running.
			Application.DoEvents();
		}
	}
}
