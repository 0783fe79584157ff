/*
 * Builds the packets the front end sends. Each subclass constructor writes its fields after a
 * four-byte header: 0xF1, two length bytes and a command id. Compile then writes the total length,
 * header included, big-endian into bytes 1 and 2.
 */
using System;
using System.IO;
using System.Text;

namespace FrontEnd
{
	public enum AcctSearchType
	{
		Username,
		IP
	}

	public abstract class Packet
	{
		private MemoryStream m_Stream;

		public Packet( byte command )
		{
			m_Stream = new MemoryStream();

			m_Stream.WriteByte( 0xF1 );
			m_Stream.WriteByte( 0 ); // length, set by Compile
			m_Stream.WriteByte( 0 );
			m_Stream.WriteByte( command );
		}

		protected void Write( byte value )
		{
			m_Stream.WriteByte( value );
		}

		protected void Write( ushort value )
		{
			m_Stream.WriteByte( (byte)( value >> 8 ) );
			m_Stream.WriteByte( (byte)value );
		}

		protected void WriteAsciiFixed( string value, int size )
		{
			byte[] buffer = new byte[size];

			// Copies at most size characters and leaves the rest as zeros, so "admin" in 30 bytes
			// becomes five letters and 25 zeros.
			Encoding.ASCII.GetBytes( value, 0, Math.Min( value.Length, size ), buffer, 0 );

			m_Stream.Write( buffer, 0, size );
		}

		protected void WriteAsciiNull( string value )
		{
			// A null value writes only the terminator, which reads back as an empty string.
			if ( value != null )
			{
				byte[] buffer = Encoding.ASCII.GetBytes( value );
				m_Stream.Write( buffer, 0, buffer.Length );
			}

			m_Stream.WriteByte( 0 );
		}

		public byte[] Compile()
		{
			byte[] buffer = m_Stream.ToArray();

			buffer[1] = (byte)( buffer.Length >> 8 );
			// Example: ServerInfoRequest compiles to F1 00 04 04.
			buffer[2] = (byte)buffer.Length;

			return buffer;
		}
	}

	public class LoginPacket : Packet
	{
		public LoginPacket( string username, string password ) : base( 0x02 )
		{
			WriteAsciiFixed( username, 30 );
			WriteAsciiFixed( password, 30 );
		}
	}

	public class ServerInfoRequest : Packet
	{
		public ServerInfoRequest() : base( 0x04 )
		{
		}
	}

	public class AccountSearch : Packet
	{
		public AccountSearch( AcctSearchType type, string term ) : base( 0x05 )
		{
			Write( (byte)type );
			WriteAsciiNull( term );
		}
	}

	public class RemoveAccount : Packet
	{
		public RemoveAccount( string username ) : base( 0x06 )
		{
			WriteAsciiNull( username );
		}
	}

	public class SendAccount : Packet
	{
		public SendAccount( Account a ) : base( 0x07 )
		{
			// The fields go in this order: username, password, access level, banned flag, then the
			// access list as a 16-bit count followed by its strings. IPList and LastLogin are not
			// sent.
			WriteAsciiNull( a.Username );
			WriteAsciiNull( a.Password );
			Write( (byte)a.AccessLevel );
			Write( (byte)( a.Status == AccountStatus.Banned ? 1 : 0 ) );

			Write( (ushort)a.AccessList.Count );

			for ( int i = 0; i < a.AccessList.Count; i++ )
				WriteAsciiNull( (string)a.AccessList[i] );
		}
	}
}
