/*
 * Pairs and unpairs devices through the Windows custom pairing API, supporting plain confirmation
 * and PIN entry. Pair attaches PairingRequestedHandler only while PairAsync runs. A confirm-only
 * request is accepted at once, while a PIN request is held with a deferral and announced through
 * ProvidePinEvent. PairAsync then waits until the caller answers with ProvidePin for the same
 * device id. Pair and Unpair report through ReportPairingResultEvent, and their exceptions go to
 * LogMessageEvent instead.
 */
using System;

using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace BluetoothWinRT
{
	public class DeviceCustomPair
	{
		// delegate methods used for handling log messages and a pairing result
		public delegate void LogMessageHandler(string message);

		/// <summary>
		/// paired tells whether the device is paired afterwards, wasPairing is true for Pair and
		/// false for Unpair, and statusCode is the name of the result status.
		/// </summary>
		public delegate void ReportPairingResultHandler(bool paired, bool wasPairing, string name, string id, string statusCode);

		public delegate void ProvidePinHandler(string id);

		// events that the subclient registers with for message logging and reporting a pairing result

		public event LogMessageHandler LogMessageEvent;
		public event LogMessageHandler UnhandledExceptionEvent;
		public event ReportPairingResultHandler ReportPairingResultEvent;
		public event ProvidePinHandler ProvidePinEvent;

		/// <summary>
		/// Holds at most one pending PIN request; a new request overwrites it, and ProvidePin
		/// clears it after answering.
		/// </summary>
		class DeferredPinParameters
		{
			public String id = "";
			public Deferral collectPinDeferral;
			public DevicePairingRequestedEventArgs pairingArgs;
		}
		DeferredPinParameters m_deferredPinParameters;

		public DeviceCustomPair()
		{
			AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionEventHandler;
			m_deferredPinParameters = new DeferredPinParameters();
		}

		~DeviceCustomPair()
		{
			m_deferredPinParameters = null;
			AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionEventHandler;
		}

		// Attempts to pair to a specific peer device
		async public void Pair(DeviceInformation deviceInfo, bool deviceMissing)
		{
			try
			{
				DeviceInformationCustomPairing deviceInformationPairing = deviceInfo.Pairing.Custom;
				// The handler is attached before PairAsync so it sees the requests raised during
				// that call, and the finally block removes it even when the call throws.
				deviceInformationPairing.PairingRequested += PairingRequestedHandler;
				DevicePairingResult pairingResult;
				try
				{
					pairingResult = await deviceInfo.Pairing.Custom.PairAsync(GetSelectedCeremonies());
				}
				finally
				{
					deviceInformationPairing.PairingRequested -= PairingRequestedHandler;
				}

				bool paired = false;
				// AlreadyPaired also counts as success, so pairing an already-paired device
				// reports paired as true.
				if (pairingResult.Status == DevicePairingResultStatus.Paired ||
					pairingResult.Status == DevicePairingResultStatus.AlreadyPaired)
				{
					paired = true;
				}
				ReportPairingResultEvent?.Invoke(paired, true, deviceInfo.Name, deviceInfo.Id, pairingResult.Status.ToString());
			}
			catch (Exception ex)
			{
				// Exceptions are only logged, and no pairing result is reported for them.
				string logMessage = "Exception while pairing Bluetooth LE Device " + deviceInfo?.Name + ": " + ex.Message;
				PrintLog(logMessage);
			}

		}

		// Attemps to unpair a specific peer device
		async public void Unpair(DeviceInformation deviceInfo)
		{
			try
			{
				DeviceUnpairingResult unpairResult = await deviceInfo.Pairing.UnpairAsync();

				string logMessage = "Name = " + deviceInfo.Name + " Unpairing result = " + unpairResult.Status.ToString();
				PrintLog(logMessage);

				bool unpaired = false;
				if (unpairResult.Status == DeviceUnpairingResultStatus.Unpaired ||
					unpairResult.Status == DeviceUnpairingResultStatus.AlreadyUnpaired)
				{
					unpaired = true;
				}
				// Unpaired or AlreadyUnpaired report paired as false; any other status reports the
				// device as still paired.
				ReportPairingResultEvent?.Invoke(!unpaired, false, deviceInfo.Name, deviceInfo.Id, unpairResult.Status.ToString());
			}
			catch (Exception ex)
			{
				string logMessage = "Exception while unpairing Bluetooth Device " + deviceInfo.Name + ": " + ex.Message;
				PrintLog(logMessage);
			}
		}

		public void ProvidePin(string id, string pin)
		{
			// Acts only when a PIN request is pending for this exact id; otherwise the call is
			// ignored.
			if (m_deferredPinParameters.collectPinDeferral != null &&
				m_deferredPinParameters.pairingArgs != null &&
				m_deferredPinParameters.id == id)
			{
				try
				{
					m_deferredPinParameters.pairingArgs.Accept(pin);
					// Completing the deferral lets the PairAsync call awaited in Pair continue
					// with the accepted pin.
					m_deferredPinParameters.collectPinDeferral.Complete();
				}
				catch (Exception ex)
				{
					PrintLog("Exception while providing pin for id = " + id + " :" + ex.Message);
				}

				// The slot is cleared even if Accept or Complete threw, so a repeated call for the
				// same id does nothing.
				m_deferredPinParameters.pairingArgs = null;
				m_deferredPinParameters.collectPinDeferral = null;
				m_deferredPinParameters.id = "";
			}
		}

		private DevicePairingKinds GetSelectedCeremonies()
		{
			return DevicePairingKinds.ConfirmOnly | DevicePairingKinds.ProvidePin;
		}

		private void PairingRequestedHandler(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
		{
			PrintLog("In PairingRequestedHandler " + args.PairingKind.ToString());

			// Pairing kinds without a case here are neither accepted nor deferred.
			switch (args.PairingKind)
			{
				case DevicePairingKinds.ConfirmOnly:
					// Windows itself will pop the confirmation dialog as part of "consent" if this is running on Desktop or Mobile
					// If this is an App for 'Windows IoT Core' where there is no Windows Consent UX, you may want to provide your own confirmation.
					args.Accept();
					break;

				case DevicePairingKinds.ProvidePin:
					// The deferral keeps the request open after this handler returns, until
					// ProvidePin completes it.
					m_deferredPinParameters.collectPinDeferral = args.GetDeferral();
					m_deferredPinParameters.pairingArgs = args;
					m_deferredPinParameters.id = args.DeviceInformation.Id;
					ProvidePinEvent?.Invoke(args.DeviceInformation.Id);
					break;
			}
		}

		// unhandled exception event handler
		void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs args)
		{
			UnhandledExceptionEvent?.Invoke(string.Format("About to crash. Caught unhandled DeviceCustomPair exception: {0}", args.ExceptionObject));
		}

		///////// Events //////
		private void PrintLog(string message)
		{
			LogMessageEvent?.Invoke(message);
		}
	}
}
