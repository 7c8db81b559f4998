/*
 * Stands in for the phone's Microsoft.Phone.Tasks.MediaPlayerLauncher and its two enums, as
 * midp.MoviePlayer uses them. The launcher keeps what it is told; Show keeps the request (the media
 * asked for, in s_shownMedia) and returns: there is no video player here.
 */
using System;

namespace Microsoft.Phone.Tasks
{
    public enum MediaLocationType
    {
        Install = 1
    }

    [Flags]
    public enum MediaPlaybackControls
    {
        Pause = 1
    }

    public class MediaPlayerLauncher
    {
        internal static Uri s_shownMedia;

        public MediaLocationType Location { get; set; }
        public Uri Media { get; set; }
        public MediaPlaybackControls Controls { get; set; }

        public void Show()
        {
            s_shownMedia = Media;
        }
    }
}
