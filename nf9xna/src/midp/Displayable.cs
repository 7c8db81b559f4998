/*
 * Something the Display can show. JavaLibGame hands the key and pointer events of each frame to
 * the current Displayable through the On* methods, and a Canvas paints through OnPaint; the base
 * ignores them all.
 */
namespace midp
{
    public abstract class Displayable
    {
        /// <summary>
        /// The Display showing this, set by Display.setCurrent.
        /// </summary>
        internal Display m_display;

        internal virtual void OnPaint(Graphics g)
        {
        }

        internal virtual void OnKeyPressed(int key)
        {
        }

        /// <summary>
        /// Called on each frame that a key stays down after the frame it was pressed.
        /// </summary>
        internal virtual void OnKeyRepeated(int key)
        {
        }

        internal virtual void OnKeyReleased(int key)
        {
        }

        internal virtual void OnPointerPressed(int x, int y, int pointerNum, int tapCount)
        {
        }

        internal virtual void OnPointerDragged(int x, int y, int pointerNum, int tapCount)
        {
        }

        internal virtual void OnPointerReleased(int x, int y, int pointerNum, int tapCount)
        {
        }
    }
}
