/*
 * Wraps a discovery implementation, made once in the constructor through an overridable factory,
 * and forwards start, stop and device update calls to it. Start checks its arguments, then allows
 * one run at a time through a lock-guarded flag. The flag is cleared in a finally block once the
 * run ends or throws. Stop and both update methods do not check that flag.
 */
using Norvirex.AppDevKit.Common;
using System;
using System.Threading.Tasks;

namespace Norvirex.AppDevKit.Discovery
{
	public class Discovery
	{
		private bool _discoveryProcessing = false;
		private DiscoveryImplementation _discovery;
		private object _lockObj = new object();

		public Discovery()
		{
			_discovery = CreateDiscoveryImplementation();
		}

		/// <summary>
		/// The constructor calls this, so an override runs before any subclass constructor body has
		/// set its own fields.
		/// </summary>
		virtual internal DiscoveryImplementation CreateDiscoveryImplementation()
		{
			return new DiscoveryImplementation();
		}

		virtual public async Task Start(DiscoverCondition condition, DeviceDiscoverCallback callback, bool lightMode = false)
		{
			if (callback == null || condition == null)
			{
				throw new ArgumentNullException("You must set correct DiscoverCondition and DeviceDiscoverCallback.");
			}
			if (condition.ConnectionTypes == null || condition.ConnectionTypes.Count < 1)
			{
				throw new ArgumentException("ConnectionTypes in DiscoverCondition must be specified.");
			}
			// A second Start made while one is still awaiting throws here and leaves the running
			// flag as it is.
			if (!MarkTask(true))
			{
				throw new InvalidOperationException("This api could not be called again during previous call processing.");
			}
			try
			{
				await _discovery.Start(condition, callback,lightMode).ConfigureAwait(false);
			}
			finally
			{
				// The flag is cleared even when the run throws, so later Start calls are not
				// blocked.
				MarkTask(false);
			}

		}

		virtual public void Stop()
		{
			_discovery.Stop();
		}

		virtual public async Task<bool> UpdateDeviceInfo(DeviceInfo target)
		{

			return await _discovery.UpdateDeviceInfo(target).ConfigureAwait(false);
		}

		/// <summary>
		/// Set flag during processing.
		/// </summary>
		/// <returns>True only when the flag was set by this call because no other task was processing.</returns>
		private bool MarkTask(bool taskStart)
		{
			lock(_lockObj)
			{
				if (taskStart)
				{
					if (!_discoveryProcessing)
					{
						_discoveryProcessing = true;
						return true;

					}
				}
				else
				{
					_discoveryProcessing = false;
				}

			}

			return false;
		}

        public async Task<DeviceInfo> UpdateDeviceCapabilityAsync(DeviceInfo devInfo)
        {
            return await _discovery.UpdateDeviceCapabilityAsync(devInfo);
        }

    }
}
