/*
 * Compares the installed agent version with the server's release version and returns both, the
 * release note for the local version and an isUpdate flag as a string dictionary; errors are
 * logged and rethrown.
 */
using System.Collections.Generic;

namespace brarezo
{
    class UpdateDialogInfo
    {
        private Logger logger;

        public UpdateDialogInfo()
        {
            logger = Logger.getInstance();
        }
        public Dictionary<string, string> getUpdateInfo()
        {
            try
            {
                Dictionary<string, string> updateInfo = new Dictionary<string, string>();
                AgentOparation ao = new AgentOparation();
                string localVersion = ao.getAgentVersion();
                // Throws on a malformed version string, which reaches the catch below.
                System.Version localV = new System.Version(localVersion);
                updateInfo.Add("localVersion", localVersion);
                GateHttpService gs = new GateHttpService();
                var getV = gs.version(@"/update/releaseModuleVersion", null);
                var serV = new System.Version(getV.version);
                updateInfo.Add("serverVersion", getV.version);
                var getRN = gs.releasenote(@"/update/releaseNote/" + localV.ToString(), null);
                updateInfo.Add("releaseNote", getRN.releasenote);
                // System.Version compares numerically per component: local 1.2.0 against server
                // 1.10.0 gives true, since 2 < 10.
                updateInfo.Add("isUpdate", localV.CompareTo(serV) == -1 ? "true" : "false");
                return updateInfo;
            }
            catch (System.Exception e)
            {
                logger.error(e);
                throw e;
            }
        }
    }
}
