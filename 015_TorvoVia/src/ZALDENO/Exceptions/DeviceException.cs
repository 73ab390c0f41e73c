/*
 * Exception base that keeps a function id, a location id and a value, and turns them into an
 * ErrorCode when asked.
 */
namespace TorvoVia.ZALDENO.Exceptions
{
    /// <summary>
    /// デバイス由来の例外
    /// </summary>
    public abstract class DeviceException : System.Exception
    {

    	public byte FunctionId;

    	public byte LocationId;

    	public int Value;

    	protected DeviceException(byte functionId, byte locationId, int value, string message) : base(message)
    	{
    		this.FunctionId = functionId;
    		this.LocationId = locationId;
    		this.Value = value;
    	}

    	public ErrorCode ErrorCode {
    		get
    		{
    			// A new ErrorCode is built on every read, so each caller gets its own object.
    			return new ErrorCode(this.FunctionId, this.LocationId, this.Value);
    		}
    	}
    }
}
