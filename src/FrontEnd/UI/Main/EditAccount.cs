/*
 * Dialog that shows one Account and writes edits back to it. The constructor fills the controls
 * from the account; when isEdit is false it disables Delete, unlocks the username box and marks
 * the access list as changed so it is always copied. okay_Click writes only the fields that differ
 * into the Account, whose setters update its list row, then sends a SendAccount packet over
 * MainForm's connection if anything changed and both username and password are non-empty. Access
 * entries are checked by IsValidIP before they are added.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FrontEnd
{
	public class EditAccount : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button okay;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox accesslevel;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox username;
		private System.Windows.Forms.TextBox password;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ListBox iplist;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ListBox accesslist;
		private System.Windows.Forms.Button addAccess;
		private System.Windows.Forms.TextBox accessStr;
		private System.Windows.Forms.Button removeAccess;
		private System.Windows.Forms.Button delete;
		private System.Windows.Forms.Label lastlogin;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.ComboBox statuslist;
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set by adding or removing an access entry; okay_Click replaces the account's AccessList
        /// with the list-box items only when it is set.
        /// </summary>
        private bool m_AccessChanged = false;
		private Account m_Account;

		public EditAccount( Account a ) : this( a, true )
		{
		}

		public EditAccount( Account a, bool isEdit )
		{
			InitializeComponent();

			m_Account = a;

			if ( !isEdit )
			{
				delete.Enabled = false;
                m_AccessChanged = true;
				username.Enabled = true;
			}

			username.Text = m_Account.Username;
			password.Text = m_Account.Password;

			// The combo items follow the AccessLevel order, so the enum value is used directly as
			// the index; statuslist does the same with AccountStatus.
			accesslevel.SelectedIndex = (int)m_Account.AccessLevel;
			lastlogin.Text = String.Format( "Last Login: {0}", a.LastLogin );
			statuslist.SelectedIndex = (int)a.Status;

			// The list boxes get their own item collections, so add and remove change the account
			// only when Okay copies them back.
			iplist.Items.AddRange( (object[])a.IPList.ToArray( typeof( object ) ) );
			accesslist.Items.AddRange( (object[])a.AccessList.ToArray( typeof( object ) ) );
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if( components != null )
					components.Dispose();
			}

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.okay = new System.Windows.Forms.Button();
			this.delete = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.accesslevel = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.username = new System.Windows.Forms.TextBox();
			this.password = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.iplist = new System.Windows.Forms.ListBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.removeAccess = new System.Windows.Forms.Button();
			this.accessStr = new System.Windows.Forms.TextBox();
			this.addAccess = new System.Windows.Forms.Button();
			this.accesslist = new System.Windows.Forms.ListBox();
			this.lastlogin = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.statuslist = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// okay
			// 
			this.okay.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okay.Location = new System.Drawing.Point(20, 296);
			this.okay.Name = "okay";
			this.okay.Size = new System.Drawing.Size(64, 24);
			this.okay.TabIndex = 0;
			this.okay.Text = "&Okay";
			this.okay.Click += new System.EventHandler(this.okay_Click);
			// 
			// delete
			// 
			this.delete.DialogResult = System.Windows.Forms.DialogResult.No;
			this.delete.Location = new System.Drawing.Point(92, 296);
			this.delete.Name = "delete";
			this.delete.Size = new System.Drawing.Size(100, 24);
			this.delete.TabIndex = 1;
			this.delete.Text = "&Delete Account";
			this.delete.Click += new System.EventHandler(this.delete_Click);
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.Location = new System.Drawing.Point(200, 296);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(64, 24);
			this.cancel.TabIndex = 2;
			this.cancel.Text = "&Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(84, 16);
			this.label1.TabIndex = 3;
			this.label1.Text = "Account Name:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 32);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(84, 16);
			this.label2.TabIndex = 4;
			this.label2.Text = "Password:";
			// 
			// accesslevel
			// 
			this.accesslevel.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.accesslevel.Items.AddRange(new object[] {
															 "Player",
															 "Counselor",
															 "Game Master",
															 "Seer",
															 "Administrator"});
			this.accesslevel.Location = new System.Drawing.Point(92, 52);
			this.accesslevel.Name = "accesslevel";
			this.accesslevel.Size = new System.Drawing.Size(188, 21);
			this.accesslevel.TabIndex = 5;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(84, 20);
			this.label3.TabIndex = 6;
			this.label3.Text = "Access Level:";
			// 
			// username
			// 
			this.username.Location = new System.Drawing.Point(92, 4);
			this.username.Name = "username";
			this.username.Enabled = false;
			this.username.Size = new System.Drawing.Size(188, 20);
			this.username.TabIndex = 7;
			this.username.Text = "";
			// 
			// password
			// 
			this.password.Location = new System.Drawing.Point(92, 28);
			this.password.Name = "password";
			this.password.Size = new System.Drawing.Size(188, 20);
			this.password.TabIndex = 8;
			this.password.Text = "";
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.iplist});
			this.groupBox1.Location = new System.Drawing.Point(8, 136);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(132, 152);
			this.groupBox1.TabIndex = 9;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "IPs Used";
			// 
			// iplist
			// 
			this.iplist.HorizontalScrollbar = true;
			this.iplist.IntegralHeight = false;
			this.iplist.Location = new System.Drawing.Point(8, 16);
			this.iplist.Name = "iplist";
			this.iplist.Size = new System.Drawing.Size(116, 128);
			this.iplist.TabIndex = 0;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.removeAccess,
																					this.accessStr,
																					this.addAccess,
																					this.accesslist});
			this.groupBox2.Location = new System.Drawing.Point(148, 136);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(132, 152);
			this.groupBox2.TabIndex = 10;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Allowed Access List";
			// 
			// removeAccess
			// 
			this.removeAccess.Location = new System.Drawing.Point(8, 100);
			this.removeAccess.Name = "removeAccess";
			this.removeAccess.Size = new System.Drawing.Size(116, 20);
			this.removeAccess.TabIndex = 4;
			this.removeAccess.Text = "Delete Selected";
			this.removeAccess.Click += new System.EventHandler(this.removeAccess_Click);
			// 
			// accessStr
			// 
			this.accessStr.Location = new System.Drawing.Point(48, 124);
			this.accessStr.Name = "accessStr";
			this.accessStr.Size = new System.Drawing.Size(76, 20);
			this.accessStr.TabIndex = 3;
			this.accessStr.Text = "";
			// 
			// addAccess
			// 
			this.addAccess.Location = new System.Drawing.Point(8, 124);
			this.addAccess.Name = "addAccess";
			this.addAccess.Size = new System.Drawing.Size(36, 20);
			this.addAccess.TabIndex = 2;
			this.addAccess.Text = "Add:";
			this.addAccess.Click += new System.EventHandler(this.addAccess_Click);
			// 
			// accesslist
			// 
			this.accesslist.HorizontalScrollbar = true;
			this.accesslist.IntegralHeight = false;
			this.accesslist.Location = new System.Drawing.Point(8, 16);
			this.accesslist.Name = "accesslist";
			this.accesslist.Size = new System.Drawing.Size(116, 76);
			this.accesslist.TabIndex = 1;
			// 
			// lastlogin
			// 
			this.lastlogin.Location = new System.Drawing.Point(8, 108);
			this.lastlogin.Name = "lastlogin";
			this.lastlogin.Size = new System.Drawing.Size(272, 16);
			this.lastlogin.TabIndex = 11;
			this.lastlogin.Text = "Last Login: ";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 84);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(84, 16);
			this.label4.TabIndex = 12;
			this.label4.Text = "Status:";
			// 
			// statuslist
			// 
			this.statuslist.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.statuslist.Items.AddRange(new object[] {
															"Active",
															"Banned"});
			this.statuslist.Location = new System.Drawing.Point(92, 80);
			this.statuslist.Name = "statuslist";
			this.statuslist.Size = new System.Drawing.Size(188, 21);
			this.statuslist.TabIndex = 13;
			// 
			// EditAccount
			// 
			this.AcceptButton = this.okay;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(286, 328);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.statuslist,
																		  this.label4,
																		  this.lastlogin,
																		  this.groupBox2,
																		  this.groupBox1,
																		  this.password,
																		  this.username,
																		  this.label3,
																		  this.accesslevel,
																		  this.label2,
																		  this.label1,
																		  this.cancel,
																		  this.delete,
																		  this.okay});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "EditAccount";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "EditAccount";
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private void delete_Click(object sender, System.EventArgs e)
		{
			if ( MessageBox.Show( this, "Are you sure you want to delete this account?\nAll characters and items will be deleted.", "Delete?", 
                                  MessageBoxButtons.YesNo, MessageBoxIcon.Question ) == DialogResult.Yes )
			{
				MainForm.Instance.RemoveAccount( m_Account );
				Close();
			}
		}

		private void cancel_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void okay_Click(object sender, System.EventArgs e)
		{
			bool changed = false;

			// An empty password box keeps the current password.
			if ( password.Text != m_Account.Password && password.Text != "" )
			{
				changed = true;
				m_Account.Password = password.Text;
			}

			if ( accesslevel.SelectedIndex != (int)m_Account.AccessLevel )
			{
				changed = true;
				m_Account.AccessLevel = (AccessLevel)accesslevel.SelectedIndex;
			}

			if ( statuslist.SelectedIndex != (int)m_Account.Status )
			{
				changed = true;
				m_Account.Status = (AccountStatus)statuslist.SelectedIndex;
			}

			if ( m_AccessChanged )
			{
				changed = true;

				m_Account.AccessList.Clear();
				m_Account.AccessList.AddRange( accesslist.Items );
			}

			// The username box is enabled only when isEdit was false, so the name is written only
			// in that case.
			if ( username.Enabled )
			{
				changed = true;
				m_Account.Username = username.Text;
			}

			// The account already holds the edits here, whether or not the packet is sent.
			if ( changed && m_Account.Username != "" && m_Account.Password != "" )
				MainForm.Instance.Connection.Send( new SendAccount( m_Account ) );

			Close();
		}

		private void removeAccess_Click(object sender, System.EventArgs e)
		{
			// SelectedIndex is -1 when nothing is selected.
			if ( accesslist.SelectedIndex < 0 || accesslist.SelectedIndex >= accesslist.Items.Count )
				return;

            m_AccessChanged = true;
			accesslist.Items.RemoveAt( accesslist.SelectedIndex );
		}

		private void addAccess_Click(object sender, System.EventArgs e)
		{
			if ( accessStr.Text == "" )
			{
				return;
			}
			else if ( !IsValidIP( accessStr.Text ) )
			{
				MessageBox.Show( this, "That is not a valid IP restriction string.", "Invalid", MessageBoxButtons.OK, MessageBoxIcon.Error );
				return;
			}

            m_AccessChanged = true;
			// Duplicate entries are not checked.
			accesslist.Items.Add( accessStr.Text );

			accesslist.SelectedItem = accessStr.Text;

			accessStr.Text = "";
		}

		public static bool IsValidIP( string text )
		{
			if ( text == null || text.Length == 0 )
				return false;

			string[] split = text.Split( '.' );

			// A non-empty string splits into at least one part, so this allows 1 to 4 parts;
			// "192.168.*" has three.
			if ( split.Length == 0 || split.Length > 4 )
				return false;

			bool isValid = true;

			for ( int i = 0; isValid && i < split.Length; i++ )
			{
				if ( split[i] == "*" )
					continue;

				try
				{
					int num;

					if ( split[i].StartsWith( "0x" ) )
						num = Convert.ToInt32( split[i].Substring( 2 ), 16 );
					else
						num = Convert.ToInt32( split[i] );

					isValid = ( num >= 0 && num <= 255 );
				}
				catch
				{
					isValid = false;
				}
			}

			return isValid;
		}
	}
}
