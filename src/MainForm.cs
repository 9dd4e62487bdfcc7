/*
 * Lets a user find a device on a serial port, read its 84-byte parameter block into the form's
 * controls, edit it, and write it back. The buttons build or hand over BufferData and start a
 * search, read or write on the Programmer object. Programmer reports the outcome through
 * OnProgramming, whose handler uses Invoke to run one of six *_Manager methods on the form's
 * thread. IsRunning is the shared guard: each operation sets it, every manager clears it, and
 * every toolbar button and the timer return early while it is set. SerializeData and
 * DeserializeData share one byte layout, and a two-second timer clears the device display when its
 * port is no longer listed.
 */
using System;
using System.Timers;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Threading;
using System.IO.Ports;

namespace Picolink_Programmer
{
	/// <summary>
	/// Description of MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip MnuMain;
		private System.Windows.Forms.ToolStrip TBarMain;
		private System.Windows.Forms.ToolStripButton BtnSearch;
		private System.Windows.Forms.ToolStripButton BtnLoad;
		private System.Windows.Forms.ToolStripButton BtnProgram;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.IO.Ports.SerialPort serialPort;
		private System.Windows.Forms.StatusStrip MainStatusBar;
		private System.Windows.Forms.ToolStripStatusLabel LblStatus;
		private System.Windows.Forms.Panel MainPanel;
		private System.Windows.Forms.GroupBox GBox_Numeri;
		private System.Windows.Forms.TextBox Txt_Numero4;
		private System.Windows.Forms.Label Lbl_Numero4;
		private System.Windows.Forms.TextBox Txt_Numero3;
		private System.Windows.Forms.Label Lbl_Numero3;
		private System.Windows.Forms.TextBox Txt_Numero2;
		private System.Windows.Forms.Label Lbl_Numero2;
		private System.Windows.Forms.TextBox Txt_Numero1;
		private System.Windows.Forms.Label Lbl_Numero1;
		private System.Windows.Forms.GroupBox GBox_Codice;
		private System.Windows.Forms.GroupBox GBox_Audio;
		private System.Windows.Forms.GroupBox GBox_Credito;
		private System.Windows.Forms.GroupBox GBox_DurataAvaria;
		private System.Windows.Forms.CheckBox Chk_CreditControl;
		private System.Windows.Forms.Label Lbl_Soglia;
		private System.Windows.Forms.NumericUpDown Num_SogliaCredito;
		private System.Windows.Forms.Label Lbl_ScadenzaSim;
		private System.Windows.Forms.DateTimePicker Dtp_ScadenzaSim;
		private System.Windows.Forms.CheckBox Chk_AggiornamentoAuto;
		private System.Windows.Forms.NumericUpDown Num_AggiornamentoAuto;
		private System.Windows.Forms.Label Lbl_AudioIn;
		private System.Windows.Forms.Label Lbl_AudioOut;
		private System.Windows.Forms.NumericUpDown Num_AudioOut;
		private System.Windows.Forms.NumericUpDown Num_AudioIn;
		private System.Windows.Forms.ToolStripProgressBar BarStatus;
		private System.Windows.Forms.NumericUpDown Num_DurataAvaria;
		private System.Windows.Forms.TextBox Txt_Codice;
		private System.Windows.Forms.ToolStripButton Btn_Exit;
		private System.Windows.Forms.Label Lbl_Device;
		private System.Windows.Forms.ToolStripStatusLabel LblStatusSeparator;
		private System.Windows.Forms.Timer MainTimer;
		private System.Windows.Forms.ToolStripButton Btn_Help;
		#region Declarations
		/// <summary>
		/// Port names found by the last search, handed to Programmer.Ports.
		/// </summary>
		string[] Ports;
		/// <summary>
		/// Created in MainForm_Load; all device work goes through it and its results come back
		/// through OnProgramming.
		/// </summary>
		Programmer Programmer;
		/// <summary>
		/// Parameter block laid out as byte 0 marker, 1-5 timestamp, 6-11 security code, 12-75 four
		/// 16-byte phone numbers, 76-77 SIM expiry day and month, 78 credit check flag, 79 credit
		/// threshold, 80 auto-update months, 81 audio out, 82 audio in, 83 fault duration.
		/// </summary>
		Byte[] BufferData;
		/// <summary>
		/// True from the start of a search, read or write until its manager runs; while set,
		/// buttons and the timer do nothing.
		/// </summary>
		bool IsRunning;
		#endregion
		/// <summary>
		/// We need to dispose all objects created at run-time
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// serialPort and MainTimer were created with components as their container, so
			// disposing components releases them too.
			if (disposing)
			{
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Builds the designer layout; MainForm_Load later overrides the title, status texts and
		/// Lbl_Device, and MainTimer starts enabled with a 2000 ms interval.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
			this.MnuMain = new System.Windows.Forms.MenuStrip();
			this.TBarMain = new System.Windows.Forms.ToolStrip();
			this.BtnSearch = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.BtnLoad = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.BtnProgram = new System.Windows.Forms.ToolStripButton();
			this.Btn_Exit = new System.Windows.Forms.ToolStripButton();
			this.Btn_Help = new System.Windows.Forms.ToolStripButton();
			this.serialPort = new System.IO.Ports.SerialPort(this.components);
			this.MainStatusBar = new System.Windows.Forms.StatusStrip();
			this.BarStatus = new System.Windows.Forms.ToolStripProgressBar();
			this.LblStatusSeparator = new System.Windows.Forms.ToolStripStatusLabel();
			this.LblStatus = new System.Windows.Forms.ToolStripStatusLabel();
			this.MainPanel = new System.Windows.Forms.Panel();
			this.GBox_DurataAvaria = new System.Windows.Forms.GroupBox();
			this.Num_DurataAvaria = new System.Windows.Forms.NumericUpDown();
			this.GBox_Codice = new System.Windows.Forms.GroupBox();
			this.Txt_Codice = new System.Windows.Forms.TextBox();
			this.GBox_Audio = new System.Windows.Forms.GroupBox();
			this.Lbl_AudioIn = new System.Windows.Forms.Label();
			this.Lbl_AudioOut = new System.Windows.Forms.Label();
			this.Num_AudioOut = new System.Windows.Forms.NumericUpDown();
			this.Num_AudioIn = new System.Windows.Forms.NumericUpDown();
			this.GBox_Credito = new System.Windows.Forms.GroupBox();
			this.Chk_AggiornamentoAuto = new System.Windows.Forms.CheckBox();
			this.Num_AggiornamentoAuto = new System.Windows.Forms.NumericUpDown();
			this.Dtp_ScadenzaSim = new System.Windows.Forms.DateTimePicker();
			this.Lbl_ScadenzaSim = new System.Windows.Forms.Label();
			this.Lbl_Soglia = new System.Windows.Forms.Label();
			this.Num_SogliaCredito = new System.Windows.Forms.NumericUpDown();
			this.Chk_CreditControl = new System.Windows.Forms.CheckBox();
			this.GBox_Numeri = new System.Windows.Forms.GroupBox();
			this.Txt_Numero4 = new System.Windows.Forms.TextBox();
			this.Lbl_Numero4 = new System.Windows.Forms.Label();
			this.Txt_Numero3 = new System.Windows.Forms.TextBox();
			this.Lbl_Numero3 = new System.Windows.Forms.Label();
			this.Txt_Numero2 = new System.Windows.Forms.TextBox();
			this.Lbl_Numero2 = new System.Windows.Forms.Label();
			this.Txt_Numero1 = new System.Windows.Forms.TextBox();
			this.Lbl_Numero1 = new System.Windows.Forms.Label();
			this.Lbl_Device = new System.Windows.Forms.Label();
			this.MainTimer = new System.Windows.Forms.Timer(this.components);
			this.TBarMain.SuspendLayout();
			this.MainStatusBar.SuspendLayout();
			this.MainPanel.SuspendLayout();
			this.GBox_DurataAvaria.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Num_DurataAvaria)).BeginInit();
			this.GBox_Codice.SuspendLayout();
			this.GBox_Audio.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Num_AudioOut)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Num_AudioIn)).BeginInit();
			this.GBox_Credito.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Num_AggiornamentoAuto)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.Num_SogliaCredito)).BeginInit();
			this.GBox_Numeri.SuspendLayout();
			this.SuspendLayout();
			// 
			// MnuMain
			// 
			this.MnuMain.Location = new System.Drawing.Point(0, 0);
			this.MnuMain.Name = "MnuMain";
			this.MnuMain.Size = new System.Drawing.Size(492, 24);
			this.MnuMain.TabIndex = 0;
			this.MnuMain.Text = "menuStrip1";
			// 
			// TBarMain
			// 
			this.TBarMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.TBarMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.BtnSearch,
			this.toolStripSeparator1,
			this.BtnLoad,
			this.toolStripSeparator2,
			this.BtnProgram,
			this.Btn_Exit,
			this.Btn_Help});
			this.TBarMain.Location = new System.Drawing.Point(0, 24);
			this.TBarMain.Name = "TBarMain";
			this.TBarMain.Size = new System.Drawing.Size(492, 35);
			this.TBarMain.TabIndex = 1;
			this.TBarMain.Text = "toolStrip1";
			// 
			// BtnSearch
			// 
			this.BtnSearch.Image = ((System.Drawing.Image)(resources.GetObject("BtnSearch.Image")));
			this.BtnSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BtnSearch.Margin = new System.Windows.Forms.Padding(5, 1, 5, 2);
			this.BtnSearch.Name = "BtnSearch";
			this.BtnSearch.Padding = new System.Windows.Forms.Padding(6);
			this.BtnSearch.Size = new System.Drawing.Size(69, 32);
			this.BtnSearch.Text = "Cerca";
			this.BtnSearch.ToolTipText = "Cerca automaticamente un dispositivo collegato";
			this.BtnSearch.Click += new System.EventHandler(this.BtnSearch_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 35);
			// 
			// BtnLoad
			// 
			this.BtnLoad.Image = ((System.Drawing.Image)(resources.GetObject("BtnLoad.Image")));
			this.BtnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BtnLoad.Margin = new System.Windows.Forms.Padding(5, 1, 5, 2);
			this.BtnLoad.Name = "BtnLoad";
			this.BtnLoad.Padding = new System.Windows.Forms.Padding(6);
			this.BtnLoad.Size = new System.Drawing.Size(68, 32);
			this.BtnLoad.Text = "Leggi";
			this.BtnLoad.ToolTipText = "Carica parametri di programmazione dal dispositivo";
			this.BtnLoad.Click += new System.EventHandler(this.BtnLoad_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 35);
			// 
			// BtnProgram
			// 
			this.BtnProgram.Image = ((System.Drawing.Image)(resources.GetObject("BtnProgram.Image")));
			this.BtnProgram.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.BtnProgram.Margin = new System.Windows.Forms.Padding(5, 1, 5, 2);
			this.BtnProgram.Name = "BtnProgram";
			this.BtnProgram.Padding = new System.Windows.Forms.Padding(6);
			this.BtnProgram.Size = new System.Drawing.Size(102, 32);
			this.BtnProgram.Text = "Programma";
			this.BtnProgram.ToolTipText = "Programma il dispositivo con i nuovi parametri";
			this.BtnProgram.Click += new System.EventHandler(this.BtnProgram_Click);
			// 
			// Btn_Exit
			// 
			this.Btn_Exit.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.Btn_Exit.Image = ((System.Drawing.Image)(resources.GetObject("Btn_Exit.Image")));
			this.Btn_Exit.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.Btn_Exit.Margin = new System.Windows.Forms.Padding(5, 1, 5, 2);
			this.Btn_Exit.Name = "Btn_Exit";
			this.Btn_Exit.Padding = new System.Windows.Forms.Padding(6);
			this.Btn_Exit.Size = new System.Drawing.Size(59, 32);
			this.Btn_Exit.Text = "Esci";
			this.Btn_Exit.ToolTipText = "Chiudi il programma";
			this.Btn_Exit.Click += new System.EventHandler(this.Btn_Exit_Click);
			// 
			// Btn_Help
			// 
			this.Btn_Help.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.Btn_Help.Image = ((System.Drawing.Image)(resources.GetObject("Btn_Help.Image")));
			this.Btn_Help.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.Btn_Help.Name = "Btn_Help";
			this.Btn_Help.Size = new System.Drawing.Size(56, 32);
			this.Btn_Help.Text = "Aiuto";
			this.Btn_Help.Click += new System.EventHandler(this.Btn_Help_Click);
			// 
			// MainStatusBar
			// 
			this.MainStatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.BarStatus,
			this.LblStatusSeparator,
			this.LblStatus});
			this.MainStatusBar.Location = new System.Drawing.Point(0, 511);
			this.MainStatusBar.Name = "MainStatusBar";
			this.MainStatusBar.Size = new System.Drawing.Size(492, 22);
			this.MainStatusBar.TabIndex = 2;
			// 
			// BarStatus
			// 
			this.BarStatus.Margin = new System.Windows.Forms.Padding(10, 6, 0, 6);
			this.BarStatus.Name = "BarStatus";
			this.BarStatus.Size = new System.Drawing.Size(120, 10);
			this.BarStatus.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// LblStatusSeparator
			// 
			this.LblStatusSeparator.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Right;
			this.LblStatusSeparator.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.LblStatusSeparator.Margin = new System.Windows.Forms.Padding(10, 3, 4, 2);
			this.LblStatusSeparator.Name = "LblStatusSeparator";
			this.LblStatusSeparator.Size = new System.Drawing.Size(4, 17);
			// 
			// LblStatus
			// 
			this.LblStatus.BorderStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.LblStatus.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.LblStatus.Name = "LblStatus";
			this.LblStatus.Padding = new System.Windows.Forms.Padding(100, 0, 0, 0);
			this.LblStatus.Size = new System.Drawing.Size(329, 17);
			this.LblStatus.Spring = true;
			this.LblStatus.Text = "Stato";
			this.LblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// MainPanel
			// 
			this.MainPanel.Controls.Add(this.GBox_DurataAvaria);
			this.MainPanel.Controls.Add(this.GBox_Codice);
			this.MainPanel.Controls.Add(this.GBox_Audio);
			this.MainPanel.Controls.Add(this.GBox_Credito);
			this.MainPanel.Controls.Add(this.GBox_Numeri);
			this.MainPanel.Location = new System.Drawing.Point(0, 62);
			this.MainPanel.Name = "MainPanel";
			this.MainPanel.Padding = new System.Windows.Forms.Padding(0, 6, 0, 6);
			this.MainPanel.Size = new System.Drawing.Size(487, 409);
			this.MainPanel.TabIndex = 3;
			// 
			// GBox_DurataAvaria
			// 
			this.GBox_DurataAvaria.Controls.Add(this.Num_DurataAvaria);
			this.GBox_DurataAvaria.Location = new System.Drawing.Point(284, 108);
			this.GBox_DurataAvaria.Name = "GBox_DurataAvaria";
			this.GBox_DurataAvaria.Size = new System.Drawing.Size(194, 55);
			this.GBox_DurataAvaria.TabIndex = 4;
			this.GBox_DurataAvaria.TabStop = false;
			this.GBox_DurataAvaria.Text = "Durata avaria/guasto GSM";
			// 
			// Num_DurataAvaria
			// 
			this.Num_DurataAvaria.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Num_DurataAvaria.Location = new System.Drawing.Point(21, 21);
			this.Num_DurataAvaria.Maximum = new decimal(new int[] {
			9,
			0,
			0,
			0});
			this.Num_DurataAvaria.Name = "Num_DurataAvaria";
			this.Num_DurataAvaria.Size = new System.Drawing.Size(47, 20);
			this.Num_DurataAvaria.TabIndex = 3;
			this.Num_DurataAvaria.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Num_DurataAvaria.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// GBox_Codice
			// 
			this.GBox_Codice.Controls.Add(this.Txt_Codice);
			this.GBox_Codice.Location = new System.Drawing.Point(6, 346);
			this.GBox_Codice.Name = "GBox_Codice";
			this.GBox_Codice.Size = new System.Drawing.Size(196, 54);
			this.GBox_Codice.TabIndex = 3;
			this.GBox_Codice.TabStop = false;
			this.GBox_Codice.Text = "Codice di sicurezza";
			// 
			// Txt_Codice
			// 
			this.Txt_Codice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Txt_Codice.Location = new System.Drawing.Point(16, 19);
			this.Txt_Codice.MaxLength = 6;
			this.Txt_Codice.Name = "Txt_Codice";
			this.Txt_Codice.Size = new System.Drawing.Size(152, 20);
			this.Txt_Codice.TabIndex = 2;
			// 
			// GBox_Audio
			// 
			this.GBox_Audio.Controls.Add(this.Lbl_AudioIn);
			this.GBox_Audio.Controls.Add(this.Lbl_AudioOut);
			this.GBox_Audio.Controls.Add(this.Num_AudioOut);
			this.GBox_Audio.Controls.Add(this.Num_AudioIn);
			this.GBox_Audio.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.GBox_Audio.Location = new System.Drawing.Point(284, 10);
			this.GBox_Audio.Name = "GBox_Audio";
			this.GBox_Audio.Size = new System.Drawing.Size(194, 80);
			this.GBox_Audio.TabIndex = 2;
			this.GBox_Audio.TabStop = false;
			this.GBox_Audio.Text = "Livelli audio";
			// 
			// Lbl_AudioIn
			// 
			this.Lbl_AudioIn.AutoSize = true;
			this.Lbl_AudioIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_AudioIn.Location = new System.Drawing.Point(13, 52);
			this.Lbl_AudioIn.Name = "Lbl_AudioIn";
			this.Lbl_AudioIn.Size = new System.Drawing.Size(75, 13);
			this.Lbl_AudioIn.TabIndex = 5;
			this.Lbl_AudioIn.Text = "Audio ricevuto";
			// 
			// Lbl_AudioOut
			// 
			this.Lbl_AudioOut.AutoSize = true;
			this.Lbl_AudioOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_AudioOut.Location = new System.Drawing.Point(13, 26);
			this.Lbl_AudioOut.Name = "Lbl_AudioOut";
			this.Lbl_AudioOut.Size = new System.Drawing.Size(68, 13);
			this.Lbl_AudioOut.TabIndex = 4;
			this.Lbl_AudioOut.Text = "Audio inviato";
			// 
			// Num_AudioOut
			// 
			this.Num_AudioOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Num_AudioOut.Location = new System.Drawing.Point(106, 19);
			this.Num_AudioOut.Maximum = new decimal(new int[] {
			3,
			0,
			0,
			0});
			this.Num_AudioOut.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.Num_AudioOut.Name = "Num_AudioOut";
			this.Num_AudioOut.Size = new System.Drawing.Size(47, 20);
			this.Num_AudioOut.TabIndex = 3;
			this.Num_AudioOut.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Num_AudioOut.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// Num_AudioIn
			// 
			this.Num_AudioIn.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Num_AudioIn.Location = new System.Drawing.Point(106, 45);
			this.Num_AudioIn.Maximum = new decimal(new int[] {
			5,
			0,
			0,
			0});
			this.Num_AudioIn.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.Num_AudioIn.Name = "Num_AudioIn";
			this.Num_AudioIn.Size = new System.Drawing.Size(47, 20);
			this.Num_AudioIn.TabIndex = 2;
			this.Num_AudioIn.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Num_AudioIn.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// GBox_Credito
			// 
			this.GBox_Credito.Controls.Add(this.Chk_AggiornamentoAuto);
			this.GBox_Credito.Controls.Add(this.Num_AggiornamentoAuto);
			this.GBox_Credito.Controls.Add(this.Dtp_ScadenzaSim);
			this.GBox_Credito.Controls.Add(this.Lbl_ScadenzaSim);
			this.GBox_Credito.Controls.Add(this.Lbl_Soglia);
			this.GBox_Credito.Controls.Add(this.Num_SogliaCredito);
			this.GBox_Credito.Controls.Add(this.Chk_CreditControl);
			this.GBox_Credito.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.GBox_Credito.Location = new System.Drawing.Point(6, 178);
			this.GBox_Credito.Name = "GBox_Credito";
			this.GBox_Credito.Size = new System.Drawing.Size(314, 153);
			this.GBox_Credito.TabIndex = 1;
			this.GBox_Credito.TabStop = false;
			this.GBox_Credito.Text = "Controllo credito e scadenza SIM";
			// 
			// Chk_AggiornamentoAuto
			// 
			this.Chk_AggiornamentoAuto.AutoSize = true;
			this.Chk_AggiornamentoAuto.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Chk_AggiornamentoAuto.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Chk_AggiornamentoAuto.Location = new System.Drawing.Point(13, 120);
			this.Chk_AggiornamentoAuto.Name = "Chk_AggiornamentoAuto";
			this.Chk_AggiornamentoAuto.Size = new System.Drawing.Size(231, 17);
			this.Chk_AggiornamentoAuto.TabIndex = 7;
			this.Chk_AggiornamentoAuto.Text = "Aggiornamento automatico scadenza (mesi)";
			this.Chk_AggiornamentoAuto.UseVisualStyleBackColor = true;
			// 
			// Num_AggiornamentoAuto
			// 
			this.Num_AggiornamentoAuto.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Num_AggiornamentoAuto.Location = new System.Drawing.Point(255, 116);
			this.Num_AggiornamentoAuto.Maximum = new decimal(new int[] {
			12,
			0,
			0,
			0});
			this.Num_AggiornamentoAuto.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.Num_AggiornamentoAuto.Name = "Num_AggiornamentoAuto";
			this.Num_AggiornamentoAuto.Size = new System.Drawing.Size(47, 20);
			this.Num_AggiornamentoAuto.TabIndex = 6;
			this.Num_AggiornamentoAuto.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Num_AggiornamentoAuto.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// Dtp_ScadenzaSim
			// 
			this.Dtp_ScadenzaSim.CustomFormat = "   dd  / MMMM";
			this.Dtp_ScadenzaSim.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Dtp_ScadenzaSim.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.Dtp_ScadenzaSim.Location = new System.Drawing.Point(124, 85);
			this.Dtp_ScadenzaSim.Name = "Dtp_ScadenzaSim";
			this.Dtp_ScadenzaSim.ShowCheckBox = true;
			this.Dtp_ScadenzaSim.ShowUpDown = true;
			this.Dtp_ScadenzaSim.Size = new System.Drawing.Size(178, 20);
			this.Dtp_ScadenzaSim.TabIndex = 5;
			// 
			// Lbl_ScadenzaSim
			// 
			this.Lbl_ScadenzaSim.AutoSize = true;
			this.Lbl_ScadenzaSim.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_ScadenzaSim.Location = new System.Drawing.Point(13, 90);
			this.Lbl_ScadenzaSim.Name = "Lbl_ScadenzaSim";
			this.Lbl_ScadenzaSim.Size = new System.Drawing.Size(101, 13);
			this.Lbl_ScadenzaSim.TabIndex = 3;
			this.Lbl_ScadenzaSim.Text = "Data scadenza SIM";
			// 
			// Lbl_Soglia
			// 
			this.Lbl_Soglia.AutoSize = true;
			this.Lbl_Soglia.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_Soglia.Location = new System.Drawing.Point(13, 60);
			this.Lbl_Soglia.Name = "Lbl_Soglia";
			this.Lbl_Soglia.Size = new System.Drawing.Size(71, 13);
			this.Lbl_Soglia.TabIndex = 2;
			this.Lbl_Soglia.Text = "Soglia credito";
			// 
			// Num_SogliaCredito
			// 
			this.Num_SogliaCredito.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Num_SogliaCredito.Location = new System.Drawing.Point(94, 55);
			this.Num_SogliaCredito.Maximum = new decimal(new int[] {
			9,
			0,
			0,
			0});
			this.Num_SogliaCredito.Name = "Num_SogliaCredito";
			this.Num_SogliaCredito.Size = new System.Drawing.Size(58, 20);
			this.Num_SogliaCredito.TabIndex = 1;
			this.Num_SogliaCredito.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.Num_SogliaCredito.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// Chk_CreditControl
			// 
			this.Chk_CreditControl.AutoSize = true;
			this.Chk_CreditControl.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.Chk_CreditControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Chk_CreditControl.Location = new System.Drawing.Point(13, 30);
			this.Chk_CreditControl.Name = "Chk_CreditControl";
			this.Chk_CreditControl.Size = new System.Drawing.Size(139, 17);
			this.Chk_CreditControl.TabIndex = 0;
			this.Chk_CreditControl.Text = "Controllo credito residuo";
			this.Chk_CreditControl.UseVisualStyleBackColor = true;
			// 
			// GBox_Numeri
			// 
			this.GBox_Numeri.Controls.Add(this.Txt_Numero4);
			this.GBox_Numeri.Controls.Add(this.Lbl_Numero4);
			this.GBox_Numeri.Controls.Add(this.Txt_Numero3);
			this.GBox_Numeri.Controls.Add(this.Lbl_Numero3);
			this.GBox_Numeri.Controls.Add(this.Txt_Numero2);
			this.GBox_Numeri.Controls.Add(this.Lbl_Numero2);
			this.GBox_Numeri.Controls.Add(this.Txt_Numero1);
			this.GBox_Numeri.Controls.Add(this.Lbl_Numero1);
			this.GBox_Numeri.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.GBox_Numeri.Location = new System.Drawing.Point(6, 10);
			this.GBox_Numeri.Name = "GBox_Numeri";
			this.GBox_Numeri.Size = new System.Drawing.Size(263, 153);
			this.GBox_Numeri.TabIndex = 0;
			this.GBox_Numeri.TabStop = false;
			this.GBox_Numeri.Text = "Numeri telefonici interrogazione remota";
			// 
			// Txt_Numero4
			// 
			this.Txt_Numero4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Txt_Numero4.Location = new System.Drawing.Point(34, 117);
			this.Txt_Numero4.MaxLength = 16;
			this.Txt_Numero4.Name = "Txt_Numero4";
			this.Txt_Numero4.Size = new System.Drawing.Size(214, 20);
			this.Txt_Numero4.TabIndex = 7;
			// 
			// Lbl_Numero4
			// 
			this.Lbl_Numero4.AutoSize = true;
			this.Lbl_Numero4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_Numero4.Location = new System.Drawing.Point(13, 120);
			this.Lbl_Numero4.Name = "Lbl_Numero4";
			this.Lbl_Numero4.Size = new System.Drawing.Size(16, 13);
			this.Lbl_Numero4.TabIndex = 6;
			this.Lbl_Numero4.Text = "4.";
			this.Lbl_Numero4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Txt_Numero3
			// 
			this.Txt_Numero3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Txt_Numero3.Location = new System.Drawing.Point(34, 87);
			this.Txt_Numero3.MaxLength = 16;
			this.Txt_Numero3.Name = "Txt_Numero3";
			this.Txt_Numero3.Size = new System.Drawing.Size(214, 20);
			this.Txt_Numero3.TabIndex = 5;
			// 
			// Lbl_Numero3
			// 
			this.Lbl_Numero3.AutoSize = true;
			this.Lbl_Numero3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_Numero3.Location = new System.Drawing.Point(13, 90);
			this.Lbl_Numero3.Name = "Lbl_Numero3";
			this.Lbl_Numero3.Size = new System.Drawing.Size(16, 13);
			this.Lbl_Numero3.TabIndex = 4;
			this.Lbl_Numero3.Text = "3.";
			this.Lbl_Numero3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Txt_Numero2
			// 
			this.Txt_Numero2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Txt_Numero2.Location = new System.Drawing.Point(34, 57);
			this.Txt_Numero2.MaxLength = 16;
			this.Txt_Numero2.Name = "Txt_Numero2";
			this.Txt_Numero2.Size = new System.Drawing.Size(214, 20);
			this.Txt_Numero2.TabIndex = 3;
			// 
			// Lbl_Numero2
			// 
			this.Lbl_Numero2.AutoSize = true;
			this.Lbl_Numero2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_Numero2.Location = new System.Drawing.Point(13, 60);
			this.Lbl_Numero2.Name = "Lbl_Numero2";
			this.Lbl_Numero2.Size = new System.Drawing.Size(16, 13);
			this.Lbl_Numero2.TabIndex = 2;
			this.Lbl_Numero2.Text = "2.";
			this.Lbl_Numero2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Txt_Numero1
			// 
			this.Txt_Numero1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Txt_Numero1.Location = new System.Drawing.Point(34, 27);
			this.Txt_Numero1.MaxLength = 16;
			this.Txt_Numero1.Name = "Txt_Numero1";
			this.Txt_Numero1.Size = new System.Drawing.Size(214, 20);
			this.Txt_Numero1.TabIndex = 1;
			// 
			// Lbl_Numero1
			// 
			this.Lbl_Numero1.AutoSize = true;
			this.Lbl_Numero1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_Numero1.Location = new System.Drawing.Point(13, 30);
			this.Lbl_Numero1.Name = "Lbl_Numero1";
			this.Lbl_Numero1.Size = new System.Drawing.Size(16, 13);
			this.Lbl_Numero1.TabIndex = 0;
			this.Lbl_Numero1.Text = "1.";
			this.Lbl_Numero1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// Lbl_Device
			// 
			this.Lbl_Device.AutoSize = true;
			this.Lbl_Device.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Lbl_Device.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(192)))));
			this.Lbl_Device.Location = new System.Drawing.Point(3, 484);
			this.Lbl_Device.Name = "Lbl_Device";
			this.Lbl_Device.Size = new System.Drawing.Size(47, 15);
			this.Lbl_Device.TabIndex = 4;
			this.Lbl_Device.Text = "label1";
			// 
			// MainTimer
			// 
			this.MainTimer.Enabled = true;
			this.MainTimer.Interval = 2000;
			this.MainTimer.Tick += new System.EventHandler(this.MainTimer_Tick);
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(492, 533);
			this.Controls.Add(this.Lbl_Device);
			this.Controls.Add(this.MainPanel);
			this.Controls.Add(this.MainStatusBar);
			this.Controls.Add(this.TBarMain);
			this.Controls.Add(this.MnuMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.MnuMain;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Programmatore Picolink";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.TBarMain.ResumeLayout(false);
			this.TBarMain.PerformLayout();
			this.MainStatusBar.ResumeLayout(false);
			this.MainStatusBar.PerformLayout();
			this.MainPanel.ResumeLayout(false);
			this.GBox_DurataAvaria.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.Num_DurataAvaria)).EndInit();
			this.GBox_Codice.ResumeLayout(false);
			this.GBox_Codice.PerformLayout();
			this.GBox_Audio.ResumeLayout(false);
			this.GBox_Audio.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Num_AudioOut)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Num_AudioIn)).EndInit();
			this.GBox_Credito.ResumeLayout(false);
			this.GBox_Credito.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Num_AggiornamentoAuto)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.Num_SogliaCredito)).EndInit();
			this.GBox_Numeri.ResumeLayout(false);
			this.GBox_Numeri.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		
		public MainForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
		
		/// <summary>
		/// Puts the form into its pre-search state: status bar hidden, Leggi and Programma
		/// disabled, editing panel disabled. It also wires the input handlers and the Programmer
		/// event.
		/// </summary>
		void MainForm_Load(object sender, System.EventArgs e)
		{
			// Menu strip renderer that draws with system colors.
			ProfessionalColorTable newColors = new ProfessionalColorTable();
			newColors.UseSystemColors = true;
			this.MnuMain.Renderer = new System.Windows.Forms.ToolStripProfessionalRenderer(newColors);
			
			this.Text = "Programmatore per Picolink";
			BarStatus.Visible = false;
			LblStatusSeparator.Visible = false;
			LblStatus.Text = "";
			Lbl_Device.Text = "";
			
			BtnLoad.Enabled = false;
			BtnProgram.Enabled = false;
			
			// The digit-only key filter covers the four phone numbers and the code; only
			// Txt_Codice gets the padding-on-leave handler.
			Txt_Numero1.KeyPress += new KeyPressEventHandler(this.TextBox_KeyPress);
			Txt_Numero2.KeyPress += new KeyPressEventHandler(this.TextBox_KeyPress);
			Txt_Numero3.KeyPress += new KeyPressEventHandler(this.TextBox_KeyPress);
			Txt_Numero4.KeyPress += new KeyPressEventHandler(this.TextBox_KeyPress);
			Txt_Codice.KeyPress  += new KeyPressEventHandler(this.TextBox_KeyPress);
			Txt_Codice.LostFocus += new EventHandler(this.TextBox_LostFocus);
			
			Chk_CreditControl.CheckedChanged    += new EventHandler(this.Chk_CreditControl_CheckedChanged);
			Chk_AggiornamentoAuto.CheckedChanged += new EventHandler(this.Chk_AggiornamentoAuto_CheckedChanged);
			
			Programmer = new Programmer(this);
			Programmer.OnProgramming += new ProgEventHandler(this.Programmer_OnProgramming);
			
			MainPanel.Enabled = false;
			
			// 84 bytes is exactly the span SerializeData writes, indices 0 to 83.
			BufferData = new byte[84];
		}
#region OnProgramming
		/// <summary>
		/// Runs after a successful search: it shows the device description, unlocks editing and
		/// clears the status bar. The wait cursor is left as is; the read chained at the end sets
		/// it again and that read's manager restores it.
		/// </summary>
		void DeviceSearch_Manager()
		{
			MainPanel.Enabled = true;
			Lbl_Device.Text = String.Format("{0} hw {1}, firmware ver.{2}", Programmer.Device, Programmer.VersioneHardware, Programmer.VersioneFirmware);
			BarStatus.Style = ProgressBarStyle.Continuous;
			BarStatus.Visible = false;
			LblStatusSeparator.Visible = false;
			LblStatus.Text = "";
			BtnLoad.Enabled = true;
			BtnProgram.Enabled = true;
			
			// IsRunning must be cleared before PerformClick, otherwise BtnLoad_Click would hit its
			// guard and return, and the parameters would not be read.
			IsRunning = false;
			BtnLoad.PerformClick();
		}

		/// <summary>
		/// The panel and the Leggi and Programma buttons stay disabled after a failed search, as
		/// BtnSearch_Click left them.
		/// </summary>
		void DeviceSearchError_Manager()
		{
			BarStatus.Style = ProgressBarStyle.Continuous;
			this.Cursor = Cursors.Default;
			MessageBox.Show("Nessun dispositivo Picolink rilevato!\nVerificarne la connessione alla porta USB del PC.", "ERRORE");
			BarStatus.Visible = false;
			LblStatusSeparator.Visible = false;
			LblStatus.Text = "";
			IsRunning = false;
		}

		void ParamLoad_Manager()
		{
			this.Cursor = Cursors.Default;
			MessageBox.Show("Lettura dei parametri di programmazione dal dispositivo eseguita con successo.", "LETTURA DATI");
			// DeserializeData reads the BufferData field, so the buffer Programmer holds after the
			// read must be taken back first.
			BufferData = Programmer.BufferData;
			DeserializeData();
			BarStatus.Style = ProgressBarStyle.Continuous;
			BarStatus.Visible = false;
			LblStatusSeparator.Visible = false;
			LblStatus.Text = "";
			IsRunning = false;
		}

		void ParamLoadError_Manager()
		{
			this.Cursor = Cursors.Default;
			MessageBox.Show("Errore di lettura dei parametri di programmazione dal dispositivo.\nSi prega di riprovare.", "ERRORE");
			BarStatus.Style = ProgressBarStyle.Continuous;
			BarStatus.Visible = false;
			LblStatusSeparator.Visible = false;
			LblStatus.Text = "";
			IsRunning = false;
		}

		void ParamProgError_Manager()
		{
			this.Cursor = Cursors.Default;
			MessageBox.Show("Errore durante la programmazione dei parametri nel dispositivo.\nSi prega di riprovare.", "ERRORE");
			BarStatus.Style = ProgressBarStyle.Continuous;
			BarStatus.Visible = false;
			LblStatusSeparator.Visible = false;
			LblStatus.Text = "";
			IsRunning = false;
		}

		void ParamProg_Manager()
		{
			this.Cursor = Cursors.Default;
			MessageBox.Show("Programmazione parametri nel dispositivo eseguita con successo.", "PROGRAMMAZIONE DATI");
			// Reloads the controls from Programmer's buffer after writing, so the form shows the
			// block that was sent.
			BufferData = Programmer.BufferData;
			DeserializeData();
			BarStatus.Style = ProgressBarStyle.Continuous;
			BarStatus.Visible = false;
			LblStatusSeparator.Visible = false;
			LblStatus.Text = "";
			IsRunning = false;
		}

		/// <summary>
		/// Maps event type and result to one of the six managers. Invoke runs it on the form's
		/// thread and waits for it, including any MessageBox it opens. Other event types are
		/// ignored.
		/// </summary>
		private void Programmer_OnProgramming(object sender, ProgEventArgs e)
		{
			if (e.TipoEvento == TIPO_EVENTO.RicercaDevice) {
				if (e.RetVal == TIPO_RETVAL.Ok) {
					this.Invoke(new DelegateVoidParameter(DeviceSearch_Manager));
				} else {
					this.Invoke(new DelegateVoidParameter(DeviceSearchError_Manager));
				}
			} else if (e.TipoEvento == TIPO_EVENTO.LetturaParametri) {
				if (e.RetVal == TIPO_RETVAL.Ok) {
					this.Invoke(new DelegateVoidParameter(ParamLoad_Manager));
				} else {
					this.Invoke(new DelegateVoidParameter(ParamLoadError_Manager));
				}
			} else if (e.TipoEvento == TIPO_EVENTO.ProgrammazioneParametri) {
				if (e.RetVal == TIPO_RETVAL.Ok) {
					this.Invoke(new DelegateVoidParameter(ParamProg_Manager));
				} else {
					this.Invoke(new DelegateVoidParameter(ParamProgError_Manager));
				}
			}
		}
#endregion
#region Properties
		/// <summary>
		/// Exposes the designer-created serial port component to code outside the form.
		/// </summary>
		public SerialPort SerialPort {
			get { return serialPort; }
		}
#endregion
#region Methods
		/// <summary>
		/// Public status-bar helpers so code outside the form can report progress.
		/// </summary>
		public void SetText(string text)
		{
			LblStatus.Text = text;
		}
		public void AddText(string text)
		{
			LblStatus.Text += text;
		}
		public void SetVisible(bool visible)
		{
			BarStatus.Visible = visible;
			LblStatusSeparator.Visible = visible;
		}
		/// <summary>
		/// A progress bar Value must stay between Minimum and Maximum, so SetMaxValue has to come
		/// before values that exceed the current maximum.
		/// </summary>
		public void SetValue(int value)
		{
			BarStatus.Value = value;
		}
		public void IncValue()
		{
			BarStatus.Value++;
		}
		public void AddValue(int val)
		{
			BarStatus.Value += val;
		}
		public void SetMaxValue(int value)
		{
			BarStatus.Maximum = value;
		}
#endregion
#region Handler
		/// <summary>
		/// Locks editing and shows a marquee bar while searching. If no serial ports exist, it
		/// reports this and returns without setting IsRunning, leaving the panel disabled.
		/// </summary>
		void BtnSearch_Click(object sender, System.EventArgs e)
		{
			if (IsRunning) {
				return;
			}
			
			MainPanel.Enabled = false;
			BtnLoad.Enabled = false;
			BtnProgram.Enabled = false;
			BarStatus.Visible = true;
			LblStatusSeparator.Visible = true;
			BarStatus.MarqueeAnimationSpeed = 20;
			BarStatus.Style = ProgressBarStyle.Marquee;
			Lbl_Device.Text = "";
			Ports = SerialPort.GetPortNames();
			if (Ports.Length == 0) {
				BarStatus.Style = ProgressBarStyle.Continuous;
				// This status text is visible only while the message box is open, because it is
				// cleared right after.
				LblStatus.Text = "Nessun dispositivo Picolink rilevato!";
				MessageBox.Show("Nessun dispositivo Picolink rilevato!");
				BarStatus.Visible = false;
				LblStatusSeparator.Visible = false;
				LblStatus.Text = "";
				return;
			}
			// Fills BufferData from the current controls, including a fresh timestamp, so
			// Programmer receives a complete block.
			SerializeData();
			IsRunning = true;
			this.Cursor = Cursors.WaitCursor;
			Programmer.BufferData = BufferData;
			Programmer.Ports = Ports;
			Programmer.RicercaDevice();
		}
		
		/// <summary>
		/// Acts only once a device is known (non-empty Device). The read result is taken back from
		/// Programmer.BufferData in ParamLoad_Manager.
		/// </summary>
		void BtnLoad_Click(object sender, System.EventArgs e)
		{
			if (IsRunning) {
				return;
			}
			if (Programmer.Device.Length > 0) {
				IsRunning = true;
				this.Cursor = Cursors.WaitCursor;
				Programmer.BufferData = BufferData;
				Programmer.LetturaParametri();
			}
		}
		
		/// <summary>
		/// Serializes first so the write sends exactly what the controls show.
		/// </summary>
		void BtnProgram_Click(object sender, System.EventArgs e)
		{
			if (IsRunning) {
				return;
			}
			
			if (Programmer.Device.Length > 0) {
				SerializeData();
				IsRunning = true;
				this.Cursor = Cursors.WaitCursor;
				Programmer.BufferData = BufferData;
				Programmer.ProgrammazioneParametri();
			}
		}
		
		void Btn_Exit_Click(object sender, System.EventArgs e)
		{
			if (IsRunning) {
				return;
			}
			this.Close();
		}
		
		void Btn_Help_Click(object sender, System.EventArgs e)
		{
			if (IsRunning) {
				return;
			}
			string Help = "Collegare il dispositivo da programmare ad una presa USB del proprio PC.\n";
			Help += "Cliccare sul pulsante Cerca per eseguire la ricerca e lettura dei parametri.";
			MessageBox.Show(Help, "Istruzioni");
		}
#endregion
#region Private Methods
		/// <summary>
		/// Inverse of SerializeData. Each field is checked and any value outside the control's
		/// range is replaced by a fallback, so a blank or unprogrammed block still loads.
		/// </summary>
		void DeserializeData()
		{
			int i = 0;
			int j;
			// Skips the marker byte and the five timestamp bytes; parsing starts at offset 6.
			i++;
			i += 5;
			// The code's six bytes are copied as they are, with no 0xFF trimming, unlike the phone
			// numbers.
			char[] caratteri = new char[6];
			for (j = 0; j < 6; j++) {
				caratteri[j] = (char)BufferData[i + j];
			}
			string s = new string(caratteri, 0, 6);
			Txt_Codice.Text	= s;
			
			caratteri = new char[16];
			i += 6;
			int k = 0;
			// Copies up to 16 bytes, stopping at the first 0xFF; k counts the copied characters.
			// For example, ten digits followed by 0xFF give k = 10 and a ten-character number.
			for (j = 0; j < 16; j++) {
				if (BufferData[i + j] == 0xFF) {
					break;
				} else {
					caratteri[j] = (char)BufferData[i + j];
					k++;
				}
			}
			s = new string(caratteri, 0, k);
			Txt_Numero1.Text = s;
			
			i += 16;
			caratteri = new char[16];
			k = 0;
			for (j = 0; j < 16; j++) {
				if (BufferData[i + j] == 0xFF) {
					break;
				} else {
					caratteri[j] = (char)BufferData[i + j];
					k++;
				}
			}
			s = new string(caratteri, 0, k);
			Txt_Numero2.Text = s;
			
			i += 16;
			caratteri = new char[16];
			k = 0;
			for (j = 0; j < 16; j++) {
				if (BufferData[i + j] == 0xFF) {
					break;
				} else {
					caratteri[j] = (char)BufferData[i + j];
					k++;
				}
			}
			s = new string(caratteri, 0, k);
			Txt_Numero3.Text = s;
			
			i += 16;
			caratteri = new char[16];
			k = 0;
			for (j = 0; j < 16; j++) {
				if (BufferData[i + j] == 0xFF) {
					break;
				} else {
					caratteri[j] = (char)BufferData[i + j];
					k++;
				}
			}
			s = new string(caratteri, 0, k);
			Txt_Numero4.Text = s;
			
			i += 16;
			// Day or month equal to 0 or 0xFF means no expiry date, and the picker is unchecked.
			// Only day and month are stored, so the year is fixed at 2020; bytes 15 and 6 give 15
			// June 2020.
			if ((BufferData[i] == 0xFF) || (BufferData[i + 1] == 0xFF) || (BufferData[i] == 0) || (BufferData[i + 1] == 0))	{
				Dtp_ScadenzaSim.Value = new DateTime(2020, 1, 1);
				Dtp_ScadenzaSim.Checked = false;
			}	else {
				Dtp_ScadenzaSim.Value = new DateTime(2020, BufferData[i + 1], BufferData[i]);
				Dtp_ScadenzaSim.Checked = true;
			}
			i += 2;
			
			if (BufferData[i] == 0) {
				Chk_CreditControl.Checked = false;
			}	else {
				Chk_CreditControl.Checked = true;
			}
			i++;
			
			// A byte is never negative, so only the upper bound matters: 0-9 is shown as stored,
			// anything else becomes 2.
			if ((BufferData[i] >= 0) && (BufferData[i] <= 9))	{
				Num_SogliaCredito.Value = BufferData[i];
			} else {
				Num_SogliaCredito.Value = 2;
			}
			i++;
			
			// Stored 0 means auto-update is off; 1-12 is shown as stored, and a larger value shows
			// 11.
			if (BufferData[i] == 0)	{
				Chk_AggiornamentoAuto.Checked = false;
				Num_AggiornamentoAuto.Value = 11;
				Num_AggiornamentoAuto.Enabled = false;
			} else {
				Chk_AggiornamentoAuto.Checked = true;
				if (BufferData[i] <= 12) {
					Num_AggiornamentoAuto.Value = BufferData[i];
				} else {
					Num_AggiornamentoAuto.Value = 11;
				}
			}
			i++;
			
			// Audio out is stored as 0-2 and shown as 1-3; for example, stored 2 shows 3.
			if ((BufferData[i] >= 0) && (BufferData[i] < 3)) {
				Num_AudioOut.Value = BufferData[i] + 1;
			} else {
				Num_AudioOut.Value = 1;
			}
			i++;
			
			// Audio in is stored as 0-4 and shown as 1-5. Stored 0 falls to the else branch, which
			// gives the same 1.
			if ((BufferData[i] > 0) && (BufferData[i] < 5)) {
				Num_AudioIn.Value = BufferData[i] + 1;
			} else {
				Num_AudioIn.Value = 1;
			}
			i++;
			
			if ((BufferData[i] < 10)) {
				Num_DurataAvaria.Value = BufferData[i];
			} else {
				Num_DurataAvaria.Value = 0;
			}
			
			// Setting Checked above fires CheckedChanged only when the value actually changes, so
			// the enable state is set here explicitly. It repeats
			// Chk_CreditControl_CheckedChanged.
			if (!Chk_CreditControl.Checked) {
				Lbl_Soglia.Enabled = false;
				Lbl_ScadenzaSim.Enabled = false;
				Chk_AggiornamentoAuto.Enabled = false;
				Dtp_ScadenzaSim.Enabled = false;
				Num_SogliaCredito.Enabled = false;
				Num_AggiornamentoAuto.Enabled = false;
			} else {
				Lbl_Soglia.Enabled = true;
				Num_SogliaCredito.Enabled = true;
				Lbl_ScadenzaSim.Enabled = true;
				Dtp_ScadenzaSim.Enabled = true;
				Chk_AggiornamentoAuto.Enabled = true;
				if (!Chk_AggiornamentoAuto.Checked) {
					Num_AggiornamentoAuto.Enabled = false;
				} else {
					Num_AggiornamentoAuto.Enabled = true;
				}
			}
		}
		
		/// <summary>
		/// Writes the controls into BufferData using the layout described at the field; each offset
		/// step must stay in line with DeserializeData.
		/// </summary>
		void SerializeData()
		{
			int i = 0;
			
			BufferData[i] = 1;
			i++;
			DateTime dt = DateTime.Now;
			BufferData[i] = (byte)dt.Day;
			BufferData[i+1] = (byte)dt.Month;
			// The year is stored as two digits: 2031 becomes 31.
			BufferData[i+2] = (byte)(dt.Year%2000);
			BufferData[i+3] = (byte)dt.Hour;
			BufferData[i+4] = (byte)dt.Minute;
			i += 5;
			// The code field is first filled with '0' (0x30) and then overwritten by the text, so
			// "12" becomes '1','2','0','0','0','0'. The box's MaxLength of 6 keeps typed input
			// within the field.
			for (int j = 0; j < 6; j++) {
				BufferData[i+j] = 0x30;
			}
			for (int j = 0; j < Txt_Codice.Text.Length; j++) {
				BufferData[i+j] = (byte)Txt_Codice.Text[j];
			}
			i += 6;
			// Unused bytes of each number stay 0xFF, which DeserializeData treats as end of text.
			for (int j = 0; j < 16; j++) {
				BufferData[i+j] = 0xFF;
			}
			for (int j = 0; j < Txt_Numero1.Text.Length; j++) {
				BufferData[i+j] = (byte)Txt_Numero1.Text[j];
			}
			i += 16;
			for (int j = 0; j < 16; j++) {
				BufferData[i+j] = 0xFF;
			}
			for (int j = 0; j < Txt_Numero2.Text.Length; j++) {
				BufferData[i+j] = (byte)Txt_Numero2.Text[j];
			}
			i += 16;
			for (int j = 0; j < 16; j++) {
				BufferData[i+j] = 0xFF;
			}
			for (int j = 0; j < Txt_Numero3.Text.Length; j++) {
				BufferData[i+j] = (byte)Txt_Numero3.Text[j];
			}
			i += 16;
			for (int j = 0; j < 16; j++) {
				BufferData[i+j] = 0xFF;
			}
			for (int j = 0; j < Txt_Numero4.Text.Length; j++) {
				BufferData[i+j] = (byte)Txt_Numero4.Text[j];
			}
			i += 16;
			if (Dtp_ScadenzaSim.Checked) {
				BufferData[i] = (byte)Dtp_ScadenzaSim.Value.Day;
				BufferData[i+1] = (byte)Dtp_ScadenzaSim.Value.Month;
			}	else {
				// 0xFF in both date bytes marks no expiry date, matching the check in
				// DeserializeData.
				BufferData[i] = 0xFF;
				BufferData[i+1] = 0xFF;
			}
			i += 2;
			if (Chk_CreditControl.Checked) {
				BufferData[i] = 1;
			}	else {
				BufferData[i] = 0;
			}
			i++;
			BufferData[i] = (byte)Num_SogliaCredito.Value;
			i++;
			if (Chk_AggiornamentoAuto.Checked) {
				BufferData[i] = (byte)Num_AggiornamentoAuto.Value;
			}	else {
				BufferData[i] = 0;
			}
			i++;
			// The controls' 1-based values are stored 0-based.
			BufferData[i] = (byte)(Num_AudioOut.Value - 1);
			i++;
			BufferData[i] = (byte)(Num_AudioIn.Value - 1);
			i++;
			BufferData[i] = (byte)Num_DurataAvaria.Value;
		}
#endregion
#region Event Management
		/// <summary>
		/// 0x08 and 0x0C pass through; any other character outside '0'-'9' is marked Handled and is
		/// not inserted.
		/// </summary>
		void TextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			if ((e.KeyChar == 0x08) || (e.KeyChar == 0x0C)) {
				return;
			}
			if ((e.KeyChar < '0') || (e.KeyChar > '9')) {
				e.Handled = true;
			}
		}
		
		/// <summary>
		/// Pads a short security code with '0' up to MaxLength (6), so "123" becomes "123000" and
		/// an empty box becomes "000000".
		/// </summary>
		void TextBox_LostFocus(object sender, EventArgs e)
		{
			TextBox TB = (TextBox)sender;
			if (TB.Name.Equals("Txt_Codice")) {
				if (TB.Text.Length < TB.MaxLength) {
					MessageBox.Show("Il codice di sicurezza deve essere di sei cifre.");
					int num = TB.MaxLength - TB.Text.Length;
					TB.Text += "000000".Substring(0, num);
				}
			}
		}
		
		void Chk_AggiornamentoAuto_CheckedChanged(object sender, EventArgs e)
		{
			if (!Chk_AggiornamentoAuto.Checked) {
				Num_AggiornamentoAuto.Enabled = false;
			} else {
				Num_AggiornamentoAuto.Enabled = true;
			}
		}
		
		/// <summary>
		/// The credit check gates every other credit control; the auto-update number also needs its
		/// own checkbox to be checked.
		/// </summary>
		void Chk_CreditControl_CheckedChanged(object sender, EventArgs e)
		{
			if (!Chk_CreditControl.Checked) {
				Lbl_Soglia.Enabled = false;
				Lbl_ScadenzaSim.Enabled = false;
				Chk_AggiornamentoAuto.Enabled = false;
				Dtp_ScadenzaSim.Enabled = false;
				Num_SogliaCredito.Enabled = false;
				Num_AggiornamentoAuto.Enabled = false;
			} else {
				Lbl_Soglia.Enabled = true;
				Num_SogliaCredito.Enabled = true;
				Lbl_ScadenzaSim.Enabled = true;
				Dtp_ScadenzaSim.Enabled = true;
				Chk_AggiornamentoAuto.Enabled = true;
				if (!Chk_AggiornamentoAuto.Checked) {
					Num_AggiornamentoAuto.Enabled = false;
				} else {
					Num_AggiornamentoAuto.Enabled = true;
				}
			}
		}
#endregion
#region Controllo stato porta USB
		/// <summary>
		/// Returns true only if Programmer.PortName is among the ports listed right now; it is
		/// false when there are no ports or when PortName is empty.
		/// </summary>
		private bool Check_CommunicationPort()
		{
			string[] Ports = SerialPort.GetPortNames();
			if (Ports.Length == 0) {
				return false;
			}
			for (int i = 0; i < Ports.Length; i++) {
				if (Programmer.PortName.Equals(Ports[i])) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Returns the form to its pre-search state. With PortName empty, Check_CommunicationPort
		/// keeps returning false, so this runs again on each tick until PortName changes.
		/// </summary>
		private void EraseDevice()
		{
			Programmer.PortName = "";
			Lbl_Device.Text = "";
			BtnLoad.Enabled = false;
			BtnProgram.Enabled = false;
			MainPanel.Enabled = false;
		}

		#region Timer
		/// <summary>
		/// Every 2000 ms, checks that the device's port is still present, and skips the check while
		/// an operation is running.
		/// </summary>
		void MainTimer_Tick(object sender, EventArgs e)
		{
			if (IsRunning) {
				return;
			}
			if (!Check_CommunicationPort()) {
				this.Invoke(new DelegateVoidParameter(EraseDevice));
			}
		}
		#endregion
#endregion
	}
}
