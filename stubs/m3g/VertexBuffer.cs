/*
 * Stands in for the M3G VertexBuffer: keeps its position, normal, colour and texture coordinate
 * arrays with their scale and bias (a null bias is zero), the default colour (opaque white unless
 * set) and, per texture unit, the translation setTexCoordTranslation gives the coordinates. A
 * duplicate shares the arrays but has its own settings.
 */
namespace m3g
{
    public class VertexBuffer : Object3D
    {
        private VertexArray m_positions;
        private float[] m_positionScaleBias = new float[4];
        internal VertexArray m_normals;
        private VertexArray m_colors;
        private int m_defaultColor = unchecked((int)0xFFFFFFFF);
        private VertexArray[] m_texCoords = new VertexArray[2];
        private float[] m_texCoordScales = new float[2];
        private float[][] m_texCoordBiases = new float[2][];
        private float[] m_texCoordTranslations = new float[4];

        public static VertexBuffer m3g_cast(Object3D obj)
        {
            return obj as VertexBuffer;
        }

        internal override void duplicated()
        {
            base.duplicated();
            m_positionScaleBias = (float[])m_positionScaleBias.Clone();
            m_texCoords = (VertexArray[])m_texCoords.Clone();
            m_texCoordScales = (float[])m_texCoordScales.Clone();
            m_texCoordBiases = (float[][])m_texCoordBiases.Clone();
            m_texCoordTranslations = (float[])m_texCoordTranslations.Clone();
        }

        public int getVertexCount()
        {
            return m_positions == null ? 0 : m_positions.m_numVertices;
        }

        public void setPositions(VertexArray positions, float scale, float[] bias)
        {
            m_positions = positions;
            m_positionScaleBias[0] = scale;
            for (int i = 0; i < 3; i++)
            {
                m_positionScaleBias[i + 1] = bias == null ? 0.0f : bias[i];
            }
        }

        /// <summary>scaleBias, when not null, receives the scale and the three bias values.</summary>
        public VertexArray getPositions(ref float[] scaleBias)
        {
            if (scaleBias != null) System.Array.Copy(m_positionScaleBias, scaleBias, 4);
            return m_positions;
        }

        public VertexArray getNormals()
        {
            return m_normals;
        }

        public void setColors(VertexArray colors)
        {
            m_colors = colors;
        }

        public int getDefaultColor()
        {
            return m_defaultColor;
        }

        public void setDefaultColor(int argb)
        {
            m_defaultColor = argb;
        }

        public void setTexCoords(int index, VertexArray texCoords, float scale, float[] bias)
        {
            m_texCoords[index] = texCoords;
            m_texCoordScales[index] = scale;
            m_texCoordBiases[index] = bias == null ? null : (float[])bias.Clone();
        }

        public void setTexCoordTranslation(int index, float tx, int ty)
        {
            m_texCoordTranslations[index * 2] = tx;
            m_texCoordTranslations[index * 2 + 1] = ty;
        }
    }
}
