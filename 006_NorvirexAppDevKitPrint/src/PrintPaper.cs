using Norvirex.AppDevKit.Common;
using System;

namespace Norvirex.AppDevKit.Print
{
	public class PrintPaper
	{
		/// <summary>
		/// Specifies size of the print. If custom size is selected, set the size in CustomSize.
		/// </summary>
		public MediaSize SizeType { get; set; }
		/// <summary>
		/// If SizeType is Custom, this parameter specifies the paper size, otherwise this parameter is ignored.
		/// </summary>
		public RectSize CustomSize { get; set; }
		/// <summary>
		/// Set to true to trim the print margin.
		/// </summary>
		public Boolean Borderless { get; set; }
		#region INSTANCE_MEMBERS
		public PrintPaper()
		{
			SizeType = MediaSize.A4;
			// Null because CustomSize is read only when SizeType is Custom; otherwise it is
			// ignored.
			CustomSize = null;
			Borderless = false;
		}
		#endregion
	}
}
