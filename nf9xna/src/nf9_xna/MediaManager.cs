/*
 * Keeps one player slot per sound event in each numbered group. Slots are filled with players
 * created from resource file names, and play, pause, stop, free, loop, pitch and 3D position act
 * on one slot or, with event ID -1, on a whole group. Each player's output volume is the product
 * of its stored 0 to 100 event volume, its group volume, the global volume, and either the music
 * or the effects volume depending on whether its group is the music group. MediaFadeThread steps
 * one of these volumes toward a target on its own thread by calling back into the manager's
 * getters and setters, then notifies an optional listener.
 */
using System;
using nf9_xna;
using midp;

/**
 * MediaManager implements media-hardware functionality for an audio subsystem.
 */
namespace nf9_xna
{
	public class MediaManager
	{
		public const int MEDIATYPE_AAC = 0;
		public const int MEDIATYPE_MP3 = 1;
		public const int MEDIATYPE_QCP = 2;
		public const int MEDIATYPE_MIDI = 3;
		public const int MEDIATYPE_WAV = 4;
		public const int MEDIATYPE_IMA4 = 5;
		public const int MEDIATYPE_PMD_MIDI = 6;
		public const int MEDIATYPE_PMD_QCP = 7;

		// Playing groups: the music group (AppEngine.SOUND_GROUP_BGM) and the interface sounds.
		public const int GROUP_GAME = 0;
		public const int GROUP_MENU = 1;
		
		private float m_globalVolume;
		private float m_musicVolume;
		/// <summary>
		/// -1 means no group uses the music volume, so every group is scaled by m_soundVolume until
		/// setMusicGroup is called.
		/// </summary>
		private int m_musicGroup;
		private float m_soundVolume;
		private float[] m_groupVolumes;
		/// <summary>
		/// Last requested volume per event, 0 to 100, before group, global and category scaling;
		/// setVolume and setGroupVolume reapply it to loaded players.
		/// </summary>
		private int[][] m_mediaVolumes; // [groupID][eventID]
		private Vector m_groups;
		/// <summary>
		/// Only playMedia checks this flag; a disabled group still pauses, stops and frees
		/// normally.
		/// </summary>
		private bool[] m_groupEnabled;

		private string m_volumeString;
		private string m_positionString;
		private string m_pitchString;
				
		private ThreadMutex m_mutex;
		
		/// <summary>
		/// Builds groupCount groups, each a Vector holding one null slot per entry in
		/// ResourceManager.MEDIA_DATA_SETS, so every group can be indexed by any event ID. Group
		/// volumes start at 1 and every group starts enabled, while the global volume starts at 0,
		/// so players stay silent until setVolume is given a nonzero value.
		/// </summary>
		public MediaManager(int groupCount)
		{
			m_mutex = Thread.createMutex();
			
			m_globalVolume = 0.0f;
			m_musicVolume = 1.0f;
			m_musicGroup = -1;
			m_soundVolume = 1.0f;
			m_groupVolumes = new float[groupCount];
			m_mediaVolumes = new int[groupCount][];
			m_groups = new Vector();
			m_groupEnabled = new bool[groupCount];

			m_volumeString = null;
			m_positionString = null;
			m_pitchString = null;
			
			m_volumeString = "VolumeControl";
			m_positionString = "PositionControl";
			m_pitchString = "PitchControl";

			int eventCount = ResourceManager.MEDIA_DATA_SETS.Length;
			for (int i = 0; i < groupCount; i++) {
				Vector events = new Vector(eventCount);
				for (int j = 0; j < eventCount; j++) {
					events.addElement(null);
				}
				m_groups.addElement(events);
				m_mediaVolumes[i] = new int[eventCount];
				m_groupVolumes[i] = 1.0f;
				m_groupEnabled[i] = true;
			}
		}
	
		public void Dispose()
		{
			// Closes every loaded player before the string and mutex references are dropped.
			freeAllMedia();
			m_volumeString = null;
			m_positionString = null;
			m_pitchString = null;
			m_mutex = null;
		}
	
		private Vector getPlayerGroup(int groupID)
		{
			Vector group = (Vector) m_groups.elementAt(groupID);
			return group;
		}
	
		private Player getPlayer(int groupID, int eventID)
		{
			Vector group = getPlayerGroup(groupID);
			Player player = (Player) group.elementAt(eventID);
			return player;
		}
	
		private void @lock()
		{
		}
	
		private void unlock()
		{
		}
	
		private void setGroupEnabled(int groupID, bool enable)
		{
			m_groupEnabled[groupID] = enable;
		}
	
		private bool isGroupEnabled(int groupID)
		{
			return m_groupEnabled[groupID];
		}
	
		//
		// Load the media.
		//
		public bool loadMedia(int groupID, int eventID, int priority)
		{
			// The event ID is mapped through MEDIA_DATA_SETS to a media ID and then to a file
			// name. On success the slot's old player is freed and the new one occupies that
			// event's slot; a false result leaves the slot unchanged.
			Vector group = getPlayerGroup(groupID);
			int mediaID = ResourceManager.MEDIA_DATA_SETS[eventID];
			string filename = ResourceManager.ID_TO_FILENAME(mediaID);
	
			Player player = Manager.createPlayer(filename);
			if (player != null) {
				freeMedia(groupID, eventID);
				group.setElementAt(player, eventID);
				return true;
			}
			return false;
		}
		
		//
		// Free the medias in the specified playing group and event. If
		     // the event ID is specified as -1, all medias in the specified
		     // group are released.
		//
		public void freeMedia(int groupID, int eventID)
		{
			Vector group = getPlayerGroup(groupID);
			// Event ID -1 widens the range to every slot in the group, and any other value selects
			// just that slot; the other per-slot methods below use the same convention.
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
			
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				// The slot is cleared before the player is closed, so later lookups see no player.
				group.setElementAt(null, i);
				if (player != null) {
					if (player.isPlaying()) {
						// stop the media prior to setting zero volume,
							// since NUI9.NET has a bug which causes
						// javax.microedition.media.MediaException
						// on setting zero volume to non-started medias.
						setMediaVolume(groupID, i, 0);
						player.stop();
					}
					player.close();
				}
			}
		}
	
		//
		// Play the specified media of the specified playing group and
		// event at the desired volume.
		//
		public void playMedia(int groupID, int eventID, int volume)
		{
			Player player = getPlayer(groupID, eventID);
			
			// Does nothing if the slot is empty, already playing or in a disabled group, so a
			// sound that is playing is not restarted.
			if (player == null
			|| player.isPlaying()
			|| !m_groupEnabled[groupID]) {
				return;
			}
	
			// The volume is applied before start so the sound begins at the scaled level.
			setMediaVolume(groupID, eventID, volume);
			player.start();
		}
		
		private void pauseMedia(int groupID, int eventID)
		{
			Vector group = getPlayerGroup(groupID);
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
	
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null) {
					if (player.isPlaying()) {
						player.stop();
					}
					// Unlike stopMedia, every loaded player gets zero volume here, including ones
					// that were not playing; a later playMedia sets the volume again.
					setMediaVolume(groupID, i, 0);
				}
			}
		}
	
		//
		// Stop playing the specified media of the specified playing group
		     // and event. If the event ID is specified as -1, all medias in
		     // the specified group are stopped.
		//
		public void stopMedia(int groupID, int eventID)
		{
			Vector group = getPlayerGroup(groupID);
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
	
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				// Only playing players are stopped and zeroed, and because setMediaVolume records
				// the value, the stored event volume also becomes 0.
				if (player != null && player.isPlaying()) {
					player.stop();
					setMediaVolume(groupID, i, 0);
				}
			}
		}
	
		//
		// Free the medias in all playing groups and events.
		//
		public void freeAllMedia()
		{
			// Frees every slot of every group; Dispose relies on this to close all players.
			for (int i = 0; i < m_groups.size(); i++) {
				freeMedia(i, -1);
			}
		}
		
		private void pauseAllMedia()
		{
			for (int i = 0; i < m_groups.size(); i++) {
				pauseMedia(i, -1);
			}
		}
	
		public void stopAllMedia()
		{
			for (int i = 0; i < m_groups.size(); i++) {
				stopMedia(i, -1);
			}
		}
	
		public void suspend()
		{
		}
	
		public void resume()
		{
		}
	
		public bool isMediaPlaying(int groupID, int eventID)
		{
			Player player = getPlayer(groupID, eventID);
			if (player == null) {
				return false;
			}
			return player.isPlaying();
		}
	
		public bool isMediaQueued(int groupID, int eventID)
		{
			Player player = getPlayer(groupID, eventID);
			// A slot counts as queued whenever a player is loaded in it, whether or not that
			// player is playing.
			return (player != null);
		}
	
		public bool isMediaPlayingOrQueued(int groupID, int eventID)
		{
			Player player = getPlayer(groupID, eventID);
			// Same test as isMediaQueued: true whenever a player is loaded.
			return (player != null);
		}
		
		public void setVolume(float volume)
		{
			@lock();
			int groupCount = m_groupVolumes.Length;
			int eventCount = ResourceManager.MEDIA_DATA_SETS.Length;
			// Clamped to 0..1. Each loaded player is then rescaled from its stored event volume:
			// for example, event volume 80, group 0.5, global 0.5 and category 1 give a player
			// volume of 20.
			float newGlobalVolume = midp.Math.max(0f, midp.Math.min(1f, volume));
			m_globalVolume = newGlobalVolume;
			for (int i = 0; i < groupCount; i++) {
				Vector group = getPlayerGroup(i);
				int[] volumes = m_mediaVolumes[i];
				float volumeScale = m_groupVolumes[i] * newGlobalVolume * getCategoryVolume(i);
				for (int j = 0; j < eventCount; j++) {
					Player player = (Player) group.elementAt(j);
					if (player != null) {
						player.Volume = volumes[j] * volumeScale;
					}
				}
			}
			unlock();
		}
		
		public float getVolume()
		{
			return m_globalVolume;
		}
				
		public void setGroupVolume(int groupID, float volume)
		{
			@lock();
			Vector group = getPlayerGroup(groupID);
			int[] volumes = m_mediaVolumes[groupID];
			float newGroupVolume = midp.Math.max(0f, midp.Math.min(1f, volume));
			m_groupVolumes[groupID] = newGroupVolume;
			// Only this group's players are rescaled, using the current global and category
			// volumes.
			float volumeScale = newGroupVolume * m_globalVolume * getCategoryVolume(groupID);
			for (int i = 0; i < group.size(); i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null) {
					player.Volume = volumes[i] * volumeScale;
				}
			}
	
			unlock();
		}
		
		public void releaseBGM() 
		{
			// Group 0 is emptied whichever group is set as the music group. Every loaded player is
			// stopped and closed and every slot is set to null, so loadMedia is needed before
			// replaying.
			Vector group = getPlayerGroup(0);
			
			for (int i = 0; i < group.size(); ++i) 
			{
				Player player = (Player) group.elementAt(i);
				if (player != null) 
				{
					player.stop();
						
					player.close();
				}
				group.setElementAt(null, i);
			}
		}
		
		public float getGroupVolume(int groupID)
		{
			return m_groupVolumes[groupID];
		}
	
		public void setMediaVolume(int groupID, int eventID, int volume)
		{
			@lock();
			Vector group = getPlayerGroup(groupID);
			int[] volumes = m_mediaVolumes[groupID];
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
			// The requested volume is clamped to 0..100, scaled once, then truncated to int: 70
			// with group 0.5, global 1 and category 1 gives 35. With event ID -1 every loaded slot
			// gets the same value, and empty slots keep their old stored volume.
			int newVolume = midp.Math.max(0, midp.Math.min(100, volume));
			int playerVolume = (int)(newVolume * m_groupVolumes[groupID] * m_globalVolume * getCategoryVolume(groupID));
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null) {
					volumes[i] = newVolume;
					player.Volume = playerVolume;
				}
			}
			unlock();
		}
	
		public int getMediaVolume(int groupID, int eventID)
		{
			return m_mediaVolumes[groupID][eventID];
		}
	
		private float getCategoryVolume(int groupID)
		{
			// Only the one group chosen by setMusicGroup follows the music volume; all others
			// follow the effects volume.
			if (groupID == m_musicGroup) {
				return m_musicVolume;
			}
			return m_soundVolume;
		}
		
		public void setMusicGroup(int groupID)
		{
			// Only records the group; loaded players keep their current volume until the next
			// setVolume, setGroupVolume or setMediaVolume call recomputes it.
			m_musicGroup = groupID;
		}
	
		public void setMusicVolume(float volume)
		{
			m_musicVolume = midp.Math.max(0f, midp.Math.min(1f, volume));
			// Reapplies the unchanged global volume so every loaded player picks up the new music
			// volume.
			setVolume(m_globalVolume);
		}
		
		public void setSFXVolume(float volume)
		{
			m_soundVolume = midp.Math.max(0f, midp.Math.min(1f, volume));
			// Same reapplication as setMusicVolume, so effects groups pick up the new value at
			// once.
			setVolume(m_globalVolume);
		}
	
		public void setLoopCount(int groupID, int eventID, int count)
		{
			Vector group = getPlayerGroup(groupID);
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null)
					player.setLoopCount(count);
			}
		}
	
		public long getDuration(int groupID, int eventID)
		{
			Player player = getPlayer(groupID, eventID);
			// An empty slot reports a duration of 0.
			if (player == null)
				return 0;
			return player.getDuration();
		}
	
		public int getMediaTime(int groupID, int eventID)
		{
			return 0;
		}
	
		public void setMediaTime(int groupID, int eventID, long time)
		{
		}
	
		private void setMediaPosition(int groupID, int eventID, float posX, float posY, float posZ)
		{
			Vector group = getPlayerGroup(groupID);
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null)
					player.setPosition(posX, posY, posZ);
			}
		}
	
		private void setMediaVelocity(int groupID, int eventID, float velX, float velY, float velZ)
		{
			Vector group = getPlayerGroup(groupID);
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null)
					player.setVelocity(velX, velY, velZ);
			}
		}
	
		public void setMediaPositionAndVelocity(int groupID,
						    int eventID,
						    float posX,
						    float posY,
						    float posZ,
						    float velX,
						    float velY,
						    float velZ)
		{
			Vector group = getPlayerGroup(groupID);
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null) {
					player.setPosition(posX, posY, posZ);
					// Position and velocity are set together on each loaded player in the range,
					// and empty slots are skipped.
					player.setVelocity(velX, velY, velZ);
				}
			}
		}
	
		public void setMediaPitchFactor(int groupID, int eventID, float pitchFactor)
		{
			Vector group = getPlayerGroup(groupID);
			int start = (eventID == -1) ? 0 : eventID;
			int end = (eventID == -1) ? group.size() : eventID + 1;
			for (int i = start; i < end; i++) {
				Player player = (Player) group.elementAt(i);
				if (player != null)
					player.Pitch = pitchFactor;
			}
		}
	
		public void fadeVolumeTo(float targetVolume, int duration, MediaManagerFadeListener listener)
		{
		}
		
		public void fadeGroupVolumeTo(int groupID, float targetVolume, int duration, MediaManagerFadeListener listener)
		{
		}
	
		public void fadeMediaVolumeTo(int groupID, int eventID, float targetVolume, int duration, MediaManagerFadeListener listener)
		{
		}
	
	}
	
	/// <summary>
	/// Fades one volume of a MediaManager from its current value to a target over a duration in
	/// milliseconds. The fade policy chooses which volume: the global volume, one group, or one
	/// event slot.
	/// </summary>
	public class MediaFadeThread : Thread
	{
		
		/// <summary>
		/// Milliseconds slept between volume updates during a fade.
		/// </summary>
		public const int STEP_TIME = 50;
		public const int FADE_GLOBAL = 0;
		public const int FADE_GROUP = 2;
		public const int FADE_MEDIA = 3;

		private MediaManager m_manager;
		private int m_fadePolicy;
		private int m_groupID;
		private int m_eventID;
		private float m_targetVolume;
		private int m_duration;
		private MediaManagerFadeListener m_listener;
		
		public MediaFadeThread(MediaManager manager,
				int fadePolicy,
				int groupID,
				int eventID,
				float targetVolume,
				int duration,
				MediaManagerFadeListener listener)
		{
			m_manager = manager;
			m_fadePolicy = fadePolicy;
			m_groupID = groupID;
			m_eventID = eventID;
			m_targetVolume = targetVolume;
			m_duration = duration;
			m_listener = listener;
		}
	
		private void Dispose()
		{
		}
	
		public override void run()
		{
			MediaManager manager = m_manager;
			float startVolume = 0;
			bool allowFadeInVolumeZero = true;
			switch (m_fadePolicy)
			{
				case FADE_GLOBAL:
					// Global and group start values lie in 0..1, while a media fade starts from
					// the stored event volume in 0..100, so targetVolume must use the same scale
					// as the chosen policy.
					startVolume = manager.getVolume();
					break;
				case FADE_GROUP:
					startVolume = manager.getGroupVolume(m_groupID);
					break;
				case FADE_MEDIA:
					startVolume = manager.getMediaVolume(m_groupID, m_eventID);
					// A media fade is skipped when the player is not playing and the target is 0;
					// the listener is still called.
					allowFadeInVolumeZero = manager.isMediaPlaying(m_groupID, m_eventID) || (m_targetVolume != 0.0f);
					break;
			}
			// If the start already equals the target, no volume is set and the listener is
			// notified at once.
			bool changedVolume = (startVolume != m_targetVolume);
	        
			if (changedVolume) {
				if (allowFadeInVolumeZero) {
					long startTimeFade = midp.System.currentTimeMillis();
					for (;;) {
						long timeInFade = midp.System.currentTimeMillis() - startTimeFade;
						// The elapsed share is computed in whole thousandths by long division
						// before scaling: 120 ms of a 500 ms fade gives 1000*120/500 = 240, so
						// 0.24. The duration must be positive because it is the divisor.
						float proportion = midp.Math.max(0f, 0.001f * (1000 * timeInFade / m_duration));
						float volume;
						// Once the share reaches 1 the target is used exactly, which makes the
						// equality test below end the loop.
						if (proportion < 1) {
							volume = startVolume * (1.0f - proportion) + m_targetVolume * proportion;
						}
						else {
							volume = m_targetVolume;
						}
						switch (m_fadePolicy)
						{
							case FADE_GLOBAL:
								manager.setVolume(volume);
								break;
							case FADE_GROUP:
								manager.setGroupVolume(m_groupID, volume);
								break;
							case FADE_MEDIA:
								// Media volumes are truncated to int, so a 0..100 fade moves in
								// whole steps.
								manager.setMediaVolume(m_groupID, m_eventID, (int)volume);
								break;
						}
						if (volume == m_targetVolume) {
							break;
						}
						Thread.sleep(STEP_TIME);
					}
				}
			}
			if (m_listener != null) {
				// The listener receives the target truncated to int, including for global and
				// group fades where it lies in 0..1.
				m_listener.soundFadedTo(manager, m_groupID, m_eventID, (int)m_targetVolume);
			}
		}
	}
}
