/*
 * Carries a recording progress value, fixed at construction, to event handlers.
 */
using System;

namespace Ixsavio.Sdk.Core
{
	public class RecordingProgressEventArgs : EventArgs
	{
		private readonly double _progress;

		public RecordingProgressEventArgs(double progress)
		{
			_progress = progress;
		}

		public double Progress => _progress;
	}
}
