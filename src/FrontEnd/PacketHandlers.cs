/*
 * Splits bytes received from the server into packets and applies each one to MainForm.Instance.
 * Handle works out each packet's size, and HandlePacket dispatches on the packet's first byte,
 * reading the body with a PacketReader that starts past the three-byte header. Packet 0x01 is
 * inflated and passed back through Handle, so its contents take the same path.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;

namespace FrontEnd
{
	public class PacketReader
	{
		private byte[] m_Data;
		private int m_Index;

		public PacketReader( byte[] data, int index )
		{
			m_Data = data;
			m_Index = index;
		}

		public int ReadByte()
		{
			return m_Data[m_Index++];
		}

		public int ReadUInt16()
		{
			return ( ReadByte() << 8 ) | ReadByte();
		}

		public uint ReadUInt32()
		{
			return (uint)( ( ReadUInt16() << 16 ) | ReadUInt16() );
		}

		public int ReadInt32()
		{
			return (int)ReadUInt32();
		}

		public string ReadString()
		{
			int start = m_Index;

			while ( m_Data[m_Index] != 0 )
				m_Index++;

			// Example: the bytes 'o', 'k', 0 give "ok" and move the index three places, past the
			// terminator.
			return Encoding.ASCII.GetString( m_Data, start, m_Index++ - start );
		}
	}

	public static class PacketHandlers
	{
		/// <summary>
		/// Indexed by the login reply byte; a value of 4 or more means the login succeeded.
		/// </summary>
		private static string[] m_LoginErrors = new string[]
			{
				"There is no account with that username.",
				"Your IP address is not allowed to log in to that account.",
				"The password is not correct.",
				"That account does not have administrator access."
			};

		public static bool Handle( byte[] buffer, int length )
		{
			int pos = 0;

			while ( pos < length )
			{
				// Packet 0x02 is always two bytes and has no length field. Every other packet
				// carries its full length, header included, in bytes 1 and 2. Example: 02 04 03 00
				// 06 … puts packets at 0 and 2, and the next one at 8.
				int size = 2;

				if ( buffer[pos] != 0x02 )
				{
					if ( pos + 3 > length )
						return false;

					size = ( buffer[pos + 1] << 8 ) | buffer[pos + 2];

					if ( size < 3 )
						return false;
				}

				// A truncated packet stops the walk with false; the packets before it have already
				// been handled.
				if ( pos + size > length )
					return false;

				if ( !HandlePacket( buffer, pos, size ) )
					return false;

				pos += size;
			}

			return true;
		}

		private static bool HandlePacket( byte[] buffer, int pos, int size )
		{
			PacketReader pvSrc = new PacketReader( buffer, pos + 3 );
			// Invoke runs each form update on the form's thread and waits for it to finish.
			MainForm form = MainForm.Instance;

			switch ( buffer[pos] )
			{
				case 0x01:
				{
					// The 16-bit inflated size sits at pos+3 and is followed by two skipped bytes;
					// the deflate data runs from pos+7 to the end of the packet.
					byte[] inflated = new byte[pvSrc.ReadUInt16()];

					using ( DeflateStream stream = new DeflateStream( new MemoryStream( buffer, pos + 7, size - 7 ), CompressionMode.Decompress ) )
					{
						int read = 0, count = 1;

						while ( read < inflated.Length && count > 0 )
						{
							count = stream.Read( inflated, read, inflated.Length - read );
							read += count;
						}
					}

					// The inflated bytes must hold whole packets, and their result becomes this
					// packet's result.
					return Handle( inflated, inflated.Length );
				}
				case 0x02:
				{
					int reply = buffer[pos + 1];

					if ( reply < m_LoginErrors.Length )
						form.Invoke( (MethodInvoker)delegate{ MessageBox.Show( form, m_LoginErrors[reply], "Login Failed", MessageBoxButtons.OK, MessageBoxIcon.Error ); } );
					else // logged in: the server's whole console follows
						form.Invoke( (MethodInvoker)delegate{ form.console.Clear(); } );

					break;
				}
				case 0x03:
				{
					// A mode byte of 2 means a zero-terminated string follows; any other value is
					// followed by one byte, shown as a single character.
					string text = ( pvSrc.ReadByte() == 2 ? pvSrc.ReadString() : ((char)pvSrc.ReadByte()).ToString() );

					form.Invoke( (MethodInvoker)delegate{ form.console.AppendText( text ); } );
					break;
				}
				case 0x04:
				{
					// The read order must match the server's: eight 32-bit counts, uptime in
					// seconds, memory, then two strings.
					int active = pvSrc.ReadInt32(), banned = pvSrc.ReadInt32(), fw = pvSrc.ReadInt32(), cli = pvSrc.ReadInt32();
					int m = pvSrc.ReadInt32(), sm = pvSrc.ReadInt32(), i = pvSrc.ReadInt32(), si = pvSrc.ReadInt32();
					TimeSpan time = TimeSpan.FromSeconds( pvSrc.ReadUInt32() );
					uint mem = pvSrc.ReadUInt32();
					string netVer = pvSrc.ReadString(), os = pvSrc.ReadString();

					form.Invoke( (MethodInvoker)delegate{ form.UpdateStats( active, banned, fw, cli, m, sm, i, si, time, mem, netVer, os ); } );
					break;
				}
				case 0x05:
				{
					int count = pvSrc.ReadByte();

					for ( int i = 0; i < count; i++ )
					{
						Account a = new Account();

						a.Username = pvSrc.ReadString();
						a.Password = pvSrc.ReadString();
						a.AccessLevel = (AccessLevel)pvSrc.ReadByte();
						a.Status = ( pvSrc.ReadByte() != 0 ? AccountStatus.Banned : AccountStatus.Active );
						a.LastLogin = new DateTime( pvSrc.ReadUInt32() );

						for ( int n = pvSrc.ReadUInt16(); n > 0; n-- )
							a.IPList.Add( pvSrc.ReadString() );

						for ( int n = pvSrc.ReadUInt16(); n > 0; n-- )
							a.AccessList.Add( pvSrc.ReadString() );

						form.Invoke( (MethodInvoker)delegate{ form.AccountResult( a ); } );
					}

					break;
				}
				case 0x08:
				{
					string text = pvSrc.ReadString(), caption = pvSrc.ReadString();

					form.Invoke( (MethodInvoker)delegate{ MessageBox.Show( form, text, caption ); } );
					break;
				}
			}

			return true;
		}
	}
}
