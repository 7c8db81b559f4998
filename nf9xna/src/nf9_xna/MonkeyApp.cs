/*
 * The MIDlet that Game1 loads. startApp creates the engine once, makes it the current display and
 * queues the menu scene, which runs the logo, intro and loading states into the main menu; pauseApp
 * and destroyApp pass the pause and the shutdown on to the engine.
 */
using midp;

namespace nf9_xna
{
    public class MonkeyApp : MIDlet
    {
        public AppEngine m_engine;

        protected internal override void startApp()
        {
            if (m_engine == null)
            {
                AppEngine.createAppEngine(this);
                m_engine = AppEngine.getCanvas();
                getDisplay().setCurrent(m_engine);
                m_engine.m_gameRunning = true;
                m_engine.changeScene(0);
            }
            m_engine.resumeGame();
        }

        protected internal override void pauseApp()
        {
            if (m_engine != null)
            {
                m_engine.pauseGame();
            }
        }

        protected internal override void destroyApp(bool unconditional)
        {
            if (m_engine != null)
            {
                m_engine.saveRMSAppSettings();
                m_engine.saveRMSGameData();
                m_engine.Dispose();
                m_engine = null;
            }
            notifyDestroyed();
        }
    }
}
