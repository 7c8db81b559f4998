/*
 * Holds a track and a start offset and passes them to JukeboxTrack.startTrack; start calls run
 * directly, so the track starts on the caller's thread before start returns.
 */
using System;
using nf9_xna;

namespace nf9_xna
{
    class TrackStartThread : midp.Thread
    {
        JukeboxTrack m_track;
        Int32 m_startTimeMicros;

        public TrackStartThread(JukeboxTrack track, Int32 startTimeMicros)
        {
            m_track = track;
            m_startTimeMicros = startTimeMicros;
        }
        public override void run()
        {
            m_track.startTrack(m_startTimeMicros);
        }
        public void start()
        {
            run();
        }
    }
}
