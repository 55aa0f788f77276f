/*
 * Drives the tour with host commands and direct Mouse input, and checks camera position, the
 * opened piece, the hover highlight, zoom radius and stop changes. Most tests start from EnParada,
 * which jumps to a stop and lets it settle. Visible then finds a piece that a click would actually
 * reach, by projecting the piece's focus to the screen and raycasting back through that pixel.
 */
using System.Globalization;
using System.Linq;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Paseo.Tests
{
    /// <summary>La caminata libre y el puntero: caminar, tocar, arrastrar, acercar, deslizar y el resaltado.</summary>
    public class PunteroTests
    {
        /// <summary>
        /// Looked up by name on every access, including when the object is inactive.
        /// </summary>
        static CinemachineOrbitalFollow Orbita => Escenario.Objeto("Cam inspeccion").GetComponent<CinemachineOrbitalFollow>();

        /// <summary>
        /// Rounds to whole pixels with the invariant culture so the command text is the same in any
        /// locale, e.g. (640.4, 199.6) gives "640 200".
        /// </summary>
        static string Pixel(Vector3 p) => p.x.ToString("0", CultureInfo.InvariantCulture) + " " + p.y.ToString("0", CultureInfo.InvariantCulture);

        /// <summary>Dónde se ve la pieza, si un toque ahí le llega a ella.</summary>
        static Vector3? Visible(Escenario e, Pieza p)
        {
            var s = e.Rec.Camara.WorldToScreenPoint(p.Foco.position);
            // z > 0 keeps the point in front of the camera, and the bounds keep it at least 20
            // pixels inside a 1280 by 720 area.
            bool adentro = s.z > 0f && s.x > 20f && s.x < 1260f && s.y > 20f && s.y < 700f;
            // The ray must hit a collider whose parent chain holds this piece; another piece or
            // object in the way makes the result null.
            return adentro && Physics.Raycast(e.Rec.Camara.ScreenPointToRay(s), out var hit, 250f)
                && hit.collider.GetComponentInParent<Pieza>() == p ? s : (Vector3?)null;
        }

        /// <summary>Arranca, salta a la parada k y la deja lista para tocar.</summary>
        static Escenario EnParada(int k)
        {
            var e = new Escenario();
            // Enters jump mode and waits for motion to stop, then jumps to k, waits again, and
            // lets six more seconds pass.
            e.Orden("boton Saltos");
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            e.Rec.Saltar(k);
            Assert.True(e.Esperar(() => !e.Rec.Saltando));
            e.Orden("esperar 6");
            return e;
        }

        [Fact]
        public void LaCaminataLibreAndaMiraYVaDondeSeToca()
        {
            using var e = new Escenario();
            e.Orden("esperar 8", "boton Caminata libre");
            Assert.Equal(Modo.Libre, e.Rec.Modo);
            var inicio = e.Camara;
            Assert.Equal(1.6f, inicio.y, 2);
            e.Orden("tecla W 2");
            // Holding W for two seconds must move the eye between 4 and 5.5 units.
            Assert.InRange(Vector3.Distance(inicio, e.Camara), 4f, 5.5f);
            var mirada = e.Rec.Camara.transform.forward;
            e.Orden("arrastrar 640 360 840 360");
            Assert.True(Vector3.Angle(mirada, e.Rec.Camara.transform.forward) > 10f);
            var desde = e.Camara;
            e.Orden("clic 640 200");
            var marca = Escenario.Objeto("destino");
            Assert.True(marca.gameObject.activeSelf);
            Assert.True(e.Esperar(() => !marca.gameObject.activeSelf, 10f));
            // The camera ends within 0.3 of the marker at eye height 1.6, and only after the
            // marker has hidden itself.
            Assert.True(Vector3.Distance(new Vector3(marca.position.x, 1.6f, marca.position.z), e.Camara) < 0.3f);
            Assert.True(Vector3.Distance(desde, e.Camara) > 2f);
        }

        [Fact]
        public void UnToqueEnUnaObraCaminaHastaEllaYLaAbre()
        {
            using var e = EnParada(1);
            e.Orden("boton Caminata libre");
            var frente = e.Rec.Paradas[1].Piezas[0];
            Assert.InRange(e.Rec.Camara.WorldToScreenPoint(frente.Foco.position).x, 540f, 740f);
            // Skips the front piece at index 0 and takes the first other piece a click can reach.
            var otra = e.Rec.Paradas[1].Piezas.Skip(1).First(p => Visible(e, p) != null);
            e.Orden("clic " + Pixel(Visible(e, otra).Value));
            Assert.True(e.Esperar(() => e.Rec.Pieza != null, 20f));
            Assert.Same(otra, e.Rec.Pieza);
            e.Orden("tecla Escape");
            Assert.Null(e.Rec.Pieza);
            // Stands at the piece's reading point facing its focus, so the prompt for E appears
            // without a click.
            e.Rec.ColocarCaminanteEn(otra.Parada.PuntoDeMirada(otra), otra.Foco.position);
            Assert.Contains("E · Mirar de cerca: «" + otra.Datos.titulo + "»", e.Orden("esperar 0.5", "pantalla"));
            e.Orden("tecla E");
            Assert.Same(otra, e.Rec.Pieza);
            e.Orden("tecla Backspace");
            Assert.Null(e.Rec.Pieza);
            e.Orden("tecla E", "esperar 0.5", "boton Volver a caminar");
            Assert.Null(e.Rec.Pieza);
        }

        [Fact]
        public void LaObraDeEnfrenteSeBuscaPorDistanciaYAngulo()
        {
            using var e = EnParada(2);
            e.Orden("boton Caminata libre");
            var p = e.Rec.Paradas[2].Piezas[0];
            var lectura = p.Parada.PuntoDeMirada(p);
            var atras = (lectura - p.Foco.position);
            atras.y = 0f;
            // The same piece is near only from its reading point while facing it. Turning away, or
            // stepping six units back on level ground, must clear it.
            foreach (var (donde, mira, cerca) in new[] {
                (lectura, p.Foco.position, true),
                (lectura, lectura + atras, false),
                (lectura + atras.normalized * 6f, p.Foco.position, false) })
            {
                e.Rec.ColocarCaminanteEn(donde, mira);
                e.Orden("esperar 0.3");
                Assert.Equal(cerca, e.Rec.Cercana == p);
            }
        }

        [Fact]
        public void SobreUnaObraSeGiraSeAcercaYVuelveAlFrente()
        {
            using var e = EnParada(1);
            float radio = Orbita.Radius;
            e.Orden("arrastrar 640 360 800 380");
            // The drag sets Angulo to -1. It is still -1 after seven seconds and back to 0 by
            // eight and a half.
            Assert.Equal(-1, e.Rec.Angulo);
            Assert.True(Mathf.Abs(Orbita.HorizontalAxis.Value) > 20f);
            e.Orden("esperar 7");
            Assert.Equal(-1, e.Rec.Angulo);
            e.Orden("esperar 1.5");
            Assert.Equal(0, e.Rec.Angulo);

            // Twenty wheel steps each way must end at 0.35 and 2.2 times the starting radius.
            // Digit1 followed by the pinch ends at half of it.
            for (int i = 0; i < 20; i++) e.Orden("rueda 1");
            e.Orden("esperar 2");
            Assert.Equal(0.35f * radio, Orbita.Radius, 2);
            for (int i = 0; i < 20; i++) e.Orden("rueda -1");
            e.Orden("esperar 3");
            Assert.Equal(2.2f * radio, Orbita.Radius, 1);
            e.Orden("tecla Digit1", "esperar 2", "pellizco 100 200", "esperar 2");
            Assert.Equal(-1, e.Rec.Angulo);
            Assert.Equal(radio / 2f, Orbita.Radius, 2);

            // Digit3 and then a double click at the centre bring Angulo back to 0.
            e.Orden("tecla Digit3", "clic 640 360", "clic 640 360");
            Assert.Equal(0, e.Rec.Angulo);
        }

        [Fact]
        public void UnToqueEsCortoYQuieto()
        {
            using var e = EnParada(1);
            var otra = e.Rec.Paradas[1].Piezas.Skip(1).First(p => Visible(e, p) != null);
            var donde = Visible(e, otra).Value;
            var raton = Mouse.current;
            // A half-second press, or a 12-pixel drag, must not open the piece; a 5-pixel drag
            // must. A tap is therefore both short and nearly still.
            raton.position.Poner(donde);
            raton.leftButton.Presionar();
            e.Orden("esperar 0.5");
            raton.leftButton.Soltar();
            e.Orden("esperar 0.1");
            Assert.NotSame(otra, e.Rec.Pieza);
            e.Orden("arrastrar " + Pixel(donde) + " " + Pixel(donde + new Vector3(12f, 0f, 0f)));
            Assert.NotSame(otra, e.Rec.Pieza);
            e.Orden("arrastrar " + Pixel(donde) + " " + Pixel(donde + new Vector3(5f, 0f, 0f)));
            Assert.Same(otra, e.Rec.Pieza);
        }

        [Fact]
        public void EnLosSaltosUnBarridoCambiaDeParada()
        {
            using var e = EnParada(2);
            // A 400-pixel swipe leftward moves to stop 3 and one rightward returns to 2. A
            // 150-pixel swipe and a diagonal one leave the stop unchanged.
            foreach (var (barrido, parada) in new[] { ("900 360 500 360", 3), ("500 360 900 360", 2),
                ("700 360 550 360", 2), ("900 200 600 500", 2) })
            {
                e.Orden("arrastrar " + barrido);
                Assert.True(e.Esperar(() => !e.Rec.Saltando));
                Assert.Equal(parada, e.Rec.ParadaActual);
            }
        }

        [Fact]
        public void LaObraBajoElPunteroODeEnfrenteSeResalta()
        {
            using var e = EnParada(1);
            var otra = e.Rec.Paradas[1].Piezas.Skip(1).First(p => Visible(e, p) != null);
            var donde = Visible(e, otra).Value;
            Mouse.current.position.Poner(donde);
            // The screen dump shows the hovered piece's title, its pixel with a comma separator,
            // and "con halo".
            Assert.Contains("«" + otra.Datos.titulo + "» en (" + Pixel(donde).Replace(" ", ", ") + "), con halo", e.Orden("esperar 0.1", "pantalla"));
            Mouse.current.position.Poner(new Vector2(5f, 5f));
            Assert.DoesNotContain("con halo", e.Orden("esperar 0.5", "pantalla"));
            e.Orden("boton Caminata libre", "esperar 0.5");
            // In free walking the front piece becomes Cercana and carries the only highlight, with
            // the pointer left off every piece.
            Assert.Same(e.Rec.Paradas[1].Piezas[0], e.Rec.Cercana);
            Assert.Contains("«" + e.Rec.Cercana.Datos.titulo + "» en", e.Orden("pantalla").Split('\n').Single(l => l.Contains("con halo")));
        }
    }
}
