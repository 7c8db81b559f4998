/*
 * Reads from a byte array held in memory, filled either from the rest of a Stream or through
 * setBuffer. position advances with each read and skip and can be moved with setPos. end, set by
 * the constructor or setEnd, bounds only the single-byte read; the array reads and available work
 * against the array length.
 */
using System;
using System.IO;

namespace midp
{
	internal class MemoryInputStream : InputStream
	{
		private byte[] buffer;
		private long position;
		private long end;
		
		public MemoryInputStream(Stream stream)
		{
			// Only the bytes from the stream's current position onward are copied, and end is set
			// to their count; the parameterless constructor leaves buffer null until setBuffer.
			this.buffer = new byte[stream.Length - stream.Position];
			stream.Read(this.buffer, 0, this.buffer.Length);
            this.end = this.buffer.Length;
		}
		
		public MemoryInputStream()
		{
		}
		
		public override int available()
		{
			return (int) (this.buffer.Length - this.position);
		}
		
		public override int read(sbyte[] b)
		{
			// There is no check against end or the array length: Buffer.BlockCopy throws
			// ArgumentException if the copy would run past the array.
			Buffer.BlockCopy(this.buffer, (int) this.position, b, 0, b.Length);
			this.position += b.Length;
			return b.Length;
		}
		
		public override int read(sbyte[] b, int off, int len)
		{
			Buffer.BlockCopy(this.buffer, (int) this.position, b, off, len);
			this.position += len;
			return len;
		}
		
		public override long skip(long n)
		{
			this.position += n;
			return n;
		}
		
		public override int read()
		{
			if (this.position >= end)
				return -1;
			
			// Bytes come back as 0 to 255, which leaves -1 free as the end marker.
			return this.buffer[this.position++];
		}
		
		public override void close()
		{
			this.buffer = null;
		}

        public override long getPos()
        {
        	return this.position;
        }

        public override void setPos(long pos) 
        {
            this.position = pos;
        }

        public override byte[] getBuffer()
        {
        	return this.buffer;
        }

        public override void setBuffer(byte[] buf)
        {
        	this.buffer = buf;
        }
        
        public override void setEnd(long endIndex)
        {
        	this.end = endIndex;
        }

        public override long getEnd()
        {
        	return this.end;
        }
	}
}
