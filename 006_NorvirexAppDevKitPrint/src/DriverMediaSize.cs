using System.Windows;

namespace Norvirex.AppDevKit.Print
{
    /// <summary>
    /// Wrapper for XPS unit dimensions. Stores dimensions in XPS units and presents them in inches.
    /// This class was designed to make it easier to deduce the mediaSizes on a driver in a printable area.
    /// </summary>
    internal class DriverMediaSize
    {
        /// <summary>
        /// XPS Units are 96ths of an inch. 
        /// </summary>
        const double XPSCoordinateUnit = 96;

        #region Properties
        public double XPSUnitWidth;
        public double XPSUnitHeight;
        public double XPSUnitOffsetX;
        public double XPSUnitOffsetY;

        /// <summary>
        /// Converts the mediaSize (given in xpsUnits) to inches and then presents it as such.
        /// </summary>
        public Size PaperSize
        {
            get
            {
                // XPS units are 1/96 inch: 816 / 96 = 8.5 inches.
                double paperWidthInch = this.XPSUnitWidth / XPSCoordinateUnit;
                double paperHeightInch = this.XPSUnitHeight / XPSCoordinateUnit;
                return new Size(paperWidthInch, paperHeightInch);
            }
        }

        /// <summary>
        /// Converts the offset of the mediaSize (given in xpsUnits) to inches and then presents it as such.
        /// </summary>
        public Point Offset
        {
            get
            {
                // An offset of 14.4 units is 14.4 / 96 = 0.15 inch.
                double centerXInch = this.XPSUnitOffsetX / XPSCoordinateUnit;
                double centerYInch = this.XPSUnitOffsetY / XPSCoordinateUnit;
                return new Point (centerXInch, centerYInch);
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor takes media dimensions and offset in XPS units.
        /// </summary>
        /// <param name="w">
        /// Default media width value in XPS units.
        /// </param>
        /// <param name="h">
        /// Default media height value in XPS units.
        /// </param>
        /// <param name="offsetX">
        /// X-coordinate of the media offset in XPS units.
        /// </param>
        /// <param name="offsetY">
        /// Y-coordinate of the media offset in XPS units.
        /// </param>
        internal DriverMediaSize(double w, double h, double offsetX, double offsetY)
        {
            XPSUnitWidth = w;
            XPSUnitHeight = h;
            XPSUnitOffsetX = offsetX;
            XPSUnitOffsetY = offsetY;
        }
        /// <summary>
        /// Creates a default media size. Generated values are Letter media with a 0.15 inch offset.
        /// </summary>
        internal DriverMediaSize()
        {
            // 816 by 1056 units is 8.5 by 11 inches, US Letter.
            XPSUnitWidth = 816;
            XPSUnitHeight = 1056;
            // 14.4 is 0.15 inch times 96 units per inch.
            XPSUnitOffsetX = 14.4;
            XPSUnitOffsetY = 14.4;
        }
        #endregion

    }
}
