// Stand-in for a named pipe server given a PipeSecurity, compiled into the service only when it is
// built off Windows: Mono throws PlatformNotSupportedException for one, so this opens the same pipe
// without it and hands every call on to it. Mono serves a pipe name from one listening socket that
// is closed with its last server, which resets a client that connects between one request's server
// and the next; one idle server a name is kept open so that such a client waits, as on Windows.
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace brarezo
{
    class NamedPipeServerStream : Stream
    {
        private static readonly Dictionary<string, System.IO.Pipes.NamedPipeServerStream> idle = new Dictionary<string, System.IO.Pipes.NamedPipeServerStream>();
        private readonly System.IO.Pipes.NamedPipeServerStream pipe;

        public NamedPipeServerStream(string pipeName, PipeDirection direction, int maxNumberOfServerInstances, PipeTransmissionMode transmissionMode, PipeOptions options, int inBufferSize, int outBufferSize, PipeSecurity pipeSecurity)
        {
            lock (idle)
            {
                if (!idle.ContainsKey(pipeName))
                {
                    idle[pipeName] = new System.IO.Pipes.NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize);
                }
            }
            pipe = new System.IO.Pipes.NamedPipeServerStream(pipeName, direction, maxNumberOfServerInstances, transmissionMode, options, inBufferSize, outBufferSize);
        }

        public Task WaitForConnectionAsync() { return pipe.WaitForConnectionAsync(); }
        public override bool CanRead { get { return pipe.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return pipe.CanWrite; } }
        public override long Length { get { return pipe.Length; } }
        public override long Position { get { return pipe.Position; } set { pipe.Position = value; } }
        public override void Flush() { pipe.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return pipe.Read(buffer, offset, count); }
        public override void Write(byte[] buffer, int offset, int count) { pipe.Write(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return pipe.Seek(offset, origin); }
        public override void SetLength(long value) { pipe.SetLength(value); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) pipe.Dispose();
            base.Dispose(disposing);
        }
    }
}
