/*
 * Collects written bytes in a MemoryStream that grows as needed; write keeps only the low 8 bits
 * of the int it gets.
 */
using System.IO;
using System.Linq;

namespace midp
{
    public class ByteArrayOutputStream : OutputStream
    {
        private MemoryStream stream;

        public ByteArrayOutputStream()
        {
            stream = new MemoryStream();
        }

        public override void write( int b )
        {
            stream.WriteByte( (byte)b );
        }

        /// <summary>
        /// Truncates to zero length but keeps the stream, so later writes start from empty.
        /// </summary>
        public void reset()
        {
            stream.Position = 0;
            stream.SetLength( 0 );
        }

        /// <summary>
        /// Each call returns a new copy, and the cast makes values 128 to 255 negative, so 200
        /// becomes -56.
        /// </summary>
        public sbyte[] toByteArray()
        {
            byte[] unsignedBytes = stream.ToArray();
            sbyte[] signedBytes = new sbyte[unsignedBytes.Length];
            
            for ( int i = 0; i < unsignedBytes.Length; i++ )
            {
                signedBytes[i] = (sbyte)unsignedBytes[i];
            }
            
            return signedBytes;
        }

        public byte[] toUnsignedByteArray()
        {
            return stream.ToArray();
        }

        public void close()
        {
            stream.Dispose();
        }
    }
}
