// Stand-in for the Windows Runtime API (Windows.Storage.Streams) over the simulated radio:
// buffers and streams over byte arrays.
namespace Windows.Storage.Streams;

public interface IBuffer
{
    uint Length { get; }
}

public interface IInputStream
{
}

/// <summary>
/// An IBuffer over a byte array that it owns.
/// </summary>
internal sealed class ByteBuffer : IBuffer
{
    internal ByteBuffer(byte[] bytes)
    {
        Bytes = bytes;
    }

    internal byte[] Bytes { get; }

    public uint Length => (uint)Bytes.Length;

    internal static byte[] BytesOf(IBuffer buffer)
    {
        return ((ByteBuffer)buffer).Bytes;
    }
}

/// <summary>
/// An IInputStream over a byte array, from a position.
/// </summary>
internal sealed class ByteInputStream : IInputStream
{
    private readonly byte[] m_bytes;
    private readonly int m_position;

    internal ByteInputStream(byte[] bytes, ulong position)
    {
        m_bytes = bytes;
        m_position = (int)Math.Min(position, (ulong)bytes.Length);
    }

    internal Stream Open()
    {
        return new MemoryStream(m_bytes, m_position, m_bytes.Length - m_position, false);
    }
}

/// <summary>
/// Reads values in order from a buffer.
/// </summary>
public sealed class DataReader
{
    private readonly byte[] m_bytes;
    private int m_position;

    private DataReader(byte[] bytes)
    {
        m_bytes = bytes;
    }

    public static DataReader FromBuffer(IBuffer buffer)
    {
        return new DataReader(ByteBuffer.BytesOf(buffer));
    }

    /// <summary>
    /// Fills value with the next bytes; throws when fewer are left.
    /// </summary>
    public void ReadBytes(byte[] value)
    {
        if (m_bytes.Length - m_position < value.Length)
        {
            throw new InvalidOperationException("The buffer holds fewer bytes than requested.");
        }
        Array.Copy(m_bytes, m_position, value, 0, value.Length);
        m_position += value.Length;
    }
}

/// <summary>
/// Collects values into a buffer.
/// </summary>
public sealed class DataWriter
{
    private readonly MemoryStream m_stream = new MemoryStream();

    public void WriteBytes(byte[] value)
    {
        m_stream.Write(value, 0, value.Length);
    }

    /// <summary>
    /// Returns what was written and starts the writer over empty.
    /// </summary>
    public IBuffer DetachBuffer()
    {
        IBuffer buffer = new ByteBuffer(m_stream.ToArray());
        m_stream.SetLength(0);
        return buffer;
    }
}
