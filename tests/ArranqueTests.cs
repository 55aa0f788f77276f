/*
 * Builds the scene through Escenario from four sources: the default data folder, an empty
 * temporary folder, a copy with one texture removed, and a local HTTP server. Each test checks the
 * host's Listo flag and the console text it captured. Expected counts, titles and positions come
 * from paseo.json, read separately, so the tests follow the data rather than fixed numbers.
 * Escenario is disposed at the end of every block to restore Console.Out before the next build.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Paseo.Tests
{
    /// <summary>El arranque, como lo hace el anfitrión: desde una carpeta o desde una URL.</summary>
    public class ArranqueTests
    {
        /// <summary>
        /// The exact loading-screen text when paseo.json can't be read. The empty-folder case and
        /// the unreachable-URL case both expect it.
        /// </summary>
        const string SinCatalogo = "No se encontró StreamingAssets/Paseo/paseo.json (correr herramientas/paseo.py)";

        static PaseoDatos Catalogo() =>
            JsonUtility.FromJson<PaseoDatos>(File.ReadAllText(Path.Combine(Escenario.Datos, "Paseo", "paseo.json")));

        /// <summary>
        /// Only the prefix is compared because it stops at "camino de ", so the path length that
        /// follows never matters; 3 stops holding 2, 4 and 1 pieces give "[Paseo] Listo: 3 paradas,
        /// 7 obras, camino de ".
        /// </summary>
        static string Listo(PaseoDatos d) =>
            "[Paseo] Listo: " + d.paradas.Length + " paradas, " + d.paradas.Sum(p => p.piezas.Length) + " obras, camino de ";

        [Fact]
        public void ArmaElPaseoEnteroDesdeLaCarpeta()
        {
            var datos = Catalogo();
            using var e = new Escenario();
            Assert.True(e.Anfitrion.Listo);
            Assert.Contains(Listo(datos), e.Salida);
            Assert.DoesNotContain("Falta la textura", e.Salida);
            // Orden returns only what these two commands print, so the title must come from the
            // screen dump and not from the startup log.
            Assert.Contains(datos.titulo, e.Orden("esperar 1", "pantalla"));
            for (int i = 0; i < datos.paradas.Length; i++)
            {
                var parada = e.Rec.Paradas[i];
                var nudo = datos.camino[datos.paradas[i].nudo];
                // Each stop is matched to its catalog knot by index, with the knot's height set to
                // zero, and must lie within 0.5 units of it.
                Assert.True(Vector3.Distance(parada.Punto, new Vector3(nudo.x, 0f, nudo.z)) < 0.5f);
                // Sequence equality also checks order, so pieces must keep the catalog order.
                Assert.Equal(datos.paradas[i].piezas.Select(p => p.id), parada.Piezas.Select(p => p.Datos.id));
            }
        }

        /// <summary>
        /// The true argument includes inactive objects. Only trees placed directly under "Mundo"
        /// count.
        /// </summary>
        static Vector3[] Arboles() =>
            Object.FindObjectsOfType<Transform>(true).Where(t => t.name == "arbol" && t.parent.name == "Mundo").Select(t => t.position).ToArray();

        [Fact]
        public void ArmarloOtraVezPlantaLosMismosArboles()
        {
            Vector3[] primera;
            // The first build is disposed before the second. The exact equality then requires
            // identical tree positions on every build.
            using (new Escenario()) primera = Arboles();
            using (new Escenario()) Assert.Equal(primera, Arboles());
        }

        [Fact]
        public void SinCatalogoSeQuedaEnLaPantallaDeCarga()
        {
            var vacia = Directory.CreateTempSubdirectory().FullName;
            using var e = new Escenario(vacia);
            Assert.False(e.Anfitrion.Listo);
            Assert.Contains(SinCatalogo, e.Orden("pantalla"));
        }

        [Fact]
        public void UnaTexturaQueFaltaSeAvisaYSigue()
        {
            var copia = Directory.CreateTempSubdirectory().FullName;
            // Copies the whole data tree so that the removed texture is the only difference from a
            // normal run.
            foreach (var f in Directory.GetFiles(Escenario.Datos, "*", SearchOption.AllDirectories))
            {
                var destino = Path.Combine(copia, Path.GetRelativePath(Escenario.Datos, f));
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                File.Copy(f, destino);
            }
            File.Delete(Path.Combine(copia, "Paseo", "obras", "mate", "dorso.png"));
            using var e = new Escenario(copia);
            // The warning names the path relative to the Paseo folder, and the build still
            // finishes.
            Assert.Contains("[Paseo] Falta la textura obras/mate/dorso.png", e.Salida);
            Assert.True(e.Anfitrion.Listo);
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port, which is released and reused. A second call yields
        /// a port that nothing listens on.
        /// </summary>
        static int PuertoLibre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }

        [Fact]
        public void ArmaElPaseoDesdeUnaUrl()
        {
            int puerto = PuertoLibre();
            using var servidor = new HttpListener();
            servidor.Prefixes.Add("http://127.0.0.1:" + puerto + "/");
            servidor.Start();
            // A background loop maps each request path onto Raiz and returns 404 for missing
            // files, standing in for a web host of the data folder.
            _ = Task.Run(async () =>
            {
                while (servidor.IsListening)
                {
                    var c = await servidor.GetContextAsync();
                    var ruta = Path.Combine(Escenario.Raiz, c.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(ruta)) await c.Response.OutputStream.WriteAsync(File.ReadAllBytes(ruta));
                    else c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            });
            using (var e = new Escenario("http://127.0.0.1:" + puerto + "/StreamingAssets"))
            {
                Assert.True(e.Anfitrion.Listo);
                Assert.Contains(Listo(Catalogo()), e.Salida);
            }
            // A fresh port with no server behind it, so every fetch fails and the host stays on
            // the loading screen.
            using (var e = new Escenario("http://127.0.0.1:" + PuertoLibre() + "/StreamingAssets"))
            {
                Assert.False(e.Anfitrion.Listo);
                Assert.Contains(SinCatalogo, e.Orden("pantalla"));
            }
        }
    }
}
