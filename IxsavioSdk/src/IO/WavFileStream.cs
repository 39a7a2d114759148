using System;
using System.IO;
using System.Text;

namespace Ixsavio.Sdk.IO
{
    /// <summary>
    /// A file stream that writes a WAV file: a 44-byte RIFF header, then the samples written to it,
    /// up to the settings' byte budget. The sizes in the header are brought up to date on every
    /// Flush and when the stream is closed.
    /// </summary>
    public class WavFileStream : FileStream
    {
        private const int HeaderLength = 44;

        private int _bytesRecorded;

        public WavFileStream(string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options, WavFileSettings settings)
            : base(path, mode, access, share, bufferSize, options)
        {
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
            WriteHeader();
        }

        public WavFileSettings Settings { get; }

        /// <summary>
        /// Bytes of samples written so far.
        /// </summary>
        public int BytesRecorded => _bytesRecorded;

        /// <summary>
        /// Bytes of samples still to write before the budget is used up.
        /// </summary>
        public int BytesToRecord => Settings.MaxBytesToRecord - _bytesRecorded;

        /// <summary>
        /// Appends samples; bytes past the budget are dropped.
        /// </summary>
        public override void Write(byte[] array, int offset, int count)
        {
            var toWrite = Math.Max(0, Math.Min(count, BytesToRecord));
            base.Write(array, offset, toWrite);
            _bytesRecorded += toWrite;
        }

        public override void Flush(bool flushToDisk)
        {
            WriteHeader();
            base.Flush(flushToDisk);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && CanWrite)
            {
                WriteHeader();
            }

            base.Dispose(disposing);
        }

        private void WriteHeader()
        {
            var header = new byte[HeaderLength];
            using (var writer = new BinaryWriter(new MemoryStream(header), Encoding.ASCII))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(HeaderLength - 8 + _bytesRecorded);
                writer.Write(Encoding.ASCII.GetBytes("WAVE"));
                writer.Write(Encoding.ASCII.GetBytes("fmt "));
                writer.Write(16);
                writer.Write(Settings.AudioFormatTag);
                writer.Write(Settings.Channels);
                writer.Write(Settings.SampleRate);
                writer.Write(Settings.AverageBytesPerSecond);
                writer.Write(Settings.BlockAlign);
                writer.Write(Settings.BitsPerSample);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(_bytesRecorded);
            }

            var position = Position;
            Seek(0, SeekOrigin.Begin);
            base.Write(header, 0, header.Length);
            Seek(Math.Max(position, HeaderLength), SeekOrigin.Begin);
        }
    }
}
