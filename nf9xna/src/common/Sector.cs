/*
 * Describes one career map sector: its name text id, map groups and animation ids, a touch
 * rectangle and its events. The constructor gives the name the same default text id as
 * CutsceneStep, sets every map group and animation id to -1, and zeroes the rectangle.
 */
namespace common
{
	public class Sector
	{
		public short nameId;
		public short mapMinimarkerGroup;
		public short mapGroup;
		public short mapTransFlashAnim;
		public short mapTransSectorOutAnim;
		public short mapTransEventInAnim;
		public short mapStartPointIncompleteGroup;
		public short mapStartPointClearedGroup;
		public short mapStartPointPulseAnim;
		public short mapStartPointRotateAnim;
		/// <summary>
		/// These four fields form a rectangle; with W and H at 0 by default it covers no area.
		/// </summary>
		public int mapTouchX;
		public int mapTouchY;
		public int mapTouchW;
		public int mapTouchH;
		/// <summary>
		/// Stays null until assigned, so an unset sector has no events to iterate.
		/// </summary>
		public Event[] eventArray;
		public Sector()
		{
			this.nameId = 176;
			this.mapMinimarkerGroup = -1;
			this.mapGroup = -1;
			this.mapTransFlashAnim = -1;
			this.mapTransSectorOutAnim = -1;
			this.mapTransEventInAnim = -1;
			this.mapStartPointIncompleteGroup = -1;
			this.mapStartPointClearedGroup = -1;
			this.mapStartPointPulseAnim = -1;
			this.mapStartPointRotateAnim = -1;
			this.mapTouchX = 0;
			this.mapTouchY = 0;
			this.mapTouchW = 0;
			this.mapTouchH = 0;
			this.eventArray = null;
		}
	}
}
