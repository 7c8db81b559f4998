/*
 * Stands in for the M3G World: the root Group of a scene, keeping its active camera and
 * background for the renderer (which here draws nothing).
 */
namespace m3g
{
    public class World : Group
    {
        private Camera m_activeCamera;
        private Background m_background;

        public static new World m3g_cast(Object3D obj)
        {
            return obj as World;
        }

        public void setActiveCamera(Camera camera)
        {
            m_activeCamera = camera;
        }

        public void setBackground(Background background)
        {
            m_background = background;
        }
    }
}
