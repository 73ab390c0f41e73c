/*
 * Turns bytes into hex pairs with no separators, so {0x0A, 0xFF} becomes "0AFF", and null gives an
 * empty string.
 */
using System;

namespace EasySetup.Core.MIB.Phoenix
{
    public class PhoenixCommandUtils
    {
        public static string ConvertByteToString(byte[] data)
        {
            if (data != null)
            {
                return BitConverter.ToString(data).Replace("-", "");
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
