/*
 * Opens the about menu's web page, the address set on the menu's WebView. There is no web browser
 * here: run has nothing to open, the WebView stays inactive and the menu goes back to the about
 * menu.
 */
using midp;

namespace nf9_xna
{
    public class BrowserTask : TimerTask
    {
        private WebView m_webView;

        public BrowserTask(WebView webView)
        {
            m_webView = webView;
        }

        public override void run()
        {
        }
    }
}
