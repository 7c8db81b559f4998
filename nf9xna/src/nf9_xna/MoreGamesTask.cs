/*
 * A TimerTask whose run does nothing; startupError returns a flag the constructor sets false and
 * nothing here changes.
 */
using midp;

namespace nf9_xna
{
    public class MoreGamesTask : TimerTask
    {
        private bool m_moreGamesError;

        public MoreGamesTask()
        {
            m_moreGamesError = false;
        }

        public override void run()
        {
        }

        public bool startupError()
        {
            return m_moreGamesError;
        }
    }
}
