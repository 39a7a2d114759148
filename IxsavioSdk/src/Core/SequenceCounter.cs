namespace Ixsavio.Sdk.Core
{
    /// <summary>
    /// Checks that packet sequence numbers follow each other. Numbers run from 0 to 15 and wrap, so
    /// 15 is followed by 0.
    /// </summary>
    internal class SequenceCounter
    {
        private int _lastSequenceNumber = -1;
        private int _currentSequenceNumber = -1;
        private ulong _totalSequenceNumberErrors;

        /// <summary>
        /// The number received before the one last checked (the last good number when that one
        /// broke the run), or -1 when there is none.
        /// </summary>
        internal int LastSequenceNumber => _lastSequenceNumber;

        internal ulong TotalSequenceNumberErrors => _totalSequenceNumberErrors;

        /// <summary>
        /// Returns false, and counts an error, when the number is not the one after the last; the
        /// first number after a Reset is always accepted. The next number is checked against this
        /// one either way, so one gap is reported once.
        /// </summary>
        internal bool Check(byte sequenceNumber)
        {
            var isNext = _currentSequenceNumber < 0 ||
                         sequenceNumber == ((_currentSequenceNumber + 1) & IxsavioCore2.SequenceNumberMask);
            if (!isNext)
            {
                _totalSequenceNumberErrors++;
            }

            _lastSequenceNumber = _currentSequenceNumber;
            _currentSequenceNumber = sequenceNumber;
            return isNext;
        }

        /// <summary>
        /// Starts a new run: the next number is accepted whatever it is, and the error total is
        /// zero again.
        /// </summary>
        internal void Reset()
        {
            _lastSequenceNumber = -1;
            _currentSequenceNumber = -1;
            _totalSequenceNumberErrors = 0;
        }
    }
}
