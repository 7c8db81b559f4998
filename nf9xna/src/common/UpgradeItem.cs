/*
 * One level of a tuner-shop upgrade group: its price, the performance multiplier it gives
 * (16.16 fixed point, 65536 = no change) and the mesh it fits (-1 for none).
 */
namespace common
{
	public class UpgradeItem
	{
		public int price;
		public int adjustmentF;
		public int meshId;
	}
}
