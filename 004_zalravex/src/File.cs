using System.Text;

namespace zalravex
{
    /// <summary>
    /// File access used by Label.
    /// </summary>
    class File
    {
        public bool CheckFile(string path)
        {
            return System.IO.File.Exists(path);
        }

        public string read(string path)
        {
            return System.IO.File.ReadAllText(path, Encoding.UTF8);
        }
    }
}
