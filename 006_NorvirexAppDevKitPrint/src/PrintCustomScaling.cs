/*
 * Holds per-axis scale factors and the alignment of the scaled image; defaults are 1.0 on both
 * axes, aligned top-left.
 */
using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Print
{
	public class PrintCustomScaling
	{
		public double XScaling { get; set; }
		public double YScaling { get; set; }
		public HorizontalAlignment HAlign { get; set; }
		public VerticalAlignment VAlign { get; set; }

		#region INSTANCE_MEMBERS
		public PrintCustomScaling()
		{
			XScaling = 1.0;
			YScaling = 1.0;
			HAlign = HorizontalAlignment.Left;
			VAlign = VerticalAlignment.Top;
		}
		#endregion
	}
}
