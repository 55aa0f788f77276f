/*
 * Checks the synthesized sounds through the "♪ name" lines in the scene output, and checks the
 * clips directly through their AudioSources. Veces counts whole lines including the newline, so
 * each play of a sound counts once.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Paseo.Tests
{
    /// <summary>Los sonidos sintetizados y el botón y la tecla que los apagan.</summary>
    public class SonidoTests
    {
        static int Veces(string salida, string sonido) => Regex.Matches(salida, "♪ " + sonido + "\n").Count;

        [Fact]
        public void SuenanLosEventosYVLosApaga()
        {
            using var e = new Escenario();
            // At startup, the flag sound plays once per piece of the first stop.
            Assert.Equal(e.Rec.Paradas[0].Piezas.Count, Veces(e.Salida, "flameo"));
            Assert.Equal(1, Veces(e.Orden("boton Saltos"), "clic"));
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            Assert.Equal(1, Veces(e.Salida, "campana"));
            Assert.Equal(1, Veces(e.Orden("tecla F"), "vuelta"));
            Assert.Equal(1, Veces(e.Orden("tecla L"), "llegada"));
            Assert.Equal(1, Veces(e.Orden("tecla N"), "vuelta"));
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            // V mutes sound: the screen shows "Sonido: no" and no ♪ line is written for flip,
            // arrival or jump. The button with that label turns sound back on, and the next click
            // turns it off again.
            var callado = e.Orden("tecla V", "pantalla", "tecla F", "tecla L", "tecla N");
            Assert.False(Sonido.Instancia.Activo);
            Assert.Contains("Sonido: no", callado);
            Assert.DoesNotContain("♪", callado);
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            var vuelve = e.Orden("boton Sonido: no", "pantalla", "tecla F");
            Assert.Contains("Sonido: sí", vuelve);
            Assert.Equal(1, Veces(vuelve, "vuelta"));
            Assert.Contains("Sonido: no", e.Orden("boton Sonido: sí", "pantalla"));
        }

        [Fact]
        public void CadaSonidoSuenaYDuraLoQueDebe()
        {
            using var e = new Escenario();
            // The sources under the sound object plus the one on the first piece cover five clips.
            // Each clip must have its expected length in seconds and a peak above 0.1 but not
            // above 1.
            var fuentes = Sonido.Instancia.GetComponentsInChildren<AudioSource>()
                .Concat(new[] { e.Rec.Paradas[0].Piezas[0].GetComponent<AudioSource>() });
            var largos = fuentes.ToDictionary(f => f.clip.name, f => f.clip.length);
            Assert.Equal(new[] { "campana", "clic", "flameo", "llegada", "vuelta" }, largos.Keys.OrderBy(k => k));
            foreach (var (nombre, segundos) in new[] { ("clic", 0.05f), ("campana", 1.6f), ("vuelta", 0.35f), ("llegada", 0.9f), ("flameo", 2f) })
                Assert.Equal(segundos, largos[nombre], 3);
            foreach (var f in fuentes)
            {
                var muestras = new float[f.clip.samples];
                f.clip.GetData(muestras, 0);
                Assert.True(muestras.Max(Mathf.Abs) > 0.1f, f.clip.name);
                Assert.True(muestras.Max(Mathf.Abs) <= 1f, f.clip.name);
            }
        }
    }
}
