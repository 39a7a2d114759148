/*
 * Keeps a lock-guarded list of nearby Bluetooth association endpoints that can pair or are already
 * paired, filled by WinRT watcher callbacks and read by callers. StartWatcher stops any running
 * watcher, clears the list, builds a filtered watcher and attaches handlers before starting it.
 * Added appends an entry and then asynchronously attaches a base64 copy of the device glyph,
 * Updated refreshes the stored DeviceInformation, and Removed drops the entry. GetDeviceList, Pair
 * and Unpair read the list under the reader lock, and pairing itself is handed to
 * m_deviceCustomPair. Most failures, lock timeouts included, are reported through LogMessageEvent
 * instead of being thrown.
 */
namespace BluetoothWinRT
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices.WindowsRuntime;
	using System.Threading;
	using System.Threading.Tasks;
	using Windows.Devices.Enumeration;

	public class DeviceWatcherHelper
	{
		public DeviceWatcherHelper()
		{
			// The subscription is to the process-wide AppDomain event, so each instance raises
			// UnhandledExceptionEvent for any unhandled exception in the AppDomain, not only for
			// ones thrown by this class.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.UnhandledExceptionEventHandler);
		}

		~DeviceWatcherHelper()
		{
			// A new delegate built over the same target and method compares equal to the one added
			// in the constructor, so this removes that subscription.
			AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(this.UnhandledExceptionEventHandler);
		}

		public delegate void LogMessageHandler(string message);

		public event LogMessageHandler LogMessageEvent;

		public event LogMessageHandler UnhandledExceptionEvent;

		public bool UpdateStatus = true;

		/// <summary>
		/// Gets the Bluetooth device watcher
		/// </summary>
		public DeviceWatcher DeviceWatcher
		{
			get;
			private set;
		}

		/// <summary>
		/// Starts device watcher
		/// </summary>
		public void StartWatcher()
		{
			// A watcher still running from an earlier call is stopped before it is replaced.
			this.StopWatcher();

			try
			{
				// The timed AcquireWriterLock throws ApplicationException when the wait runs out,
				// which is what the outer catch handles; the list is then left uncleared.
				m_readerWriterLock.AcquireWriterLock(MaxWriterLockWaitMs);
				try
				{
					// Entries from a previous watcher are dropped, so the list only holds devices
					// reported by the watcher created below.
					m_bluetoothInfo.Clear();
				}
				catch (Exception exc)
				{
					this.PrintLog(String.Format("Exception while clearing the Bluetooth info list: {0}", exc));
				}
				finally
				{
					m_readerWriterLock.ReleaseWriterLock();
				}
			}
			catch (System.ApplicationException acquireWriterLockException)
			{
				// Integer division turns the 1000 ms timeout into 1, so the message reads "after 1
				// seconds".
				this.PrintLog(String.Format("Exception: Failed to acquire the writer lock after {0} ", MaxWriterLockWaitMs / 1000) +
					"seconds to clear the Bluetooth info list");
			}

			// The AQS filter keeps endpoints whose protocol id equals the given GUID and that
			// either can pair or are already paired.
			string protocolSelector = "(System.Devices.Aep.ProtocolId:=\"{e0cbf06c-cd8b-4647-bb8a-263b43f0f974}\") AND " +
				"(System.Devices.Aep.CanPair:=System.StructuredQueryType.Boolean#True" + " OR " +
					  "System.Devices.Aep.IsPaired:=System.StructuredQueryType.Boolean#True)";
			bool watcherCreationSucceeded = false;
			try
			{
				// Passing null for the extra properties requests only the default property set for
				// association endpoints.
				this.DeviceWatcher = DeviceInformation.CreateWatcher(protocolSelector, null, DeviceInformationKind.AssociationEndpoint);
				watcherCreationSucceeded = true;
			}
			catch (Exception createException)
			{
				this.PrintLog(String.Format("Exception while calling DeviceInformation.CreateWatcher: {0}", createException));
			}

			// If creation failed, DeviceWatcher keeps its previous value and nothing is subscribed
			// or started.
			if (watcherCreationSucceeded)
			{
				// Handlers are attached before Start so no Added event raised during the initial
				// enumeration is missed.
				this.DeviceWatcher.Added += new Windows.Foundation.TypedEventHandler<DeviceWatcher, DeviceInformation>(this.Watcher_DeviceAdded);
				this.DeviceWatcher.Updated += new Windows.Foundation.TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(this.Watcher_DeviceUpdated);
				this.DeviceWatcher.Removed += new Windows.Foundation.TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>(this.Watcher_DeviceRemoved);
				this.DeviceWatcher.EnumerationCompleted += new Windows.Foundation.TypedEventHandler<DeviceWatcher, object>(this.Watcher_EnumerationCompleted);
				this.DeviceWatcher.Stopped += new Windows.Foundation.TypedEventHandler<DeviceWatcher, object>(this.Watcher_Stopped);

				try
				{
					this.DeviceWatcher.Start();
					this.PrintLog("Device watcher started");
				}
				catch (Exception startException)
				{
					this.PrintLog(String.Format("Exception while starting device watcher: {0}", startException));
				}
			}
		}

		/// <summary>
		/// Stops watching for all nearby Bluetooth devices.
		/// </summary>
		public void StopWatcher()
		{
			// Stop is only called in the Started or EnumerationCompleted states; a null, created,
			// stopping, stopped or aborted watcher is left alone.
			if (IsWatcherStarted(this.DeviceWatcher))
			{
				try
				{
					DeviceWatcher.Stop();
					this.PrintLog("Device watcher stopped");
				}
				catch (Exception stopException)
				{
					this.PrintLog(String.Format("Exception while stopping device watcher: {0}", stopException));
				}
			}
		}

		/// <summary>
		/// Gets the list of the Bluetooth devices found so far.
		/// </summary>
		public List<BluetoothInfo> GetDeviceList()
		{
			// Callers get a new list of copied values, never the internal entries, and it is empty
			// if the reader lock times out.
			List<BluetoothInfo> retVal = new List<BluetoothInfo>();

			try
			{
				m_readerWriterLock.AcquireReaderLock(MaxReaderLockWaitMs);
				try
				{
					foreach (var device in this.m_bluetoothInfo)
					{
						// base64String is still empty for a device whose glyph conversion has not
						// finished or has failed.
						BluetoothInfo bluetoothInfo = new BluetoothInfo
						{
							id = device.deviceInfo.Id,
							name = device.deviceInfo.Name,
							isPaired = device.deviceInfo.Pairing.IsPaired,
							base64String = device.base64String
						};

						retVal.Add(bluetoothInfo);
					}
				}
				catch (Exception exc)
				{
					this.PrintLog(String.Format("Exception while getting the device list: {0}", exc));
				}
				finally
				{
					m_readerWriterLock.ReleaseReaderLock();
				}
			}
			catch (System.ApplicationException acquireReaderLockException)
			{
				this.PrintLog(String.Format("Exception: Failed to acquire the reader lock after {0} ", MaxReaderLockWaitMs / 1000) +
					"seconds to get the device list");
			}

			return retVal;
		}

		/// <summary>
		/// Pairs the Wireless Stethoscope with the specified id.
		/// </summary>
		public void Pair(string id)
		{
			// The outer catch covers exceptions thrown by m_deviceCustomPair.Pair; lookup failures
			// are logged inside and leave deviceInformation null.
			try
			{
				// If we don't find the device that matches the id, pass null into Pair().
				DeviceInformation deviceInformation = null;

				try
				{
					m_readerWriterLock.AcquireReaderLock(MaxReaderLockWaitMs);
					try
					{
						// Only the first entry whose Id matches is used.
						foreach (BluetoothDeviceInfo device in m_bluetoothInfo)
						{
							if (device.deviceInfo.Id == id)
							{
								deviceInformation = device.deviceInfo;
								break;
							}
						}
					}
					catch (Exception exc)
					{
						this.PrintLog(String.Format("Exception while finding the stethoscope to pair: {0}", exc));
					}
					finally
					{
						m_readerWriterLock.ReleaseReaderLock();
					}
				}
				catch (System.ApplicationException acquireReaderLockException)
				{
					this.PrintLog(String.Format("Exception: Failed to acquire the reader lock after {0} ", MaxReaderLockWaitMs / 1000) +
						"seconds to find the stethoscope to pair");
				}

				// If can't find a device in the list that matches the id, pass true as the second argument
				m_deviceCustomPair.Pair(deviceInformation, deviceInformation == null);
			}
			catch (Exception exc)
			{
				this.PrintLog(String.Format("Exception while pairing the stethoscope: {0}", exc));
			}
		}

		/// <summary>
		/// Unpairs the Wireless Stethoscope with the specified id.
		/// </summary>
		public void Unpair(string id)
		{
			// The outer catch covers exceptions thrown by m_deviceCustomPair.Unpair.
			try
			{
				// If we don't find the device that matches the id, nothing is unpaired.
				DeviceInformation deviceInformation = null;

				try
				{
					m_readerWriterLock.AcquireReaderLock(MaxReaderLockWaitMs);
					try
					{
						foreach (BluetoothDeviceInfo device in m_bluetoothInfo)
						{
							if (device.deviceInfo.Id == id)
							{
								deviceInformation = device.deviceInfo;
								break;
							}
						}
					}
					catch (Exception exc)
					{
						this.PrintLog(String.Format("Exception while finding the stethoscope to unpair: {0}", exc));
					}
					finally
					{
						m_readerWriterLock.ReleaseReaderLock();
					}
				}
				catch (System.ApplicationException acquireReaderLockException)
				{
					this.PrintLog(String.Format("Exception: Failed to acquire the reader lock after {0} ", MaxReaderLockWaitMs / 1000) +
						"seconds to find the stethoscope to unpair");
				}

				if (deviceInformation != null)
				{
					m_deviceCustomPair.Unpair(deviceInformation);
				}
			}
			catch (Exception exc)
			{
				this.PrintLog(String.Format("Exception while unpairing the stethoscope: {0}", exc));
			}
		}

		/// <summary>
		/// Internal, mutable list entry: deviceInfo is refreshed in place by Updated events, and
		/// base64String starts empty until the glyph conversion fills it.
		/// </summary>
		class BluetoothDeviceInfo
		{
			public DeviceInformation deviceInfo;
			public string base64String;

			public BluetoothDeviceInfo()
			{ }
		}

		private static bool IsWatcherStarted(DeviceWatcher watcher)
		{
			// EnumerationCompleted counts as running because the watcher keeps reporting changes
			// after the initial enumeration.
			return watcher != null && (DeviceWatcherStatus.Started == watcher.Status || DeviceWatcherStatus.EnumerationCompleted == watcher.Status);
		}

		/// <summary>
		/// Handles the DeviceWatcher.Added event.
		/// </summary>
		private async void Watcher_DeviceAdded(DeviceWatcher sender, DeviceInformation deviceInfo)
		{
			this.PrintLog("Watcher_DeviceAdded Id = " + deviceInfo.Id + ", name = " + deviceInfo.Name);

			// The entry is added before the glyph is fetched, so the device appears in
			// GetDeviceList at once with an empty base64String.
			this.AddBluetoothDeviceInfo(deviceInfo);

			// If the device is removed while this await is pending, the later update finds no
			// matching Id and changes nothing; on a conversion failure the empty string is stored,
			// leaving the entry as it was.
			string base64 = await this.ConvertThumbnailToBase64(deviceInfo);

			// Update the list with the associated base64 string.
			this.UpdateBluetoothDeviceInfoWithThumbnail(deviceInfo.Id, base64);
		}

		/// <summary>
		/// Converts a thumbnail associated with deviceInfo from WinRT format to base64 .NET format.
		/// </summary>
		private async Task<string> ConvertThumbnailToBase64(DeviceInformation deviceInfo)
		{
			// Any failure in fetching, decoding or re-encoding leaves this empty string as the
			// result.
			string base64String = "";
			try
			{
				// Convert the thumbnail to a .NET image; the thumbnail and its stream are disposed
				// with it.
				using (DeviceThumbnail deviceThumbnail = await deviceInfo.GetGlyphThumbnailAsync())
				using (Stream thumbnailStream = deviceThumbnail.GetInputStreamAt(0).AsStreamForRead())
				using (Image image = Image.FromStream(thumbnailStream))
				{
					using (MemoryStream memoryStream = new MemoryStream())
					{
						// Saving with the image's RawFormat re-encodes it in the format it was
						// decoded from, and ToArray copies the encoded bytes out.
						image.Save(memoryStream, image.RawFormat);
						byte[] imageBytes = memoryStream.ToArray();

						base64String = Convert.ToBase64String(imageBytes);
					}
				}
			}
			catch (Exception exc)
			{
				this.PrintLog(String.Format("Exception while converting glyph thumbnail from WinRT object to .NET framework image: {0}", exc));
			}
			return base64String;
		}

		/// <summary>
		/// Adds the deviceInfoParam to the Bluetooth info list.
		/// </summary>
		private void AddBluetoothDeviceInfo(DeviceInformation deviceInfoParam)
		{
			BluetoothDeviceInfo btInfo = new BluetoothDeviceInfo
			{
				base64String = "",
				deviceInfo = deviceInfoParam
			};

			try
			{
				this.m_readerWriterLock.AcquireWriterLock(MaxWriterLockWaitMs);
				try
				{
					// No check for an existing Id is made, so a repeated Added event for one
					// device would give two entries, and every lookup by Id stops at the first.
					this.m_bluetoothInfo.Add(btInfo);
				}
				catch (Exception exc)
				{
					this.PrintLog(String.Format("Exception while adding a Bluetooth device to the list: {0}", exc));
				}
				finally
				{
					this.m_readerWriterLock.ReleaseWriterLock();
				}
			}
			catch (System.ApplicationException acquireWriterLockException)
			{
				this.PrintLog(String.Format("Exception: Failed to acquire the writer lock after {0} ", MaxWriterLockWaitMs / 1000) +
					"seconds to add a Bluetooth device to the list");
			}
		}

		/// <summary>
		/// Updates the thumbnail of the associated Bluetooth device in the Bluetooth info list.
		/// </summary>
		private void UpdateBluetoothDeviceInfoWithThumbnail(string deviceId, string base64String)
		{
			try
			{
				// The writer lock is needed even though the list itself is not changed, because a
				// field of a shared entry is written while readers may be copying it.
				this.m_readerWriterLock.AcquireWriterLock(MaxWriterLockWaitMs);
				try
				{
					foreach (BluetoothDeviceInfo device in m_bluetoothInfo)
					{
						// Only the first entry with this Id gets the thumbnail.
						if (device.deviceInfo.Id == deviceId)
						{
							device.base64String = base64String;
							break;
						}
					}
				}
				catch (Exception exc)
				{
					this.PrintLog(String.Format("Exception while updating a Bluetooth device's thumbnail: {0}", exc));
				}
				finally
				{
					m_readerWriterLock.ReleaseWriterLock();
				}
			}
			catch (System.ApplicationException acquireWriterLockException)
			{
				this.PrintLog(String.Format("Exception: Failed to acquire the writer lock after {0} ", MaxWriterLockWaitMs / 1000) +
					"seconds to update a Bluetooth device's thumbnail");
			}
		}

		/// <summary>
		/// Handles the DeviceWatcher.Updated event.
		/// </summary>
		private void Watcher_DeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
		{
			this.PrintLog("In Watcher_DeviceUpdated, Id = " + deviceInfoUpdate.Id);

			try
			{
				m_readerWriterLock.AcquireWriterLock(MaxWriterLockWaitMs);
				try
				{
					foreach (var device in this.m_bluetoothInfo)
					{
						if (device.deviceInfo.Id == deviceInfoUpdate.Id)
						{
							// Update changes the stored DeviceInformation in place, so later reads
							// see the new values, such as a changed name or pairing state.
							device.deviceInfo.Update(deviceInfoUpdate);

							this.PrintLog("In Watcher_DeviceUpdated, Id = " + device.deviceInfo.Id + ", name = " + device.deviceInfo.Name);

							break;
						}
					}
				}
				catch (Exception exc)
				{
					this.PrintLog(String.Format("Exception while updating a Bluetooth device: {0}", exc));
				}
				finally
				{
					m_readerWriterLock.ReleaseWriterLock();
				}
			}
			catch (System.ApplicationException acquireWriterLockException)
			{
				this.PrintLog(String.Format("Exception: Failed to acquire the writer lock after {0} ", MaxWriterLockWaitMs / 1000) +
					"seconds to update Bluetooth device info");
			}
		}

		/// <summary>
		/// Handles the DeviceWatcher.Removed event.
		/// </summary>
		private void Watcher_DeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate deviceInfoUpdate)
		{
			this.PrintLog("In Watcher_DeviceRemoved, Id = " + deviceInfoUpdate.Id);

			try
			{
				this.m_readerWriterLock.AcquireWriterLock(MaxWriterLockWaitMs);
				try
				{
					foreach (var device in this.m_bluetoothInfo)
					{
						if (device.deviceInfo.Id == deviceInfoUpdate.Id)
						{
							// Removing while enumerating works only because the break follows at
							// once; going on with the foreach after Remove would throw
							// InvalidOperationException.
							m_bluetoothInfo.Remove(device);
							break;
						}
					}
				}
				catch (Exception exc)
				{
					this.PrintLog(String.Format("Exception while removing a Bluetooth device from the list: {0}", exc));
				}
				finally
				{
					m_readerWriterLock.ReleaseWriterLock();
				}
			}
			catch (System.ApplicationException acquireWriterLockException)
			{
				this.PrintLog(String.Format("Exception: Failed to acquire the writer lock after {0} ", MaxWriterLockWaitMs / 1000) +
					"seconds to remove a Bluetooth device from the list");
			}
		}

		/// <summary>
		/// Handles the DeviceWatcher.EnumerationCompleted event.
		/// </summary>
		private void Watcher_EnumerationCompleted(DeviceWatcher sender, object args)
		{
			this.PrintLog("In Watcher_EnumerationCompleted");
		}

		/// <summary>
		/// Handles the DeviceWatcher.Stopped event.
		/// </summary>
		private void Watcher_Stopped(DeviceWatcher sender, object args)
		{
		}

		private void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
		{
			if (this.UnhandledExceptionEvent != null)
			{
				// ExceptionObject is formatted with its ToString, so a listener gets the type,
				// message and stack trace of an Exception.
				this.UnhandledExceptionEvent(String.Format("About to crash. Caught unhandled DeviceWatcherHelper exception: {0}", args.ExceptionObject));
			}
		}

		private void PrintLog(string message)
		{
			// With no subscriber the message is dropped, so every failure logged through this
			// method goes unseen.
			if (this.LogMessageEvent != null)
			{
				this.LogMessageEvent(message);
			}
		}

		// Prevents one reader from acquiring the reader lock while a writer holds the writer lock
		private ReaderWriterLock m_readerWriterLock = new ReaderWriterLock();

		// List of all Bluetooth info
		private List<BluetoothDeviceInfo> m_bluetoothInfo = new List<BluetoothDeviceInfo>();

		// Used to pair our devices
		public DeviceCustomPair m_deviceCustomPair = new DeviceCustomPair();

		/// <summary>
		/// Both lock waits are one second; when one expires, the operation is skipped and logged.
		/// </summary>
		private const int MaxWriterLockWaitMs = 1000;
		private const int MaxReaderLockWaitMs = 1000;
	}

	/// <summary>
	/// Value copy of one device handed out by GetDeviceList; changing it does not affect the
	/// internal list.
	/// </summary>
	public struct BluetoothInfo
	{
		public string id;
		public string name;
		public bool isPaired;
		public string base64String;
	}
}
