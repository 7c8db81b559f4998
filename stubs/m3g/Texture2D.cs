/*
 * Stands in for the M3G Texture2D: an Image2D with the blending function (FUNC_MODULATE by
 * default), filtering and texture transform it is applied with. M3G's constant values.
 */
namespace m3g
{
    public class Texture2D : Object3D
    {
        public const int FILTER_LINEAR = 209;
        public const int FILTER_NEAREST = 210;
        public const int FUNC_ADD = 224;
        public const int FUNC_MODULATE = 227;

        private Image2D m_image;
        private int m_blending = FUNC_MODULATE;
        private int m_levelFilter = 208;    // FILTER_BASE_LEVEL
        private int m_imageFilter = FILTER_NEAREST;
        private Transform m_transform = new Transform();

        public Texture2D(Image2D image)
        {
            m_image = image;
        }

        public static Texture2D m3g_cast(Object3D obj)
        {
            return obj as Texture2D;
        }

        public Image2D getImage()
        {
            return m_image;
        }

        public int getBlending()
        {
            return m_blending;
        }

        public void setBlending(int func)
        {
            m_blending = func;
        }

        public void setFiltering(int levelFilter, int imageFilter)
        {
            m_levelFilter = levelFilter;
            m_imageFilter = imageFilter;
        }

        public void setTransform(ref Transform transform)
        {
            m_transform.set(transform);
        }
    }
}
