/*
 * Keeps one shared boolean flag, false when the static instance is created and reached through
 * getInstance.
 */
namespace brarezo
{
    class AutoUpdateStatus
    {
        private static AutoUpdateStatus instance = new AutoUpdateStatus();
        public bool status {
            set;
            get;
        }
        public AutoUpdateStatus()
        {
            status = false;
        }
        public static AutoUpdateStatus getInstance()
        {
            return instance;
        }

    }
}
