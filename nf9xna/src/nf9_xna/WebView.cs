/*
 * A screen that draws nothing and ignores every key and pointer event; it only reports an active
 * flag and keeps its own copy of the address it is meant to show.
 */
using midp;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Phone.Tasks;

namespace nf9_xna
{
    public class WebView : Displayable
    {
        public bool isActive()
        {
            return m_bIsActive;
        }

        /// <summary>
        /// These empty overrides leave the screen blank and drop all input, so reacting to touches
        /// or keys means filling them in here.
        /// </summary>
        internal override void OnPaint(midp.Graphics g)
        {
        }
        internal override void OnKeyPressed(int key)
        {
        }
        internal override void OnKeyRepeated(int key)
        {
        }
        internal override void OnKeyReleased(int key)
        {
        }
        internal override void OnPointerPressed(int x, int y, int pointerNum, int tapCount)
        {
        }
        internal override void OnPointerReleased(int x, int y, int pointerNum, int tapCount)
        {
        }
        internal override void OnPointerDragged(int x, int y, int pointerNum, int tapCount)
        {
        }

        internal void setURLToDisplay(string localUrl)
        {
            if (m_urlToDisplay != null) 
            {
                m_urlToDisplay = null;
            }

            // Builds a new string from the characters; a null localUrl throws here, and any
            // earlier address is replaced.
            m_urlToDisplay = new string(localUrl.ToCharArray());
        }

        internal string getURLToDisplay()
        {
            return m_urlToDisplay;
        }

        private Displayable m_returnTo;
        private object m_webViewImpl;
        private string m_urlToDisplay;
        private bool m_bIsActive;

    }
}
