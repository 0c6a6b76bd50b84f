/*
 * Thin wrappers over System.IO for the updater. They cover existence checks, UTF-8 text reads,
 * UTF-8 config writes without a byte order mark, and byte writes. They also cover recursive folder
 * move and delete, and zip extraction that overwrites existing files.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace brarezo
{
    /// <summary>
    /// File and folder operations of the updater; paths are full paths.
    /// </summary>
    class File
    {
        public bool CheckFile(string path)
        {
            return System.IO.File.Exists(path);
        }

        public bool CheckFolder(string path)
        {
            return Directory.Exists(path);
        }

        public string read(string path)
        {
            return System.IO.File.ReadAllText(path, Encoding.UTF8);
        }

        public void writeConfig(string path, string content)
        {
            System.IO.File.WriteAllText(path, content, new UTF8Encoding(false));
        }

        public void writeFile(string path, byte[] data)
        {
            System.IO.File.WriteAllBytes(path, data);
        }

        /// <summary>
        /// フォルダを移動する
        /// </summary>
        public void move(string src, string dest)
        {
            Directory.Move(src, dest);
        }

        /// <summary>
        /// フォルダを中身ごと削除する
        /// </summary>
        public void delete(string path)
        {
            // Removes subfolders and files too; a folder that does not exist throws.
            Directory.Delete(path, true);
        }

        /// <summary>
        /// zipを展開する。既にあるファイルは上書きする。
        /// </summary>
        public void unzip(string zipPath, string destFolder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipPath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(destFolder, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    // Entries with an empty Name are folder entries, such as "bin/", so only their
                    // folder is created. For example, "bin/app.dll" first makes destFolder\bin,
                    // then extracts the file there.
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(path, true);
                    }
                }
            }
        }
    }
}
