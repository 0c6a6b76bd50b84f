/*
 * Sends one request string over a local named pipe to the service and returns its one-string
 * reply, or error text in place of a reply.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace zalravex
{
    class ServiceConnect
    {
        private static Logger logger;

        /// <summary>
        /// Does not throw for pipe or I/O errors. A connect timeout yields "timeout" and other
        /// failures yield the exception message, and both are logged as errors.
        /// </summary>
        public static async Task<string> Connection(string operation)
        {
            try
            {
                // Fetched on each call, which also moves logging to the current day's file.
                logger = Logger.getInstance();
                logger.trace(Label.PIPE_NAME);
                using (var stream = new NamedPipeClientStream(".", Label.PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation))
                {
                    logger.trace(@"try connect for service");
                    // Waits up to 60000 ms (60 seconds) for the server end of the pipe.
                    await stream.ConnectAsync(60000);
                    logger.trace(@"connect for service");

                    // BinaryWriter sends a length-prefixed UTF-8 string, the format ReadString
                    // below expects back; leaveOpen keeps the pipe usable after the writer is
                    // disposed.
                    using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
                    {
                        writer.Write(operation);
                    }
                    logger.trace(@"request:" + operation);

                    string data;
                    using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                    {
                        data = reader.ReadString();
                    }
                    logger.trace(@"response:" + data);
                    return data;
                }
            }
            catch (TimeoutException ex)
            {
                logger.error(ex);
                return "timeout";
            }
            catch (Exception ex)
            {
                logger.error(ex);
                return ex.Message;
            }
        }

    }
}
