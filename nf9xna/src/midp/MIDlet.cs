/*
 * Abstract base for the game's entry object: subclasses supply the start, pause and destroy
 * callbacks. Load attaches a Display built on the graphics device, and notifyDestroyed exits the
 * game.
 */
using Microsoft.Xna.Framework.Graphics;

namespace midp
{
    public abstract class MIDlet
    {
        protected MIDlet()
        {

        }

        internal void Load(GraphicsDevice device)
        {
            // This replaces any Display set earlier through setDisplay.
            Display = new Display(device);
        }

        internal Display Display { get; set; }

        public void notifyDestroyed()
        {
            JavaLib.Game.Exit();
        }

        protected internal abstract void startApp();

        protected internal abstract void pauseApp();

        protected internal abstract void destroyApp(bool unconditional);

        internal void setDisplay(Display display)
        {
            this.Display = display;
        }

        internal Display getDisplay()
        {
            return this.Display;
        }

    }
}
