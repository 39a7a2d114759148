/*
 * Reads the major and minor version numbers from a three-word revision string. Any other shape
 * leaves both fields unset.
 */
using Ixsavio.Sdk.Core;

namespace Ixsavio.Sdk
{
	internal class DuoFirmwareInfo : BaseFirmwareInfo
	{
		public DuoFirmwareInfo(string revisionstring)
		{
			if (!string.IsNullOrWhiteSpace(revisionstring))
			{
				string[] splitStrings = revisionstring.ToLower().Split(' ');

				if (splitStrings.Length == 3)
				{
					// For "abc def V1.7", lowercasing and removing "v" leaves "1.7", which gives
					// Major 1 and Minor 7.
					string[] versionSplit = splitStrings[2].Replace("v", string.Empty).Split('.');

					if (versionSplit.Length == 2)
					{
						int.TryParse(versionSplit[0], out int major);
						Major = major;

						int.TryParse(versionSplit[1], out int minor);
						Minor = minor;
					}
				}
			}
		}
	}
}
