/*
 * A full-screen colour effect drawn over the clip area of a Graphics: fades and background dims.
 * MODULATE (66) multiplies the picture by the colour; the game's colours for it are greys, for which
 * that equals black drawn with alpha 255 - grey. Any other mode draws the colour solid.
 */
using Microsoft.Xna.Framework;
using midp;

namespace nf9_xna
{
    public class PostEffects
    {
        private const int MODULATE = 66;

        private int m_blendMode = MODULATE;
        private int m_color;

        public void setBlendMode(int mode)
        {
            m_blendMode = mode;
        }

        public void setColor(int color)
        {
            m_color = color;
        }

        public void apply(Graphics g)
        {
            if (m_blendMode == MODULATE)
            {
                int grey = (((m_color >> 16) & 0xFF) + ((m_color >> 8) & 0xFF) + (m_color & 0xFF)) / 3;
                if (grey == 0xFF)
                {
                    return;
                }
                g.setColor(new Color(0, 0, 0, 0xFF - grey));
            }
            else
            {
                g.setColor(m_color);
            }
            g.fillRect(g.getClipX(), g.getClipY(), g.getClipWidth(), g.getClipHeight());
        }
    }
}
