using System.Collections.Generic;
using System.IO;
using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Print
{
	public class PrintDocument
	{
		/// <summary>
		/// Print ticket setting for document. Setting this prior to overall print job ticket setting takes precedence.
		/// </summary>
		public PrintTicket Ticket { get; set; }
		/// <summary>
		/// List of files to print.
		/// </summary>
		public List<FileInfo> Document { get; set; }

		#region INSTANCE_MEMBERS
		public PrintDocument()
		{
			// Null leaves the job's DefaultTicket in effect for this document.
			Ticket = null;
			// Starts empty, so files are added to it rather than assigned.
			Document = new List<FileInfo>();
		}
		#endregion
	}
}
