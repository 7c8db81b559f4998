/*
 * Entry object for the game: startApp builds the display and a GameCanvas that receives this
 * object, then makes the canvas current. Pause and destroy callbacks do nothing.
 */
using midp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace nf9_xna
{
    class GameMIDlet : MIDlet
    {
        private bool resume = false;
        private Display display;

        public GameCanvas game;

        public GameMIDlet()
        {
        }

        protected internal override void startApp()
        {
            // The flag is set on the first call and never cleared, so every later startApp returns
            // at once and keeps the first canvas and display.
            if (resume == true) return;
            resume = true;
            display = Display.getDisplay(this);
            game = new GameCanvas(this);

            display.setCurrent(game);
        }
    
        protected internal override void pauseApp()
        {

        }

        protected internal override void destroyApp(bool unconditional)
        {

        }
    }
}
