/*
 * Holds the state the wizard pages share: the settings path, the page answers AgentJsonWriter
 * writes, and the page order.
 */
namespace qua_setting_wiz
{
    public class MyDataContext
    {
        public string qua_setting_wiz_json_path { get; set; }

        public string agentkey { get; set; }
        public string localfile_folderpath { get; set; }

        public string localhttp_authpath { get; set; }

        public PageOrder po { get; set; }

        public MyDataContext()
        {
        }
    }
}
