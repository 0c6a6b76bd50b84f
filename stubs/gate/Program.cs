// Stand-in for the gate server (it can't be had here): serves the update routes on
// http://127.0.0.1:PORT/ from a folder holding, for the agent (agent/) and the updater (updater/),
// a file "version", release notes "releasenote/VERSION.txt" and the module "module.zip".
// The agent module is split into chunks a, b, c, ... of CHUNK bytes; every piece of data is sent
// as base64 with the upper-case hex SHA-256 of that base64 text.
// Usage: gate.exe PORT FOLDER [CHUNK]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace gate
{
    static class Program
    {
        static string folder;
        static int chunk;

        static void Main(string[] args)
        {
            folder = args[1];
            chunk = args.Length > 2 ? int.Parse(args[2]) : 1024;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("gate: listening on 127.0.0.1:" + args[0] + ", serving " + folder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                object reply = null;
                try
                {
                    reply = Route(path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (IOException)
                {
                }
                Console.WriteLine("gate: GET " + path + (reply == null ? " 404" : " 200"));
                context.Response.StatusCode = reply == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(reply == null ? "" : JsonConvert.SerializeObject(reply));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The reply for /update/NAME[/ARG], or null where nothing is there.
        /// </summary>
        static object Route(string[] parts)
        {
            if (parts.Length < 2 || parts[0] != "update") return null;
            string arg = parts.Length > 2 ? parts[2] : null;
            switch (parts[1])
            {
                case "releaseModuleVersion": return new { version = Read("agent", "version") };
                case "releaseUpdaterModuleVersion": return new { version = Read("updater", "version") };
                case "releaseNote": return new { releasenote = Read("agent", "releasenote", arg + ".txt") };
                case "updaterReleaseNote": return new { releasenote = Read("updater", "releasenote", arg + ".txt") };
                case "releaseUpdaterModule": return Data(System.IO.File.ReadAllBytes(Path.Combine(folder, "updater", "module.zip")));
                case "releaseModule":
                    byte[] module = System.IO.File.ReadAllBytes(Path.Combine(folder, "agent", "module.zip"));
                    int index = arg.Length == 1 ? arg[0] - 'a' : -1;
                    int count = Math.Max(1, (module.Length + chunk - 1) / chunk);
                    if (index < 0 || index >= count) return null;
                    var piece = Data(module.Skip(index * chunk).Take(chunk).ToArray());
                    piece["end"] = index == count - 1 ? 1 : 0;
                    return piece;
                default: return null;
            }
        }

        static string Read(params string[] path)
        {
            return System.IO.File.ReadAllText(Path.Combine(folder, Path.Combine(path))).Trim();
        }

        static Dictionary<string, object> Data(byte[] bytes)
        {
            string base64 = Convert.ToBase64String(bytes);
            using (var sha = SHA256.Create())
            {
                string checksum = string.Concat(sha.ComputeHash(Encoding.ASCII.GetBytes(base64)).Select(b => b.ToString("X2")));
                return new Dictionary<string, object> { { "checksum", checksum }, { "data", base64 } };
            }
        }
    }
}
