/*
 * Reads the battery level of one Bluetooth LE device, identified by its device id, and reports the
 * outcome only through events. ReadBatteryLevel connects, lists the GATT services without using
 * the cache, finds the Battery service and asks for access to it. It then reads the Battery Level
 * characteristic and raises BatteryUpdateEvent with the first byte. Each failure along the way
 * goes through BatteryUpdateFailed to BatteryUpdateFailedEvent. From construction until
 * finalization, each instance also forwards the process's unhandled exceptions to
 * UnhandledExceptionEvent.
 */
using System;
using System.Linq;

using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Security.Cryptography;

namespace BluetoothWinRT
{
	// Handles managing battery information from an individual Bluetooth LE in range device
	public class DeviceBatteryHandler
	{
		// delegate methods for handling log messages and a battery update
		public delegate void LogMessageHandler(string message);

		// Signature for updating battery level
		public delegate void BatteryUpdateHandler(string id, int batteryLevel);

		// events that the subclient registers with for message logging and reporting a battery update
		public event LogMessageHandler UnhandledExceptionEvent;
		/// <summary>
		/// Each failure path in ReadBatteryLevel sends a single message here, carrying the device
		/// id, a status result or the exception text.
		/// </summary>
		public event LogMessageHandler BatteryUpdateFailedEvent;
		public event BatteryUpdateHandler BatteryUpdateEvent;

		public DeviceBatteryHandler()
		{
			// The AppDomain event fires for any unhandled exception in the process, not only ones
			// from this class.
			AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;
		}

		~DeviceBatteryHandler()
		{
			AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionEventHandler;
		}

		/// <summary>
		/// Declared async void, so callers cannot await it; results come only through the events,
		/// and exceptions from the awaited calls are caught and turned into failure messages.
		/// </summary>
		async public void ReadBatteryLevel(string id)
		{
			BluetoothLEDevice bluetoothLepairedDevice = null;
			try
			{
				bluetoothLepairedDevice = await BluetoothLEDevice.FromIdAsync(id);
				// A null result or an exception both leave the variable null, so the GATT block
				// below is skipped.
				if (bluetoothLepairedDevice == null)
				{
					BatteryUpdateFailed(string.Format("ERROR: Failed to connect to Bluetooth LE device: {0}", id));
				}
			}
			catch (Exception ex)
			{
				BatteryUpdateFailed(string.Format("Exception while connecting to Bluetooth LE device: {0}", ex));
			}

			if(bluetoothLepairedDevice != null)
			{
				try
				{
					// need to go through all the service and find Battery one with GetCharacteristicsAsync
					GattDeviceServicesResult deviceServices = await bluetoothLepairedDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);
					if (deviceServices.Status != GattCommunicationStatus.Success)
					{
						BatteryUpdateFailed(string.Format("ERROR: Failed to connect to Bluetooth LE device: {0}, result: {1}", id, deviceServices));
						bluetoothLepairedDevice.Dispose();
					}
					else
					{
						foreach (GattDeviceService service in deviceServices.Services)
						{
							// Only the first Battery service is used, because every path inside
							// this block ends in a break.
							if (service != null && service.Uuid.Equals(GattServiceUuids.Battery))
							{
								var serviceAccessStatus = await service.RequestAccessAsync();
								if (serviceAccessStatus != Windows.Devices.Enumeration.DeviceAccessStatus.Allowed)
								{
									BatteryUpdateFailed(string.Format("ERROR: Failed to access the device: {0}", serviceAccessStatus));
									// This break leaves the service loop, but the Any check below
									// still finds the Battery service, so this stays the only
									// failure message.
									break;
								}

								// get battery level
								GattCharacteristicsResult batteryChrs = await service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
								if (batteryChrs.Status != GattCommunicationStatus.Success)
								{
									BatteryUpdateFailed(string.Format("ERROR: Failed to get device characteristics: {0}", batteryChrs));
									break;
								}
								foreach (GattCharacteristic characteristic in batteryChrs.Characteristics)
								{
									if (characteristic != null && characteristic.Uuid.Equals(GattCharacteristicUuids.BatteryLevel))
									{
										GattReadResult readResult = await characteristic.ReadValueAsync();
										if (readResult.Status != GattCommunicationStatus.Success)
										{
											BatteryUpdateFailed(string.Format("ERROR: Failed to read battery level: {0}", readResult));
											break;
										}

										// report battery level by raising the battery update event
										CryptographicBuffer.CopyToByteArray(readResult.Value, out byte[] data);
										// The Battery Level characteristic is a single-byte
										// percentage, so only data[0] is read; a value buffer of
										// {75} raises BatteryUpdateEvent(id, 75).
										BatteryUpdateEvent?.Invoke(id, data[0]);
										break; // found characteristic, done
									}
								}
								// This reports only a missing characteristic: one that was found
								// but failed to read has already reported its own error above.
								if (!batteryChrs.Characteristics.Any(c => c != null && c.Uuid.Equals(GattCharacteristicUuids.BatteryLevel)))
								{
									BatteryUpdateFailed(string.Format("ERROR: No battery level characteristic on Bluetooth LE device: {0}", id));
								}
								break; // found service, done
							}
						}
						if (!deviceServices.Services.Any(s => s != null && s.Uuid.Equals(GattServiceUuids.Battery)))
						{
							BatteryUpdateFailed(string.Format("ERROR: No Battery service on Bluetooth LE device: {0}", id));
						}
					}
				}
				catch (Exception ex)
				{
					BatteryUpdateFailed(string.Format("Exception while reading battery level from Bluetooth LE device: {0}", ex));
				}
				finally
				{
					bluetoothLepairedDevice?.Dispose();
				}
			}
		}

		// unhandled exception event handler
		void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
		{
			UnhandledExceptionEvent?.Invoke(string.Format("About to crash. Caught unhandled DeviceBatteryHandler exception: {0}", args.ExceptionObject));
		}

		////////// Events /////////////
		private void BatteryUpdateFailed(string message)
		{
			BatteryUpdateFailedEvent?.Invoke(message);
		}
	}
}
