/*
 * Loads the exhibition at startup as one coroutine: it reads paseo.json from StreamingAssets, then
 * loads every piece's textures one after another while the loading screen shows real progress.
 * With those textures it builds the world (path, ground, entrance, then each stop with its
 * artworks, then trees and light) and computes navigation only after everything is placed. Finally
 * it hands the stops to the tour, or to the lab when one is requested. The catalogue, path and
 * materials are published in static properties, set as Start progresses, for components that start
 * later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Paseo
{
    /// <summary>
    /// El director de la orquesta: carga el catálogo generado por paseo.py,
    /// baja las texturas de StreamingAssets, arma el camino y — parada por
    /// parada — sus obras.
    /// </summary>
    public class Arranque : MonoBehaviour
    {
        /// <summary>
        /// These four base materials are wrapped in a single Materiales instance once the catalogue
        /// has been read.
        /// </summary>
        public Material lamina;
        public Material opaco;
        public Material tela;
        public Material halo;
        public Font fuenteRegular;
        public Font fuenteNegrita;

        /// <summary>Lo último armado, disponible para quien arranque después (el Laboratorio).</summary>
        public static PaseoDatos Catalogo { get; private set; }
        public static Camino Camino { get; private set; }
        public static Materiales Mat { get; private set; }
        IEnumerator Start()
        {
            Application.targetFrameRate = 60;
            var ui = gameObject.AddComponent<Interfaz>();
            ui.Armar(fuenteRegular, fuenteNegrita);
            ui.Cargando("Leyendo el catálogo…", 0f);
            // Yielding one frame lets the loading message render before the file read starts.
            yield return null;

            byte[] json = null;
            yield return Archivos.Leer("paseo.json", b => json = b);
            // json is null when the local file is missing or the web request fails; the coroutine
            // ends here and the screen keeps showing the message.
            if (json == null)
            {
                ui.Cargando("No se encontró StreamingAssets/Paseo/paseo.json (correr herramientas/paseo.py)", 0f);
                yield break;
            }
            var datos = JsonUtility.FromJson<PaseoDatos>(System.Text.Encoding.UTF8.GetString(json));
            Catalogo = datos;
            Mat = new Materiales(lamina, opaco, tela, halo);
            Sonido.Crear(transform);
            ui.Completar();

            /* ── 1. Bajar todas las texturas (en orden, con el porcentaje real) ── */
            int total = 0, hechas = 0;
            // The piece count over all stops is the progress divisor below; with no pieces the
            // loop never runs, so it never divides by zero.
            foreach (var p in datos.paradas) total += p.piezas.Length;
            var texturas = new Dictionary<string, TexturasPieza>();
            foreach (var p in datos.paradas)
                foreach (var d in p.piezas)
                {
                    var t = new TexturasPieza();
                    // Each read finishes before the next starts; the lambda fills the shared
                    // TexturasPieza, and a missing file gives the white texture with a warning.
                    yield return Cargar(d.impresion, x => t.impresion = x);
                    yield return Cargar(d.silueta, x => t.silueta = x);
                    yield return Cargar(d.dorso, x => t.dorso = x);
                    yield return Cargar(d.cartela, x => t.cartela = x);
                    // Banner textures are loaded only for pieces that name one; otherwise both
                    // fields stay null.
                    if (!string.IsNullOrEmpty(d.estandarte))
                    {
                        yield return Cargar(d.estandarte, x => t.estandarte = x);
                        yield return Cargar(d.estandarteDorso, x => t.estandarteDorso = x);
                    }
                    // Keyed by piece id, so a repeated id replaces the earlier entry.
                    texturas[d.id] = t;
                    hechas++;
                    // Texture loading fills up to 85% of the bar: with 10 pieces, after 4 the bar
                    // is at 0.85 × 4 / 10 = 0.34.
                    ui.Cargando("Colgando las obras: " + hechas + " de " + total, 0.85f * hechas / total);
                    yield return null;
                }

            Texture2D pasto = null, baldosa = null, entrada = null;
            // Passing true sets Repeat wrapping so the ground and path textures can tile.
            yield return Cargar("suelo/pasto.png", x => pasto = x, true);
            yield return Cargar("suelo/baldosa.png", x => baldosa = x, true);
            yield return Cargar("carteles/entrada.png", x => entrada = x);
            ui.Cargando("Trazando el paseo…", 0.9f);
            yield return null;

            /* ── 2. El mundo: suelo, camino, entrada ── */
            var mundo = new GameObject("Mundo");
            var camino = new GameObject("Camino").AddComponent<Camino>();
            camino.transform.SetParent(mundo.transform, false);
            // Published before Armar samples the spline, so Largo reads zero until Armar has
            // finished.
            Camino = camino;
            camino.Armar(datos.camino);
            Mundo.Suelo(mundo.transform, pasto, Mat);
            Mundo.Camino(mundo.transform, camino, baldosa, Mat);
            Mundo.Entrada(mundo.transform, camino, entrada, Mat);

            /* ── 3. Las paradas, una por una ── */
            var paradas = new List<Parada>();
            for (int i = 0; i < datos.paradas.Length; i++)
            {
                var d = datos.paradas[i];
                Texture2D cartel = null;
                yield return Cargar(d.cartel, x => cartel = x);
                var go = new GameObject("Parada " + (i + 1) + " - " + d.nombre);
                go.transform.SetParent(mundo.transform, false);
                var pr = go.AddComponent<Parada>();
                pr.Armar(d, i + 1, camino, texturas, Mat, cartel, baldosa);
                // Each stop's centre is handed to Mundo.Ocupar before Mundo.Arboles runs.
                Mundo.Ocupar(pr.Centro);
                paradas.Add(pr);
            }
            Mundo.Arboles(mundo.transform, camino, paradas, Mat, 80);
            Mundo.Luz(mundo.transform);

            /* ── 4. El mundo transitable: la navegación, después de todo lo que
             se colgó (colliders incluidos). ── */
            ui.Cargando("Calculando por dónde se puede caminar…", 0.97f);
            yield return null;
            // Pushes this frame's transform changes to physics so the new colliders are in place
            // when navigation is computed.
            Physics.SyncTransforms();
            Mundo.Navegacion(mundo);

            /* ── 5. El recorrido ── */
            var rec = gameObject.AddComponent<Recorrido>();
            ui.Conectar(rec);
            bool lab = RecorridoLab.Pedido();
            // When the lab is requested the tour does not start itself; the lab is attached and
            // started only after Iniciar and Listo.
            rec.AutoInicio = !lab;
            rec.Iniciar(paradas, camino, ui);
            ui.Listo();
            Debug.Log("[Paseo] Listo: " + paradas.Count + " paradas, " + total +
                " obras, camino de " + camino.Largo.ToString("0") + " m");
            if (lab) gameObject.AddComponent<RecorridoLab>().Empezar(rec);
        }

        /// <summary>
        /// Always calls listo, with the white texture when the read fails, so callers never receive
        /// null.
        /// </summary>
        static IEnumerator Cargar(string ruta, System.Action<Texture2D> listo, bool repetir = false)
        {
            byte[] datos = null;
            yield return Archivos.Leer(ruta, b => datos = b);
            listo(Archivos.Textura(datos, ruta, repetir));
        }
    }
}
