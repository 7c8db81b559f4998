/*
 * A cutscene is an array of steps, left null until steps are assigned.
 */
namespace common
{
	public class Cutscene
	{
		public CutsceneStep[] stepArray;
		public Cutscene()
		{
			this.stepArray = null;
		}
	}
}
