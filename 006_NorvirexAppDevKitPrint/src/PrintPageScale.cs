using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Print
{
	public class PrintPageScale
	{
		/// <summary>
		/// Scaling type of the image printed to a physical paper. No scaling by default.
		/// </summary>
		public PrintScalingType ScalingType { get; set; }
		/// <summary>
		/// If custom scaling is specified, set some settings for the scaling.
		/// </summary>
		public PrintCustomScaling CustomScaling { get; set; }

		#region INSTANCE_MEMBERS
		public PrintPageScale()
		{
			// No scaling at the origin. CustomScaling stays null because it applies only to custom
			// scaling.
			ScalingType = PrintScalingType.NoScalingAtOrigin;
			CustomScaling = null;
		}
		#endregion
	}
}
