/*
 * Writes primitives to a wrapped OutputStream in big-endian order, one byte per write call, most
 * significant byte first. writeFloat reverses the bytes from BitConverter, which come least
 * significant first on a little-endian machine.
 */
using System;
using System.Text;
namespace midp
{
	public class DataOutputStream : OutputStream
	{
		OutputStream os;

		public DataOutputStream (OutputStream ostream)
		{
			this.os = ostream;
		}
		public override void write(int b)
		{
			os.write (b);
		}

		public  void writeBoolean(Boolean  v)
		{
			writeByte (v ? 1 : 0);
		}

		public  void writeByte(int v)
		{
			os.write (v);
		}

		public void write(sbyte[] arr, int length)
		{
			for (int i=0; i<length; i++)
				write (arr[i]);
		}
	
		public void writeBytes(String str)
		{
			int len = str.Length;
			for (int i = 0 ; i < len ; i++) {
				writeByte (str[i]);
			}
		}

		/// <summary>
		/// Writes only the low 16 bits; 0x1234 gives the bytes 0x12 then 0x34.
		/// </summary>
		public  void writeShort(int v)
		{
			os.write(((v >> 8) & 0xFF));
			os.write((v & 0xFF));
		}

		public  void writeChar(int v)
		{
			os.write(((v >> 8) & 0xFF));
			os.write((v & 0xFF));
		}

		public  void writeInt(int v)
		{
			os.write(((v >> 24) & 0xFF));
			os.write(((v >> 16) & 0xFF));
			os.write(((v >>  8) & 0xFF));
			os.write(((v >>  0) & 0xFF));
		}

		public  void writeLong(long v)
		{
			os.write((byte)(v >> 56));
			os.write((byte)(v >> 48));
			os.write((byte)(v >> 40));
			os.write((byte)(v >> 32));
			os.write((byte)(v >> 24));
			os.write((byte)(v >> 16));
			os.write((byte)(v >>  8));
			os.write((byte)(v >>  0));
		}

		public  void writeFloat(float f)
		{
			byte[] b = global::System.BitConverter.GetBytes( f );
			for ( int i = b.Length - 1; i >= 0; i-- )
				os.write(b[i]);
		}

		/// <summary>
		/// Prefixes the string with its character count as two bytes, then sends each char through
		/// writeByte, one call per char.
		/// </summary>
		public void writeUTF(String str)
		{
			int len = str.Length;
			writeShort(len);
			for (int i = 0 ; i < len ; i++) {
				writeByte(str[i]);
			}
		}

		public void close()
		{
		}
	}
}
