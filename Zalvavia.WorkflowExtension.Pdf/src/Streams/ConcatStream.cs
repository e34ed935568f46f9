namespace Zalvavia.Workflow.Extension.Pdf.Streams;

/// <summary>
/// Read-only, forward-only stream that reads its parts one after the other, such as the two
/// ByteRange segments around a signature's Contents.
/// </summary>
public class ConcatStream(params Stream[] parts) : Stream
{
    private int _part;
    private long _position;

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => parts.Sum(part => part.Length);

    public override long Position
    {
        get => _position;
        set => throw new NotSupportedException();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        while (_part < parts.Length)
        {
            var read = parts[_part].Read(buffer, offset, count);
            if (read > 0)
            {
                _position += read;
                return read;
            }
            _part++;
        }
        return 0;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            foreach (var part in parts)
                part.Dispose();
        base.Dispose(disposing);
    }

    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
