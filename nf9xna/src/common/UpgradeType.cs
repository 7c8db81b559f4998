/*
 * One kind of tuner-shop upgrade (performance or visuals): the menu of its group names and the
 * groups themselves, in the same order.
 */
namespace common
{
	public class UpgradeType
	{
		public short[] menu;
		public UpgradeGroup[] groupArray;
	}
}
