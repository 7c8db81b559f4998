/*
 * Stands in for the M3G Appearance: keeps its compositing mode, polygon mode, fog, layer and the
 * textures of its two texture units. Given an Image2D, setTexture makes a Texture2D of it. A
 * duplicate shares these objects but has its own texture units.
 */
namespace m3g
{
    public class Appearance : Object3D
    {
        private CompositingMode m_compositingMode;
        private PolygonMode m_polygonMode;
        private Fog m_fog;
        private int m_layer;
        private Texture2D[] m_textures = new Texture2D[2];

        public static Appearance m3g_cast(Object3D obj)
        {
            return obj as Appearance;
        }

        internal override void duplicated()
        {
            base.duplicated();
            m_textures = (Texture2D[])m_textures.Clone();
        }

        public CompositingMode getCompositingMode()
        {
            return m_compositingMode;
        }

        public void setCompositingMode(CompositingMode mode)
        {
            m_compositingMode = mode;
        }

        public PolygonMode getPolygonMode()
        {
            return m_polygonMode;
        }

        public void setPolygonMode(PolygonMode mode)
        {
            m_polygonMode = mode;
        }

        public void setFog(Fog fog)
        {
            m_fog = fog;
        }

        public void setLayer(int layer)
        {
            m_layer = layer;
        }

        public Texture2D getTexture(int index)
        {
            return m_textures[index];
        }

        public void setTexture(int index, Texture2D texture)
        {
            m_textures[index] = texture;
        }

        public void setTexture(int index, Image2D image)
        {
            m_textures[index] = image == null ? null : new Texture2D(image);
        }
    }
}
