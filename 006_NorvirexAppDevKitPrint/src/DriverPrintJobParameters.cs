using Norvirex.AppDevKit.Common;
namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// Print job parameters that are passed to the print driver.
    /// </summary>
    internal class DriverPrintJobParameters
    {
        #region Properties
        /// <summary>
        ///  How the driver should perform duplexing.
        /// </summary>
        public Duplex PrintDuplex { get; private set; }

        /// <summary>
        /// How many copies of the print job should be completely printed.
        /// </summary>
        public int CopyCount { get; set; }

        /// <summary>
        /// Collate determines if multiple copies of a print output should be intertwined.
        /// ie 3 copies of a 4 page document in uncollated order should be 1,1,1,2,2,2,3,3,3,4,4,4.
        /// In the collated order the pages would be ordered 1,2,3,4,1,2,3,4,1,2,3,4.
        /// </summary>
        public bool Collate { get; set; }

        /// <summary>
        /// Which outputBin the driver should set the machine to place printed items in.
        /// </summary>
        public PrintOutputBin OutputBin { get; set; }

        /// <summary>
        /// Password for the secure print job, if set
        /// </summary>
        public string SecurePrintPassword { get; set; }

        /// <summary>
        /// Toggle the eco setting
        /// </summary>
        public bool EconoMode { get; set; }

        #endregion 

        #region Constructors
        /// <summary>
        /// Constructor found to clean cluttering in the print method.
        /// </summary>
        /// <param name="job">
        /// Print job to take the parameters from.
        /// </param>
        internal DriverPrintJobParameters(PrintJob job)
        {
            // Duplex has a private setter, so it is fixed once taken from the job; the other
            // values can still change afterwards.
            PrintDuplex = job.PrintDuplex;
            CopyCount = job.Copy;
            Collate = job.Collate;
            OutputBin = job.OutputBin;
            // Whatever the job holds, including null, is copied here, and this class does not
            // check it.
            SecurePrintPassword = job.SecurePrint;
            EconoMode = job.EconoMode;
        }
    #endregion
    }
}
