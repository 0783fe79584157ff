/*
 * Checks the exact bytes each client request compiles to: the 0xF1 marker, the big-endian u16
 * length of the whole packet, the command id, then that request's fields.
 */
using System;
using NUnit.Framework;

namespace FrontEnd.Tests
{
	[TestFixture]
	public class PacketTests
	{
		[Test]
		public void LoginPadsNameAndPasswordToThirtyBytes()
		{
			byte[] expected = new byte[64];

			expected[0] = 0xF1;
			// 64 bytes is 4 header bytes plus two 30-byte fields; the name starts at byte 4 and
			// the password at byte 34, with zeros filling the rest.
			expected[2] = 64;
			expected[3] = 0x02;
			expected[4] = (byte)'a';
			expected[34] = (byte)'p';
			expected[35] = (byte)'w';

			Assert.AreEqual( expected, new LoginPacket( "a", "pw" ).Compile() );
		}

		[Test]
		public void ServerInfoRequestIsHeaderOnly()
		{
			Assert.AreEqual( new byte[]{ 0xF1, 0, 4, 0x04 }, new ServerInfoRequest().Compile() );
		}

		[Test]
		public void SearchByIPSendsTypeAndTerm()
		{
			Assert.AreEqual( new byte[]{ 0xF1, 0, 9, 0x05, 1, (byte)'1', (byte)'.', (byte)'*', 0 }, new AccountSearch( AcctSearchType.IP, "1.*" ).Compile() );
		}

		[Test]
		public void RemoveAccountSendsName()
		{
			Assert.AreEqual( new byte[]{ 0xF1, 0, 7, 0x06, (byte)'b', (byte)'o', 0 }, new RemoveAccount( "bo" ).Compile() );
		}

		[Test]
		public void SendAccountWritesLevelBannedFlagAndMasks()
		{
			Account a = new Account();

			a.Username = "u";
			a.Password = "p";
			a.AccessLevel = AccessLevel.Seer;
			a.Status = AccountStatus.Banned;
			a.AccessList.Add( "1.*" );
			a.AccessList.Add( "2" );

			// 18 is 4 header bytes plus "u\0", "p\0", Seer as 3, banned as 1, the mask count 2 as
			// two bytes and the two masks.
			Assert.AreEqual( new byte[]{ 0xF1, 0, 18, 0x07, (byte)'u', 0, (byte)'p', 0, 3, 1, 0, 2, (byte)'1', (byte)'.', (byte)'*', 0, (byte)'2', 0 }, new SendAccount( a ).Compile() );
		}
	}
}
