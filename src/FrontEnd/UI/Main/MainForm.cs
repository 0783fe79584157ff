/*
 * Runs a Windows Forms console for a game server: it starts and stops the local Windows service,
 * connects to the server over a Connection object, and shows statistics and account search
 * results. A 250 ms timer keeps calling RefreshStuff on the UI thread, which updates the service
 * and connection status and, while disconnected, mirrors the server's console log file. Connection
 * settings are read from the registry on load and written back when the form closes, with the
 * password protected by DPAPI for the current Windows user. Other code reaches the single form
 * through Instance to push statistics and account results into it.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.ServiceProcess;
using System.IO;

namespace FrontEnd
{
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set in the constructor, so it refers to the most recently constructed form.
		/// </summary>
		private static MainForm m_Instance;

		private System.Windows.Forms.TabPage serviceTab;
		private System.Windows.Forms.TabPage acctTab;
		private System.Windows.Forms.Button startServ;
		private System.Windows.Forms.Button stopServ;
		private System.Windows.Forms.GroupBox groupBox1;
		public System.Windows.Forms.TextBox console;
		/// <summary>
		/// Fires every 250 ms; its SynchronizingObject is this form, so Elapsed runs on the UI
		/// thread and may touch controls directly.
		/// </summary>
		private System.Timers.Timer timer;
		private System.Windows.Forms.TabPage statsTab;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label activeAcct;
		private System.Windows.Forms.Label bannedAcct;
		private System.Windows.Forms.Label totalAcct;
		private System.Windows.Forms.Label clients;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label mobiles;
		private System.Windows.Forms.Label items;
		private System.Windows.Forms.Label mobScripts;
		private System.Windows.Forms.Label itemScripts;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label usedMem;
		private System.Windows.Forms.Label netVersion;
		private System.Windows.Forms.Label osName;
		private System.Windows.Forms.Label firewall;
		private System.Windows.Forms.Label uptime;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel connStatus;
		private System.Windows.Forms.StatusBarPanel serviceStatus;
		private System.Windows.Forms.Button addAccount;
		private System.Windows.Forms.Button editAccount;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.TextBox searchTerm;
		private System.Windows.Forms.Button findAcctName;
		private System.Windows.Forms.Button findAcctIP;
		private System.Windows.Forms.ColumnHeader acctNameCol;
		private System.Windows.Forms.ColumnHeader acctPrivCol;
		private System.Windows.Forms.ColumnHeader acctStatusCol;
		private System.Windows.Forms.TabControl tab;
		private System.Windows.Forms.ListView accountResults;
		private System.Windows.Forms.ColumnHeader lastLoginCol;
		private System.Windows.Forms.TabPage configTab;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox serveraddr;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.TextBox username;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.Button connect;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox port;
		private System.Windows.Forms.ImageList TabImages;
		private System.ComponentModel.IContainer components;

		public static MainForm Instance{ get{ return m_Instance; } }
		public Connection Connection{ get{ return m_Connection; } }

		/// <summary>
		/// Created lazily by InitService and set back to null whenever the service cannot be
		/// queried.
		/// </summary>
		private ServiceController m_Controller;
		private Connection m_Connection;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			m_Instance = this;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				// The service handle is closed and then disposed, after the designer components
				// and before the base form.
				if( m_Controller != null )
				{
					m_Controller.Close();
					m_Controller.Dispose();
				}

				if( m_Connection != null )
					m_Connection.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.connStatus = new System.Windows.Forms.StatusBarPanel();
			this.serviceStatus = new System.Windows.Forms.StatusBarPanel();
			this.tab = new System.Windows.Forms.TabControl();
			this.serviceTab = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.console = new System.Windows.Forms.TextBox();
			this.stopServ = new System.Windows.Forms.Button();
			this.startServ = new System.Windows.Forms.Button();
			this.statsTab = new System.Windows.Forms.TabPage();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.usedMem = new System.Windows.Forms.Label();
			this.netVersion = new System.Windows.Forms.Label();
			this.osName = new System.Windows.Forms.Label();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.uptime = new System.Windows.Forms.Label();
			this.itemScripts = new System.Windows.Forms.Label();
			this.mobScripts = new System.Windows.Forms.Label();
			this.items = new System.Windows.Forms.Label();
			this.mobiles = new System.Windows.Forms.Label();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.clients = new System.Windows.Forms.Label();
			this.firewall = new System.Windows.Forms.Label();
			this.totalAcct = new System.Windows.Forms.Label();
			this.bannedAcct = new System.Windows.Forms.Label();
			this.activeAcct = new System.Windows.Forms.Label();
			this.acctTab = new System.Windows.Forms.TabPage();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.findAcctIP = new System.Windows.Forms.Button();
			this.findAcctName = new System.Windows.Forms.Button();
			this.searchTerm = new System.Windows.Forms.TextBox();
			this.accountResults = new System.Windows.Forms.ListView();
			this.acctNameCol = new System.Windows.Forms.ColumnHeader();
			this.acctPrivCol = new System.Windows.Forms.ColumnHeader();
			this.acctStatusCol = new System.Windows.Forms.ColumnHeader();
			this.lastLoginCol = new System.Windows.Forms.ColumnHeader();
			this.editAccount = new System.Windows.Forms.Button();
			this.addAccount = new System.Windows.Forms.Button();
			this.configTab = new System.Windows.Forms.TabPage();
			this.port = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.connect = new System.Windows.Forms.Button();
			this.password = new System.Windows.Forms.TextBox();
			this.username = new System.Windows.Forms.TextBox();
			this.label = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.serveraddr = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.timer = new System.Timers.Timer();
			this.TabImages = new System.Windows.Forms.ImageList(this.components);
			((System.ComponentModel.ISupportInitialize)(this.connStatus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.serviceStatus)).BeginInit();
			this.tab.SuspendLayout();
			this.serviceTab.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.statsTab.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.acctTab.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.configTab.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.timer)).BeginInit();
			this.SuspendLayout();
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 282);
			this.statusBar.Name = "statusBar";
			this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						 this.connStatus,
																						 this.serviceStatus});
			this.statusBar.ShowPanels = true;
			this.statusBar.Size = new System.Drawing.Size(506, 18);
			this.statusBar.SizingGrip = false;
			this.statusBar.TabIndex = 0;
			this.statusBar.PanelClick += new System.Windows.Forms.StatusBarPanelClickEventHandler(this.statusBar_PanelClick);
			// 
			// connStatus
			// 
			this.connStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.connStatus.Text = "Connection Status:";
			this.connStatus.Width = 110;
			// 
			// serviceStatus
			// 
			this.serviceStatus.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.serviceStatus.Text = "Service Status:";
			this.serviceStatus.Width = 90;
			// 
			// tab
			// 
			this.tab.Alignment = System.Windows.Forms.TabAlignment.Left;
			this.tab.Controls.AddRange(new System.Windows.Forms.Control[] {
																			  this.serviceTab,
																			  this.statsTab,
																			  this.acctTab,
																			  this.configTab});
			this.tab.Dock = System.Windows.Forms.DockStyle.Top;
			this.tab.ImageList = this.TabImages;
			this.tab.Multiline = true;
			this.tab.Name = "tab";
			this.tab.SelectedIndex = 0;
			this.tab.Size = new System.Drawing.Size(506, 284);
			this.tab.TabIndex = 1;
			this.tab.SelectedIndexChanged += new System.EventHandler(this.tab_SelectedIndexChanged);
			// 
			// serviceTab
			// 
			this.serviceTab.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.groupBox1,
																					 this.stopServ,
																					 this.startServ});
			this.serviceTab.ImageIndex = 0;
			this.serviceTab.Location = new System.Drawing.Point(42, 4);
			this.serviceTab.Name = "serviceTab";
			this.serviceTab.Size = new System.Drawing.Size(460, 276);
			this.serviceTab.TabIndex = 0;
			this.serviceTab.Text = "Service Control";
			this.serviceTab.Click += new System.EventHandler(this.serviceTab_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.console});
			this.groupBox1.Location = new System.Drawing.Point(8, 36);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(452, 236);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Console";
			// 
			// console
			// 
			this.console.AutoSize = false;
			this.console.HideSelection = false;
			this.console.Location = new System.Drawing.Point(8, 16);
			this.console.MaxLength = 0;
			this.console.Multiline = true;
			this.console.Name = "console";
			this.console.ReadOnly = true;
			this.console.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.console.Size = new System.Drawing.Size(436, 212);
			this.console.TabIndex = 0;
			this.console.Text = "";
			this.console.WordWrap = false;
			// 
			// stopServ
			// 
			this.stopServ.Location = new System.Drawing.Point(100, 8);
			this.stopServ.Name = "stopServ";
			this.stopServ.Size = new System.Drawing.Size(88, 20);
			this.stopServ.TabIndex = 2;
			this.stopServ.Text = "Stop RunUO";
			this.stopServ.Click += new System.EventHandler(this.stopServ_Click);
			// 
			// startServ
			// 
			this.startServ.Location = new System.Drawing.Point(4, 8);
			this.startServ.Name = "startServ";
			this.startServ.Size = new System.Drawing.Size(88, 20);
			this.startServ.TabIndex = 1;
			this.startServ.Text = "Start RunUO";
			this.startServ.Click += new System.EventHandler(this.startServ_Click);
			// 
			// statsTab
			// 
			this.statsTab.Controls.AddRange(new System.Windows.Forms.Control[] {
																				   this.groupBox4,
																				   this.groupBox3,
																				   this.groupBox2});
			this.statsTab.ImageIndex = 1;
			this.statsTab.Location = new System.Drawing.Point(23, 4);
			this.statsTab.Name = "statsTab";
			this.statsTab.Size = new System.Drawing.Size(479, 276);
			this.statsTab.TabIndex = 2;
			this.statsTab.Text = "Statistics";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.usedMem,
																					this.netVersion,
																					this.osName});
			this.groupBox4.Location = new System.Drawing.Point(160, 8);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(296, 76);
			this.groupBox4.TabIndex = 2;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "System";
			// 
			// usedMem
			// 
			this.usedMem.Location = new System.Drawing.Point(8, 52);
			this.usedMem.Name = "usedMem";
			this.usedMem.Size = new System.Drawing.Size(280, 16);
			this.usedMem.TabIndex = 3;
			this.usedMem.Text = "Used Memory:";
			// 
			// netVersion
			// 
			this.netVersion.Location = new System.Drawing.Point(8, 36);
			this.netVersion.Name = "netVersion";
			this.netVersion.Size = new System.Drawing.Size(280, 16);
			this.netVersion.TabIndex = 2;
			this.netVersion.Text = ".NET Version:";
			// 
			// osName
			// 
			this.osName.Location = new System.Drawing.Point(8, 20);
			this.osName.Name = "osName";
			this.osName.Size = new System.Drawing.Size(280, 16);
			this.osName.TabIndex = 1;
			this.osName.Text = "OS:";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.uptime,
																					this.itemScripts,
																					this.mobScripts,
																					this.items,
																					this.mobiles});
			this.groupBox3.Location = new System.Drawing.Point(12, 128);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(140, 136);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "World";
			// 
			// uptime
			// 
			this.uptime.Location = new System.Drawing.Point(8, 112);
			this.uptime.Name = "uptime";
			this.uptime.Size = new System.Drawing.Size(124, 16);
			this.uptime.TabIndex = 5;
			this.uptime.Text = "Uptime:";
			// 
			// itemScripts
			// 
			this.itemScripts.Location = new System.Drawing.Point(8, 84);
			this.itemScripts.Name = "itemScripts";
			this.itemScripts.Size = new System.Drawing.Size(124, 16);
			this.itemScripts.TabIndex = 4;
			this.itemScripts.Text = "Item Scripts:";
			// 
			// mobScripts
			// 
			this.mobScripts.Location = new System.Drawing.Point(8, 68);
			this.mobScripts.Name = "mobScripts";
			this.mobScripts.Size = new System.Drawing.Size(124, 16);
			this.mobScripts.TabIndex = 3;
			this.mobScripts.Text = "Mobile Scripts:";
			// 
			// items
			// 
			this.items.Location = new System.Drawing.Point(8, 40);
			this.items.Name = "items";
			this.items.Size = new System.Drawing.Size(124, 16);
			this.items.TabIndex = 2;
			this.items.Text = "Items:";
			// 
			// mobiles
			// 
			this.mobiles.Location = new System.Drawing.Point(8, 24);
			this.mobiles.Name = "mobiles";
			this.mobiles.Size = new System.Drawing.Size(124, 16);
			this.mobiles.TabIndex = 1;
			this.mobiles.Text = "Mobiles:";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.clients,
																					this.firewall,
																					this.totalAcct,
																					this.bannedAcct,
																					this.activeAcct});
			this.groupBox2.Location = new System.Drawing.Point(8, 8);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(144, 112);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Users";
			// 
			// clients
			// 
			this.clients.Location = new System.Drawing.Point(8, 88);
			this.clients.Name = "clients";
			this.clients.Size = new System.Drawing.Size(124, 16);
			this.clients.TabIndex = 4;
			this.clients.Text = "Connected Clients:";
			// 
			// firewall
			// 
			this.firewall.Location = new System.Drawing.Point(8, 64);
			this.firewall.Name = "firewall";
			this.firewall.Size = new System.Drawing.Size(124, 16);
			this.firewall.TabIndex = 3;
			this.firewall.Text = "Firewall Entries:";
			// 
			// totalAcct
			// 
			this.totalAcct.Location = new System.Drawing.Point(8, 48);
			this.totalAcct.Name = "totalAcct";
			this.totalAcct.Size = new System.Drawing.Size(124, 16);
			this.totalAcct.TabIndex = 2;
			this.totalAcct.Text = "Total Accounts:";
			// 
			// bannedAcct
			// 
			this.bannedAcct.Location = new System.Drawing.Point(8, 32);
			this.bannedAcct.Name = "bannedAcct";
			this.bannedAcct.Size = new System.Drawing.Size(124, 16);
			this.bannedAcct.TabIndex = 1;
			this.bannedAcct.Text = "Banned Accounts:";
			// 
			// activeAcct
			// 
			this.activeAcct.Location = new System.Drawing.Point(8, 16);
			this.activeAcct.Name = "activeAcct";
			this.activeAcct.Size = new System.Drawing.Size(124, 16);
			this.activeAcct.TabIndex = 0;
			this.activeAcct.Text = "Active Accounts:";
			// 
			// acctTab
			// 
			this.acctTab.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.groupBox5,
																				  this.accountResults,
																				  this.editAccount,
																				  this.addAccount});
			this.acctTab.Location = new System.Drawing.Point(23, 4);
			this.acctTab.Name = "acctTab";
			this.acctTab.Size = new System.Drawing.Size(479, 276);
			this.acctTab.TabIndex = 1;
			this.acctTab.Text = "Accounts";
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.findAcctIP,
																					this.findAcctName,
																					this.searchTerm});
			this.groupBox5.Location = new System.Drawing.Point(120, 8);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(336, 44);
			this.groupBox5.TabIndex = 3;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Search";
			// 
			// findAcctIP
			// 
			this.findAcctIP.Location = new System.Drawing.Point(224, 16);
			this.findAcctIP.Name = "findAcctIP";
			this.findAcctIP.Size = new System.Drawing.Size(104, 20);
			this.findAcctIP.TabIndex = 2;
			this.findAcctIP.Text = "Find by IP";
			this.findAcctIP.Click += new System.EventHandler(this.findAcctIP_Click);
			// 
			// findAcctName
			// 
			this.findAcctName.Location = new System.Drawing.Point(128, 16);
			this.findAcctName.Name = "findAcctName";
			this.findAcctName.Size = new System.Drawing.Size(92, 20);
			this.findAcctName.TabIndex = 1;
			this.findAcctName.Text = "Find by Name";
			this.findAcctName.Click += new System.EventHandler(this.findAcctName_Click);
			// 
			// searchTerm
			// 
			this.searchTerm.Location = new System.Drawing.Point(8, 16);
			this.searchTerm.Name = "searchTerm";
			this.searchTerm.Size = new System.Drawing.Size(108, 20);
			this.searchTerm.TabIndex = 0;
			this.searchTerm.Text = "";
			this.searchTerm.TextChanged += new System.EventHandler(this.searchTerm_TextChanged);
			// 
			// accountResults
			// 
			this.accountResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							 this.acctNameCol,
																							 this.acctPrivCol,
																							 this.acctStatusCol,
																							 this.lastLoginCol});
			this.accountResults.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.accountResults.Location = new System.Drawing.Point(8, 56);
			this.accountResults.Name = "accountResults";
			this.accountResults.Size = new System.Drawing.Size(448, 212);
			this.accountResults.Sorting = System.Windows.Forms.SortOrder.Descending;
			this.accountResults.TabIndex = 2;
			this.accountResults.View = System.Windows.Forms.View.Details;
			// 
			// acctNameCol
			// 
			this.acctNameCol.Text = "Account Name";
			this.acctNameCol.Width = 150;
			// 
			// acctPrivCol
			// 
			this.acctPrivCol.Text = "Access Level";
			this.acctPrivCol.Width = 100;
			// 
			// acctStatusCol
			// 
			this.acctStatusCol.Text = "Status";
			this.acctStatusCol.Width = 75;
			// 
			// lastLoginCol
			// 
			this.lastLoginCol.Text = "Last Login";
			this.lastLoginCol.Width = 100;
			// 
			// editAccount
			// 
			this.editAccount.Location = new System.Drawing.Point(8, 32);
			this.editAccount.Name = "editAccount";
			this.editAccount.Size = new System.Drawing.Size(92, 20);
			this.editAccount.TabIndex = 1;
			this.editAccount.Text = "Edit Selected...";
			this.editAccount.Click += new System.EventHandler(this.editAccount_Click);
			// 
			// addAccount
			// 
			this.addAccount.Location = new System.Drawing.Point(8, 8);
			this.addAccount.Name = "addAccount";
			this.addAccount.Size = new System.Drawing.Size(92, 20);
			this.addAccount.TabIndex = 0;
			this.addAccount.Text = "Add Account...";
			this.addAccount.Click += new System.EventHandler(this.addAccount_Click);
			// 
			// configTab
			// 
			this.configTab.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.port,
																					this.label2,
																					this.connect,
																					this.password,
																					this.username,
																					this.label,
																					this.label10,
																					this.serveraddr,
																					this.label1});
			this.configTab.Location = new System.Drawing.Point(42, 4);
			this.configTab.Name = "configTab";
			this.configTab.Size = new System.Drawing.Size(460, 276);
			this.configTab.TabIndex = 3;
			this.configTab.Text = "Configuration";
			// 
			// port
			// 
			this.port.Location = new System.Drawing.Point(64, 28);
			this.port.Name = "port";
			this.port.Size = new System.Drawing.Size(48, 20);
			this.port.TabIndex = 8;
			this.port.Text = "2593";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 16);
			this.label2.TabIndex = 7;
			this.label2.Text = "Port:";
			// 
			// connect
			// 
			this.connect.Location = new System.Drawing.Point(32, 104);
			this.connect.Name = "connect";
			this.connect.Size = new System.Drawing.Size(104, 20);
			this.connect.TabIndex = 6;
			this.connect.Text = "Connect";
			this.connect.Click += new System.EventHandler(this.connect_Click);
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point(64, 76);
			this.password.Name = "password";
			this.password.PasswordChar = '*';
			this.password.Size = new System.Drawing.Size(104, 20);
			this.password.TabIndex = 5;
			this.password.Text = "";
			// 
			// username
			// 
			this.username.Location = new System.Drawing.Point(64, 52);
			this.username.Name = "username";
			this.username.Size = new System.Drawing.Size(104, 20);
			this.username.TabIndex = 4;
			this.username.Text = "";
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(4, 80);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(60, 16);
			this.label.TabIndex = 3;
			this.label.Text = "Password:";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(4, 56);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(60, 16);
			this.label10.TabIndex = 2;
			this.label10.Text = "Username:";
			// 
			// serveraddr
			// 
			this.serveraddr.Location = new System.Drawing.Point(64, 4);
			this.serveraddr.Name = "serveraddr";
			this.serveraddr.Size = new System.Drawing.Size(104, 20);
			this.serveraddr.TabIndex = 1;
			this.serveraddr.Text = "127.0.0.1";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(56, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Server IP:";
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 250;
			this.timer.SynchronizingObject = this;
			this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Elapsed);
			// 
			// TabImages
			// 
			this.TabImages.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
			this.TabImages.ImageSize = new System.Drawing.Size(16, 16);
			this.TabImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("TabImages.ImageStream")));
			this.TabImages.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(506, 300);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tab,
																		  this.statusBar});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "RunUO Server Front End";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.Closed += new System.EventHandler(this.MainForm_Closed);
			((System.ComponentModel.ISupportInitialize)(this.connStatus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.serviceStatus)).EndInit();
			this.tab.ResumeLayout(false);
			this.serviceTab.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.statsTab.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.acctTab.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.configTab.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Overwrites crashlog.log in the current working directory with the latest unhandled
		/// exception; earlier logs are not kept.
		/// </summary>
		private static void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			using ( StreamWriter writer = new StreamWriter( "crashlog.log" ) )
			{
				writer.AutoFlush = true;

				writer.WriteLine( e.ExceptionObject.ToString() );
				writer.Flush();
			}
		}
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// The handler is registered before the form is constructed, so exceptions raised
			// during construction are logged too.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler( CurrentDomain_UnhandledException );

			Application.Run( new MainForm() );
		}

		private void startServ_Click(object sender, System.EventArgs e)
		{
			// InitService runs first and short-circuits the check, so m_Controller is non-null
			// whenever Status is read.
			if( InitService() && m_Controller.Status != ServiceControllerStatus.Running )
			{
				m_Controller.Start();
				RefreshStuff();
			}
		}

		private void stopServ_Click(object sender, System.EventArgs e)
		{
            // Stop is skipped when the service is already stopped or a stop is pending.
            if (InitService() && m_Controller.Status != ServiceControllerStatus.Stopped && m_Controller.Status != ServiceControllerStatus.StopPending )
			{
				m_Controller.Stop();
				RefreshStuff();
			}
		}

		private void serviceTab_Click(object sender, System.EventArgs e)
		{
		
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Besides creating the controller, this sets the enabled state of the start and stop
			// buttons and the service status text.
			InitService();
			
			this.m_Connection = new Connection();

			// An automatic connect is attempted only when all four settings loaded; any failure in
			// parsing or connecting is swallowed here.
			if( LoadSettings() )
			{
				try
				{
					// ToUInt16 rejects non-numeric text and anything outside 0–65535; for example
					// "70000" throws an OverflowException, while "2593" yields 2593.
					int port = Convert.ToUInt16( this.port.Text, 10 );
					m_Connection.Connect( this.serveraddr.Text, port );
				}
				catch
				{
				}
			}
		}

		private void connect_Click(object sender, System.EventArgs e)
		{
			// The button toggles: a live connection is disposed, otherwise a new connect is
			// attempted.
			if( m_Connection.Connected )
			{
				m_Connection.Dispose();
			}
			else
			{
				try
				{
					int port = Convert.ToUInt16( this.port.Text, 10 );
					m_Connection.Connect( this.serveraddr.Text, port );
				}
				catch
				{
					// Every exception from the try lands here, whether it came from parsing the
					// port or from Connect.
					MessageBox.Show( this, "The port you entered was not valid.", "Bad Port", MessageBoxButtons.OK, MessageBoxIcon.Error );
				}
			}
		}

		private void MainForm_Closed(object sender, System.EventArgs e)
		{
			SaveSettings();
		}

		public void SaveSettings()
		{
			try
			{
				// The key is opened writable and created if it is missing. Any exception, such as
				// lacking rights to LocalMachine, is swallowed, so closing the form never fails
				// here.
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( "SOFTWARE\\RunUO\\FrontEnd", true );

				if( key == null )
					key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey( "SOFTWARE\\RunUO\\FrontEnd" );

				key.SetValue( "ServerIP", this.serveraddr.Text );
				key.SetValue( "Port", this.port.Text );
				key.SetValue( "Username", this.username.Text );
				// DPAPI with CurrentUser scope means only the same Windows user can unprotect this
				// value in LoadSettings.
				key.SetValue( "Password", System.Security.Cryptography.ProtectedData.Protect( System.Text.Encoding.UTF8.GetBytes( this.password.Text ), null, System.Security.Cryptography.DataProtectionScope.CurrentUser ) );
			}
			catch
			{
			}
		}

		public bool LoadSettings()
		{
			try
			{
				// Becomes true when any inner read throws and its field falls back to a default; a
				// value that is missing but does not throw leaves it false.
				bool fail = false;

				// When the key is absent, OpenSubKey returns null and each key.GetValue call
				// throws. All four fields then take their defaults and the method returns false.
				using ( Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey( "SOFTWARE\\RunUO\\FrontEnd" ) )
				{
					try
					{
						this.serveraddr.Text = key.GetValue( "ServerIP" ) as string;

						if( !EditAccount.IsValidIP( this.serveraddr.Text ) )
							this.serveraddr.Text = "127.0.0.1";
					}
					catch
					{
						fail = true;
						this.serveraddr.Text = "127.0.0.1";
					}

					try
					{
						this.port.Text = key.GetValue( "Port" ) as string;
					}
					catch
					{
						fail = true;
						this.port.Text = "2593";
					}

					try
					{
						this.username.Text = key.GetValue( "Username" ) as string;
					}
					catch
					{
						fail = true;
						this.username.Text = "";
					}

					try
					{
						// Fails when the value is absent, because Unprotect rejects null, or when
						// it was protected by a different Windows user.
						this.password.Text = System.Text.Encoding.UTF8.GetString( System.Security.Cryptography.ProtectedData.Unprotect( (byte[])key.GetValue( "Password" ), null, System.Security.Cryptography.DataProtectionScope.CurrentUser ) );
					}
					catch
					{
						fail = true;
						this.password.Text = "";
					}
				}

				return !fail;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Reading Status throws when the service is not installed or cannot be queried. The catch
		/// then disables both buttons and clears m_Controller, so the next call tries to bind
		/// again.
		/// </summary>
		private bool InitService()
		{
			try
			{
				if( m_Controller == null )
					m_Controller = new ServiceController( "RunUO" );

				serviceStatus.Text = "Service Status: " + m_Controller.Status.ToString();

				startServ.Enabled = true;
				stopServ.Enabled = true;

				return true;
			}
			catch( Exception e )
			{
				m_Controller = null;

				startServ.Enabled = false;
				stopServ.Enabled = false;

				serviceStatus.Text = "Service Status: "  + e.Message;

				return false;
			}
		}

		/// <summary>
		/// Called on every timer tick and after start or stop. Refresh is needed because
		/// ServiceController caches Status until it is refreshed.
		/// </summary>
		private void RefreshStuff()
		{
			try
			{
				if( m_Controller != null )
				{
					m_Controller.Refresh();
					serviceStatus.Text = "Service Status: " + m_Controller.Status.ToString();
				}

				if( m_Connection.Connected )
					connect.Text = "Disconnect";
				else
				{
					connect.Text = "Connect";
					if ( File.Exists( "Logs\\Console.log" ) )
					{	
						// FileShare.ReadWrite lets the log be read while another process still has
						// it open for writing.
						using (StreamReader reader = new StreamReader( new FileStream( "Logs\\Console.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) ))
						{
							string line;
							string result = "";

							while( (line = reader.ReadLine() ) != null )
								result += line + "\r\n";

							// The text is replaced only when it differs, so the caret and scroll
							// position are not reset every 250 ms while the log is unchanged.
							if( result != console.Text )
							{
								console.Text = result;
								console.Select( result.Length, 0 );
								console.ScrollToCaret();
							}
						}
					}
					else if( console.Text != "Unavailable" )
						console.Text = "Unavailable";
				}
			}
			catch( Exception e )
			{
				// Errors from the block above are shown in the service panel. The connection
				// status below is outside the try and is updated either way.
				serviceStatus.Text = "Service Status: "  + e.Message;
			}

			if( m_Connection.Connected )
				connStatus.Text = String.Format( "Connection Status: Connected to {0}", m_Connection.RemoteIP );
			else
				connStatus.Text = "Connection Status: Not Connected.";
		}

		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			RefreshStuff();
		}

		public void UpdateStats( int active, int banned, int fw, int cli, int m, int sm, int i, int si, TimeSpan time, uint mem, string netVer, string os )
		{
			this.activeAcct.Text = String.Format( "Active Accounts: {0}", active );
			this.bannedAcct.Text = String.Format( "Banned Accounts: {0}", banned );
			// The total is derived as active plus banned and is not passed in separately.
			this.totalAcct.Text = String.Format( "Total Accounts: {0}", active + banned );
			this.firewall.Text = String.Format( "Firewall Entries: {0}", fw );
			this.clients.Text = String.Format( "Connected Clients: {0}", cli );

			this.mobiles.Text = String.Format( "Mobiles: {0}", m );
			this.items.Text = String.Format( "Items: {0}", i );
			this.mobScripts.Text = String.Format( "Mobile Scripts: {0}", sm );
			this.itemScripts.Text = String.Format( "Item Scripts: {0}", si );
			this.uptime.Text = String.Format( "Uptime: {0}", time );

			this.osName.Text = String.Format( "OS: {0}", os );
			this.netVersion.Text = String.Format( ".NET Version: {0}", netVer );
			// The uint memory value widens to long for FormatByteAmount.
			this.usedMem.Text = String.Format( "Used Memory: {0}", FormatByteAmount( mem ) );
		}

		/// <summary>
		/// Thresholds are decimal but divisors are binary. For example, 1,500,000 is over 1,000,000
		/// and gives 1500000/1048576 ≈ 1.43, shown as "1.4 MB"; 1,000,000,500 gives "0.9 GB";
		/// exactly 1000 is not over 1000 and shows "1000 Bytes".
		/// </summary>
		public static string FormatByteAmount( long totalBytes )
		{
			if ( totalBytes > 1000000000 ) //Billion... er GB
				return String.Format( "{0:F1} GB", ( totalBytes / 1073741824.0 ) );
			else if ( totalBytes > 1000000 ) //Million... er MB
				return String.Format( "{0:F1} MB", ( totalBytes / 1048576.0 ) );
			else if ( totalBytes > 1000 )
				return String.Format( "{0:F1} KB", ( totalBytes / 1024.0 ) );
			else
				return String.Format( "{0} Bytes", totalBytes );
		}

		private void tab_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Statistics are requested only when the Statistics tab is selected while connected,
			// so the labels show the last reply until the tab is entered again.
			if( this.tab.SelectedTab == this.statsTab && m_Connection.Connected )
				m_Connection.Send( new ServerInfoRequest() );
		}

		public void Connected()
		{
			// Sends whatever username and password are currently in the configuration fields, not
			// the saved registry values.
			m_Connection.Send( new LoginPacket( username.Text, password.Text ) );
		}

		private void findAcctName_Click(object sender, System.EventArgs e)
		{
			if( this.searchTerm.Text != "" )
				m_Connection.Send( new AccountSearch( AcctSearchType.Username, this.searchTerm.Text ) );
			else
				MessageBox.Show( this, "You must enter an account name to search for.", "No Name Entered", MessageBoxButtons.OK, MessageBoxIcon.Question );
			// The results list is cleared even when no search was sent.
			this.accountResults.Items.Clear();
		}

		private void findAcctIP_Click(object sender, System.EventArgs e)
		{
			if( this.searchTerm.Text != "" )
			{
				if( EditAccount.IsValidIP( this.searchTerm.Text ) )
					m_Connection.Send( new AccountSearch( AcctSearchType.IP, this.searchTerm.Text ) );
				else
					MessageBox.Show( this, "You must enter a valid IP mask to search for.", "Invalid IP", MessageBoxButtons.OK, MessageBoxIcon.Question );
				
				// An empty term does nothing at all. A non-empty one, valid or not, clears both
				// the search box and the results.
				this.searchTerm.Text = "";
				this.accountResults.Items.Clear();
			}
		}

		public void AccountResult( Account a )
		{
			this.accountResults.Items.Add( a.LVI );
		}

		public void RemoveAccount( Account a )
		{
			// The removal is sent by username, and the list item is removed locally without
			// waiting for any reply.
			this.Connection.Send( new RemoveAccount( a.Username ) );
			
			this.accountResults.Items.Remove( a.LVI );
		}

		private void addAccount_Click(object sender, System.EventArgs e)
		{
			Account a = new Account();

			EditAccount ed = new EditAccount( a, false );

			// The new account is sent and listed only when the dialog closes with OK.
			if( ed.ShowDialog( this ) == DialogResult.OK )
			{
				m_Connection.Send( new SendAccount( a ) );
				this.accountResults.Items.Add( a.LVI );
			}
		}

		private void editAccount_Click(object sender, System.EventArgs e)
		{
			if( this.accountResults.SelectedItems.Count <= 0 )
				return;

			// Items whose Tag is not an Account are ignored. The dialog's result is not checked
			// here.
			Account a = this.accountResults.SelectedItems[0].Tag as Account;
			if( a == null )
				return;

			new EditAccount( a ).ShowDialog( this );
		}

		private void searchTerm_TextChanged(object sender, System.EventArgs e)
		{
		
		}

		private void statusBar_PanelClick(object sender, System.Windows.Forms.StatusBarPanelClickEventArgs e)
		{
		
		}
	}
}
