	/*
	 * Specializes the base device for a model that needs pairing, adding a noise-cancelling
	 * characteristic, the standard battery characteristic and a firmware string from the device
	 * information service. When services are processed, the noise-cancelling characteristic is
	 * looked up on the given service, then the battery characteristic, then the firmware is read,
	 * with that read retried once if it throws. Each incoming data packet is parsed by
	 * CreateIxsavioPacket, which also reads the battery at most once every two minutes, blocking
	 * until the read completes. Both disconnecting and disposing release the two characteristics
	 * before handing off to the base class.
	 */
	using System;
	using System.Diagnostics;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using Ixsavio.Sdk.Ble.Core;
	using Ixsavio.Sdk.Core;
	using Ixsavio.Sdk.Core.Protocol;
	using Ixsavio.Sdk.Features;
	using Nito.AsyncEx;
	using Serilog;

namespace Ixsavio.Sdk
{
	public class IxsavioCore2 : IxsavioCore, IActiveNoiseCanceling
	{
		/// <summary>
		/// Keeps the low four bits of the header byte as the packet count; for example 0x8B &amp;
		/// 0x0F gives 11.
		/// </summary>
		internal const byte SequenceNumberMask = 0x0f;
		internal Stopwatch Sw;
		internal IGattCharacteristic BatteryCharacteristic;
		internal IGattCharacteristic AncCharacteristic;
		/// <summary>
		/// Starts at DateTime.MinValue, so the first packet parsed while a battery characteristic
		/// exists triggers a read.
		/// </summary>
		private DateTime lastBatteryReadTime;
		private async Task PairingInitialization()
		{
			var service = await BleDevice.GetGattServiceAsync(BluetoothGattServiceUuids.DeviceInformationServiceUuid);

			if (service != null)
			{
				var characteristic = await service.GetGattCharacteristicAsync(BluetoothGattCharacteristicUuids.SoftwareRevisionCharacteristicUuid);
				if (characteristic != null)
				{
					var value = await characteristic.ReadValueAsync();

					if (value == null)
					{
						Log.Warning("No value returned from Device Software Characteristics");
					}
					else
					{
						// Strips spaces and NUL padding from both ends before the text is parsed
						// into firmware info.
						var deviceFirmware = Encoding.UTF8.GetString(value).Trim(new char[] { ' ', '\0' });
						FirmwareVersion = new Core2FirmwareInfo(deviceFirmware);
					}
				}
				else
				{
					Log.Warning("Firmware revision GATT Characteristic not found");
				}
			}
			else
			{
				Log.Warning(
					$"Couldn't obtain device information service with guid {BluetoothGattServiceUuids.DeviceInformationServiceUuid}");
			}
		}

		public override IxsavioDeviceType DeviceType => IxsavioDeviceType.Core2;
		public override bool IsPairingRequired => true;

		internal IxsavioCore2(IBleAdapter adapter, IPacketDispatcher packetDispatcher, IIxsavioDeviceContainer container,
			BleDeviceAdvertisement deviceAdvertisement, bool isAutoUpdateSupported) 
			: base(adapter, packetDispatcher, container, deviceAdvertisement, isAutoUpdateSupported)
		{
			DataServiceCharacteristicId = IxsavioGattCharacteristicUuids.Core2DataCharacteristicUuid;
			DataServiceId = IxsavioGattServicesUuids.Core2DataServiceUuid;
			MaxPacketLength = 10;

			Sw = new Stopwatch();
		}

		private async Task CreateBatteryCharacteristicAsync()
		{
			var service = await BleDevice.GetGattServiceAsync(BluetoothGattServiceUuids.BatteryServiceUuid);

			if (service != null)
			{
				BatteryCharacteristic = await service.GetGattCharacteristicAsync(BluetoothGattCharacteristicUuids.BatteryCharacteristicUuid);

				if (BatteryCharacteristic == null)
				{
					Log.Warning("Battery GATT Characteristics not found");
				}
			}
			else
			{
				Log.Warning($"Couldn't obtain device information service with guid {BluetoothGattServiceUuids.DeviceInformationServiceUuid}");
			}
		}

		public override async Task DisconnectAsync()
		{
			await OperationExceptionHandler.ExecuteOperationAsync(nameof(IxsavioCore2), () => DisconnectCoreAsync());
		}

		private async Task DisconnectCoreAsync()
		{
			// Clearing the fields makes later noise-cancelling reads return false, turns writes
			// into no-ops and stops battery polling.
			DisposeCharacteristic(ref BatteryCharacteristic);
			DisposeCharacteristic(ref AncCharacteristic);

			await base.DisconnectAsync();
		}

		public async Task<bool> GetNoiseCancellingAsync()
		{
			// True only when the first byte read is 1; false whenever the characteristic was not
			// found or has been released.
			return AncCharacteristic != null ?
				(await AncCharacteristic.ReadValueAsync())[0] == 1 : false;
		}

		public async Task SetNoiseCancellationAsync(bool value)
		{
			if (AncCharacteristic != null)
				await AncCharacteristic.WriteValueAsync(new byte[] { Convert.ToByte(value) }, false);
		}

		public override async Task PairAsync()
		{
			await OperationExceptionHandler.ExecuteOperationAsync(nameof(IxsavioCore2), () => PairInternalAsync());
		}

		protected override void Dispose(bool disposing)
		{
			DisposeCharacteristic(ref BatteryCharacteristic);
			DisposeCharacteristic(ref AncCharacteristic);

			base.Dispose(disposing);
		}

		/// <summary>
		/// Taken by ref so the caller's field is set to null, which makes a second call, such as
		/// Dispose after DisconnectAsync, do nothing.
		/// </summary>
		private void DisposeCharacteristic(ref IGattCharacteristic characteristic)
		{
			if (characteristic != null)
			{
				characteristic.Dispose();
				characteristic = null;
			}
		}

		private protected override async Task ProcessUUIDCharacteristic(IGattService service)
		{
			await OperationExceptionHandler.ExecuteOperationAsync(nameof(IxsavioCore2), async () =>
			{
				await CreateAncCharacteristicAsync(service);
				await CreateBatteryCharacteristicAsync();

				try
				{
					// An exception from the first attempt is swallowed and the read is tried once
					// more; a second failure propagates to the operation handler.
					await PairingInitialization();
				}
				catch
				{
					await PairingInitialization();
				}
			});
		}

		private async Task CreateAncCharacteristicAsync(IGattService service)
		{
			AncCharacteristic = await service.GetGattCharacteristicAsync(IxsavioGattCharacteristicUuids.AncCharacteristicsUuid);
			if (AncCharacteristic == null)
			{
				Log.Warning(string.Format("ANC GATT Characteristics not found {0}", IxsavioGattCharacteristicUuids.AncCharacteristicsUuid));
			}
		}

		private protected override async Task ToggleAudioPacketAsync(byte channelMask)
		{
			// Sets bit 6 on top of the channel mask; for example, a mask of 0x03 is written as
			// 0x43.
			await GattCharacteristic.WriteValueAsync(new byte[] { (byte)(0x40 | channelMask) }, true);
		}

		private protected override byte SequenceFromCount(byte count) => count;
		private protected override IProtocolPacket CreateIxsavioPacket(byte[] packetData)
		{
			// Bit 7 of the header byte is read as the codec-reset flag and the low nibble as the packet
			// count, so counts run 0 to 15; the remaining bytes are the payload.
			var codecReset = (packetData[0] & CodecResetFlagMask) > 0;
			var packetCount = (byte)(packetData[0] & SequenceNumberMask);

			// Stays null for every packet that does not trigger a battery read.
			byte? battery = null;
			if (DateTime.Now.Subtract(lastBatteryReadTime) >= TimeSpan.FromMinutes(2) && BatteryCharacteristic != null)
			{
				Sw.Restart();
				// This override is synchronous, so AsyncContext.Run blocks the calling thread
				// until the read finishes; the stopwatch records how long that stall lasts.
				battery = AsyncContext.Run(async () => await ReadBatteryAsync());
				// Updated even when the read returns null, so a failed read still waits another
				// two minutes before retrying.
				lastBatteryReadTime = DateTime.Now;

				Sw.Stop();
				Log.Debug("Read battery time [ms]: " + Sw.Elapsed.TotalMilliseconds);
			}

			// Skip(1) drops the header byte, leaving only the payload.
			return new IxsavioDevicePacket(codecReset, packetCount, battery, packetData.Skip(1).ToList());
		}

		private async Task<byte?> ReadBatteryAsync()
		{
			var value = await BatteryCharacteristic.ReadValueAsync();
			// Yields null when the read returns null, otherwise the first byte as the battery
			// level.
			return value?[0];
		}
	}
}
