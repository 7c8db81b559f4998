/*
 * Stands in for the M3G Image2D: the format and size of an image. No pixels are kept, since the
 * renderer here draws nothing.
 */
namespace m3g
{
    public class Image2D : Object3D
    {
        private readonly int m_format;
        private readonly int m_width;
        private readonly int m_height;

        public Image2D(int format, int width, int height)
        {
            m_format = format;
            m_width = width;
            m_height = height;
        }

        public static Image2D m3g_cast(Object3D obj)
        {
            return obj as Image2D;
        }

        public int getWidth()
        {
            return m_width;
        }

        public int getHeight()
        {
            return m_height;
        }
    }
}
