/*
 * A Displayable that the game paints itself. repaint asks for a paint and serviceRepaints does it
 * at once, calling paint with the Display's Graphics, once the canvas is current. Pointer events
 * arrive with the pointer number (0 for the first finger, 1 for a second) and the tap count; a
 * subclass that overrides only the two-argument methods gets the first finger's events. The game
 * is laid out landscape on the portrait back buffer turned a quarter (as its quad camera and the
 * mini map's viewport are), so the canvas is the buffer's height wide and its width high.
 */
namespace midp
{
    public abstract class Canvas : Displayable
    {
        private volatile bool m_repaintPending;

        public int getWidth()
        {
            return JavaLib.GraphicsDevice.PresentationParameters.BackBufferHeight;
        }

        public int getHeight()
        {
            return JavaLib.GraphicsDevice.PresentationParameters.BackBufferWidth;
        }

        public void repaint()
        {
            m_repaintPending = true;
        }

        public void serviceRepaints()
        {
            if (m_repaintPending && m_display != null)
            {
                m_repaintPending = false;
                OnPaint(m_display.getGraphics());
            }
        }

        protected abstract void paint(Graphics g);

        internal virtual void keyPressed(int key)
        {
        }

        internal virtual void keyReleased(int key)
        {
        }

        internal virtual void pointerPressed(int x, int y)
        {
        }

        internal virtual void pointerDragged(int x, int y)
        {
        }

        internal virtual void pointerReleased(int x, int y)
        {
        }

        public virtual void pointerPressed(int x, int y, int pointerNum, int tapCount)
        {
            if (pointerNum == 0)
                pointerPressed(x, y);
        }

        public virtual void pointerDragged(int x, int y, int pointerNum, int tapCount)
        {
            if (pointerNum == 0)
                pointerDragged(x, y);
        }

        public virtual void pointerReleased(int x, int y, int pointerNum, int tapCount)
        {
            if (pointerNum == 0)
                pointerReleased(x, y);
        }

        internal override void OnPaint(Graphics g)
        {
            paint(g);
        }

        internal override void OnKeyPressed(int key)
        {
            keyPressed(key);
        }

        internal override void OnKeyReleased(int key)
        {
            keyReleased(key);
        }

        internal override void OnPointerPressed(int x, int y, int pointerNum, int tapCount)
        {
            pointerPressed(x, y, pointerNum, tapCount);
        }

        internal override void OnPointerDragged(int x, int y, int pointerNum, int tapCount)
        {
            pointerDragged(x, y, pointerNum, tapCount);
        }

        internal override void OnPointerReleased(int x, int y, int pointerNum, int tapCount)
        {
            pointerReleased(x, y, pointerNum, tapCount);
        }
    }
}
