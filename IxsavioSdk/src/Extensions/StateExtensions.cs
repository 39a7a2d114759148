using Ixsavio.Sdk.Ble.Core;

namespace Ixsavio.Sdk.Extensions
{
    public static class StateExtensions
    {
        /// <summary>
        /// True when every flag of <paramref name="flags"/> is set in the state.
        /// </summary>
        public static bool IsInState(this DeviceState state, DeviceState flags) => (state & flags) == flags;

        public static bool IsNotInState(this DeviceState state, DeviceState flags) => !state.IsInState(flags);

        public static bool IsInState(this BleAdapterStatus status, BleAdapterStatus value) => status == value;

        public static bool IsNotInState(this BleAdapterStatus status, BleAdapterStatus value) => status != value;
    }
}
