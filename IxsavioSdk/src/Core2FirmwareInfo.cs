/*
 * Fills the firmware version fields from a free-form string, taking its first three runs of
 * decimal digits as major, minor and revision.
 */
using System.Text.RegularExpressions;
using Ixsavio.Sdk.Core;

namespace Ixsavio.Sdk
{
	internal class Core2FirmwareInfo : BaseFirmwareInfo
	{
		public Core2FirmwareInfo(string versionString)
		{
			Version = versionString;

			// For "v2.14.3" this gives Major 2, Minor 14, Revision 3. Runs that are missing leave
			// those fields unset.
			var matches = Regex.Matches(versionString, "[0-9]+");

			if (matches.Count >= 1)
			{
				int.TryParse(matches[0].Value, out var firmwareInt);

				Major = firmwareInt;
			}

			if (matches.Count >= 2)
			{
				int.TryParse(matches[1].Value, out var firmwareInt);

				Minor = firmwareInt;
			}

			if (matches.Count >= 3)
			{
				int.TryParse(matches[2].Value, out var firmwareInt);

				Revision = firmwareInt;
			}
		}
	}
}
