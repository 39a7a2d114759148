/*
 * Wraps one BlueGiga Peripheral as an IBleDevice and turns its connect, disconnect and RSSI events
 * into this SDK's ConnectionStateChanged and SignalLevelChanged events. The constructor hooks the
 * peripheral's events and starts a one-second timer that asks for RSSI while connected. Connection
 * state lives in isConnected and changes only when the peripheral reports a connect or disconnect.
 * Service lookups block with a bounded 100 ms retry, and their async wrappers move them to the
 * thread pool. Dispose stops the timer, unhooks the handlers and disconnects the peripheral, after
 * which the instance holds no peripheral.
 */
using IxsavioDevices.BLE;
using IxsavioDevices.BLE.BGAPI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Ixsavio.Sdk.Ble.Core;

namespace Ixsavio.Sdk.Ble.BlueGiga
{
    internal class BlueGigaBleDevice : IBleDevice
    {
        /// <summary>
        /// Passed as the source name to every OperationExceptionHandler call in this class.
        /// </summary>
        private const string OperationSource = nameof(BlueGigaBleDevice);

        /// <summary>
        /// How many times a service or characteristic lookup is tried, 100 ms apart, before its
        /// last failure goes to the caller.
        /// </summary>
        internal const int DiscoveryAttempts = 10;

        /// <summary>
        /// Set in the constructor and set back to null only by Dispose.
        /// </summary>
        private Peripheral peripheral;
        /// <summary>
        /// Polls RSSI every 1000 ms; it is created enabled in the constructor, and Dispose stops
        /// it, disposes it and sets it to null.
        /// </summary>
        private System.Timers.Timer rssiMonitorTimer;
        /// <summary>
        /// Written only by the peripheral's connect and disconnect handlers, and read by
        /// IsConnected, the RSSI handler and the timer tick, which runs on a thread-pool thread.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// These backing delegates for the events below are always replaced as a whole through
        /// Interlocked.CompareExchange, never changed in place.
        /// </summary>
        private EventHandler<ConnectionStatusEventArgs> connectionStatusChanged;
        private EventHandler<SignalLevelChangedEventArgs> signalLevelChanged;
        private bool isDisposed;

        /// <summary>
        /// The peripheral is not connected here; isConnected starts false, so the timer does
        /// nothing until DeviceConnected has been raised.
        /// </summary>
        public BlueGigaBleDevice(Peripheral peripheral)
        {
            this.peripheral = peripheral;
            this.peripheral.DeviceDisconnected += OnPeripheralOnDeviceDisconnected;
            this.peripheral.DeviceConnected += OnPeripheralOnDeviceConnected;
            peripheral.RSSIUpdated += OnPeripheralOnSignalLevelChanged;

            // AutoReset true makes the tick repeat every 1000 ms, Enabled true starts it at once,
            // and Elapsed is raised on a thread-pool thread.
            rssiMonitorTimer = new System.Timers.Timer(1000);
            rssiMonitorTimer.Elapsed += OnRssiMonitorTimerTick;
            rssiMonitorTimer.AutoReset = true;
            rssiMonitorTimer.Enabled = true;
        }

        /// <summary>
        /// Id and Name read straight from the peripheral on every call.
        /// </summary>
        public string Id => peripheral.Address;

        public bool IsConnected => isConnected;

        private void SetIsConnected(bool value)
        {
            isConnected = value;
        }

        public bool SignalLevelSupported => true;

        public string Name => peripheral.Name;

        /// <summary>
        /// The blocking Connect call runs on a thread-pool thread. IsConnected is not set here; it
        /// changes only when the peripheral raises DeviceConnected.
        /// </summary>
        public async Task ConnectAsync(bool refreshCache = false)
        {
            await Task.Run(() =>
            {
                OperationExceptionHandler.ExecuteOperation(OperationSource,
                    () => peripheral.Connect(refreshCache),
                    true,
                    nameof(BlueGigaBleDevice) + " ConnectAsync failed");
            });
        }

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStateChanged
        {
            add
            {
                // Lock-free add: read the current delegate, build a combined one, and store it
                // only if the field still holds what was read. If another thread changed it in the
                // meantime, CompareExchange returns the newer value and the loop retries with it,
                // so no concurrent subscription is lost.
                EventHandler<ConnectionStatusEventArgs> eventHandler = this.connectionStatusChanged;
                EventHandler<ConnectionStatusEventArgs> connectionStateChangedHandler;
                do
                {
                    connectionStateChangedHandler = eventHandler;
                    EventHandler<ConnectionStatusEventArgs> combined = (EventHandler<ConnectionStatusEventArgs>)Delegate.Combine(connectionStateChangedHandler, value);
                    eventHandler =
                        Interlocked.CompareExchange(ref this.connectionStatusChanged, combined, connectionStateChangedHandler);
                }
                while (eventHandler != connectionStateChangedHandler);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
                // added leaves the delegate unchanged, and with no other thread interfering the
                // loop ends after one pass.
                EventHandler<ConnectionStatusEventArgs> eventHandler = this.connectionStatusChanged;
                EventHandler<ConnectionStatusEventArgs> connectionStateChangedHandler;
                do
                {
                    connectionStateChangedHandler = eventHandler;
                    EventHandler<ConnectionStatusEventArgs> remaining = (EventHandler<ConnectionStatusEventArgs>)Delegate.Remove(connectionStateChangedHandler, value);
                    eventHandler =
                        Interlocked.CompareExchange(ref this.connectionStatusChanged, remaining, connectionStateChangedHandler);
                }
                while (eventHandler != connectionStateChangedHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as ConnectionStateChanged, applied to the
        /// signalLevelChanged field.
        /// </summary>
        public event EventHandler<SignalLevelChangedEventArgs> SignalLevelChanged
        {
            add
            {
                EventHandler<SignalLevelChangedEventArgs> eventHandler = this.signalLevelChanged;
                EventHandler<SignalLevelChangedEventArgs> signalLevelChangedHandler;
                do
                {
                    signalLevelChangedHandler = eventHandler;
                    EventHandler<SignalLevelChangedEventArgs> combined = (EventHandler<SignalLevelChangedEventArgs>)Delegate.Combine(signalLevelChangedHandler, value);
                    eventHandler =
                        Interlocked.CompareExchange(ref this.signalLevelChanged, combined, signalLevelChangedHandler);
                }
                while (eventHandler != signalLevelChangedHandler);
            }
            remove
            {
                EventHandler<SignalLevelChangedEventArgs> eventHandler = this.signalLevelChanged;
                EventHandler<SignalLevelChangedEventArgs> signalLevelChangedHandler;
                do
                {
                    signalLevelChangedHandler = eventHandler;
                    EventHandler<SignalLevelChangedEventArgs> remaining =
                        (EventHandler<SignalLevelChangedEventArgs>)Delegate.Remove(signalLevelChangedHandler, value);
                    eventHandler =
                        Interlocked.CompareExchange(ref this.signalLevelChanged, remaining, signalLevelChangedHandler);
                }
                while (eventHandler != signalLevelChangedHandler);
            }
        }
        /// <summary>
        /// Only moves the blocking retry loop off the caller's thread; the result is the list that
        /// GetGattServices builds.
        /// </summary>
        public async Task<IReadOnlyList<IGattService>> GetGattServicesAsync()
        {
            return await Task.Run(() =>
                GetGattServices()
            );

        }
        /// <summary>
        /// Blocks until the peripheral's service table can be read. A NullReferenceException or
        /// BGAPIException is taken as discovery still in progress, and the read is retried every
        /// 100 ms, up to DiscoveryAttempts tries in all; then the last exception is thrown.
        /// </summary>
        private List<IGattService> GetGattServices()
        {
            var gattServices = new List<IGattService>();

            OperationExceptionHandler.ExecuteOperation(OperationSource,
                () =>
                {
                    // attempts counts failures of both exception types together, because each
                    // catch filter increments it. The first nine failures pass their filter and
                    // retry; on the tenth the filter is false, and the exception leaves the loop
                    // and the lambda.
                    var attempts = 0;
                    while (true)
                    {
                        try
                        {
                            // Each try starts from an empty list, so entries added before a
                            // failure part way through the table are not listed twice.
                            gattServices.Clear();
                            // Each key and value pair from Services becomes one
                            // BlueGigaGattService; an empty table gives an empty list.
                            foreach (var pair in this.peripheral.Services)
                                gattServices.Add(new BlueGigaGattService(pair.Key, pair.Value));
                        }
                        catch (NullReferenceException) when (++attempts < DiscoveryAttempts)
                        {
                            Log.Warning("Could not get gattservices due to nullreference. This is caused by the Peripheral  not being discoveredyet.Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        catch (BGAPIException ex) when (++attempts < DiscoveryAttempts)
                        {
                            Log.Warning($" Could not get gattservice due to BGAPIException {ex.ErrorCode}. Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        // Reached only after a pass with no exception, because every failure
                        // either continues or propagates.
                        break;
                    }


                }, true, "GetGattServices failed");

            return gattServices;
        }

        public async Task<IGattService> GetGattServiceAsync(Guid uuid)
        {
            return await Task.Run(() =>
                 GetGattService(uuid)
            );
        }

        /// <summary>
        /// Same bounded 100 ms retry as GetGattServices. When no service matches, the result is
        /// null rather than an exception.
        /// </summary>
        private IGattService GetGattService(Guid uuid)
        {
            IGattService gattService = null;

            OperationExceptionHandler.ExecuteOperation(OperationSource,
                () =>
                {
                    var attempts = 0;
                    while (true)
                    {
                        try
                        {
                            // The Guid is written in hyphenated D form and upper-cased before the
                            // lookup, so 0000180d-0000-1000-8000-00805f9b34fb becomes
                            // 0000180D-0000-1000-8000-00805F9B34FB; the same string names the
                            // wrapper.
                            var service = this.peripheral.FindServiceByUUID(uuid.ToString("D").ToUpper());
                            // A null result is not retried: the loop breaks and the method returns
                            // null.
                            if (service != null)
                            {
                                gattService = new BlueGigaGattService(uuid.ToString("D").ToUpper(), service);
                            }
                        }
                        catch (NullReferenceException) when (++attempts < DiscoveryAttempts)
                        {
                            Log.Warning("Could not get gattservices due to nullreference. This is caused by the Peripheral  not being discoveredyet.Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        catch (BGAPIException ex) when (++attempts < DiscoveryAttempts)
                        {
                            Log.Warning($" Could not get gattservice due to BGAPIException {ex.ErrorCode}. Rediscovering.");
                            Thread.Sleep(100);
                            continue;
                        }
                        break;
                    }

                }, true, "GetGattService failed");

            return gattService;
        }

        /// <summary>
        /// Completes at once without calling the peripheral.
        /// </summary>
        public Task PairAsync()
        {
            return Task.CompletedTask;
        }

        protected void OnConnectionStateChanged(bool isConnected)
        {
            // The handlers are raised on a thread-pool thread and nothing waits for them, so they
            // may run after the state has changed again and in a different order.
            var handler = connectionStatusChanged;
            if (handler != null)
            {
                Task.Run(() => handler(this, new ConnectionStatusEventArgs(isConnected)));
            }
        }

        /// <summary>
        /// Unlike OnConnectionStateChanged, handlers here run synchronously on the thread that
        /// raised RSSIUpdated.
        /// </summary>
        protected void OnSignalLevelChanged(SignalLevelChangedEventArgs e)
        {
            signalLevelChanged?.Invoke(this, e);
        }

        /// <summary>
        /// RSSI readings are forwarded only while connected, so a reading that arrives after
        /// DeviceDisconnected is dropped.
        /// </summary>
        private void OnPeripheralOnSignalLevelChanged(object sender, PeripheralInfoReceivedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(OperationSource,
                () =>
                {
                    if (this.IsConnected)
                    {
                        OnSignalLevelChanged(new SignalLevelChangedEventArgs(e.RSSI));
                    }

                },
                true, "Previously peripheraldevice OnPeripheralOnSignalLevelChanged failed.");
        }

        /// <summary>
        /// Runs on a thread-pool thread every 1000 ms. It only asks the peripheral for RSSI;
        /// SignalLevelChanged is raised from OnPeripheralOnSignalLevelChanged, not here.
        /// </summary>
        private void OnRssiMonitorTimerTick(object sender, ElapsedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(OperationSource,
                () =>
                {
                    if (this.IsConnected)
                    {
                        peripheral.GetRSSI();
                    }
                }, false, "OnRssiMonitorTimerTick failed");
        }

        /// <summary>
        /// The flag is updated before the event is queued to the thread pool.
        /// </summary>
        private void OnPeripheralOnDeviceDisconnected(object sender, PeripheralDisconnectedEventArgs e)
        {
            OperationExceptionHandler.ExecuteOperation(OperationSource,
                () =>
                {
                    SetIsConnected(false);
                    OnConnectionStateChanged(false);
                }, true, "OnPeripheralOnDeviceDisconnected failed");
        }

        /// <summary>
        /// DeviceConnected passes only the sender, so this overload hands its parameterless twin to
        /// ExecuteOperation as the operation.
        /// </summary>
        private void OnPeripheralOnDeviceConnected(object sender)
        {
            OperationExceptionHandler.ExecuteOperation(OperationSource,
                OnPeripheralOnDeviceConnected, true, "OnPeripheralOnDeviceConnected failed");
        }

        private void OnPeripheralOnDeviceConnected()
        {
            SetIsConnected(true);
            OnConnectionStateChanged(true);
        }

        /// <summary>
        /// A second call returns early at the isDisposed check.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false only the flag is set; the timer and the peripheral are touched only
        /// on an explicit Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed) return;

            if (disposing)
            {
                if (rssiMonitorTimer != null)
                {
                    // The timer is stopped and unhooked before it is disposed, so no new tick asks
                    // for RSSI once teardown has started.
                    rssiMonitorTimer.Stop();
                    rssiMonitorTimer.Elapsed -= OnRssiMonitorTimerTick;
                    rssiMonitorTimer.Dispose();
                    rssiMonitorTimer = null;
                }

                if (peripheral != null)
                {
                    // Handlers are removed before Disconnect, so any DeviceDisconnected raised by
                    // that call no longer reaches this object, and ConnectionStateChanged is not
                    // raised for it.
                    peripheral.DeviceDisconnected -= OnPeripheralOnDeviceDisconnected;
                    peripheral.DeviceConnected -= OnPeripheralOnDeviceConnected;
                    peripheral.RSSIUpdated -= OnPeripheralOnSignalLevelChanged;
                    peripheral.Disconnect();
                    peripheral = null;
                }
            }

            isDisposed = true;
        }
    }
}
