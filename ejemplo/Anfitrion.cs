/*
 * Runs the Paseo scene frame by frame at the console, in place of the Unity player. The
 * constructor resets the scene and builds the single object with its Arranque, four materials and
 * two fonts. It then steps frames until Escena.Corriendo(arranque) turns false or 30 seconds of
 * wall-clock time pass. Ejecutar reads one text command, echoes it and turns it into presses,
 * moves and releases on the Input System keyboard, mouse and touchscreen, running whole frames in
 * between through Correr. Pantalla prints the UI text that is visible and, once Recorrido exists,
 * the camera pose and the works on screen.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Paseo.Ejemplo
{
    /// <summary>
    /// Hace con la escena del Paseo lo que haría el reproductor de Unity: crea su único objeto, con el
    /// Arranque, sus materiales y sus fuentes (como el archivo de la escena), corre los cuadros y
    /// traduce las órdenes a teclado, ratón y pantalla táctil.
    /// </summary>
    public class Anfitrion
    {
        /// <summary>
        /// Every frame this host runs advances the scene by this fixed step, so one second of
        /// Correr is 60 frames whatever the real time taken.
        /// </summary>
        public const float Cuadro = 1f / 60f;

        public GameObject Objeto { get; }
        /// <summary>
        /// Looked up again on each read, so it stays null until a Recorrido component sits on
        /// Objeto; Listo and Pantalla test exactly that.
        /// </summary>
        public Recorrido Recorrido => Objeto.GetComponent<Recorrido>();
        public bool Listo => Recorrido != null;

        /// <param name="datos">Dónde está StreamingAssets (una carpeta o una URL); null, el de siempre.</param>
        public Anfitrion(string datos)
        {
            Escena.Reiniciar();
            if (datos != null) Application.streamingAssetsPath = datos;
            Objeto = new GameObject("Paseo");
            var arranque = Objeto.AddComponent<Arranque>();
            arranque.lamina = new Material("Paseo/Lamina");
            arranque.opaco = new Material("Paseo/Opaco");
            arranque.tela = new Material("Paseo/Tela");
            arranque.halo = new Material("Paseo/Halo");
            arranque.fuenteRegular = new Font("Regular");
            arranque.fuenteNegrita = new Font("Negrita");
            // el arranque termina listo o detenido en su mensaje; la red tiene medio minuto
            var reloj = Stopwatch.StartNew();
            // At least one frame runs even if startup ends at once. The limit is Stopwatch time,
            // not scene time, so a slow machine gets fewer frames, and if time runs out Listo may
            // still be false.
            do Escena.Avanzar(Cuadro);
            while (Escena.Corriendo(arranque) && reloj.Elapsed.TotalSeconds < 30);
        }

        public void Correr(float segundos)
        {
            // Seconds are rounded to whole frames with a floor of one: 0.5 gives 30 frames, 0.01
            // rounds 0.6 up to 1, and 0 or a negative value still runs one.
            for (int i = Mathf.Max(1, (int)Math.Round(segundos / Cuadro)); i > 0; i--) Escena.Avanzar(Cuadro);
        }

        /// <summary>Una orden de la entrada estándar.</summary>
        public void Ejecutar(string linea)
        {
            var partes = linea.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length == 0) return;
            Console.WriteLine("> " + linea.Trim());
            // Invariant culture makes 0.5 parse on any locale; a bad number throws FormatException
            // and a missing argument IndexOutOfRangeException, and the catch below reports both.
            float N(int i) => float.Parse(partes[i], CultureInfo.InvariantCulture);
            try
            {
                switch (partes[0])
                {
                    case "esperar": Correr(N(1)); break;
                    case "tecla": Tecla(partes[1], partes.Length > 2 ? N(2) : 0f); break;
                    case "clic": Clic(new Vector2(N(1), N(2))); break;
                    case "arrastrar": Arrastrar(new Vector2(N(1), N(2)), new Vector2(N(3), N(4))); break;
                    // Only the scroll value is set here; the Mouse device registers a reset of
                    // scroll to zero at frame end, so the wheel counts until that reset runs.
                    case "rueda": Mouse.current.scroll.Poner(new Vector2(0f, N(1))); Correr(Cuadro); break;
                    case "pellizco": Pellizco(N(1), N(2)); break;
                    // The label is everything after the five letters of the command word, so it
                    // may hold spaces; a bare boton gives an empty label.
                    case "boton": Boton(linea.Trim().Substring(5).Trim()); break;
                    case "pantalla": Pantalla(); break;
                    default: Console.WriteLine("Orden desconocida: " + partes[0]); break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("Orden incompleta o con números que no se leen: " + linea.Trim());
            }
        }

        void Tecla(string nombre, float segundos)
        {
            if (!Enum.TryParse<Key>(nombre, out var k)) { Console.WriteLine("Tecla desconocida: " + nombre); return; }
            Keyboard.current[k].Presionar();
            Correr(segundos > 0f ? segundos : Cuadro);
            // No frame follows the release, so the first frame of the next command is the one that
            // sees the key up.
            Keyboard.current[k].Soltar();
        }

        void Clic(Vector2 donde)
        {
            var raton = Mouse.current;
            // The pointer moves before the press, so the press frame already reads the click
            // point; the frame after release lets the scene see the button up.
            raton.position.Poner(donde);
            raton.leftButton.Presionar();
            Correr(Cuadro);
            raton.leftButton.Soltar();
            Correr(Cuadro);
        }

        void Arrastrar(Vector2 desde, Vector2 hasta)
        {
            var raton = Mouse.current;
            raton.position.Poner(desde);
            raton.leftButton.Presionar();
            Correr(Cuadro);
            // Ten steps at i/10, so the last one lands exactly on hasta: from (0,0) to (100,0) the
            // pointer reads 10, 20 … 100.
            for (int i = 1; i <= 10; i++)
            {
                raton.position.Poner(Vector2.Lerp(desde, hasta, i / 10f));
                Correr(Cuadro);
            }
            raton.leftButton.Soltar();
            Correr(Cuadro);
        }

        /// <summary>Dos dedos alrededor del centro de la pantalla, de d0 a d1 píxeles de separación en medio segundo.</summary>
        void Pellizco(float d0, float d1)
        {
            var centro = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            var dedos = Touchscreen.current.touches;
            // Steps i = 0 to 30 place each finger at half the spread from the centre: d0 100 and
            // d1 300 start at ±50 and end at ±150 pixels.
            for (int i = 0; i <= 30; i++)
            {
                float d = Mathf.Lerp(d0, d1, i / 30f) * 0.5f;
                dedos[0].Apoyar(centro - new Vector2(d, 0f));
                dedos[1].Apoyar(centro + new Vector2(d, 0f));
                Correr(Cuadro);
            }
            dedos[0].Levantar();
            dedos[1].Levantar();
            Correr(Cuadro);
        }

        /// <summary>
        /// Runs of any whitespace become one space and the ends are trimmed, so a label with
        /// doubled spaces or a trailing newline still matches.
        /// </summary>
        static string Plano(string s) => Regex.Replace(s, @"\s+", " ").Trim();

        /// <summary>Toca el botón de esa etiqueta, si se puede tocar ahora: activo, y con todos sus grupos interactivos.</summary>
        void Boton(string etiqueta)
        {
            // Inactive buttons and texts are included, so a hidden button is reported as
            // untappable rather than missing; when two buttons share a label, the first one found
            // wins.
            var boton = UnityEngine.Object.FindObjectsOfType<Button>(true)
                .FirstOrDefault(b => b.GetComponentInChildren<Text>(true) is Text t && Plano(t.text) == Plano(etiqueta));
            if (boton == null) { Console.WriteLine("No hay un botón «" + etiqueta + "»"); return; }
            bool tocable = boton.gameObject.activeInHierarchy;
            // Walks from the button up to the root; one CanvasGroup with interactable off anywhere
            // on that path blocks the touch.
            for (var t = boton.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g && !g.interactable) tocable = false;
            if (!tocable) { Console.WriteLine("El botón «" + etiqueta + "» no se puede tocar ahora"); return; }
            boton.onClick.Invoke();
            Correr(Cuadro);
        }

        static float Alfa(Transform t)
        {
            // Multiplies the alpha of every CanvasGroup from t up to the root: groups at 0.5 and
            // 0.8 give 0.4, which Pantalla treats as hidden.
            float alfa = 1f;
            for (; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g) alfa *= g.alpha;
            return alfa;
        }

        /// <summary>Lo que muestra la pantalla, en texto: los textos de los paneles visibles, la cámara y las obras a la vista.</summary>
        public void Pantalla()
        {
            Console.WriteLine("── pantalla ──");
            // Without includeInactive, only active canvases and texts are listed; a text is
            // printed when it is non-empty and its combined alpha is at least 0.5.
            foreach (var lienzo in UnityEngine.Object.FindObjectsOfType<Canvas>())
                foreach (var texto in lienzo.GetComponentsInChildren<Text>())
                    if (!string.IsNullOrEmpty(texto.text) && Alfa(texto.transform) >= 0.5f)
                        Console.WriteLine("  " + texto.text);
            if (!Listo) return;
            var camara = Recorrido.Camara;
            Console.WriteLine("  [cámara en " + camara.transform.position + ", mirando hacia " + camara.transform.forward + "]");
            foreach (var parada in Recorrido.Paradas)
                foreach (var pieza in parada.Piezas)
                {
                    var p = camara.WorldToScreenPoint(pieza.Foco.position);
                    if (p.z <= 0f || p.x < 0f || p.x > Screen.width || p.y < 0f || p.y > Screen.height) continue;
                    // Inactive descendants are searched too, but a child named halo counts
                    // whenever its own activeSelf is on, whatever its parents are.
                    bool halo = pieza.GetComponentsInChildren<Transform>(true).Any(t => t.name == "halo" && t.gameObject.activeSelf);
                    Console.WriteLine("  [obra «" + pieza.Datos.titulo + "» en (" + p.x.ToString("0") + ", " + p.y.ToString("0") + ")" +
                        (halo ? ", con halo" : "") + "]");
                }
        }
    }
}
