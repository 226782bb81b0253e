/*
 * Keeps a local copy of the app's HTML files under a bin folder, with one subfolder per version,
 * and updates it from the server. getUltima takes the highest local folder name from getLocal and
 * asks the server for the current version id and its file list. If no local copy exists, the local
 * one is older, or an update is forced, it calls descargarVersion. That creates the folder, copies
 * cordova.js and downloads each file, using estaDentro to keep every path inside the folder.
 * getUrl turns the chosen version name into a file URI for its app.html.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace EvveLia
{
    class BrideNoUpdate
    {
        /// <summary>
        /// Both fields are read from Program once, when this class is first used.
        /// </summary>
        private static string serverEvronia = Program.APPSERVER;
        private static string rutalocal = Program.APPDIR + "/bin";

        public static Uri getUrl(string ver)
        {
            // GetFullPath makes the path absolute, which the Uri constructor needs to build a file
            // URI.
            return new Uri(Path.GetFullPath(rutalocal + "/" + ver + "/app.html"));
        }

        /// <returns>version</returns>
        public static string getUltima(bool forzar)
        {
            // getLocal runs outside the try, so its exceptions, such as a missing bin folder,
            // reach the caller.
            string verlocal = getLocal();

            try
            {
                string jsonResponse = HttpUtil.doPost(serverEvronia + "/rest3/app/version", new Dictionary<string, string>());
                JObject data = JsonConvert.DeserializeObject<JObject>(jsonResponse);
                if (((string)data["mensaje"]).Equals("OK"))
                {
                    string idver = (string)data["id"];
                    // Versions are compared as strings, not numbers: local "2" against server "10"
                    // gives "2" as newer, so nothing is downloaded unless forzar is set.
                    if (verlocal == null || verlocal.CompareTo(idver) < 0 || forzar)
                    {
                        string id = descargarVersion(idver, (JArray)data["archivos"]);
                        if (id != null)
                        {
                            return id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // Null when no local version exists and the server step failed.
            return verlocal;

        }

        private static string descargarVersion(string id, JArray archivos)
        {
            string newPath = rutalocal + "/" + id;
            // Rejects ids that resolve outside bin, such as ones containing "..".
            if (String.IsNullOrEmpty(id) || !estaDentro(newPath, rutalocal))
            {
                Console.WriteLine("Version no valida : " + id);
                return null;
            }
            // Remembered so the cleanup below deletes only a folder this call created.
            bool existia = Directory.Exists(newPath);
            try
            {
                Directory.CreateDirectory(newPath);
                Console.WriteLine("Ruta creada : " + newPath);
                String jsdoc = Environment.CurrentDirectory + "/www/cordova.js";
                Console.WriteLine(jsdoc);
                File.Copy(jsdoc, newPath + "/cordova.js", true);
                using (WebClient client = new WebClient())
                foreach (JValue archivo in archivos)
                {
                    String source = serverEvronia + "/m" + archivo.ToString();
                    // Names are appended directly, so each listed file must begin with a
                    // separator.
                    String destino = newPath + archivo.ToString();
                    if (!estaDentro(destino, newPath))
                    {
                        throw new InvalidDataException("Ruta fuera de la carpeta de la version : " + archivo.ToString());
                    }
                    // Searching from index 2 skips the leading slash, and each later slash ends a
                    // parent folder. For "/js/lib/a.js" this creates "/js" (ib 3), then "/js/lib"
                    // (ib 7), and the next search returns -1.
                    int ib = archivo.ToString().IndexOf("/", 2);
                    while (ib > 0)
                    {
                        string carpeta = newPath + archivo.ToString().Substring(0, ib);
                        if (!Directory.Exists(carpeta))
                        {
                            Directory.CreateDirectory(carpeta);
                        }
                        ib = archivo.ToString().IndexOf("/", ib + 2);
                    }
                    Console.WriteLine("Descargando : " + source + " > " + destino);
                    client.DownloadFile(source, destino);
                }
                return id;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // An existing folder is kept, with any files already downloaded into it.
                if (!existia)
                {
                    Directory.Delete(newPath, true);
                }
            }
            return null;
        }

        private static String getLocal()
        {
            String ultimo = null;
            string[] versiones = Directory.GetDirectories(rutalocal);
            foreach(string ver in versiones)
            {
                // Drops the bin path and one separator to leave the bare folder name.
                string v = ver.Substring(rutalocal.Length + 1);
                if(ultimo == null || v.CompareTo(ultimo) > 0)
                {
                    ultimo = v;
                }
            }
            return ultimo;
        }

        private static bool estaDentro(string ruta, string baseDir)
        {
            // The trailing separator stops base "bin/1" from matching "bin/10/x". The check
            // ignores letter case.
            string b = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(ruta).StartsWith(b, StringComparison.OrdinalIgnoreCase);
        }

        private static void CreateDirectoryRecursively(string path)
        {
            // Splits only on backslashes and rebuilds each prefix with Path.Combine, creating each
            // missing level in turn.
            string[] pathParts = path.Split('\\');

            for (int i = 0; i < pathParts.Length; i++)
            {
                if (i > 0)
                    pathParts[i] = Path.Combine(pathParts[i - 1], pathParts[i]);

                if (!Directory.Exists(pathParts[i]))
                    Directory.CreateDirectory(pathParts[i]);
            }
        }
    }
}
