/*
 * Holds a loaded game font passed in as a plain object and releases it once; the constructor's
 * cast throws if the object isn't an SDKFont.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using nf9_xna;

namespace dravonix 
{
    public class SDKFontIM
    {
        private SDKFont m_sdkFont;

        public SDKFontIM(Object sdkFont)
        {
            m_sdkFont = (SDKFont)sdkFont;
        }

        public void Dispose()
        {
            if (m_sdkFont != null)
            {
                m_sdkFont.Dispose();
                // Clearing the field makes any later Dispose call do nothing.
                m_sdkFont = null;
            }
        }
    }
}
