/*
 * Adds and starts the lab on a fully built tour, then checks its console output: exactly one line
 * per piece and angle, the title-and-detail line for each piece, and a final count. No "[Lab]"
 * text may appear before the lab is added.
 */
using System.Linq;
using Xunit;

namespace Paseo.Tests
{
    public class LabTests
    {
        /// <summary>El laboratorio sobre el recorrido que armó el Arranque, agregado y empezado como lo hace el Arranque con -lab.</summary>
        [Fact]
        public void ElLaboratorioRecorreCadaParadaObraYAngulo()
        {
            using var e = new Escenario();
            Assert.DoesNotContain("[Lab]", e.Salida);
            e.Rec.AutoInicio = false;
            e.Anfitrion.Objeto.AddComponent<RecorridoLab>().Empezar(e.Rec);
            // Esperar advances simulated frames, up to 400 seconds of them.
            Assert.True(e.Esperar(() => e.Salida.Contains("[Lab] Listo"), 400f));
            var vistas = e.Salida.Split('\n').Where(l => l.StartsWith("[Lab] Parada")).ToArray();
            // Ten pieces and four angles, for example, give 40 expected lines.
            int esperadas = e.Rec.Paradas.Sum(p => p.Piezas.Count) * Recorrido.Angulos.Length;
            Assert.Equal(esperadas, vistas.Distinct().Count());
            // Equal distinct and total counts mean no view is printed twice.
            Assert.Equal(esperadas, vistas.Length);
            Assert.Contains("[Lab] Listo: " + esperadas + " vistas", e.Salida);
            foreach (var p in e.Rec.Paradas.SelectMany(p => p.Piezas))
                Assert.Contains("[Lab] Parada " + p.Parada.Numero + " · " + p.Datos.titulo + " · Detalle", vistas);
            Assert.DoesNotContain("Hacia la parada", string.Join("\n", Escenario.Objeto("viaje").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text)));
        }
    }
}
