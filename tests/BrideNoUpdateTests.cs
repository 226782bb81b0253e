/*
 * Tests BrideNoUpdate.getUltima and getUrl against a local HTTP server started once for the class.
 * The server answers the version path with the JSON last set by servir, returns 404 for any path
 * containing "falta", and echoes other paths as "contenido <path>". The static constructor points
 * Program.APPSERVER and APPDIR at that server and a random temp folder, and each test rebuilds the
 * bin folder with enDisco before calling getUltima.
 */
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace EvveLia
{
    public class BrideNoUpdateTests
    {
        static string version;
        static readonly string bin;

        static BrideNoUpdateTests()
        {
            // Binding port 0 makes the OS choose a free port, and the listener is stopped so
            // HttpListener can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            HttpListener servidor = new HttpListener();
            servidor.Prefixes.Add(url + "/");
            servidor.Start();
            // A background thread does not keep the test process alive once the tests end.
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext c = servidor.GetContext();
                    string ruta = c.Request.Url.AbsolutePath;
                    // For example, /m/app.html gets "contenido /m/app.html", while a null version
                    // sends an empty body with status 404.
                    string cuerpo = ruta == "/rest3/app/version" ? version : ruta.Contains("falta") ? null : "contenido " + ruta;
                    byte[] bytes = Encoding.UTF8.GetBytes(cuerpo ?? "");
                    c.Response.StatusCode = cuerpo == null ? 404 : 200;
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            Program.APPSERVER = url;
            Program.APPDIR = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            bin = Program.APPDIR + "/bin";
        }

        static void enDisco(params string[] versiones)
        {
            // The whole folder is removed first, so only the listed version folders exist
            // afterwards.
            if (Directory.Exists(Program.APPDIR)) Directory.Delete(Program.APPDIR, true);
            Directory.CreateDirectory(bin);
            foreach (string v in versiones) Directory.CreateDirectory(bin + "/" + v);
        }

        static void servir(string mensaje, string id, params string[] archivos)
        {
            // The anonymous object takes its property names from the parameters, giving JSON such
            // as {"mensaje":"OK","id":"2","archivos":[...]}.
            version = JsonConvert.SerializeObject(new { mensaje, id, archivos });
        }

        [Fact]
        public void descargaLaVersionNueva()
        {
            enDisco("1");
            servir("OK", "2", "/app.html", "/js/app.js");
            Assert.Equal("2", BrideNoUpdate.getUltima(false));
            Assert.Equal("contenido /m/app.html", File.ReadAllText(bin + "/2/app.html"));
            Assert.Equal("contenido /m/js/app.js", File.ReadAllText(bin + "/2/js/app.js"));
            // cordova.js is not served; it must match the copy in the local www folder.
            Assert.Equal(File.ReadAllText("www/cordova.js"), File.ReadAllText(bin + "/2/cordova.js"));
            Assert.Equal(bin + "/2/app.html", BrideNoUpdate.getUrl("2").LocalPath);
        }

        [Fact]
        public void sinServidorQuedaLaUltimaLocal()
        {
            // The folders are created out of order, so expecting "3" shows the choice does not
            // follow creation order.
            enDisco("1", "3", "2");
            version = null;
            Assert.Equal("3", BrideNoUpdate.getUltima(false));
            // An "ERROR" message keeps the local "3" and adds no folder.
            servir("ERROR", "4", "/app.html");
            Assert.Equal("3", BrideNoUpdate.getUltima(false));
            Assert.Equal(3, Directory.GetDirectories(bin).Length);
        }

        [Fact]
        public void alDiaSoloDescargaSiSeFuerza()
        {
            enDisco("2");
            servir("OK", "2", "/app.html");
            Assert.Equal("2", BrideNoUpdate.getUltima(false));
            Assert.False(File.Exists(bin + "/2/app.html"));
            Assert.Equal("2", BrideNoUpdate.getUltima(true));
            Assert.True(File.Exists(bin + "/2/app.html"));
        }

        /// <summary>
        /// The cases cover an id that leaves bin, a file path that leaves the version folder, a
        /// missing file for a new id, and a forced update of the current id with a missing file.
        /// </summary>
        [Theory]
        [InlineData("../x", "/app.html")]
        [InlineData("2", "/../../x")]
        [InlineData("2", "/js/falta.js")]
        [InlineData("1", "/js/falta.js")]
        public void rechazaYQuedaLaLocal(string id, string archivo)
        {
            enDisco("1");
            servir("OK", id, "/app.html", archivo);
            Assert.Equal("1", BrideNoUpdate.getUltima(true));
            Assert.Equal(new[] { bin + "/1" }, Directory.GetDirectories(bin));
            Assert.False(Directory.Exists(Program.APPDIR + "/x"));
        }
    }
}
