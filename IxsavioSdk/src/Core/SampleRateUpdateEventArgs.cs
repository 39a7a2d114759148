/*
 * Immutable event data that reports a samples-per-second rate and a running total sample count,
 * both fixed when the object is constructed.
 */
using System;

namespace Ixsavio.Sdk.Core
{
	public class SampleRateUpdateEventArgs : EventArgs
	{
		private readonly ushort _samplesPerSecond;
		private readonly ulong _totalSamples;

		public SampleRateUpdateEventArgs(ushort samplesPerSecond, ulong totalSamples)
		{
			_samplesPerSecond = samplesPerSecond;
			_totalSamples = totalSamples;
		}

		public ushort SamplesPerSecond => _samplesPerSecond;

		public ulong TotalSamples => _totalSamples;
	}
}
