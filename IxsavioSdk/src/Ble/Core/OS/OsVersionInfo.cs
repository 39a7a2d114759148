/*
 * Maps the running Windows version, read from Environment.OSVersion, onto the OsVersion enum, and
 * returns NotSupported for anything it does not recognise. Major version 6 is split by minor
 * version into 7, 8 and 8.1, while any major version 10 counts as Windows 10 whatever its minor.
 */
using System;

namespace Ixsavio.Sdk.Ble.Core.OS
{
    internal class OsVersionInfo : IOsVersionInfo
    {
        public OsVersionInfo()
        {

        }

        public OsVersion GetOsVersion()
        {
            var osVersion = OsVersion.NotSupported;

            var os = Environment.OSVersion;

            // Example: 6.1 gives Windows7, while 6.0, 5.x or 11.x all fall through to
            // NotSupported.
            switch (os.Version.Major)
            {
                case 6:
                    switch (os.Version.Minor)
                    {
                        case 1:
                            osVersion = OsVersion.Windows7;
                            break;
                        case 2:
                            osVersion = OsVersion.Windows8;
                            break;
                        case 3:
                            osVersion = OsVersion.Windows81;
                            break;
                        default:
                            osVersion = OsVersion.NotSupported;
                            break;
                    }
                    break;
                case 10:
                    osVersion = OsVersion.Windows10;
                    break;
                default:
                    osVersion = OsVersion.NotSupported;
                    break;
            }
            return osVersion;
        }
    }
}
