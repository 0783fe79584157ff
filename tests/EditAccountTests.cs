/*
 * Drives the account dialog by hand and reads its private controls through StartTests.Field. One
 * test types a name, sets a password and presses OK, then expects the account to hold the typed
 * name. The other removes one mask, adds another and presses Cancel, then expects the account's
 * list to be unchanged.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;

namespace FrontEnd.Tests
{
	[TestFixture]
	public class EditAccountTests
	{
		[Test]
		public void AddAccountKeepsTheTypedName()
		{
			using ( MainForm form = new MainForm() )
			{
				form.Show();

				Account a = new Account();
				EditAccount ed = new EditAccount( a, false );
				ed.Show();

				TextBox username = (TextBox)StartTests.Field( ed, "username" );
				// WndProc is protected on TextBox, so reflection is used to hand it raw window
				// messages; 0x102 is WM_CHAR.
				MethodInfo wndProc = typeof( TextBox ).GetMethod( "WndProc", BindingFlags.Instance | BindingFlags.NonPublic );

				foreach ( char c in "newbie" ) // typed as WM_CHAR messages, which a read-only field ignores
					wndProc.Invoke( username, new object[]{ Message.Create( username.Handle, 0x102, (IntPtr)c, IntPtr.Zero ) } );

				((TextBox)StartTests.Field( ed, "password" )).Text = "pw";
				((Button)StartTests.Field( ed, "okay" )).PerformClick();

				Assert.AreEqual( "newbie", a.Username );
			}
		}

		[Test]
		public void CancelKeepsTheAccessList()
		{
			Account a = new Account();
			a.AccessList.Add( "10.*" );

			using ( EditAccount ed = new EditAccount( a ) )
			{
				ed.Show();

				((ListBox)StartTests.Field( ed, "accesslist" )).SelectedIndex = 0;
				((Button)StartTests.Field( ed, "removeAccess" )).PerformClick();
				((TextBox)StartTests.Field( ed, "accessStr" )).Text = "127.*";
				((Button)StartTests.Field( ed, "addAccess" )).PerformClick();
				((Button)StartTests.Field( ed, "cancel" )).PerformClick();

				// Both the removal of 10.* and the addition of 127.* were made in the dialog, so
				// neither may reach the account after Cancel.
				Assert.AreEqual( new object[]{ "10.*" }, a.AccessList.ToArray() );
			}
		}
	}
}
