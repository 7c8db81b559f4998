/*
 * Wraps one music event of a media group so it can be started from an offset and stopped again
 * through the shared MediaManager. startTrack and stopTrack both wait on one static flag that
 * every track shares, so only one start or stop runs at a time across all instances. The duration
 * is read once, on the first start, and cached for JukeboxBGM's end-of-track timing.
 */
using System;

namespace nf9_xna
{
	class JukeboxTrack
	{
		public const Int32 TRACK_DURATION_UNDETERMINED = -1;
        private MediaManager m_mediaManager;

        public int getEventId()
        {
            return m_soundEventId;
        }
		private Int32 m_groupId;
		private Int32 m_soundEventId;
		private Boolean m_trackStarted;
		private Int32 m_trackDurationMicros;
		/// <summary>
		/// Static, so the wait in startTrack and stopTrack covers all tracks, not just this one.
		/// 1 while a start or stop runs; it is taken in one atomic step.
		/// </summary>
		private static volatile Int32 m_threadLock ;

		public JukeboxTrack(MediaManager mediaManager, Int32 groupId, Int32 soundEventId)
		{
			m_mediaManager = mediaManager;
			m_groupId = groupId;
			m_soundEventId = soundEventId;
			m_trackStarted = false;
			m_trackDurationMicros = TRACK_DURATION_UNDETERMINED;

		}
        private void Dispose()
        {
            stopTrack();
        }
		public Int32 getTrackDurationMicros()
		{
			return m_trackDurationMicros;
		}
        public void startTrack(Int32 startTimeMicros)
        {
            
            while (System.Threading.Interlocked.Exchange(ref m_threadLock, 1) != 0)
            {
                midp.Thread.yield();
            }

            m_mediaManager.releaseBGM();
            m_trackStarted = true;
            m_mediaManager.loadMedia(m_groupId, m_soundEventId, 1);
            if (m_trackDurationMicros == TRACK_DURATION_UNDETERMINED)
            {
                //Duration in milliseconds.
                m_trackDurationMicros = ((Int32)m_mediaManager.getDuration(m_groupId, m_soundEventId)) * 1000;
            }
            if (startTimeMicros != 0)
            {
                m_mediaManager.setMediaTime(m_groupId, m_soundEventId, startTimeMicros);
            }
            m_mediaManager.playMedia(m_groupId, m_soundEventId, 100);

            m_threadLock = 0;

        }
        public void stopTrack()
        {
            while (System.Threading.Interlocked.Exchange(ref m_threadLock, 1) != 0)
            {
                midp.Thread.yield();
            }

            // A track that was never started is skipped, so stopping twice or before starting does
            // nothing.
            if (m_trackStarted)
            {
                if (m_mediaManager.isMediaPlaying(m_groupId, m_soundEventId))
                {
                    m_mediaManager.stopMedia(m_groupId, m_soundEventId);
                }
                m_mediaManager.freeMedia(m_groupId, m_soundEventId);
                m_trackStarted = false;
            }

            m_threadLock = 0;
        }
	}
}
