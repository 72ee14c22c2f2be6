/*
 * Plain data holder with public, unvalidated fields for one map: name, color, magic-wall timer,
 * five diamond requirements, five timers, diamond values and the map string.
 */
namespace DashMapLib
{
	public class MapData
	{
		public string Name;

		public int Color;

		public int MagicwallTimer;

		public int ReqDiamonds1;

		public int ReqDiamonds2;

		public int ReqDiamonds3;

		public int ReqDiamonds4;

		public int ReqDiamonds5;

		public int DiamondValue;

		public int BonusDiamondValue;

		public int Timer1;

		public int Timer2;

		public int Timer3;

		public int Timer4;

		public int Timer5;

		public string Map;
	}
}
