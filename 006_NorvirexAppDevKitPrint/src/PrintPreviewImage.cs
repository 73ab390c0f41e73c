/*
 * Holds the data for one preview page: pixel size, file type, the preview file, its source images,
 * page index and top-side rotation.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Documents;

using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Print
{
	public class PrintPreviewImage
	{
		public int WidthPixel { get; set; }
		public int HeightPixel { get; set; }
		public FileType PreviewFileType { get; set; }
		public FileInfo PreviewImage { get; set; }
		public List<FileInfo> SourceImages { get; set; }
		public int PageIndex { get; set; }
		public RotateDegree TopSideAngle { get; set; }
	}
}
