/*
 * Decodes big-endian primitives and length-prefixed modified UTF-8 strings, forwarding every raw
 * read, position and buffer call to the wrapped stream in input. Each multi-byte reader builds its
 * value from single-byte read() calls, high byte first, so the wrapped stream advances by exactly
 * the value's width.
 */
using System;

namespace midp
{

	public class  DataInputStream : InputStream, DataInput
	{
		
		protected internal InputStream input;
		
		public DataInputStream(InputStream input)
		{
			this.input = input;
		}
		
		/// <summary>
		/// Wraps a byte array directly by setting up a MemoryInputStream over it that starts at pos
		/// and ends at end.
		/// </summary>
		public DataInputStream(byte[] buffer, global::System.Int64 pos, global::System.Int64 end)
		{
			MemoryInputStream stream = new MemoryInputStream();
			stream.setBuffer(buffer);
			stream.setPos(pos);
			stream.setEnd(end);
			input = stream;
		}
		
		public static global::System.String readUTF(DataInput input)
		{
			return input.readUTF();
		}
		
		public  override global::System.Int32 available()
		{
			return input.available();
		}
		
		public  override global::System.Int32 read()
		{
			return input.read();
		}
		
		public  override global::System.Int32 read(sbyte[] b)
		{
			return input.read(b, 0, b.Length);
		}
		
		public  override global::System.Int32 read(sbyte[] b, global::System.Int32 off, global::System.Int32 len)
		{
			return input.read(b, off, len);
		}
		
		public  override global::System.Int64 getPos()
		{
			return input.getPos();
		}
		
		public  override void setPos(global::System.Int64 pos)
		{
			input.setPos(pos);
		}
		
		public  override byte[] getBuffer()
		{
			return input.getBuffer();
		}
		
		public  override void setBuffer(byte[] buf)
		{
			input.setBuffer(buf);
		}
		
		public  override global::System.Int64 getEnd()
		{
			return input.getEnd();
		}

		// DataInput
		public  global::System.Boolean readBoolean()
		{
			if (readByte() != 0)
				return true;
			else
				return false;
		}
		
		public  global::System.SByte readByte()
		{
			return (global::System.SByte) read();
		}
		
		public  global::System.Int32 readUnsignedByte()
		{
			return read();
		}
		
		public  global::System.Char readChar()
		{
			return (global::System.Char) readUnsignedShort();
		}
		
		public  global::System.Int16 readShort()
		{
			return (global::System.Int16) readUnsignedShort();
		}
		
		public  global::System.Single readFloat()
		{
			global::System.Int32 i = readInt();
			// GetBytes and ToSingle use the same machine byte order, so the int's 32 bits are
			// reinterpreted unchanged as a float.
			return BitConverter.ToSingle(BitConverter.GetBytes(i), 0);
		}
		
		public  global::System.Int32 readUnsignedShort()
		{
			// Casting to Byte keeps only the low eight bits of each read, so bytes 0x12 then 0x34
			// give 0x1234.
			global::System.Byte ch1 = (global::System.Byte) read();
			global::System.Byte ch2 = (global::System.Byte) read();
			return (ch1 << 8) | ch2;
		}
		
		public  global::System.Int32 readInt()
		{
			// The high byte stays Int32, so a value of 0x80 or more shifted 24 places lands in the
			// sign bit and gives the negative two's-complement result.
			global::System.Int32 ch1 = read();
			global::System.Byte ch2 = (global::System.Byte) read();
			global::System.Byte ch3 = (global::System.Byte) read();
			global::System.Byte ch4 = (global::System.Byte) read();
			return ((ch1 << 24) + (ch2 << 16) + (ch3 << 8) + ch4);
		}
		
		public  global::System.Int64 readLong()
		{
			// The low half is masked to 32 bits so that a negative second int does not sign-extend
			// over the high half.
			return (((global::System.Int64) (readInt())) << 32) | ((global::System.Int64) (readInt()) & 0xFFFFFFFFL);
		}
		
		public  global::System.String readUTF()
		{
			// The length counts encoded bytes, not characters, and each decoded char uses at least
			// one byte, so strBuf is large enough.
			global::System.Int32 utfLen = readUnsignedShort();
			char[] strBuf = new char[utfLen];
			sbyte[] utfBuf = new sbyte[utfLen];
			global::System.Int32 utfCount = 0;
			global::System.Int32 strLen = 0;
			readFully(utfBuf, 0, utfLen);
			
			while (utfCount < utfLen)
			{
				// convert UTF-8 to Unicode
				global::System.Int32 c = utfBuf[utfCount] & 0xff;
				switch (c >> 4)
				{
					
					case 0: 
					case 1: 
					case 2: 
					case 3: 
					case 4: 
					case 5: 
					case 6: 
					case 7: 
						utfCount++;
						strBuf[strLen++] = (char) c;
						break;
					
					// Two-byte sequence: bytes C3 A9 give (0x03 << 6) | 0x29 = 0xE9. The sbyte
					// continuation byte sign-extends, but masking with 0x3F removes that.
					case 12: 
					case 13: 
						utfCount += 2;
						global::System.Int32 ch2 = utfBuf[utfCount - 1];
						strBuf[strLen++] = (char) (((c & 0x1F) << 6) | (ch2 & 0x3F));
						break;
					
					case 14: 
						utfCount += 3;
						global::System.Int32 ch3 = utfBuf[utfCount - 2];
						global::System.Int32 ch4 = utfBuf[utfCount - 1];
						strBuf[strLen++] = (char) (((c & 0x0F) << 12) | ((ch3 & 0x3F) << 6) | ((ch4 & 0x3F) << 0));
						break;
					
					// A continuation byte (8 to 11) cannot start a character and 15 starts none.
					default: 
						throw new global::System.FormatException("malformed input around byte " + utfCount);
					}
			}
			
			return new global::System.String(strBuf, 0, strLen);
		}
		
		public  void  readFully(sbyte[] b)
		{
			readFully(b, 0, b.Length);
		}
		
		public  void  readFully(sbyte[] b, global::System.Int32 len)
		{
			readFully(b, 0, len);
		}
		
		public  void  readFully(sbyte[] b, global::System.Int32 off, global::System.Int32 len)
		{
			global::System.Int32 n = 0;
			// Loops until len bytes are stored, because one read call may return fewer than
			// requested; the end of the stream before that throws.
			while (n < len)
			{
				global::System.Int32 count = read(b, off + n, len - n);
				if (count < 0)
					throw new global::System.IO.EndOfStreamException();
				n += count;
			}
		}
		
		public  global::System.Int32 skipBytes(global::System.Int32 n)
		{
			return (global::System.Int32) input.skip(n);
		}
	}
}
