/*
 * Stands in for the phone's Microsoft.Phone.Tasks.WebBrowserTask, as BrowserTask uses it. Show keeps
 * the request (the page asked for, in s_shownUri) and returns: there is no web browser here.
 */
using System;

namespace Microsoft.Phone.Tasks
{
    public class WebBrowserTask
    {
        internal static Uri s_shownUri;

        public Uri Uri { get; set; }

        public void Show()
        {
            s_shownUri = Uri;
        }
    }
}
