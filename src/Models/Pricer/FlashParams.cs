/*
 * Holds four settable flash settings: duration, real-time flag, color and type.
 */
namespace LanvaTix.Models.Pricer
{
    public class FlashParams
    {
		public int Duration { get; set; }
		public bool RealTime { get; set; }
		public string Color { get; set; }
		public int FlashType { get; set; }

	}
}
