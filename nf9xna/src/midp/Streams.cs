/*
 * The byte-stream bases of the phone API. InputStream is a readable stream that also exposes its
 * position, its buffer and its end, so DataInputStream can forward those calls to the stream it
 * wraps; OutputStream takes one byte at a time; DataInput is what DataInputStream.readUTF(DataInput)
 * reads from.
 */
namespace midp
{
    public abstract class InputStream
    {
        public abstract int available();

        /// <summary>
        /// Returns the next byte, 0 to 255, or -1 at the end.
        /// </summary>
        public abstract int read();

        public abstract int read(sbyte[] b);

        public abstract int read(sbyte[] b, int off, int len);

        public abstract long getPos();

        public abstract void setPos(long pos);

        public abstract byte[] getBuffer();

        public abstract void setBuffer(byte[] buf);

        public abstract long getEnd();

        /// <summary>
        /// A stream without a settable limit ignores it.
        /// </summary>
        public virtual void setEnd(long endIndex)
        {
        }

        /// <summary>
        /// Reads and drops up to n bytes, stopping early at the end, and returns how many went.
        /// </summary>
        public virtual long skip(long n)
        {
            long count = 0;
            while (count < n && read() != -1)
                count++;
            return count;
        }

        public virtual void close()
        {
        }
    }

    public abstract class OutputStream
    {
        /// <summary>
        /// Writes the low 8 bits of b.
        /// </summary>
        public abstract void write(int b);
    }

    public interface DataInput
    {
        string readUTF();
    }
}
