/*
 * Builds server packets byte by byte, hands them to PacketHandlers.Handle with a count of bytes
 * read, and checks what shows on one MainForm, read through StartTests.Field. The form is shown
 * once for the whole fixture. The cases are server statistics, a list of search results, a login
 * reply followed by two console packets in one buffer, a deflated packet, and a packet that runs
 * past the bytes read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using NUnit.Framework;

namespace FrontEnd.Tests
{
	[TestFixture]
	public class PacketHandlerTests
	{
		/// <summary>
		/// Shared by every test, so a test that checks a control first sets it, as
		/// SearchResultsFillTheAccountList clears the list.
		/// </summary>
		private MainForm m_Form;

		[TestFixtureSetUp]
		public void ShowForm()
		{
			m_Form = new MainForm();
			m_Form.Show();
		}

		[TestFixtureTearDown]
		public void DisposeForm()
		{
			m_Form.Dispose();
		}

		// id, u16 length of the whole packet, then the fields: int as i32, uint as u32, byte, ushort as u16, string zero-terminated
		public static byte[] Packet( byte id, params object[] fields )
		{
			MemoryStream stream = new MemoryStream();

			stream.Write( new byte[3]{ id, 0, 0 }, 0, 3 );

			foreach ( object o in fields )
			{
				byte[] bytes;

				if ( o is string )
					bytes = Encoding.ASCII.GetBytes( (string)o + "\0" );
				else if ( o is byte )
					bytes = new byte[]{ (byte)o };
				else if ( o is ushort )
					bytes = new byte[]{ (byte)( (ushort)o >> 8 ), (byte)(ushort)o };
				else
				{
					// An int is written as its two's-complement bits, so -1 becomes FF FF FF FF;
					// any other boxed type reaching this cast throws InvalidCastException.
					uint v = ( o is int ? (uint)(int)o : (uint)o );
					bytes = new byte[]{ (byte)( v >> 24 ), (byte)( v >> 16 ), (byte)( v >> 8 ), (byte)v };
				}

				stream.Write( bytes, 0, bytes.Length );
			}

			byte[] data = stream.ToArray();
			// The length counts the three header bytes as well, so Packet( 0x03, (byte)2, "cut" )
			// gives 3 + 1 + 4 = 8; only lengths up to 65535 fit.
			data[1] = (byte)( data.Length >> 8 );
			data[2] = (byte)data.Length;
			return data;
		}

		private static byte[] Join( params byte[][] packets )
		{
			MemoryStream stream = new MemoryStream();

			foreach ( byte[] p in packets )
				stream.Write( p, 0, p.Length );

			return stream.ToArray();
		}

		private string Label( string name )
		{
			return ((Label)StartTests.Field( m_Form, name )).Text;
		}

		[Test]
		public void ServerInfoFillsStatistics()
		{
			byte[] p = Packet( 0x04, 7, 2, 0, 3, 10, 11, 12, 13, (uint)3661, (uint)3145728, "2.0", "Windows" );

			Assert.IsTrue( PacketHandlers.Handle( p, p.Length ) );
			Assert.AreEqual( "Active Accounts: 7", Label( "activeAcct" ) );
			// The total is active plus banned: 7 + 2 = 9.
			Assert.AreEqual( "Total Accounts: 9", Label( "totalAcct" ) );
			Assert.AreEqual( "Connected Clients: 3", Label( "clients" ) );
			Assert.AreEqual( "Mobile Scripts: 11", Label( "mobScripts" ) );
			Assert.AreEqual( "Items: 12", Label( "items" ) );
			// 3661 seconds is one hour, one minute and one second.
			Assert.AreEqual( "Uptime: 01:01:01", Label( "uptime" ) );
			Assert.AreEqual( "Used Memory: " + MainForm.FormatByteAmount( 3145728 ), Label( "usedMem" ) );
			Assert.AreEqual( ".NET Version: 2.0", Label( "netVersion" ) );
			Assert.AreEqual( "OS: Windows", Label( "osName" ) );
		}

		[Test]
		public void SearchResultsFillTheAccountList()
		{
			ListView list = (ListView)StartTests.Field( m_Form, "accountResults" );
			list.Items.Clear();

			// Each account is its name, password, a level byte, a banned byte, u32 last-login
			// ticks, then a u16 count of login addresses with the addresses and a u16 count of
			// access masks with the masks; amy has two zero counts.
			byte[] p = Packet( 0x05, (byte)2,
				"bob", "(hidden)", (byte)2, (byte)1, (uint)123456, (ushort)2, "10.0.0.1", "10.0.0.2", (ushort)1, "10.*",
				"amy", "pw", (byte)4, (byte)0, (uint)0, (ushort)0, (ushort)0 );

			Assert.IsTrue( PacketHandlers.Handle( p, p.Length ) );
			Assert.AreEqual( 2, list.Items.Count );

			Account bob = (Account)list.Items[0].Tag; // the list sorts descending

			// Level byte 2 shows as GameMaster, banned byte 1 as Banned, and the u32 is taken as
			// DateTime ticks.
			Assert.AreEqual( new string[]{ "bob", "GameMaster", "Banned", new DateTime( 123456 ).ToString() },
				new string[]{ bob.LVI.SubItems[0].Text, bob.LVI.SubItems[1].Text, bob.LVI.SubItems[2].Text, bob.LVI.SubItems[3].Text } );
			Assert.AreEqual( "(hidden)", bob.Password );
			Assert.AreEqual( new object[]{ "10.0.0.1", "10.0.0.2" }, bob.IPList.ToArray() );
			Assert.AreEqual( new object[]{ "10.*" }, bob.AccessList.ToArray() );
			// A banned byte of 0 gives Active.
			Assert.AreEqual( AccountStatus.Active, ((Account)list.Items[1].Tag).Status );
		}

		[Test]
		public void LoginThenConsoleTextAndCharactersInOneRead()
		{
			// The expected text holds only what the two console packets carry, so this placeholder
			// must be gone afterwards.
			m_Form.console.Text = "Unavailable";

			byte[] p = Join( new byte[]{ 0x02, 4 }, Packet( 0x03, (byte)2, "Server started" ), Packet( 0x03, (byte)3, (byte)'!' ) );

			Assert.IsTrue( PacketHandlers.Handle( p, p.Length ) );
			Assert.AreEqual( "Server started!", m_Form.console.Text );
		}

		[Test]
		public void CompressedPacketIsInflatedAndHandled()
		{
			byte[] inner = Packet( 0x03, (byte)2, "compressed text" );
			MemoryStream deflated = new MemoryStream();

			using ( DeflateStream stream = new DeflateStream( deflated, CompressionMode.Compress, true ) )
				stream.Write( inner, 0, inner.Length );

			byte[] p = Join( Packet( 0x01, (ushort)inner.Length, (byte)0x78, (byte)0x9C ), deflated.ToArray(), new byte[4] );
			// Packet counted only its own header fields, so the total is fixed up after joining;
			// only the low byte is set, which holds while the whole packet stays below 256 bytes.
			p[2] = (byte)p.Length;

			Assert.IsTrue( PacketHandlers.Handle( p, p.Length ) );
			StringAssert.EndsWith( "compressed text", m_Form.console.Text );
		}

		[Test]
		public void PacketRunningPastTheBytesReadIsInvalid()
		{
			byte[] p = Packet( 0x03, (byte)2, "cut" );

			// One byte fewer than the header's length of 8 makes the packet run past the data
			// read, and Handle must answer false.
			Assert.IsFalse( PacketHandlers.Handle( p, p.Length - 1 ) );
		}
	}
}
