/*
 * Holds the service name, display name and description for installing the service, filled from
 * Label constants, with Description taking the display name; one eagerly created instance is
 * shared through GetInstans.
 */
namespace brarezo
{
    class InstallInfo
    {
        private static InstallInfo instance = new InstallInfo();
        
        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }
        
        public InstallInfo()
        {
            ServiceName = Label.SERVICE_NAME;
            DisplayName = Label.DISPLAY_NAME;
            Description = Label.DISPLAY_NAME;
        }

        public static InstallInfo GetInstans()
        {
            return instance;
        }
    }
}
