/*
 * Holds a function id, a location id and a value, and formats them as a text error code. The code
 * is "BS", then the two ids as hex bytes, a dash, and the value as eight big-endian hex digits.
 */
using System;
using System.Linq;

namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// エラーコード
    /// </summary>
    public class ErrorCode
    {
    	public byte LocationId;

    	public byte FunctionId;

    	public int Value;

    	public ErrorCode(byte functionId, byte locationId, int value)
    	{
    		this.FunctionId = functionId;
    		this.LocationId = locationId;
    		this.Value = value;
    	}

        /// <summary>
        /// エラーコードを文字列に変換 
        /// </summary>
        /// <returns></returns>
    	public string ConvertToString()
    	{
            // エラーのヘッダ部
            var header = ConvertBytesToHexString(new byte[] { this.FunctionId, this.LocationId });

            // エラーの値部
            var valueStr = ConvertBytesToHexString(ConvertIntToBytes(this.Value));

    	    // For function 1, location 2 and value 260 this gives "BS0102-00000104"; a value of -1
    	    // gives "BS0102-FFFFFFFF".
    	    return "BS" + header + "-" + valueStr;
        }

        /// <summary>
        /// 内部のエラーコードをバイト配列にする
        /// </summary>
        /// <returns></returns>
        private static byte[] ConvertIntToBytes(int v)
        {
            var valueBytes = BitConverter.GetBytes(v);
            if (!BitConverter.IsLittleEndian)
            {
                return valueBytes;
            }

            // On a little-endian machine GetBytes puts the lowest byte first, so reversing it
            // yields most-significant-first order on every platform.
            return valueBytes.Reverse().ToArray();
        }


        /// <summary>
        /// 文字列にバイト配列を変換するもの
        /// </summary>
        /// <returns></returns>
        private static string ConvertBytesToHexString(byte[] b)
        {
            // ToString gives uppercase pairs such as "01-02"; dropping the dashes leaves "0102".
            return BitConverter.ToString(b).Replace("-", String.Empty);
        }
    }
}
