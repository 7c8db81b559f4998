/*
 * Stands in for the M3G Background: keeps whether rendering clears colour and depth (both by
 * default).
 */
namespace m3g
{
    public class Background
    {
        private bool m_colorClearEnabled = true;
        private bool m_depthClearEnabled = true;

        public void setColorClearEnable(bool enable)
        {
            m_colorClearEnabled = enable;
        }

        public void setDepthClearEnable(bool enable)
        {
            m_depthClearEnabled = enable;
        }
    }
}
