/*
 * One tuner-shop upgrade group (engine, wheels, ...): its levels as items, the level each car has
 * reached (carLevelArray, indexed by car, level 0 is stock) and the sound played on purchase.
 */
namespace common
{
	public class UpgradeGroup
	{
		public short nameId;
		public int sfxPurchase;
		public UpgradeItem[] itemArray;
		public int[] carLevelArray;
	}
}
