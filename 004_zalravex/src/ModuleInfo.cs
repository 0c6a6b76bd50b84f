/*
 * Holds a module's name and version as two settable strings, set together by the constructor.
 */
namespace zalravex
{
    class ModuleInfo
    {
        public string name { get; set; }
        public string version { get; set; }
        public ModuleInfo(string name, string version)
        {
            this.name = name;
            this.version = version;
        }
    }
}
