/*
 * Opens the about menu's web page, the address set on the menu's WebView, in the phone's web
 * browser. The WebView itself stays inactive, so the menu goes back to the about menu.
 */
using System;
using midp;
using Microsoft.Phone.Tasks;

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
            WebBrowserTask task = new WebBrowserTask();
            task.Uri = new Uri(m_webView.getURLToDisplay());
            task.Show();
        }
    }
}
