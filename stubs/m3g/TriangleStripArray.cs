/*
 * Stands in for the M3G TriangleStripArray: keeps the vertex indices of its strips, given
 * explicitly or as a run of consecutive indices from firstIndex, and the strip lengths.
 */
namespace m3g
{
    public class TriangleStripArray : IndexBuffer
    {
        private readonly int[] m_indices;
        private readonly int[] m_stripLengths;

        public TriangleStripArray(int[] indices, int[] stripLengths)
        {
            m_indices = (int[])indices.Clone();
            m_stripLengths = (int[])stripLengths.Clone();
        }

        public TriangleStripArray(int firstIndex, int[] stripLengths)
        {
            int count = 0;
            foreach (int length in stripLengths) count += length;
            m_indices = new int[count];
            for (int i = 0; i < count; i++) m_indices[i] = firstIndex + i;
            m_stripLengths = (int[])stripLengths.Clone();
        }
    }
}
