/*
 * Describes one race event: track, laps, purse, traffic and difficulty settings, opponent lists
 * and cutscenes. The constructor zeroes the settings, leaves the opponent arrays null and fills
 * every cutscene slot.
 */
namespace common
{
	public class Event
	{
		/// <summary>
		/// Fixes cutsceneArray at eight slots, indexed 0 to 7 by cutscene type.
		/// </summary>
		public const int CUTSCENE_TYPE_COUNT = 8;
		public short titleId;
		public byte type;
		public byte trackId;
		public byte laps;
		public int purse;
		public int hotCarDamageLimit;
		public int hotCarPlayerCar;
		public int hotCarPlayerCarColor;
		public int costTarget;
		public short timerInterval;
		public int attackerDiffF;
		public short requiredTakedowns;
		public short mapMiniMarker;
		public short mapTrackMesh;
		public short mapTrackStart;
		public short mapTrackEnd;
		public int diffMinF;
		public int diffMaxF;
		public int trafficScaleF;
		public byte trafficMax;
		public byte trafficFlags;
		public int[] opponentArray;
		public int[] opponentColorArray;
		public int[] opponentSpoilerIndexArray;
		public Cutscene[] cutsceneArray;
		public Event()
		{
			this.titleId = 0;
			this.type = 0;
			this.trackId = 0;
			this.laps = 0;
			this.purse = 0;
			this.hotCarDamageLimit = 0;
			// Starts at -1 rather than the 0 used by the other settings.
			this.hotCarPlayerCar = -1;
			this.hotCarPlayerCarColor = 0;
			this.costTarget = 0;
			this.timerInterval = 0;
			this.attackerDiffF = 0;
			this.requiredTakedowns = 0;
			this.mapMiniMarker = 0;
			this.mapTrackMesh = 0;
			this.mapTrackStart = 0;
			this.mapTrackEnd = 0;
			this.diffMinF = 0;
			this.diffMaxF = 0;
			this.trafficScaleF = 0;
			this.trafficMax = 0;
			this.trafficFlags = 0;
			// These three arrays stay null, so check them before indexing; nothing here ties their
			// lengths together.
			this.opponentArray = null;
			this.opponentColorArray = null;
			this.opponentSpoilerIndexArray = null;
			this.cutsceneArray = new Cutscene[Event.CUTSCENE_TYPE_COUNT];
			// Because every slot gets a Cutscene, a lookup by type never returns null, though that
			// cutscene's stepArray may still be null.
			for (int i = 0; i < this.cutsceneArray.Length; i++)
			{
				this.cutsceneArray[i] = new Cutscene();
			}
		}
	}
}
