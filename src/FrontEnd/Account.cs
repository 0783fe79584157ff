/*
 * Holds one account's fields and keeps a list-view row in step with them: each displayed setter
 * writes its value into a fixed column of that row, and the row's Tag points back to the Account,
 * so a selected row leads straight to its account.
 */
using System;
using System.Windows.Forms;
using System.Collections;

namespace FrontEnd
{
	/// <summary>
	/// EditAccount casts combo-box indexes straight to these values, so the member order must match
	/// the order of its combo items.
	/// </summary>
	public enum AccessLevel
	{
		Player,
		Counselor,
		GameMaster,
		Seer,
		Administrator
	}

	public enum AccountStatus
	{
		Active,
		Banned
	}

	public class Account
	{
		private ListViewItem m_LVI;

		private string m_Username, m_Password;

		private AccessLevel m_AccessLevel;
		private AccountStatus m_Status;

		private ArrayList m_IPs;
		private ArrayList m_AccessList;

		private DateTime m_LastLogin;

		public ListViewItem LVI{ get{ return m_LVI; } }

		public string Username
		{
			get{ return m_Username; }
			set{ m_Username = value; m_LVI.Text = m_Username; m_LVI.SubItems[0].Text = m_Username; }
		}

		public string Password
		{
			get{ return m_Password; }
			set{ m_Password = value; }
		}

		public AccessLevel AccessLevel
		{
			get{ return m_AccessLevel; }
			set{ m_AccessLevel = value; m_LVI.SubItems[1].Text = m_AccessLevel.ToString(); }
		}

		public AccountStatus Status
		{
			get{ return m_Status; }
			set{ m_Status = value; m_LVI.SubItems[2].Text = m_Status.ToString(); }
		}

		public DateTime LastLogin
		{
			get{ return m_LastLogin; }
			set{ m_LastLogin = value; m_LVI.SubItems[3].Text = m_LastLogin.ToString(); }
		}

		/// <summary>
		/// These return the live lists, not copies; EditAccount clears and refills AccessList in
		/// place.
		/// </summary>
		public ArrayList IPList{ get{ return m_IPs; } }
		public ArrayList AccessList{ get{ return m_AccessList; } }

		public Account()
		{
			m_IPs = new ArrayList();
			m_AccessList = new ArrayList();

			// Four empty strings create columns 0 to 3 for name, access level, status and last
			// login; column 0 is the item's own text.
			m_LVI = new ListViewItem( new string[4] );
			m_LVI.Tag = this;
		}
	}
}
