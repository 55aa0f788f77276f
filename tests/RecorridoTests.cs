/*
 * Drives a running scene through Escenario and checks the visible text, the camera position, the
 * state exposed by Rec, and the sound markers in the output. Orden sends command strings in order:
 * waits, key presses, button clicks and "pantalla" for the screen text. Esperar polls a condition
 * and reports whether it became true. Each test builds its own Escenario in a using declaration,
 * so it is disposed when the test ends. Sounds show up as "♪ name" text in the output, so a slice
 * of Salida taken after a known length isolates the sounds from one moment.
 */
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

namespace Paseo.Tests
{
    /// <summary>La intro, el paseo guiado, la inspección, los saltos, los modos, la ayuda y la vida de las piezas.</summary>
    public class RecorridoTests
    {
        /// <summary>
        /// Help line shared by every inspection context. Tests append the context suffix (Space, N
        /// / P, or Esc) and search for the whole string, so the wording here and on screen must
        /// change together.
        /// </summary>
        const string AyudaPieza = "Arrastrá para girar · rueda: acercar · 1–5: ángulos · F: dar vuelta · ← →: otra obra · L: simular una llegada";

        /// <summary>
        /// Horizontal orbit angle of the inspection camera, looked up by object name on each read.
        /// The angle tests compare it in degrees against the presets; for example, the back view
        /// lands near ±180.
        /// </summary>
        static float Orbita => Escenario.Objeto("Cam inspeccion").GetComponent<CinemachineOrbitalFollow>().HorizontalAxis.Value;

        [Fact]
        public void LaIntroBajaDelDronYViajaSolaALaPrimeraParada()
        {
            using var e = new Escenario();
            // One second in, the intro is still running: its title is on screen and the camera is
            // high above the ground (y > 30).
            var pantalla = e.Orden("esperar 1", "pantalla");
            Assert.Contains("Un recorrido por emoji y stickers, de parada en parada", pantalla);
            Assert.True(e.Camara.y > 30f);
            Assert.True(e.Rec.EnIntro);
            // Six more seconds end the intro with no input. The walk toward stop 1 has started,
            // and the camera is down at eye level (y < 2).
            pantalla = e.Orden("esperar 6", "pantalla");
            Assert.False(e.Rec.EnIntro);
            Assert.True(e.Rec.Viajando);
            Assert.True(e.Camara.y < 2f);
            Assert.Contains("Hacia la parada 1 · Avenida de los estandartes", pantalla);
        }

        [Fact]
        public void ElPaseoGuiadoRecorreElCaminoYLlegaConLaCampana()
        {
            using var e = new Escenario();
            // Wait for the intro to hand over to travelling before measuring any movement.
            Assert.True(e.Esperar(() => e.Rec.Viajando));
            e.Orden("esperar 2");
            var antes = e.Camara;
            e.Orden("esperar 3");
            // Both samples must lie within 0.3 of the path at the guided eye height of 1.62. Three
            // seconds apart they must also differ by more than 5 units, which proves the camera
            // travels rather than stands still.
            foreach (var c in new[] { antes, e.Camara })
            {
                Assert.True(Arranque.Camino.DistanciaAlCamino(c) < 0.3f);
                Assert.Equal(1.62f, c.y, 2);
            }
            Assert.True(Vector3.Distance(antes, e.Camara) > 5f);
            // Output length before the arrival, so the bell check reads only text written
            // afterwards.
            var llegada = e.Salida.Length;
            Assert.True(e.Esperar(() => e.Rec.Pieza != null));
            Assert.Contains("♪ campana", e.Salida.Substring(llegada));
            var dolly = Escenario.Objeto("Cam paseo guiado").GetComponent<CinemachineSplineDolly>();
            // On arrival, the dolly must rest at the spline parameter that Camino.T gives for the
            // first stop's distance. The inspected piece must be that stop's first piece.
            Assert.Equal(Arranque.Camino.T(e.Rec.Paradas[0].Distancia), dolly.CameraPosition, 3);
            Assert.Same(e.Rec.Paradas[0].Piezas[0], e.Rec.Pieza);
            Assert.Contains("Cara sonriente", e.Orden("esperar 0.5", "pantalla"));
            // Space, Enter and the on-screen button are three equivalent ways to leave the piece
            // for the next stop. Each one is used only after the previous arrival has been
            // awaited.
            Assert.Contains("Hacia la parada 2 · Pedestal de los retratos", e.Orden("tecla Space", "esperar 0.5", "pantalla"));
            Assert.True(e.Esperar(() => e.Rec.Pieza != null));
            Assert.Contains("Hacia la parada 3", e.Orden("tecla Enter", "esperar 0.5", "pantalla"));
            Assert.True(e.Esperar(() => e.Rec.Pieza != null));
            Assert.Contains("Hacia la parada 4", e.Orden("esperar 0.5", "boton Seguir el paseo  →", "esperar 0.5", "pantalla"));
        }

        [Fact]
        public void DespuesDeLaUltimaParadaSigueLaPrimera()
        {
            using var e = new Escenario();
            // Jump mode lands on stop 0 first, and P then wraps backwards to index 5, the last of
            // six.
            e.Orden("boton Saltos");
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            e.Orden("tecla P");
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            Assert.Equal(5, e.Rec.ParadaActual);
            // In guided mode, Space from the last stop heads for stop 1 (index 0) again. The
            // 60-second wait allows for that whole walk.
            Assert.Contains("Hacia la parada 1", e.Orden("boton Paseo guiado", "tecla Space", "esperar 0.5", "pantalla"));
            Assert.True(e.Esperar(() => e.Rec.Pieza != null, 60f));
            Assert.Equal(0, e.Rec.ParadaActual);
        }

        [Fact]
        public void LaFichaLosAngulosLaVueltaYLasOtrasObras()
        {
            using var e = new Escenario();
            Assert.True(e.Esperar(() => e.Rec.Pieza != null));
            var ficha = e.Orden("esperar 0.5", "pantalla");
            // The sheet shows the capitalised stop header, licence and credit, the description,
            // and the piece's place among the stop's four.
            Assert.Contains("PARADA 1 DE 6 · AVENIDA DE LOS ESTANDARTES", ficha);
            Assert.Contains("Licencia CC BY 4.0 · Colección del Paseo", ficha);
            Assert.Contains("Los emoji nacieron como dibujos diminutos", ficha);
            Assert.Contains("Obra 1 de 4 en esta parada", ficha);
            Assert.Contains(AyudaPieza + " · Espacio: seguir", ficha);
            // Keys alternate between the top row and the numpad for i = 0..4; for example, i = 1
            // presses Numpad2. Each key selects angle i and marks the button labelled with its
            // number and its name from Recorrido.Angulos.
            for (int i = 0; i < 5; i++)
            {
                e.Orden("tecla " + (i % 2 == 0 ? "Digit" : "Numpad") + (i + 1));
                Assert.Equal(i, e.Rec.Angulo);
                Assert.True(Escenario.Marcado((i + 1) + " " + Recorrido.Angulos[i]));
            }
            // The third preset, Dorso, is index 2. Once settled, the orbit sits at the back, with
            // |angle| between 179 and 180.
            e.Orden("boton 3 Dorso");
            Assert.Equal(2, e.Rec.Angulo);
            Assert.True(e.Esperar(() => e.Rec.AnguloListo));
            Assert.InRange(Mathf.Abs(Orbita), 179f, 180f);
            // F flips the piece with its sound, and the screen then offers a button to return to
            // the front.
            Assert.Contains("♪ vuelta", e.Orden("tecla F"));
            Assert.True(e.Rec.Pieza.DadaVuelta);
            Assert.Contains("Volver al frente", e.Orden("pantalla"));
            e.Orden("boton Volver al frente");
            Assert.False(e.Rec.Pieza.DadaVuelta);
            // Left from the first of four pieces wraps to index 3, whose sheet has its own credit
            // and lacks the first piece's description. The later controls also wrap: › gives 0, ‹
            // gives 3, then two rights give 0 and 1.
            ficha = e.Orden("tecla LeftArrow", "esperar 0.5", "pantalla");
            Assert.Equal(3, e.Rec.Pieza.Indice);
            Assert.Contains("Licencia CC BY 4.0 · Donado por Club del Sticker", ficha);
            Assert.Contains("Obra 4 de 4 en esta parada", ficha);
            Assert.DoesNotContain("Los emoji nacieron", ficha);
            e.Orden("boton Obra ›");
            Assert.Equal(0, e.Rec.Pieza.Indice);
            e.Orden("boton ‹ Obra", "tecla RightArrow", "tecla RightArrow");
            Assert.Equal(1, e.Rec.Pieza.Indice);
            // L simulates an arrival on the inspected piece, detected by its sound.
            Assert.Contains("♪ llegada", e.Orden("tecla L"));
        }

        [Fact]
        public void LosAngulosPreajustados()
        {
            using var e = new Escenario();
            e.Orden("boton Saltos");
            // The second preset depends on the stop: about 55° at stop 5 and about 78° at stop 1,
            // each within ±1°.
            foreach (var (parada, perfil) in new[] { (5, 55f), (1, 78f) })
            {
                Assert.True(e.Esperar(() => !e.Rec.Saltando));
                // Saltar is called directly, and each jump waits for the previous one to finish
                // first.
                e.Rec.Saltar(parada);
                Assert.True(e.Esperar(() => !e.Rec.Saltando));
                e.Orden("tecla Digit2");
                Assert.True(e.Esperar(() => e.Rec.AnguloListo));
                Assert.InRange(Orbita, perfil - 1f, perfil + 1f);
            }
            // Preset 4 tilts the orbit to a vertical value near 68. Preset 5 must then bring the
            // camera to less than half its preset-4 distance from the piece's focus.
            e.Orden("tecla Digit4");
            Assert.True(e.Esperar(() => e.Rec.AnguloListo));
            Assert.InRange(Escenario.Objeto("Cam inspeccion").GetComponent<CinemachineOrbitalFollow>().VerticalAxis.Value, 67f, 69f);
            var lejos = e.Rec.Camara.transform.position;
            e.Orden("tecla Digit5");
            Assert.True(e.Esperar(() => e.Rec.AnguloListo));
            Assert.True(Vector3.Distance(e.Rec.Camara.transform.position, e.Rec.Pieza.Foco.position)
                < 0.5f * Vector3.Distance(lejos, e.Rec.Pieza.Foco.position));
        }

        [Fact]
        public void LosSaltosFundenANegroYDanLaVuelta()
        {
            using var e = new Escenario();
            // Choosing jumps during the intro switches the mode, marks its button and lists the
            // stops by number and name.
            var pantalla = e.Orden("esperar 1", "boton Saltos", "esperar 0.5", "pantalla");
            Assert.Equal(Modo.Saltos, e.Rec.Modo);
            Assert.True(Escenario.Marcado("Saltos"));
            Assert.Contains("1 Avenida", pantalla);
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            Assert.Equal(0, e.Rec.ParadaActual);
            // A quarter second after P, the curtain is over half opaque, so the jump fades through
            // black. Once the jump ends, the bell has rung and the last stop's first piece is
            // inspected.
            e.Orden("esperar 6", "tecla P", "esperar 0.25");
            Assert.True(Escenario.Objeto("telon").GetComponent<CanvasGroup>().alpha > 0.5f);
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            Assert.Contains("♪ campana", e.Salida);
            Assert.Equal(5, e.Rec.ParadaActual);
            Assert.Same(e.Rec.Paradas[5].Piezas[0], e.Rec.Pieza);
            Assert.Contains(AyudaPieza + " · N / P o deslizá: otra parada", e.Orden("esperar 0.5", "pantalla"));
            // Starting at 5, N wraps to 0, PageDown goes to 1, PageUp back to 0, then the next and
            // previous buttons give 1 and 0. The numbered button "4 El" jumps straight to index 3.
            foreach (var (orden, parada) in new[] { ("tecla N", 0), ("tecla PageDown", 1), ("tecla PageUp", 0),
                ("boton Parada siguiente  →", 1), ("boton ←  Parada anterior", 0), ("boton 4 El", 3) })
            {
                e.Orden(orden);
                Assert.True(e.Esperar(() => !e.Rec.Saltando));
                Assert.Equal(parada, e.Rec.ParadaActual);
            }
            // After the last jump, the curtain is fully transparent again.
            Assert.Equal(0f, Escenario.Objeto("telon").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void LosModosSeCambianConMYConSusBotones()
        {
            using var e = new Escenario();
            // Nine seconds in, the walk is travelling. M then cycles guided → free → jumps →
            // guided.
            e.Orden("esperar 9");
            Assert.True(e.Rec.Viajando);
            e.Orden("tecla M");
            Assert.Equal(Modo.Libre, e.Rec.Modo);
            Assert.True(Escenario.Marcado("Caminata libre"));
            Assert.Contains("WASD o flechas: caminar", e.Orden("pantalla"));
            e.Orden("tecla M");
            // Entering jumps from free mode lands on stop 5 here. N then wraps to stop 0, so Space
            // back in guided mode heads for stop 2.
            Assert.Equal(Modo.Saltos, e.Rec.Modo);
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            Assert.Equal(5, e.Rec.ParadaActual);
            e.Orden("tecla N");
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            e.Orden("tecla M");
            Assert.Equal(Modo.Guiado, e.Rec.Modo);
            Assert.True(Escenario.Marcado("Paseo guiado"));
            Assert.Contains("Hacia la parada 2", e.Orden("tecla Space", "esperar 0.5", "pantalla"));
            // Jumps chosen while heading for stop 2 land on index 1. Free mode drops the inspected
            // piece, and guided mode then continues toward stop 3.
            e.Orden("boton Saltos");
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            Assert.Equal(1, e.Rec.ParadaActual);
            e.Orden("boton Caminata libre");
            Assert.Equal(Modo.Libre, e.Rec.Modo);
            Assert.Null(e.Rec.Pieza);
            Assert.Contains("Hacia la parada 3", e.Orden("boton Paseo guiado", "esperar 0.5", "pantalla"));
        }

        [Fact]
        public void LaCaminataLibreElegidaEnLaIntroQuedaEnElSuelo()
        {
            using var e = new Escenario();
            // Free mode chosen during the intro puts the camera at walking height 1.6 within a
            // second. Walking with W then moves it more than 3 units while keeping that height.
            e.Orden("esperar 1", "boton Caminata libre", "esperar 1");
            Assert.Equal(1.6f, e.Camara.y, 2);
            var antes = e.Camara;
            e.Orden("tecla W 2");
            Assert.Equal(1.6f, e.Camara.y, 2);
            Assert.True(Vector3.Distance(antes, e.Camara) > 3f);
        }

        [Fact]
        public void LaAyudaSigueAlContextoYHLaEsconde()
        {
            using var e = new Escenario();
            // The general help is hidden during the intro and shown after it, and H toggles it off
            // and back on.
            var general = "M: cambiar de modo · V: sonido · H: ocultar la ayuda";
            Assert.DoesNotContain(general, e.Orden("esperar 1", "pantalla"));
            Assert.Contains(general, e.Orden("esperar 6", "pantalla"));
            Assert.DoesNotContain(general, e.Orden("tecla H", "pantalla"));
            Assert.Contains(general, e.Orden("tecla H", "pantalla"));
            e.Orden("tecla M");
            // A false result means that for a whole second after M, no piece is inspected and the
            // mode stays free.
            Assert.True(e.Esperar(() => e.Rec.Pieza != null || e.Rec.Modo != Modo.Libre, 1f) == false);
            // Inspecting from free mode ends the help with Esc (back to walking) instead of Space.
            e.Rec.Inspeccionar(e.Rec.Paradas[0].Piezas[0]);
            Assert.Contains(AyudaPieza + " · Esc: volver a caminar", e.Orden("esperar 0.5", "pantalla"));
        }

        [Fact]
        public void LasPiezasViven()
        {
            using var e = new Escenario();
            e.Orden("boton Saltos");
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            e.Rec.Saltar(2);
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            var gato = e.Rec.Paradas[2].Piezas[0];
            // The cat's material is a frame sheet. A scale of 0.25 × 0.5 gives a 4 × 2 grid, and
            // its offset changes within half a second.
            var hoja = gato.Raiz.GetComponentsInChildren<MeshRenderer>().First().sharedMaterials[0];
            var cuadro = hoja.mainTextureOffset;
            e.Orden("esperar 0.5");
            Assert.NotEqual(cuadro, hoja.mainTextureOffset);
            Assert.Equal(new Vector2(0.25f, 0.5f), hoja.mainTextureScale);

            // Two rights from the first piece of stop 2 reach colectivo, which sounds an arrival
            // and carries the NUEVA header. Moving right and left again must not sound another
            // arrival.
            Assert.Contains("♪ llegada", e.Orden("tecla RightArrow", "tecla RightArrow"));
            Assert.Equal("colectivo", e.Rec.Pieza.Datos.id);
            Assert.Contains("NUEVA · PARADA 3 DE 6 · GALERÍA DE CABALLETES", e.Orden("esperar 0.5", "pantalla"));
            Assert.DoesNotContain("♪ llegada", e.Orden("tecla RightArrow", "tecla LeftArrow"));

            // A piece at stop 5 keeps moving while the camera is at stop 2: its local rotation
            // changes within half a second.
            var tendido = e.Rec.Paradas[5].Piezas[1].Raiz;
            var antes = tendido.localRotation;
            e.Orden("esperar 0.5");
            Assert.NotEqual(antes, tendido.localRotation);

            e.Rec.Saltar(4);
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            var plato = e.Rec.Paradas[4];
            // At stop 4 the pieces share a turning parent. After selecting the third piece, it
            // must end closest to the stop point, and its label texture must appear on the shared
            // lectern.
            var giratorio = plato.Piezas[0].transform.parent;
            var cartela = Escenario.Objeto("atril-compartido").GetComponentsInChildren<MeshRenderer>().Last().sharedMaterial;
            e.Orden("tecla RightArrow", "tecla RightArrow", "esperar 4");
            var mirada = plato.Piezas[2];
            Assert.True(Vector3.Distance(mirada.transform.position, plato.Punto)
                < plato.Piezas.Where(p => p != mirada).Min(p => Vector3.Distance(p.transform.position, plato.Punto)));
            Assert.Same(mirada.Texturas.cartela, cartela.mainTexture);
            var girando = giratorio.rotation;
            // The turntable keeps rotating after switching to free mode.
            e.Rec.CambiarModo(Modo.Libre);
            e.Orden("esperar 1");
            Assert.NotEqual(girando, giratorio.rotation);
        }
    }
}
