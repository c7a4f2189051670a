// Stand-in for the maker's device library and the device: a file of the device opened as a stream,
// backed by the file in the device folder.
using System;
using System.IO;

namespace IPhoneConnector
{
    public class IPhoneFile : Stream
    {
        private readonly IPhone _phone;
        private FileStream _stream;

        /// <summary>0 when the file is open, otherwise an error code (1: not found or not openable).</summary>
        public int _openState;

        public IPhoneFile(IPhone phone, string path, OpenMode mode)
        {
            _phone = phone;
            string local = phone.LocalPath(path);
            try
            {
                if (mode == OpenMode.Write)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(local));
                    _stream = new FileStream(local, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                else
                {
                    _stream = new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                _openState = 0;
                phone.Opened(this);
            }
            catch (IOException)
            {
                _openState = 1;
            }
            catch (UnauthorizedAccessException)
            {
                _openState = 1;
            }
        }

        public override bool CanRead { get { return _stream != null && _stream.CanRead; } }

        public override bool CanSeek { get { return _stream != null && _stream.CanSeek; } }

        public override bool CanWrite { get { return _stream != null && _stream.CanWrite; } }

        public override long Length { get { return _stream == null ? 0 : _stream.Length; } }

        public override long Position
        {
            get { return _stream == null ? 0 : _stream.Position; }
            set { if (_stream != null) _stream.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _stream == null ? 0 : _stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_stream == null)
                throw new IOException("The device file is not open.");
            _stream.Write(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _stream == null ? 0 : _stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            if (_stream != null)
                _stream.SetLength(value);
        }

        public override void Flush()
        {
            if (_stream != null)
                _stream.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _stream != null)
            {
                _stream.Dispose();
                _stream = null;
                _phone.Closed(this);
            }
            base.Dispose(disposing);
        }
    }
}
