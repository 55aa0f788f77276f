/*
 * Builds one exhibited piece as a Unity object and animates it every frame. Crear creates the
 * object with a Raiz node that sways and turns, and a Contenido node beneath it. It hands
 * Contenido to one of three builders chosen by Estilo; each builder sets Alto and Ancho. Crear
 * then collects the piece's renderers, adds two hidden halo planes, and places Foco and a
 * BoxCollider from those sizes. Update then steps the sprite-sheet frame, fades the appearance
 * through a property block, eases the halo glow toward its target, and damps the turn and sway of
 * Raiz.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Paseo
{
    /// Cada pieza es una obra. Entiende sus conceptos (impreso, animado, silueta) y arma con ellos el
    /// objeto físico correspondiente a su estilo.
    public class Pieza : MonoBehaviour
    {
        public Parada Parada;
        public int Indice;
        /// <summary>
        /// When true, Update adds a slow sine sway to Raiz; when false Raiz only turns.
        /// </summary>
        public bool Mece;

        // El atril y el punto donde el visitante lee la pieza.
        public Transform Atril;
        public Vector3 PuntoDeLectura;

        public PiezaDatos Datos { get; private set; }
        public TexturasPieza Texturas { get; private set; }
        public Estilo Estilo { get; private set; }
        /// Lo que presentado se mece; el atril queda quieto.
        public Transform Raiz { get; private set; }
        /// Hacia donde miran las cámaras de esta pieza.
        public Transform Foco { get; private set; }
        /// <summary>
        /// Set by the chosen builder; for Cuadro these are the outer frame size, not the print's.
        /// </summary>
        public float Alto { get; private set; }
        public float Ancho { get; private set; }
        /// Tamaño de referencia para acercarse o alejarse.
        public float Tamano { get { return Mathf.Max(Alto, Ancho * 0.8f); } }
        /// <summary>
        /// Reads the target rather than the current angle, so it changes as soon as DarVuelta is
        /// called, before the turn finishes.
        /// </summary>
        public bool DadaVuelta { get { return giroObjetivo > 90f; } }

        /// <summary>
        /// Print material whose texture offset picks the frame; it stays null for Estandarte, which
        /// keeps frame animation off in Update.
        /// </summary>
        private Material impresion;
        private int cuadro;
        /// <summary>
        /// Milliseconds spent on the current frame, compared against Datos.duraciones.
        /// </summary>
        private float reloj;
        /// <summary>
        /// Current yaw in degrees, the target (0 or 180), and the velocity state SmoothDamp needs
        /// between frames.
        /// </summary>
        private float giro, giroObjetivo, velocidadGiro;
        private float fase;
        /// <summary>
        /// One material shared by both halo planes, so a single SetFloat in Update lights both.
        /// </summary>
        private Material halo;
        private float brillo, brilloObjetivo;

        public static Pieza Crear(PiezaDatos d, TexturasPieza tx, Estilo estilo,
            float alto, float espesor, bool cuelga, Transform padre, Materiales mat)
        {
            var go = new GameObject(d.id);
            go.transform.SetParent(padre, false);
            var pieza = go.AddComponent<Pieza>();
            pieza.Datos = d;
            pieza.Texturas = tx;
            pieza.Estilo = estilo;
            // Random offset of 0 to 10 seconds so neighbouring pieces do not sway in step.
            pieza.fase = Random.value * 10f;

            // Only Raiz rotates, so Foco and the collider on the outer object stay still while the
            // piece turns or sways.
            pieza.Raiz = new GameObject("Raiz").transform;
            pieza.Raiz.SetParent(go.transform, false);
            var contenido = new GameObject("Contenido").transform;
            contenido.SetParent(pieza.Raiz, false);

            switch (estilo)
            {
                case Estilo.Cuadro: pieza.ArmarCuadro(contenido, alto, mat); break;
                case Estilo.Estandarte: pieza.ArmarEstandarte(contenido, alto, mat); break;
                default: pieza.ArmarLamina(contenido, alto, espesor, mat); break;
            }
            // Runs before ArmarHalos, so the renderer list holds only the piece's own geometry and
            // the halos never get the appearance block.
            pieza.ActualizarPartes();
            pieza.ArmarHalos(contenido, espesor, mat);

            // Foco treats Estandarte as hanging from its top edge even without cuelga, but only
            // cuelga moves the content down by the full height.
            bool cuelgaDelBorde = cuelga || estilo == Estilo.Estandarte;
            if (cuelga)
                contenido.localPosition += Vector3.down * pieza.Alto;

            pieza.Foco = new GameObject("Foco").transform;
            pieza.Foco.SetParent(go.transform, false);
            // Midpoint of the height, above the origin for standing pieces and below it for
            // hanging ones; Alto 1.2 hanging gives y = -0.6.
            pieza.Foco.localPosition = Vector3.up * (cuelgaDelBorde ? -pieza.Alto * 0.5f : pieza.Alto * 0.5f);

            var col = go.AddComponent<BoxCollider>();
            col.center = pieza.Foco.localPosition;
            // Depth is at least 0.12 so very thin sheets still have a collider deep enough to hit.
            col.size = new Vector3(pieza.Ancho, pieza.Alto, Mathf.Max(0.12f, espesor));

            return pieza;
        }

        private void ArmarLamina(Transform contenido, float alto, float espesor, Materiales mat)
        {
            Alto = alto;
            float ancho;
            var malla = Malla.Lamina(Datos, alto, espesor, out ancho);
            Ancho = ancho;
            impresion = mat.Textura(Texturas.impresion, recorte: true, brillo: 0.45f);
            Formas.Objeto("lamina", contenido, malla, new[]
            {
                impresion,
                mat.Textura(Texturas.silueta, recorte: true, brillo: 0.5f),
                mat.Textura(Texturas.dorso, recorte: true, brillo: 0.25f),
                mat.ColorLamina(Formas.Vinilo, brillo: 0.4f),
            });
            // Scales the texture to one cell of the sheet; 4 columns by 2 rows gives (0.25, 0.5).
            // A random starting frame keeps copies of the same work out of sync.
            if (Datos.animado && Datos.cuadros > 1)
            {
                impresion.mainTextureScale = new Vector2(1f / Datos.columnas, 1f / Datos.filas);
                cuadro = Random.Range(0, Datos.cuadros);
                MostrarCuadro();
            }
        }

        private void ArmarCuadro(Transform contenido, float alto, Materiales mat)
        {
            // Grows with the height: alto 1 gives a 0.14 margin.
            float margen = 0.1f * alto + 0.04f;   // paspartú alrededor de la lámina
            const float liston = 0.07f;     // grosor del listón de madera
            const float relieve = 0.05f;    // cuánto sobresale por atrás

            float ancho;
            // Apenas separada del paspartú para no dejar entrever nada detrás; el borde queda
            // tapado por el listón, que suma su propio grosor a cada lado.
            var malla = Malla.Lamina(Datos, alto, 0.004f, out ancho);
            // Worked through with alto 1 and ancho 0.8: margin 0.14, half width 0.54, half height
            // 0.64, so the outer frame is 1.22 by 1.42.
            float medioAncho = ancho * 0.5f + margen, medioAlto = alto * 0.5f + margen;
            float anchoTotal = 2f * (medioAncho + liston), altoTotal = 2f * (medioAlto + liston);
            Alto = altoTotal;
            Ancho = anchoTotal;

            impresion = mat.Textura(Texturas.impresion, recorte: true, brillo: 0.35f);
            var lamina = Formas.Objeto("lamina", contenido, malla, new[]
            {
                impresion,
                mat.Textura(Texturas.silueta, recorte: true, brillo: 0.4f),
                mat.Textura(Texturas.dorso, recorte: true, brillo: 0.25f),
                mat.ColorLamina(Formas.Vinilo, brillo: 0.3f),
            });
            // Lifted by the bottom slat plus the margin so the print sits in the mat's opening,
            // and offset slightly along -z from the mat at z 0.
            lamina.transform.localPosition = new Vector3(0f, liston + margen, -0.008f);

            var blanco = new Color(0.95f, 0.94f, 0.9f);
            var madera = new Color(0.3f, 0.21f, 0.15f);
            Formas.Objeto("paspartu", contenido, Malla.Plano(medioAncho * 2f, medioAlto * 2f, 0.5f, py: 0f),
                new[] { mat.ColorLamina(blanco, brillo: 0.05f) }).transform.localPosition = new Vector3(0f, liston, 0f);
            var marco = mat.ColorLamina(madera, 0.45f);
            // Backing board slightly smaller than the frame, 0.012 deep at z 0.009, so its back
            // face lies at 0.015.
            Formas.Cubo(contenido, new Vector3(0f, altoTotal * 0.5f, 0.009f),
                new Vector3(anchoTotal - 0.01f, altoTotal - 0.01f, 0.012f),
                mat.ColorLamina(new Color(0.69f, 0.55f, 0.37f), 0.05f), false);
            // cuatro listones
            Formas.Cubo(contenido, new Vector3(-anchoTotal * 0.5f + liston * 0.5f, altoTotal * 0.5f, 0f),
                new Vector3(liston, altoTotal, relieve), marco, false);
            Formas.Cubo(contenido, new Vector3(anchoTotal * 0.5f - liston * 0.5f, altoTotal * 0.5f, 0f),
                new Vector3(liston, altoTotal, relieve), marco, false);
            Formas.Cubo(contenido, new Vector3(0f, altoTotal - liston * 0.5f, 0f),
                new Vector3(anchoTotal, liston, relieve), marco, false);
            Formas.Cubo(contenido, new Vector3(0f, liston * 0.5f, 0f),
                new Vector3(anchoTotal, liston, relieve), marco, false);

            // La ficha del dorso, detrás de la lámina.
            var fichaDelDorso = Formas.Objeto("ficha-del-dorso", contenido, Malla.Dorso(Datos, alto * 0.8f),
                new[] { mat.Textura(Texturas.dorso, recorte: true, brillo: 0.2f) });
            // At z 0.0155, just past the backing board's back face at 0.015, so it does not
            // overlap the board.
            fichaDelDorso.transform.localPosition = new Vector3(0f, liston + margen + alto * 0.1f, 0.0155f);

            // Unlike ArmarLamina, the frame index stays 0, so framed pieces start on the first
            // frame.
            if (Datos.animado && Datos.cuadros > 1)
            {
                impresion.mainTextureScale = new Vector2(1f / Datos.columnas, 1f / Datos.filas);
                MostrarCuadro();
            }
        }

        private void ArmarEstandarte(Transform contenido, float alto, Materiales mat)
        {
            Alto = alto;
            // Fixed 2:3 proportion; alto 1.5 gives a width of 1.
            float ancho = alto / 1.5f;
            Ancho = ancho;

            // The same phase goes to both faces' materials, so front and back ripple together.
            float fase0 = Random.value * 6f;
            var malla = Malla.Tela(ancho, alto, 18, ny: 26);
            // The cloth mesh is shifted left by half its width.
            Formas.Objeto("tela", contenido, malla, new[]
            {
                mat.Tela(Texturas.estandarte, ancho, fase0),
                mat.Tela(Texturas.estandarteDorso, ancho, fase0),
            }).transform.localPosition = new Vector3(-ancho * 0.5f, 0f, 0f);
        }

        // Los halos siguen la silueta si la hay, y si no el marco de la obra, apenas más grandes, como
        // soportes invisibles del aura.
        private readonly List<GameObject> halos = new List<GameObject>();

        private void ArmarHalos(Transform contenido, float espesor, Materiales mat)
        {
            // Despite the name, this flag is true for Cuadro and Estandarte, and then the halo
            // material gets no silhouette texture; Lamina and Cuerpo pass Texturas.silueta.
            bool sigueSilueta = Estilo == Estilo.Cuadro || Estilo == Estilo.Estandarte;
            Vector2 tamano;
            Vector3 centro;
            float recesoZ;
            if (Estilo == Estilo.Estandarte)
            {
                // La tela cuelga de su borde superior; el halo se asoma unos centímetros por abajo y
                // por los costados.
                tamano = new Vector2(Ancho, Alto) / 0.76f;
                // Dividing by 0.76 enlarges by about 32%: a width of 1 becomes about 1.316.
                centro = new Vector3(0f, -Alto * 0.5f, 0f);
                recesoZ = 0.14f;
            }
            else if (Estilo == Estilo.Cuadro)
            {
                // El halo cubre el cuadro centrado y se asoma un poco más allá del listón.
                tamano = new Vector2(Ancho, Alto) / 0.76f;
                centro = new Vector3(0f, Alto * 0.5f, 0f);
                recesoZ = 0.045f;
            }
            else
            {
                // Center traced with caja [0.1, 0.1, 0.7, 0.9] and escala 2: cx 0.4, cHalo (0,
                // 0.8), cSilueta (0.2, 0.8), so centro is (0.224, 0.8) and the plane is 2.24
                // square.
                float escala = Malla.Escala(Datos, Alto);
                float cx = (Datos.caja[0] + Datos.caja[2]) * 0.5f;
                Vector3 cHalo = new Vector3(0f, (Datos.caja[3] - Datos.caja[1]) * 0.5f * escala, 0f);
                Vector3 cSilueta = new Vector3((0.5f - cx) * escala, (0.5f - Datos.caja[1]) * escala, 0f);
                // El halo de la silueta se agranda un poco, calculado desde el centro de su caja.
                centro = cHalo + (cSilueta - cHalo) * 1.12f;
                tamano = new Vector2(escala, escala) * 1.12f;
                // Half the thickness plus 2 cm puts each halo just beyond its face of the sheet.
                recesoZ = espesor * 0.5f + 0.02f;
            }

            halo = mat.Halo(sigueSilueta ? null : Texturas.silueta, sigueSilueta);
            // One plane in front and one behind; the z scale of -1 mirrors the back one so it
            // faces outward.
            foreach (var sentido in new[] { 1f, -1f })
            {
                var h = Formas.Objeto("halo", contenido, Malla.Plano(tamano.x, tamano.y, 0.5f, py: 0.5f), new[] { halo });
                h.transform.localPosition = centro + Vector3.forward * recesoZ * sentido;
                h.transform.localScale = new Vector3(1f, 1f, sentido);
                // Starts hidden; Update turns both on only while brillo is above zero.
                h.SetActive(false);
                halos.Add(h);
            }
        }

        /// <summary>
        /// Includes inactive renderers and leaves out the halos. Public so the list can be rebuilt
        /// if children under Raiz change, since the appearance fade only touches listed renderers.
        /// </summary>
        public void ActualizarPartes()
        {
            var lista = new List<Renderer>();
            foreach (var r in Raiz.GetComponentsInChildren<Renderer>(true))
                if (!halos.Contains(r.gameObject)) lista.Add(r);
            partes = lista.ToArray();
        }

        /// <summary>
        /// Only sets the target; Update fades toward it at 4 units per second, so a full glow takes
        /// 0.25 s.
        /// </summary>
        public void Resaltar(bool si) { brilloObjetivo = si ? 1f : 0f; }

        // ── Aparición ──
        // El MISMO tiempo para todas las piezas, al revelar y al ocultar, y una velocidad constante
        // durante todo él, para que en la cuesta baja ninguna vaya "apurada".
        private float aparicion = 1f;
        private float velocidadAparicion = 0.5f;
        /// <summary>
        /// Restarts from invisible with a constant rate; the default 2.4 s gives about 0.417 per
        /// second, the same pace for every piece.
        /// </summary>
        public void Aparecer(float duracion = 2.4f)
        {
            aparicion = 0f;
            velocidadAparicion = 1f / duracion;
            AplicarAparicion();
        }
        private Renderer[] partes;
        private MaterialPropertyBlock bloque;
        private void AplicarAparicion()
        {
            // One block is reused for every renderer; reading each renderer's block first keeps
            // its other overrides before _Aparicion is written.
            if (bloque == null) bloque = new MaterialPropertyBlock();
            foreach (var p in partes)
            {
                p.GetPropertyBlock(bloque);
                bloque.SetFloat("_Aparicion", aparicion);
                p.SetPropertyBlock(bloque);
            }
        }
        /// <summary>
        /// Toggles between 0 and 180 from the target, so repeated calls flip the piece back and
        /// forth even mid-turn.
        /// </summary>
        public void DarVuelta() { giroObjetivo = DadaVuelta ? 0f : 180f; }
        public void Enderezar() { giroObjetivo = 0f; }

        private void MostrarCuadro()
        {
            // Frames go left to right, top to bottom; with 4 columns and 2 rows, frame 5 is column
            // 1, row 1, offset (0.25, 0), because V counts up from the bottom.
            int col = cuadro % Datos.columnas;
            int fila = cuadro / Datos.columnas;
            impresion.mainTextureOffset = new Vector2((float)col / Datos.columnas, 1f - (fila + 1f) / Datos.filas);
        }

        private void Update()
        {
            if (impresion != null && Datos.animado && Datos.cuadros > 1 && Datos.duraciones != null)
            {
                reloj += Time.deltaTime * 1000f;
                int anterior = cuadro;
                int pasos = 0;
                // The step count caps the loop at one pass through the sheet, so a long frame
                // hitch cannot make it spin; leftover time carries into the next frame.
                while (reloj >= Datos.duraciones[cuadro] && pasos++ < Datos.cuadros)
                {
                    reloj -= Datos.duraciones[cuadro];
                    cuadro = (cuadro + 1) % Datos.cuadros;
                }
                if (cuadro != anterior) MostrarCuadro();
            }

            if (aparicion < 1f)
            {
                aparicion = Mathf.Min(1f, aparicion + Time.deltaTime * velocidadAparicion);
                // Once fully shown, the blocks are cleared so renderers fall back to plain
                // material values.
                if (aparicion >= 1f)
                {
                    foreach (var p in partes)
                        p.SetPropertyBlock(null);
                }
                else AplicarAparicion();
            }

            // Also runs when the halos' active state disagrees with brillo, so halo visibility
            // always catches up even when the values already match.
            if (brillo != brilloObjetivo || brillo > 0f != halos[0].activeSelf)
            {
                brillo = Mathf.MoveTowards(brillo, brilloObjetivo, Time.deltaTime * 4f);
                halo.SetFloat("_Intensidad", brillo * 1.1f);
                foreach (var h in halos) h.SetActive(brillo > 0f);
            }

            // Eases toward the target angle over about 0.35 s, and can reverse smoothly if the
            // target changes mid-turn.
            giro = Mathf.SmoothDamp(giro, giroObjetivo, ref velocidadGiro, 0.35f);
            float balanceo = 0f, cabeceo = 0f;
            if (Mece)
            {
                float t = Time.time + fase;
                // Two unrelated frequencies give ±2.5° about x and ±1.5° about z, so the motion
                // does not repeat in an obvious loop.
                balanceo = Mathf.Sin(t * 0.9f) * 2.5f;
                cabeceo = Mathf.Sin(t * 0.63f) * 1.5f;
            }
            // Rebuilt from scratch each frame, so sway and turn never accumulate drift.
            Raiz.localRotation = Quaternion.Euler(balanceo, giro, cabeceo);
        }
    }

    /// Cómo se arma una obra: lámina fina, cuerpo grueso, cuadro enmarcado o estandarte de tela.
    public enum Estilo { Lamina, Cuerpo, Cuadro, Estandarte }
}
