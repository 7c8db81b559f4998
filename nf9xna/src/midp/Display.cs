/*
 * The screen of a MIDlet: it holds the Displayable that is shown (the one JavaLibGame hands input
 * to) and the one Graphics that canvases paint with.
 */
using Microsoft.Xna.Framework.Graphics;

namespace midp
{
    public class Display
    {
        private Graphics m_graphics;
        private Displayable m_current;

        public Display(GraphicsDevice device)
        {
            m_graphics = new Graphics(device);
        }

        public static Display getDisplay(MIDlet midlet)
        {
            return midlet.getDisplay();
        }

        public void setCurrent(Displayable displayable)
        {
            if (m_current != null)
                m_current.m_display = null;
            m_current = displayable;
            if (displayable != null)
                displayable.m_display = this;
        }

        internal Displayable getCurrent()
        {
            return m_current;
        }

        internal Graphics getGraphics()
        {
            return m_graphics;
        }
    }
}
