/*
 * Launches a story movie in the phone's media player and tracks its expected end by clock time.
 * The constructor points the shared launcher at Content/EN/ plus the given file name. It also
 * fills a table of movie lengths in milliseconds, keyed by that same relative path. start shows
 * the player and stamps the start time. update then compares the clock with the start time plus
 * the table entry and clears the playing flag once it is passed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Phone.Tasks;

namespace midp
{
    class MoviePlayer
    {
        /// <summary>
        /// Static, so each new MoviePlayer replaces the one launcher that every instance, including
        /// the length lookup in update, reads.
        /// </summary>
        public static MediaPlayerLauncher mpl;

        private bool playing;
        private long startTime;

        /// <summary>
        /// Keys must match mpl.Media.OriginalString exactly, so Content/EN/Movie04.wmv maps to
        /// 19000 ms; a key not in the table makes the indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<string, int> movieLengths = new Dictionary<string, int>();

        public MoviePlayer(string movieFileName)
        {
            string language = "EN";
            
            mpl = new MediaPlayerLauncher();
            mpl.Location = MediaLocationType.Install;
            mpl.Media = new Uri("Content/" + language + "/" + movieFileName, UriKind.Relative);
            mpl.Controls = MediaPlaybackControls.Pause;
            playing = false;

            movieLengths.Add("Content/" + language + "/Movie01.wmv", 48000);
            movieLengths.Add("Content/" + language + "/Movie04.wmv", 19000);
            movieLengths.Add("Content/" + language + "/Movie05.wmv", 12000);
            movieLengths.Add("Content/" + language + "/Movie06.wmv", 26000);
            movieLengths.Add("Content/" + language + "/Movie07.wmv", 47000);
            movieLengths.Add("Content/" + language + "/Movie08.wmv", 26000);
            movieLengths.Add("Content/" + language + "/Movie09.wmv", 50000);
            movieLengths.Add("Content/" + language + "/Movie10.wmv", 49000);
            movieLengths.Add("Content/" + language + "/Movie12.wmv", 10000);
            movieLengths.Add("Content/" + language + "/Movie14.wmv", 21000);
            movieLengths.Add("Content/" + language + "/Movie15.wmv", 18000);
            movieLengths.Add("Content/" + language + "/Movie16.wmv", 44000);
            movieLengths.Add("Content/" + language + "/Movie17.wmv", 20000);
            movieLengths.Add("Content/" + language + "/Movie18.wmv", 57000);
            movieLengths.Add("Content/" + language + "/Movie19.wmv", 60000);
            movieLengths.Add("Content/" + language + "/Movie0203.wmv", 19000);
            movieLengths.Add("Content/" + language + "/Movie1113.wmv", 66000);
        }

        public void start()
        {
            mpl.Show();
            playing = true;
            startTime = System.currentTimeMillis();
        }

        public void stop()
        {
            playing = false;
        }

        public void update(int timeStep)
        {
            // Example: with Movie04.wmv started at time T, this stops playback once the clock
            // passes T + 19000.
            if (playing && System.currentTimeMillis() > startTime + movieLengths[mpl.Media.OriginalString])
            {
                stop();
            } 
        }

        public void Draw(Graphics g)
        {
        }

        internal bool isPlaying()
        {
            return playing;
        }
    }
}
