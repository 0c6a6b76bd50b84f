/*
 * Holds update progress and an isUpdating flag in one static instance. AgentUpdate writes
 * operation, status and message as it runs, AgentRollback clears isUpdating, and getStatus
 * serialises the three strings to JSON.
 */
using Codeplex.Data;
using System;

namespace brarezo
{
    class AgentUpdateStatus
    {
        private static AgentUpdateStatus instance = new AgentUpdateStatus();
        public String id { set; get; }
        public String operation { set; get; }
        public String status { set; get; }
        public String message { get; set; }
        /// <summary>
        /// Set true only by the getInstance(String) overload; cleared when an update succeeds and
        /// at the end of every rollback.
        /// </summary>
        public bool isUpdating { set; get; }
        public AgentUpdateStatus()
        {
            id = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            operation = "stop";
            status = "doing";
            message = "";
        }
        public static AgentUpdateStatus getInstance()
        {
            return instance;
        }
        /// <summary>
        /// The argument is not read. This overload resets progress and marks an update as running.
        /// </summary>
        public static AgentUpdateStatus getInstance(String set)
        {
            instance.operation = "stop";
            instance.status = "doing";
            instance.message = "";
            instance.isUpdating = true;
            return instance;
        }
        public String getStatus()
        {
            // id and isUpdating are left out of the JSON.
            dynamic json = new DynamicJson();
            json.operation = operation;
            json.status = status;
            json.message = message;
            return json.ToString();
        }
    }
}
