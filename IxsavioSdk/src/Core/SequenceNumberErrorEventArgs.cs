/*
 * Immutable event data for a sequence-number mismatch. It carries the previous and current byte
 * sequence numbers and the running count of such errors, all set by the constructor and exposed
 * read-only.
 */
using System;

namespace Ixsavio.Sdk.Core
{
	public class SequenceNumberErrorEventArgs : EventArgs
	{
		private readonly byte _lastSeqnum;
		private readonly byte _seqnum;
		private readonly ulong _totalSequenceNumberErrors;

		public SequenceNumberErrorEventArgs(byte lastSequenceNumber, byte sequenceNumber, ulong totalSequenceNumberErrors)
		{
			_totalSequenceNumberErrors = totalSequenceNumberErrors;
			_lastSeqnum = lastSequenceNumber;
			_seqnum = sequenceNumber;
		}

		public byte LastSequenceNumber => _lastSeqnum;

		public byte SequenceNumber => _seqnum;

		public ulong TotalSequenceNumberErrors => _totalSequenceNumberErrors;
	}
}
