/*
 * Builds a fixed-width status string from the results of the setup screens and passes it, with a
 * model string, to UserLog to be written. Callers use one shared instance: they set the three
 * result properties as screens finish, then call WriteSetupLog, which builds the string through
 * CreateSectionSetupLog. Each character position is given by a SectionSetupLogDataType value, so
 * the enum's order defines the layout.
 */
using System.Threading.Tasks;
using System.Text;
using System;

namespace EasySetup.Core.Log
{
    public class SectionSetupLogInformation
    {
        private static SectionSetupLogInformation instance;
        /// <summary>
        /// Created on first access, and every later access returns the same object, so results set
        /// anywhere are seen by WriteSetupLog.
        /// </summary>
        public static SectionSetupLogInformation Instance
        {
            get
            {
                return instance ?? (instance = new SectionSetupLogInformation());
            }
        }
        private const int SectionSetupLogVersion = 0x01;

        public ResultType PreparationViewResult { get; set; }
        /// <summary>
        /// Starts as Pass, while the other two results start as NoEvent, the enum default.
        /// </summary>
        public ResultType EulaViewResult { get; set; } = ResultType.Pass;
        public ResultType EndingViewResult { get; set; }

        private SectionSetupLogInformation() { }

        public async Task WriteSetupLog(string model)
        {
            await UserLog.WriteSectionSetupLog(CreateSectionSetupLog(), model);
        }

        private string CreateSectionSetupLog()
        {
            var stringBulder = new StringBuilder();
            // Appends one placeholder per enum value: seven values give a seven-character string,
            // so every index set below exists.
            foreach (SectionSetupLogDataType dataType in Enum.GetValues(typeof(SectionSetupLogDataType)))
            {
                stringBulder.Append("-");
            }
            // Position 0 holds the format version, and positions 1 to 3 are fixed as '0'.
            stringBulder[(int)SectionSetupLogDataType.ServiceLogVersion] = UserLog.ConvertIntToChar(SectionSetupLogVersion);
            stringBulder[(int)SectionSetupLogDataType.ReservedValue1] = '0';
            stringBulder[(int)SectionSetupLogDataType.ReservedValue2] = '0';
            stringBulder[(int)SectionSetupLogDataType.ReservedValue3] = '0';
            // The enum's numeric value is what gets converted, so NoEvent is converted from 0 and
            // Pass from 1.
            stringBulder[(int)SectionSetupLogDataType.Eula] = UserLog.ConvertIntToChar((int)this.EulaViewResult);
            stringBulder[(int)SectionSetupLogDataType.Preparation] = UserLog.ConvertIntToChar((int)this.PreparationViewResult);
            stringBulder[(int)SectionSetupLogDataType.Ending] = UserLog.ConvertIntToChar((int)this.EndingViewResult);

            return stringBulder.ToString();
        }

        public enum ResultType
        {
            /// <summary>
            /// NO_EVENT
            /// </summary>
            NoEvent = 0,
            /// <summary>
            /// PASS
            /// </summary>
            Pass = 1,
        }

        /// <summary>
        /// The values are character offsets into the log string, so reordering the members changes
        /// the layout and adding one lengthens the string.
        /// </summary>
        public enum SectionSetupLogDataType
        {
            ServiceLogVersion = 0,
            ReservedValue1,
            ReservedValue2,
            ReservedValue3,
            Eula,
            Preparation,
            Ending,
        }
    }
}
