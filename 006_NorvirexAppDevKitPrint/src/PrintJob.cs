using System.Collections.Generic;
using System.Text;
using System.IO;
using Norvirex.AppDevKit.Common;

namespace Norvirex.AppDevKit.Print
{
    public class PrintJob
    {
        /// <summary>
        /// Temporary directory for printing
        /// </summary>
        internal DirectoryInfo CacheDir{get; private set;}

        /// <summary>
        /// Default print ticket setting for the job.
        /// </summary>
        public PrintTicket DefaultTicket { get; set; }
        /// <summary>
        /// Name of the user submitting the print job.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Job name name assigned to the print job.
        /// </summary>
        public string JobName { get; set; }
        /// <summary>
        /// Documents included in the print job.
        /// </summary>
        public List<PrintDocument> Documents { get; set; }
        /// <summary>
        /// Set which side of paper should be printed.
        /// </summary>
        public Duplex PrintDuplex { get; set; }
        /// <summary>
        /// Destination Output bin for the printed papers.
        /// </summary>
        public PrintOutputBin OutputBin { get; set; }
        /// <summary>
        /// If set, the printed papers are going to be ejected to the standard output bin when delivery capacity is over.
        /// If not set, the job is going to be terminated when the output exceeds delivery capacity.
        /// </summary>
        public bool UseStandardOutputBinWhenFull { get; set; }
        /// <summary>
        /// Number of copy of the outputted documents.
        /// </summary>
        public int Copy { get; set; }
        /// <summary>
        /// Collation mode for collated output.
        /// </summary>
        public bool Collate { get; set; }
        /// <summary>
        /// Set true to use Econo mode.
        /// </summary>
        public bool EconoMode { get; set; }
        /// <summary>
        /// Password string of secure print.
        /// </summary>
        public string SecurePrint { get; set; }
        /// <summary>
        /// Data encoding method for print block device.
        /// </summary>
        public PrintEncoding Encoding { get; set; }

        #region INSTANCE_MEMBERS
        /// <summary>
        /// CacheDir can only be set here because its setter is private.
        /// </summary>
        public PrintJob(DirectoryInfo cache)
        {
            CacheDir = cache;
            // Each job gets its own ticket instance, so changes to it do not affect other jobs.
            DefaultTicket = new PrintTicket();

            JobName = "RENTANIX Print Job";
            Documents = new List<PrintDocument>();
            PrintDuplex = Duplex.Simplex;
            // Defaults: one collated copy, simplex, auto-selected bin. The job ends instead of
            // switching to the standard bin when the output bin is full.
            Copy = 1;
            Collate = true;
            EconoMode = false;
            // An empty string here, not null, when no secure print password is set.
            SecurePrint = "";
            Encoding = PrintEncoding.Auto;
            OutputBin = PrintOutputBin.AutoSelect;
            // UserName is not set and stays null unless the caller assigns it.
            UseStandardOutputBinWhenFull = false;
        }


        #endregion
    }
}
