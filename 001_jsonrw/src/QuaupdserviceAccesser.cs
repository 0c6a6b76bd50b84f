/*
 * Sends commands to a Windows service and reads its status. ServiceInfo holds the service and pipe
 * names as shared static fields. QuaupdserviceAccesser uses the service name for a
 * ServiceController and the pipe name for each command. Each agent and updater method sends a JSON
 * operation over the named pipe through SendCommand and passes the reply to CheckResponse, which
 * throws on anything but a success status.
 */
using System;
using System.Text;
using System.ServiceProcess;
using System.IO;
using System.IO.Pipes;
using Newtonsoft.Json.Linq;

namespace jsonrw
{
    class ServiceInfo
    {
        public static string PIPE_NAME = "QUAUpdService147faf54-1933-4479-a383-f54312070be2";
        public static string SERVICE_NAME = "QUAService";

        /// <summary>
        /// Appends option to both shared names, so it affects accessers created and commands sent
        /// after it; each construction appends again.
        /// </summary>
        public ServiceInfo(string option)
        {
            PIPE_NAME += option;
            SERVICE_NAME += option;
        }
    }

    class QuaupdserviceAccesser
    {
        private ServiceController sc;
        public ServiceControllerStatus status => sc.Status;

        public QuaupdserviceAccesser()
        {
            // The service name is read only once here, so later ServiceInfo changes do not reach
            // this controller.
            sc = new ServiceController(ServiceInfo.SERVICE_NAME);
        }

        ~QuaupdserviceAccesser()
        {
            sc.Dispose();
        }

        public void WaitForStatus(ServiceControllerStatus status)
        {
            // Blocks with no time limit until the service reaches the given status.
            sc.WaitForStatus(status);
        }

        public void agentStart()
        {
            CheckResponse(SendCommand("{\"operation\":\"agent_start\"}"));
        }

        public void agentStop()
        {
            CheckResponse(SendCommand("{\"operation\":\"agent_stop\"}"));
        }

        public void updaterReloadConfig()
        {
            CheckResponse(SendCommand("{\"operation\":\"updater_config_update\"}"));
        }

        /// <summary>
        /// Throws unless the service replied success: a failed reply with its message, "timeout"
        /// or an exception message as it is.
        /// </summary>
        private static void CheckResponse(string response)
        {
            // Replies are JSON objects, so text that does not start with a brace is taken as
            // SendCommand's error text and thrown as it is.
            if (!response.StartsWith("{"))
            {
                throw new Exception(response);
            }
            JObject reply = JObject.Parse(response);
            if ((string)reply["status"] != "success")
            {
                throw new Exception((string)reply["message"]);
            }
        }

        /// <summary>
        /// Every failure comes back as a string: "timeout" or an exception message, which
        /// CheckResponse tells apart from a service reply.
        /// </summary>
        public static string SendCommand(string operation)
        {
            try
            {
                using (var pipe = new NamedPipeClientStream(".", ServiceInfo.PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    // Waits up to 60 seconds for the server; a timeout is caught below and
                    // returned as "timeout".
                    pipe.Connect(60 * 1000);

                    string response;

                    // leaveOpen is true so that disposing the writer keeps the pipe open for the
                    // read. Write sends a length-prefixed UTF-8 string, and the reply is read back
                    // the same way.
                    using (var writeStream = new BinaryWriter(pipe, new UTF8Encoding(), true))
                    {
                        writeStream.Write(operation);
                    }

                    using (var readStream = new BinaryReader(pipe, new UTF8Encoding(), true))
                    {
                        response = readStream.ReadString();
                    }

                    pipe.Dispose();

                    return response;
                }
            }

            catch (System.TimeoutException)
            {
                return "timeout";
            }
            catch (Exception exp)
            {
                return exp.Message;
            }
        }
    }
}
