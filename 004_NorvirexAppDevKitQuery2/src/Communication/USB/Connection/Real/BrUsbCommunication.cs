/*
 * Wraps one brml04Wrapper.UsbCommunication object, created by either constructor, and forwards
 * open, close, PJL send and receive calls to it. Each wrapper result is converted with the
 * extension methods in BrUsbCommunicationResultExtensions. IsOpened is set only when Open reports
 * NoError and is cleared by Close. Dispose and the finalizer both go through Dispose(bool), which
 * closes the connection once.
 */
using Norvirex.AppDevKit.Query2.Communication.Command.PJLCommand.Common;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.IF;
using Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real;
using System;

namespace Norvirex.AppDevKit.Query2.Communication.USB.Connection.Real
{
	public class BrUsbCommunication : IF.IBrUsbCommunication, IDisposable
	{
		private brml04Wrapper.UsbCommunication _UsbCommunication { get; }

		public BrUsbCommunication(string printerName, bool isLowPriolity = true)
		{
			_UsbCommunication = new brml04Wrapper.UsbCommunication(printerName, isLowPriolity);
		}

		/// <summary>
		/// 通信デーモン v2 専用（レガシーの場合は動作しない）
		/// </summary>
		public BrUsbCommunication(string venderName, string productName, Guid guid, bool isLowPriority = true)
		{
			// Passes the vendor name, product name and GUID straight to the wrapper; the
			// low-priority flag defaults to true, as in the printer-name constructor.
			_UsbCommunication = new brml04Wrapper.UsbCommunication(venderName, productName, guid, isLowPriority);
		}

		public void Close()
		{
            _UsbCommunication?.Close();

			// IsOpened is cleared even when the connection was never opened.
			IsOpened = false;
		}
		public BrCommunicationResult Open()
		{
			var result = _UsbCommunication.Open().ToBrUsbCommunicationResult();
			// A failed Open leaves IsOpened as it was, so it stays false on a fresh object.
			if (result == BrCommunicationResult.NoError)
			{
				IsOpened = true;
			}
			return result;
		}
		public BrCommunicationReceiveResult ReceiveData()
		{
			return _UsbCommunication.ReceiveData(10000).ToBrUsbCommunicationReceiveResult();
		}

		public BrCommunicationResult SendPjl(string pjl)
        {
            return _UsbCommunication.SendPJL(pjl).ToBrUsbCommunicationResult();
		}

		public bool IsOpened { get; private set; }

		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			// The flag makes Close run at most once, whether it is reached through Dispose or
			// through the finalizer.
			if (!disposedValue)
			{
				Close();
				disposedValue = true;
			}
		}

		~BrUsbCommunication()
		{
			Dispose(false);
		}

		// このコードは、破棄可能なパターンを正しく実装できるように追加されました。
		public void Dispose()
		{
			// このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
			Dispose(true);
			// After an explicit Dispose the finalizer is skipped, so Dispose(false) does not run a
			// second time.
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
