/*
 * One cutscene step: two animation ids, a text id and a played flag.
 */
namespace common
{
	public class CutsceneStep
	{
		public int animId1;
		public int animId2;
		public int stringId;
		public bool alreadyPlayed;
		public CutsceneStep()
		{
			this.animId1 = -1;
			this.animId2 = -1;
			this.stringId = 176;
			this.alreadyPlayed = false;
		}
	}
}
