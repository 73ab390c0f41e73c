/*
 * Two immutable holders: one pairs an integer ID and an enable flag with a value object, and the
 * value object keeps an integer next to a byte array; every property is set once in its
 * constructor.
 */
using Norvirex.Common.DeviceControl;
using MIBCommunication.Lib;

namespace EasySetup.Core.MIB
{
    public class BrInfoMaintenanceBlockData
    {
        public int ID { get; }
        public bool IsEnable { get; }
        public BrInfoMaintenanceBlockDataValue Value { get; }

        public BrInfoMaintenanceBlockData(int id, bool isEnable, BrInfoMaintenanceBlockDataValue value)
        {
            this.ID = id;
            this.IsEnable = isEnable;
            this.Value = value;
        }
    }

    public class BrInfoMaintenanceBlockDataValue
    {
        public int Value { get; }
        /// <summary>
        /// The constructor stores the caller's array reference without copying, so later changes to
        /// that array show through RawData.
        /// </summary>
        public byte[] RawData { get; }

        public BrInfoMaintenanceBlockDataValue(int value, byte[] rawData)
        {
            this.Value = value;
            this.RawData = rawData;
        }
    }
}
