/*
 * Stands in for the M3G CompositingMode: keeps the blending mode (M3G's values; REPLACE by
 * default), the alpha threshold and the depth test and write flags.
 */
namespace m3g
{
    public class CompositingMode
    {
        public const int ALPHA = 64;
        public const int ALPHA_ADD = 65;
        public const int REPLACE = 68;

        private int m_blending = REPLACE;
        private float m_alphaThreshold;
        private bool m_depthTestEnabled = true;
        private bool m_depthWriteEnabled = true;

        public int getBlending()
        {
            return m_blending;
        }

        public void setBlending(int mode)
        {
            m_blending = mode;
        }

        public void setAlphaThresholdx(int thresholdF)
        {
            m_alphaThreshold = thresholdF / 65536.0f;
        }

        public void setDepthTestEnable(bool enable)
        {
            m_depthTestEnabled = enable;
        }

        public void setDepthWriteEnable(bool enable)
        {
            m_depthWriteEnabled = enable;
        }
    }
}
