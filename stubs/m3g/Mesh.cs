/*
 * Stands in for the M3G Mesh: a Node with a VertexBuffer and, per submesh, an IndexBuffer and an
 * Appearance. commit takes the vertex data as it is now; a mesh is mutable until it is committed.
 * A duplicate shares the buffers and appearances but has its own submesh tables.
 */
namespace m3g
{
    public class Mesh : Node
    {
        private VertexBuffer m_vertices;
        private IndexBuffer[] m_submeshes;
        internal Appearance[] m_appearances;
        private bool m_committed;

        public Mesh(VertexBuffer vertices, IndexBuffer submesh, Appearance appearance)
            : this(vertices, 1)
        {
            m_submeshes[0] = submesh;
            m_appearances[0] = appearance;
        }

        internal Mesh(VertexBuffer vertices, int submeshCount)
        {
            m_vertices = vertices;
            m_submeshes = new IndexBuffer[submeshCount];
            m_appearances = new Appearance[submeshCount];
        }

        public static Mesh m3g_cast(Object3D obj)
        {
            return obj as Mesh;
        }

        internal override void duplicated()
        {
            base.duplicated();
            m_submeshes = (IndexBuffer[])m_submeshes.Clone();
            m_appearances = (Appearance[])m_appearances.Clone();
        }

        public VertexBuffer getVertexBuffer()
        {
            return m_vertices;
        }

        public int getSubmeshCount()
        {
            return m_appearances.Length;
        }

        public Appearance getAppearance(int index)
        {
            return m_appearances[index];
        }

        public void setAppearance(int index, Appearance appearance)
        {
            m_appearances[index] = appearance;
        }

        public void commit()
        {
            m_committed = true;
        }

        public bool isMutable()
        {
            return !m_committed;
        }
    }
}
