/*
 * Stands in for the M3G VertexArray: numVertices vertices of numComponents components, each of
 * componentSize bytes (1 or 2; getComponentType answers it), kept as shorts. get hands the values
 * out as floats.
 */
namespace m3g
{
    public class VertexArray
    {
        internal readonly int m_numVertices;
        private readonly int m_numComponents;
        private readonly int m_componentSize;
        private readonly short[] m_values;

        /// <summary>
        /// No argument is checked in this stub; M3G throws IllegalArgumentException for a vertex
        /// count, component count or component size outside its ranges.
        /// </summary>
        public VertexArray(int numVertices, int numComponents, int componentSize)
        {
            m_numVertices = numVertices;
            m_numComponents = numComponents;
            m_componentSize = componentSize;
            m_values = new short[numVertices * numComponents];
        }

        public int getComponentCount()
        {
            return m_numComponents;
        }

        public int getComponentType()
        {
            return m_componentSize;
        }

        public void set(int firstVertex, int numVertices, short[] values)
        {
            System.Array.Copy(values, 0, m_values, firstVertex * m_numComponents, numVertices * m_numComponents);
        }

        public void set(int firstVertex, int numVertices, sbyte[] values)
        {
            for (int i = 0; i < numVertices * m_numComponents; i++)
            {
                m_values[firstVertex * m_numComponents + i] = values[i];
            }
        }

        public void get(int firstVertex, int numVertices, ref float[] values)
        {
            for (int i = 0; i < numVertices * m_numComponents; i++)
            {
                values[i] = m_values[firstVertex * m_numComponents + i];
            }
        }
    }
}
