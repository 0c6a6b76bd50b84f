/*
 * Holds a rollback's progress as operation, status and message strings in one static instance.
 * AgentRollback writes the instance and getStatus serialises it to JSON with DynamicJson.
 */
using Codeplex.Data;
using System;

namespace brarezo
{
    class AgentRollbackStatus
    {
        private static AgentRollbackStatus instance = new AgentRollbackStatus();
        public String id { set; get; }
        public String operation { set; get; }
        public String status { set; get; }
        public String message { get; set; }
        public AgentRollbackStatus()
        {
            // The id is a millisecond timestamp taken once at construction; the resetting overload
            // never changes it.
            id = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            operation = "stop";
            status = "doing";
            message = "";
        }
        public static AgentRollbackStatus getInstance()
        {
            return instance;
        }
        /// <summary>
        /// The string argument is not read. This overload resets the shared instance to stop/doing
        /// with an empty message before a new rollback.
        /// </summary>
        public static AgentRollbackStatus getInstance(String set)
        {
            instance.operation = "stop";
            instance.status = "doing";
            instance.message = "";
            return instance;
        }
        public String getStatus()
        {
            // Only operation, status and message go into the JSON; id is left out.
            dynamic json = new DynamicJson();
            json.operation = operation;
            json.status = status;
            json.message = message;
            return json.ToString();
        }
    }
}
