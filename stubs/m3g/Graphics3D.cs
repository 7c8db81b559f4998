/*
 * Stands in for the M3G Graphics3D, the renderer, which is not rebuilt: one instance that keeps
 * the bound target, the viewport (the whole device viewport when a target is bound) and the camera
 * set with setCamera. render draws nothing.
 */
using Microsoft.Xna.Framework.Graphics;

namespace m3g
{
    public class Graphics3D
    {
        private static Graphics3D s_instance;

        private midp.Graphics m_target;
        private int m_viewportX, m_viewportY, m_viewportWidth, m_viewportHeight;
        private Camera m_camera;
        private Transform m_cameraTransform = new Transform();

        public static Graphics3D getInstance()
        {
            if (s_instance == null) s_instance = new Graphics3D();
            return s_instance;
        }

        public void bindTarget(midp.Graphics g, GraphicsDevice device)
        {
            m_target = g;
            setViewport(0, 0, device.Viewport.Width, device.Viewport.Height);
        }

        public void releaseTarget()
        {
            m_target = null;
        }

        public void setViewport(int x, int y, int width, int height)
        {
            m_viewportX = x;
            m_viewportY = y;
            m_viewportWidth = width;
            m_viewportHeight = height;
        }

        public int getViewportX()
        {
            return m_viewportX;
        }

        public int getViewportY()
        {
            return m_viewportY;
        }

        public int getViewportWidth()
        {
            return m_viewportWidth;
        }

        public int getViewportHeight()
        {
            return m_viewportHeight;
        }

        /// <summary>A null transform places the camera at the origin.</summary>
        public void setCamera(Camera camera, ref Transform transform)
        {
            m_camera = camera;
            if (transform == null) m_cameraTransform.setIdentity();
            else m_cameraTransform.set(transform);
        }

        /// <summary>The renderer is not rebuilt: nothing is drawn.</summary>
        public void render(World world)
        {
        }
    }
}
