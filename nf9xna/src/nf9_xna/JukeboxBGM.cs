/*
 * Schedules a playlist of JukeboxTrack objects and picks the next one in order or at random once
 * the previous one should have ended. update must be called repeatedly: after a start it computes
 * an end time from the cached duration, and once that time passes and MediaPlayer is no longer
 * playing it picks the next track. suspend saves the current index and position and stops the
 * track. resume clears the pause and schedules a switch 500 ms later, which update turns into a
 * nextTrack call that returns to the saved index.
 */
using System;
using Microsoft.Xna.Framework.Media;
using nf9_xna;
using Microsoft.Xna.Framework;
using midp;

namespace nf9_xna
{
	public class JukeboxBGM : MediaManagerFadeListener
	{
		public const Int32 MODE_SEQUENTIAL = 0;
		public const Int32 MODE_RANDOM = 1;
		private MediaManager m_mediaManager;
		private JRandom m_random;
		private Int32 m_groupId;
		private Vector m_trackList;
		private volatile Int32 m_currentTrackIndex;
		private JukeboxTrack m_currentTrackObj;
		private volatile Int32 m_nextTrackIndex;
		private volatile Boolean m_paused;
		private Int32 m_mode;
		private Int32 m_suspendTrackId;
		private Int32 m_suspendTrackTimeMicros;
		private Int64 m_changeTrackTimeMillis;
		private volatile Boolean m_isFadingOut;

        public Int32 getGroupId()
        {
            return m_groupId;
        }

		public Int32 getTrackCount()
		{
			return m_trackList.size();
		}

        public Boolean isPaused()
        {
            return m_paused;
        }

		public JukeboxBGM(MediaManager mediaManager, Int32 groupId)
		{
			m_mediaManager = mediaManager;
			m_random = new JRandom();
			m_groupId = groupId;
			m_trackList = new Vector();

			// -1 means no track is loaded; m_suspendTrackId uses -1 the same way.
			m_currentTrackIndex = -1;
			m_currentTrackObj = null;
			m_nextTrackIndex = 0;
			m_paused = true;
			m_mode = MODE_SEQUENTIAL;
			m_suspendTrackId = -1;
			m_suspendTrackTimeMicros = 0;

			// -1 means no end time is scheduled yet; update fills it in after a track starts.
			m_changeTrackTimeMillis = -1;
			m_isFadingOut = false;
		}

        private void Dispose()
        {
            
        }

        public void addTrack(Int32 resID)
		{
			JukeboxTrack newItem = new JukeboxTrack(m_mediaManager, m_groupId, resID);
			m_trackList.addElement(newItem);
		}



		private void shuffleTrack()
		{
			m_paused = false;

			if (getTrackCount() == 0)
			{
				return;
			}

			changeTrack(m_random.nextInt(getTrackCount()));
		}

		private void nextTrack()
		{

			if (getTrackCount() == 0)
			{
				return;
			}

			if (m_suspendTrackId != -1)
			{
				changeTrack(m_suspendTrackId);
				return; //resume suspended track
			}

			if (m_mode == MODE_SEQUENTIAL)
			{
				// With no current track, sequential mode starts from a random one.
				if (m_currentTrackIndex < 0)
				{
					shuffleTrack();
				}
				else
				{
					// Wraps around, e.g. index 2 of 3 tracks gives (2+1) % 3 = 0.
					changeTrack((m_currentTrackIndex + 1) % getTrackCount());
				}
			}
			else if (m_mode == MODE_RANDOM)
			{

				shuffleTrack();
			}
		}

		private void changeTrack(Int32 next)
		{
			if (getTrackCount() == 0)
			{
				return;
			}

			m_nextTrackIndex = next;
			startNextTrack();
		}

		public void update()
		{
			if (m_paused)
			{
				return;
			}
			// On the first update after a start, schedules the switch for the remaining time, e.g.
			// a 180,000,000 µs track resumed at 60,000,000 µs ends 120,000 ms from now.
			if (m_changeTrackTimeMillis == -1 && m_currentTrackObj != null)
			{
				Int32 trackDuration = m_currentTrackObj.getTrackDurationMicros();
				if (trackDuration != JukeboxTrack.TRACK_DURATION_UNDETERMINED)
				{
					//Microseconds to milliseconds.
					Int32 remainDuration = (trackDuration - m_suspendTrackTimeMicros) / 1000;
					m_changeTrackTimeMillis = midp.System.currentTimeMillis() + remainDuration;
				}
			}
			else if (m_changeTrackTimeMillis >= 0 && midp.System.currentTimeMillis() >= m_changeTrackTimeMillis)
			{
                // The switch waits until MediaPlayer has left the Playing state, so later calls
                // keep checking.
                if (MediaPlayer.State != MediaState.Playing)
                {
                    nextTrack();
                }
			}
		}

		public override void soundFadedTo(MediaManager manager, int groupID, int eventID, int volume)
		{
			if (volume == 0)
			{
				m_isFadingOut = false;
				if (m_currentTrackObj != null && eventID == m_currentTrackObj.getEventId())
				{
					m_currentTrackObj.stopTrack();
					m_currentTrackIndex = -1 ;
					m_currentTrackObj = null ;
					m_changeTrackTimeMillis = -1 ;

					// Restarts at m_nextTrackIndex, which still holds the index this track was
					// chosen with.
					if (!m_paused)
					{
						startNextTrack();
					}

				}
			}
		}

		private void startNextTrack() 
		{

			if (m_trackList.size() == 0)
			{
				return;
			}

			m_currentTrackIndex = m_nextTrackIndex;
			m_currentTrackObj = (JukeboxTrack)m_trackList.elementAt(m_currentTrackIndex);

			
			// The saved position is kept only when resuming the same track; it feeds update's
			// remaining-time calculation, while playback itself restarts at 0.
			if (m_suspendTrackId != m_currentTrackIndex)
			{
				m_suspendTrackTimeMicros = 0;
			}
			m_suspendTrackId = -1;


			m_currentTrackObj.startTrack(0);


			m_changeTrackTimeMillis = -1;
		}

		public Int32 getCurrentTrack()
		{
			return m_currentTrackIndex;
		}

		public void suspend()
		{
			m_paused = true;

			if (m_currentTrackIndex < 0)
			{
				return;
			}


			Int32 trackEventId = m_currentTrackObj.getEventId();
			m_suspendTrackId = m_currentTrackIndex;
			m_suspendTrackTimeMicros = m_mediaManager.getMediaTime(m_groupId, trackEventId);
			if (m_isFadingOut)
			{
				// Moves the saved position back 1,500,000 µs when a fade-out was in progress.
				m_suspendTrackTimeMicros -= 1500000;
			}
			m_currentTrackObj.stopTrack();
			m_currentTrackObj = null;

			m_isFadingOut = false;


			m_changeTrackTimeMillis = -1;
			m_currentTrackIndex = -1;



		}

		public void resume()
		{
			if (m_paused)
			{
				m_paused = false;
                Int32 resumeDelayMillis = 500;
				m_changeTrackTimeMillis = midp.System.currentTimeMillis() + resumeDelayMillis;
			}
		}
	}
}
