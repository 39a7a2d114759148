using System;
using System.Reflection;
using Ixsavio.Sdk.Ble.Core;

namespace EvbeRia
{
    /// <summary>
    /// Swaps RobotBleAdapter in for the adapter the Ixsavio SDK would construct.
    ///
    /// The existing BleAdapterFactory instance is kept; only its private
    /// CreateNativeAdapter delegate is redirected to build a RobotBleAdapter.
    /// </summary>
    public static class RobotBleAdapterInstaller
    {
        /// <summary>
        /// Serialises Install so that concurrent first calls redirect the factory only once.
        /// </summary>
        private static readonly object s_lock = new object();
        private static bool s_installed;

        /// <summary>
        /// Call before the SDK creates its Bluetooth adapter. Safe to call
        /// more than once. Throws if the SDK no longer has the expected seam.
        /// </summary>
        public static void Install()
        {
            lock (s_lock)
            {
                if (s_installed) return;
                // The static instance is kept, and only its private delegate is replaced, so every
                // adapter the SDK creates after this point is a RobotBleAdapter.
                var factory = BleAdapterFactory.Instance as BleAdapterFactory;
                if (factory == null)
                    throw new InvalidOperationException("BleAdapterFactory.Instance is not a BleAdapterFactory - Ixsavio SDK layout changed?");
                // Reflection on a non-public instance field: renaming or retyping that member in
                // the SDK makes this lookup return null, or makes SetValue throw.
                var field = typeof(BleAdapterFactory).GetField("CreateNativeAdapter",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                if (field == null)
                    throw new InvalidOperationException("BleAdapterFactory.CreateNativeAdapter field not found - Ixsavio SDK layout changed?");
                Func<IBleAdapter> replacement = () => new RobotBleAdapter();
                // SetValue throws ArgumentException if the field's type cannot take a
                // Func<IBleAdapter>. s_installed then stays false, and a later call tries again.
                field.SetValue(factory, replacement);
                s_installed = true;
                RobotBleConfig.Log("RobotBleAdapter: installed into BleAdapterFactory");
            }
        }
    }
}
