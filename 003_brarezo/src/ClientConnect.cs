/*
 * Runs an endless named-pipe server loop that answers one request per connection. Each pass
 * creates a pipe named Label.PIPE_NAME that everyone may read and write, and waits asynchronously
 * for a client. It reads one length-prefixed UTF-8 string, hands it to
 * ClientConnectController.Execution, and writes the reply back in the same format. The pipe is
 * disposed after each exchange and a new one is created, and exceptions are logged so the loop
 * keeps serving.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;

namespace brarezo
{
    class ClientConnect
    {
        private static Logger logger;

        public ClientConnect()
        {

        }

        public static async Task Connection()
        {
            logger = Logger.getInstance();

            while (true)
            {
                try
                {
                    //全ユーザーに読み書き権限を付ける
                    var pipeSecurity = new PipeSecurity();
                    // The "Everyone" rule lets processes under other accounts open the pipe for
                    // reading and writing.
                    pipeSecurity.AddAccessRule(new PipeAccessRule("Everyone", PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

                    logger.trace(Label.PIPE_NAME);
                    //パイプを作成
                    var server = new NamedPipeServerStream(Label.PIPE_NAME, PipeDirection.InOut, 3, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1, 1, pipeSecurity);//第二引数を「クライアント -> サーバー」にするとうまくいかなかった。
                    try
                    {
                        logger.trace(Label.PIPE_CLIENT_CONNECTION_WAIT);
                        await server.WaitForConnectionAsync();
                        logger.trace(Label.PIPE_CLIENT_CONNECTION);
                        //接続されたらメッセージを受け取る
                        string request;
                        // ReadString expects a 7-bit encoded length prefix before the UTF-8 bytes,
                        // so the client must write in the format of BinaryWriter.Write(string).
                        // leaveOpen is true, so disposing the reader keeps the pipe open for the
                        // reply.
                        using (var br = new System.IO.BinaryReader(server, Encoding.UTF8, true))//reader
                        {
                            request = br.ReadString();
                        }
                        logger.info(Label.CLIENT_REQUEST + request);

                        //受け取ったメッセージに応じて処理を実行し、結果を受け取る
                        ClientConnectController clientConnectController = new ClientConnectController();
                        string response = clientConnectController.Execution(request);
                        logger.info(Label.SERVICE_RESPONSE + response);

                        //返答を送る
                        using (var bw = new System.IO.BinaryWriter(server, Encoding.UTF8, true))//writer
                        {
                            // Disposing the writer flushes the reply into the pipe before the
                            // finally block disposes the server stream.
                            bw.Write(response);
                        }
                    }
                    finally
                    {
                        // Disposal ends the connection, so each client gets one request and one
                        // response.
                        server.Dispose();
                    }
                }
                catch (Exception e)
                {
                    // If Execution throws, the client gets no reply. The error is logged and the
                    // loop goes on with a new pipe.
                    logger.error(e);
                }
            }
        }
    }
}
