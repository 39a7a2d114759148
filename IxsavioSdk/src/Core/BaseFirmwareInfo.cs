/*
 * Abstract base for firmware descriptions that exposes a version string and three numeric parts,
 * which only subclasses can set. It formats them as one fixed text.
 */
using System;
using System.Globalization;

namespace Ixsavio.Sdk.Core
{
    public abstract class BaseFirmwareInfo : IFirmwareInfo, IFormattable
    {
        private string _version;
        private int _major;
        private int _minor;
        private int _revision;

        protected BaseFirmwareInfo()
        {
        }

        public string Version
        {
            get => _version;
            protected set => _version = value;
        }

        public int Major
        {
            get => _major;
            protected set => _major = value;
        }

        public int Minor
        {
            get => _minor;
            protected set => _minor = value;
        }

        public int Revision
        {
            get => _revision;
            protected set => _revision = value;
        }

        /// <summary>
        /// Ignores both format and formatProvider. For example, Version "2.1", Major 2, Minor 1 and
        /// Revision 7 give "V2.1 (2.1:7)".
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider) =>
            string.Format("V{0} ({1}.{2}:{3})", Version, Major, Minor, Revision);

        public override string ToString() =>
            ToString(null, CultureInfo.CurrentCulture);
    }
}
