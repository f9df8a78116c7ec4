/*
 * Declares the Android runtime permissions needed for Bluetooth scanning and connecting, for use
 * with Xamarin.Essentials permission requests.
 */
using System.Collections.Generic;
using Xamarin.Essentials;

namespace LanvaTix.Droid
{
    public class BLEPermission : Permissions.BasePlatformPermission
    {
        /// <summary>
        /// Both entries are marked as runtime permissions, so each must be granted by the user.
        /// </summary>
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions =>
            new List<(string androidPermission, bool isRuntime)>
            {
                (Android.Manifest.Permission.BluetoothScan, true),
                (Android.Manifest.Permission.BluetoothConnect, true)
            }.ToArray();
    }
}
