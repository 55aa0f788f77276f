/*
 * Builds the whole screen-space interface in code and keeps it in step with the tour. Armar must
 * run first: it creates the canvas, an event system if none exists, the curtain and the loading
 * screen. Completar then adds every other panel and pushes the curtain and loading screen back on
 * top. Conectar hands over the Recorrido, whose methods the buttons call and whose Modo, Pieza and
 * EnIntro the help line reads. Event methods such as MostrarPieza, Viajando or Aviso only set
 * target alphas; Update eases each CanvasGroup toward its target every frame, while the loading
 * screen and curtain fade through their own coroutines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Paseo
{
    public class Interfaz : MonoBehaviour
    {
        /// <summary>
        /// Shared palette; Papel and Tinta swap roles between the normal and the highlighted state
        /// of the mode, angle and stop buttons.
        /// </summary>
        private static readonly Color Papel = new Color(0.98f, 0.976f, 0.965f, 0.95f);
        private static readonly Color Tinta = Formas.Tinta;
        private static readonly Color Gris  = new Color(0.4f, 0.39f, 0.42f);
        private static readonly Color Rojo  = Formas.Rojo;
        private static readonly Color Claro = new Color(0.93f, 0.92f, 0.9f);

        /// <summary>
        /// Set in Armar; Texto picks negrita when fuerte is true and regular otherwise.
        /// </summary>
        private Font regular, negrita;
        /// <summary>
        /// redondo backs every Fondo call without an explicit sprite; circulo has a radius equal to
        /// half its side, so it draws as a disc, or as a pill once sliced and stretched.
        /// </summary>
        private Sprite redondo, circulo;
        private Recorrido rec;
        private RectTransform lienzo;

        /// <summary>
        /// Each panel has a CanvasGroup so its alpha, clicks and focus switch together; cargando
        /// and telon are driven by coroutines, and the others by Update.
        /// </summary>
        private CanvasGroup cargando, intro, telon, ficha, controles, barraParadas, viaje, aviso;
        private Text cargandoTexto, viajeTexto, avisoTexto, ayudaTexto;
        private Text fichaEncabezado, fichaTitulo, fichaDetalle, fichaAutor, fichaLicencia;
        private Text fichaParada, fichaPie;
        private Image cargandoBarra;
        private Text sonidoTexto;
        private Text vueltaTexto;
        /// <summary>
        /// Only one of these rows is active at a time, chosen from the current Modo in
        /// ActualizarFilas.
        /// </summary>
        private GameObject filaSeguir, filaCaminar, filaSaltos;

        /// <summary>
        /// Button backgrounds in creation order, so a list index equals the mode, angle or stop
        /// index that the button sends.
        /// </summary>
        private readonly List<Image> botonesModo = new List<Image>();
        private readonly List<Image> botonesAngulo = new List<Image>();
        private readonly List<Image> botonesParada = new List<Image>();

        /// <summary>
        /// Target alphas, not current ones: event methods write 0 or 1 here, and Update moves each
        /// matching CanvasGroup toward it.
        /// </summary>
        private float alfaFicha, alfaControles, alfaBarra, alfaViaje, alfaAviso, alfaIntro;
        /// <summary>
        /// Real time of the previous Update; it starts at zero, so the first frame's step is
        /// clamped to 0.25 s.
        /// </summary>
        private float ultimoCuadro;
        /// <summary>
        /// Starts true; AlternarAyuda flips it, and while it is false the help text is emptied
        /// rather than faded.
        /// </summary>
        private bool ayudaVisible = true;

        // ===================================================================
        // Armado
        // ===================================================================

        /// <summary>
        /// Armado en dos tiempos: primero el telón y la pantalla de carga, que
        /// aparecen enseguida, y recién después el resto.
        /// </summary>
        public void Armar(Font regular, Font negrita)
        {
            this.regular = regular;
            this.negrita = negrita;
            // Both sprites are 64 pixels square; circulo's radius of 32 equals half the side.
            redondo = SpriteRedondeado(64, 16f);
            circulo = SpriteRedondeado(64, 32f);

            // Overlay canvas scaled against a 1280×720 reference with width and height weighted
            // equally, so every position and size below is in reference units.
            GameObject go = new GameObject("Interfaz", typeof(RectTransform));
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 10;
            CanvasScaler escala = go.AddComponent<CanvasScaler>();
            escala.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            escala.referenceResolution = new Vector2(1280, 720);
            escala.matchWidthOrHeight = 0.5f;
            go.AddComponent<GraphicRaycaster>();
            lienzo = (RectTransform)go.transform;

            // Buttons need an EventSystem; one is added with the Input System UI module and its
            // default actions only when the scene has none, so an existing one is never
            // duplicated.
            if (UnityEngine.EventSystems.EventSystem.current == null)
            {
                GameObject esGo = new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
                esGo.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>().AssignDefaultActions();
            }

            // Curtain first, then loading screen, so the loading screen is the later sibling and
            // draws over the curtain.
            ArmarTelon();
            ArmarCargando();
        }

        public void Completar()
        {
            // Must run after Armar, since every panel is parented to lienzo.
            ArmarMarca();
            ArmarModos();
            ArmarFicha();
            ArmarControles();
            ArmarBarraParadas();
            ArmarViaje();
            ArmarAviso();
            ArmarAyuda();
            ArmarIntro();
            // Paints the initial mode highlight and help text; with no Recorrido connected yet,
            // ActualizarFilas and ActualizarAyuda fall back to Guiado.
            ModoCambiado(Modo.Guiado);

            // The panels built here were added after the curtain and loading screen, so both move
            // back to the end of the sibling list to stay on top, with the loading screen last.
            telon.transform.SetAsLastSibling();
            cargando.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Buttons call through rec?., so clicks before this call do nothing.
        /// </summary>
        public void Conectar(Recorrido r) => rec = r;

        // ---------------------------------------------------------------
        // Sprites y construcción de elementos
        // ---------------------------------------------------------------

        /// <summary>
        /// Genera un rectángulo de esquinas redondeadas, en blanco y transparente,
        /// para teñirlo después.
        /// </summary>
        private static Sprite SpriteRedondeado(int lado, float radio)
        {
            Texture2D tex = new Texture2D(lado, lado, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            float mitad = lado * 0.5f;
            for (int y = 0; y < lado; y++)
            {
                for (int x = 0; x < lado; x++)
                {
                    // Signed distance to a rounded square: dx and dy measure how far the pixel
                    // centre lies beyond an inner square of half-side mitad − radio, and distancia
                    // subtracts radio. Alpha 0.5 − distancia gives a one-pixel soft edge. For lado
                    // 64 and radio 16, corner pixel (0,0) has dx = dy = 15.5, distancia ≈ 5.9 and
                    // alpha 0, while the centre gets distancia −16 and alpha 1.
                    float dx = Mathf.Max(Mathf.Abs(x + 0.5f - mitad) - (mitad - radio), 0f);
                    float dy = Mathf.Max(Mathf.Abs(y + 0.5f - mitad) - (mitad - radio), 0f);
                    float distancia = Mathf.Sqrt(dx * dx + dy * dy) - radio;
                    tex.SetPixel(x, y, new Color(1, 1, 1, Mathf.Clamp01(0.5f - distancia)));
                }
            }
            tex.Apply();
            // Nine-slice border just past the corner radius, capped so that at least a two-pixel
            // middle remains: radio 16 gives 17 and radio 32 gives 31.
            float margen = Mathf.Min(radio + 1, mitad - 1);
            // The border lets Image.Type.Sliced stretch the sprite to any size without distorting
            // its corners.
            return Sprite.Create(tex, new Rect(0, 0, lado, lado), new Vector2(0.5f, 0.5f), 100f, 0,
                                 SpriteMeshType.FullRect, new Vector4(margen, margen, margen, margen));
        }

        private static RectTransform Nuevo(string nombre, Transform padre)
        {
            GameObject go = new GameObject(nombre, typeof(RectTransform));
            // With false, local position, rotation and scale are kept as set rather than adjusted
            // to hold a world position.
            go.transform.SetParent(padre, false);
            return (RectTransform)go.transform;
        }

        private static void Anclar(RectTransform rt, Vector2 ancla, Vector2 pos)
        {
            // Anchors and pivot share one point, so pos is an offset from that corner or edge:
            // (1,0) with (−16, 34) puts the element's lower-right corner 16 in and 34 up.
            rt.anchorMin = rt.anchorMax = rt.pivot = ancla;
            rt.anchoredPosition = pos;
        }

        private static void Estirar(RectTransform rt, float margen = 0f)
        {
            // Fills the parent with the same inset on every side.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(margen, margen);
            rt.offsetMax = new Vector2(-margen, -margen);
        }

        private Image Fondo(RectTransform rt, Color c, Sprite s = null, float multiplicador = 1f)
        {
            Image imagen = rt.gameObject.AddComponent<Image>();
            imagen.sprite = s == null ? redondo : s;
            // Always Sliced; multiplicador feeds pixelsPerUnitMultiplier, so larger values draw
            // the corners smaller. With the scaler's default 100 reference pixels per unit, 1.6
            // draws redondo's 17-pixel border at about 10.6 units.
            imagen.type = Image.Type.Sliced;
            imagen.pixelsPerUnitMultiplier = multiplicador;
            imagen.color = c;
            return imagen;
        }

        /// <summary>Devuelve el Text para poder cambiarle las propiedades a mano.</summary>
        private Text Texto(Transform padre, string s, bool fuerte, int tam, Color c, TextAnchor ancla = TextAnchor.UpperLeft)
        {
            // Text ignores raycasts so it never blocks the button or panel beneath. Width wraps
            // and height overflows; callers switch horizontalOverflow to Overflow for single-line
            // labels.
            Text t = Nuevo("texto", padre).gameObject.AddComponent<Text>();
            t.font = fuerte ? negrita : regular;
            t.fontSize = tam;
            t.color = c;
            t.text = s;
            t.alignment = ancla;
            t.horizontalOverflow = HorizontalWrapMode.Wrap;
            t.verticalOverflow = VerticalWrapMode.Overflow;
            t.raycastTarget = false;
            t.lineSpacing = 1.05f;
            return t;
        }

        private static T Grupo<T>(RectTransform rt, int espacio, RectOffset relleno) where T : HorizontalOrVerticalLayoutGroup
        {
            // Children take their preferred sizes from the group but are never stretched to fill
            // the extra space.
            T grupo = rt.gameObject.AddComponent<T>();
            grupo.spacing = espacio;
            grupo.padding = relleno;
            grupo.childControlWidth = grupo.childControlHeight = true;
            grupo.childForceExpandWidth = grupo.childForceExpandHeight = false;
            return grupo;
        }

        private static void Ajustar(RectTransform rt, bool ancho = true)
        {
            // The object grows to its preferred height, and to its preferred width unless ancho is
            // false, so panels follow their content.
            ContentSizeFitter f = rt.gameObject.AddComponent<ContentSizeFitter>();
            f.horizontalFit = ancho ? ContentSizeFitter.FitMode.PreferredSize : ContentSizeFitter.FitMode.Unconstrained;
            f.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        }

        private Image Boton(Transform padre, string etiqueta, System.Action accion, bool primario = false, int tam = 14)
        {
            // Returns the background Image; callers recolour it to highlight the button and reach
            // the label with GetComponentInChildren.
            RectTransform rt = Nuevo("boton " + etiqueta, padre);
            Image fondo = Fondo(rt, primario ? Tinta : Claro, null, 1.6f);
            Button b = rt.gameObject.AddComponent<Button>();
            b.targetGraphic = fondo;
            ColorBlock cb = b.colors;
            // Tint colours multiply the Image colour, so highlight and press darken whichever base
            // colour is set later.
            cb.highlightedColor = new Color(0.9f, 0.9f, 0.9f);
            cb.pressedColor = new Color(0.75f, 0.75f, 0.75f);
            cb.selectedColor = Color.white;
            b.colors = cb;
            // El foco que deja un clic no tiene que seguir ahí cuando después
            // se toca una tecla.
            b.navigation = new Navigation { mode = Navigation.Mode.None };
            // Plays the click sound only when a Sonido instance exists, then runs the action.
            b.onClick.AddListener(() =>
            {
                if (Sonido.Instancia != null) Sonido.Instancia.SonarClic();
                accion();
            });

            // Padding around the label gives the button its size through the layout group.
            Grupo<HorizontalLayoutGroup>(rt, 0, new RectOffset(13, 13, 7, 8)).childAlignment = TextAnchor.MiddleCenter;
            Texto(rt, etiqueta, true, tam, primario ? Papel : Tinta, TextAnchor.MiddleCenter).horizontalOverflow = HorizontalWrapMode.Overflow;
            return fondo;
        }

        private static CanvasGroup Grupo(RectTransform rt, float alfa)
        {
            // Panels start either hidden at 0 or shown at 1; they take clicks and focus only above
            // 0.5, so a hidden panel never catches input.
            CanvasGroup g = rt.gameObject.AddComponent<CanvasGroup>();
            g.alpha = alfa;
            g.interactable = g.blocksRaycasts = alfa > 0.5f;
            return g;
        }

        // ---------------------------------------------------------------
        // Marca y menú de arriba a la derecha
        // ---------------------------------------------------------------

        private void ArmarMarca()
        {
            // Top-left badge with a red dot and two lines of text; it has no CanvasGroup, so it
            // stays visible once built.
            RectTransform marca = Nuevo("marca", lienzo);
            Anclar(marca, new Vector2(0f, 1f), new Vector2(16f, -16f));
            Fondo(marca, Papel);
            Grupo<HorizontalLayoutGroup>(marca, 10, new RectOffset(14, 16, 10, 10)).childAlignment = TextAnchor.MiddleLeft;
            Ajustar(marca);

            RectTransform punto = Nuevo("punto", marca);
            Fondo(punto, Rojo, circulo);
            LayoutElement le = punto.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = le.preferredHeight = 14f;

            RectTransform textos = Nuevo("textos", marca);
            Grupo<VerticalLayoutGroup>(textos, 0, new RectOffset(0, 0, 0, 0));
            // Falls back to a fixed title when no catalogue is loaded.
            Texto(textos, Arranque.Catalogo != null ? Arranque.Catalogo.titulo : "El Paseo de los stickers",
                  true, 19, Tinta).horizontalOverflow = HorizontalWrapMode.Overflow;
            Texto(textos, "Museo del Sticker · prototipo", false, 12, Gris).horizontalOverflow = HorizontalWrapMode.Overflow;
        }

        private void ArmarModos()
        {
            RectTransform modos = Nuevo("modos", lienzo);
            Anclar(modos, new Vector2(1f, 1f), new Vector2(-16f, -16f));
            Fondo(modos, Papel);
            Grupo<HorizontalLayoutGroup>(modos, 4, new RectOffset(6, 6, 6, 6));
            Ajustar(modos);

            // Button order must match the Modo values: button i calls CambiarModo((Modo)i), and
            // ModoCambiado highlights button i when (int)m equals i.
            string[] nombres = { "Paseo guiado", "Caminata libre", "Saltos" };
            for (int i = 0; i < nombres.Length; i++)
            {
                // Copies the loop variable, because every lambda would otherwise capture the same
                // shared counter and see its final value.
                int indice = i;
                botonesModo.Add(Boton(modos, nombres[i], () => rec?.CambiarModo((Modo)indice), false, 14));
            }
            // Not added to botonesModo, so ModoCambiado never recolours it; its label is kept so
            // SonidoCambiado can rewrite it.
            sonidoTexto = Boton(modos, "Sonido: sí", () => AlternarSonido(), false, 14).GetComponentInChildren<Text>();
        }

        // ---------------------------------------------------------------
        // Ficha de la obra, abajo a la izquierda
        // ---------------------------------------------------------------

        private void ArmarFicha()
        {
            RectTransform ficha = Nuevo("ficha", lienzo);
            Anclar(ficha, new Vector2(0f, 0f), new Vector2(16f, 34f));
            // Fixed width of 430. Children are forced to full width so long text wraps, and the
            // fitter then sets the height from the texts.
            ficha.sizeDelta = new Vector2(430f, 0f);
            Fondo(ficha, Papel);

            Grupo<VerticalLayoutGroup>(ficha, 4, new RectOffset(20, 20, 16, 16)).childForceExpandWidth = true;
            ficha.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // All seven lines start empty and are filled in by MostrarPieza.
            fichaEncabezado = Texto(ficha, "", false, 11, Gris);
            fichaTitulo = Texto(ficha, "", true, 25, Tinta);
            fichaDetalle = Texto(ficha, "", false, 14, Gris);
            fichaAutor = Texto(ficha, "", false, 15, Tinta);
            fichaLicencia = Texto(ficha, "", false, 13, Gris);
            fichaParada = Texto(ficha, "", false, 14, Tinta);
            fichaPie = Texto(ficha, "", false, 12, Gris);

            // Starts hidden; MostrarPieza and OcultarFicha drive it through alfaFicha.
            this.ficha = Grupo(ficha, 0f);
        }

        // ---------------------------------------------------------------
        // Controles, abajo a la derecha
        // ---------------------------------------------------------------

        private void ArmarControles()
        {
            RectTransform controles = Nuevo("controles", lienzo);
            Anclar(controles, new Vector2(1f, 0f), new Vector2(-16f, 34f));
            Fondo(controles, Papel);
            Grupo<VerticalLayoutGroup>(controles, 6, new RectOffset(10, 10, 10, 10)).childAlignment = TextAnchor.UpperRight;
            Ajustar(controles);

            RectTransform angulos = Nuevo("angulos", controles);
            Grupo<HorizontalLayoutGroup>(angulos, 4, new RectOffset(0, 0, 0, 0));
            // One button per entry of Recorrido.Angulos, numbered from 1 in its label; button i
            // sends PonerAngulo(i).
            for (int i = 0; i < Recorrido.Angulos.Length; i++)
            {
                int indice = i;
                botonesAngulo.Add(Boton(angulos, (i + 1) + " " + Recorrido.Angulos[i], () => rec?.PonerAngulo(indice), false, 13));
            }

            RectTransform obra = Nuevo("obra", controles);
            Grupo<HorizontalLayoutGroup>(obra, 4, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.MiddleRight;
            Boton(obra, "‹ Obra", () => rec?.OtraPieza(-1), false, 14);
            // Label kept so AnguloCambiado can switch it between its front and back wording.
            vueltaTexto = Boton(obra, "Dar vuelta", () => rec?.DarVuelta(), false, 14).GetComponentInChildren<Text>();
            Boton(obra, "Obra ›", () => rec?.OtraPieza(1), false, 14);

            // Three mode-specific rows, each a right-aligned group of primary buttons;
            // ActualizarFilas activates just one of them.
            filaSeguir = Nuevo("seguir", controles).gameObject;
            Grupo<HorizontalLayoutGroup>((RectTransform)filaSeguir.transform, 4, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.MiddleRight;
            Boton(filaSeguir.transform, "Seguir el paseo  →", () => rec?.Seguir(), true, 15);

            filaCaminar = Nuevo("caminar", controles).gameObject;
            Grupo<HorizontalLayoutGroup>((RectTransform)filaCaminar.transform, 4, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.MiddleRight;
            Boton(filaCaminar.transform, "Volver a caminar", () => rec?.VolverACaminar(), true, 15);

            filaSaltos = Nuevo("saltos", controles).gameObject;
            Grupo<HorizontalLayoutGroup>((RectTransform)filaSaltos.transform, 4, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.MiddleRight;
            Boton(filaSaltos.transform, "←  Parada anterior", () => rec?.SaltarRelativo(-1), true, 15);
            Boton(filaSaltos.transform, "Parada siguiente  →", () => rec?.SaltarRelativo(1), true, 15);

            this.controles = Grupo(controles, 0f);
        }

        private void ArmarBarraParadas()
        {
            RectTransform barra = Nuevo("paradas", lienzo);
            Anclar(barra, new Vector2(0.5f, 1f), new Vector2(0, -16f));
            Fondo(barra, Papel);
            Grupo<HorizontalLayoutGroup>(barra, 4, new RectOffset(6, 6, 6, 6));
            Ajustar(barra);

            // No buttons at all when no catalogue is loaded.
            int total = Arranque.Catalogo != null ? Arranque.Catalogo.paradas.Length : 0;
            for (int i = 0; i < total; i++)
            {
                int indice = i;
                // The label is the stop number plus the first space-separated word of the stop's
                // name.
                string nombre = Arranque.Catalogo.paradas[i].nombre.Split(' ')[0];
                botonesParada.Add(Boton(barra, (i + 1) + " " + nombre, () => rec?.Saltar(indice), false, 13));
            }
            // Shown only in Saltos mode, through alfaBarra.
            barraParadas = Grupo(barra, 0f);
        }

        private void ArmarViaje()
        {
            RectTransform viaje = Nuevo("viaje", lienzo);
            // Same anchor and offset as the stop bar; being created later, it draws over the bar
            // when both are visible.
            Anclar(viaje, new Vector2(0.5f, 1f), new Vector2(0, -16f));
            Fondo(viaje, new Color(Tinta.r, Tinta.g, Tinta.b, 0.85f));
            Grupo<HorizontalLayoutGroup>(viaje, 0, new RectOffset(18, 18, 9, 10));
            Ajustar(viaje);
            viajeTexto = Texto(viaje, "", true, 15, Papel, TextAnchor.MiddleCenter);
            viajeTexto.horizontalOverflow = HorizontalWrapMode.Overflow;
            this.viaje = Grupo(viaje, 0f);
        }

        private void ArmarAviso()
        {
            RectTransform aviso = Nuevo("aviso", lienzo);
            Anclar(aviso, new Vector2(0.5f, 0f), new Vector2(0, 140f));
            Fondo(aviso, Papel);
            Grupo<HorizontalLayoutGroup>(aviso, 0, new RectOffset(18, 18, 10, 11));
            Ajustar(aviso);
            avisoTexto = Texto(aviso, "", true, 16, Tinta, TextAnchor.MiddleCenter);
            avisoTexto.horizontalOverflow = HorizontalWrapMode.Overflow;
            // Starts hidden; Aviso sets its target alpha.
            this.aviso = Grupo(aviso, 0f);
        }

        private void ArmarAyuda()
        {
            // Help line with no panel and no CanvasGroup: it hides by emptying its text, and the
            // shadow keeps the white text readable over the scene.
            RectTransform ayuda = Nuevo("ayuda", lienzo);
            Anclar(ayuda, new Vector2(0.5f, 0f), new Vector2(0, 6f));
            // 1240 wide on the 1280 reference, leaving 20 on each side.
            ayuda.sizeDelta = new Vector2(1240f, 22f);
            ayudaTexto = Texto(ayuda, "", false, 13, new Color(1f, 1f, 1f, 0.95f), TextAnchor.MiddleCenter);
            Estirar(ayudaTexto.rectTransform);
            Shadow sombra = ayudaTexto.gameObject.AddComponent<Shadow>();
            sombra.effectColor = new Color(0f, 0f, 0f, 0.75f);
            sombra.effectDistance = new Vector2(1, -1);
        }

        private void ArmarIntro()
        {
            // Centred title card showing the catalogue title, or an empty line without a
            // catalogue; Update fades it through alfaIntro.
            RectTransform intro = Nuevo("intro", lienzo);
            Anclar(intro, new Vector2(0.5f, 0.5f), new Vector2(0, 40f));
            Fondo(intro, Papel);
            Grupo<VerticalLayoutGroup>(intro, 6, new RectOffset(40, 40, 26, 28)).childAlignment = TextAnchor.MiddleCenter;
            Ajustar(intro);
            Texto(intro, Arranque.Catalogo != null ? Arranque.Catalogo.titulo : "", true, 44, Tinta, TextAnchor.MiddleCenter).horizontalOverflow = HorizontalWrapMode.Overflow;
            Texto(intro, "Un recorrido por emoji y stickers, de parada en parada", false, 17, Gris, TextAnchor.MiddleCenter).horizontalOverflow = HorizontalWrapMode.Overflow;

            this.intro = Grupo(intro, 0f);
        }

        private void ArmarTelon()
        {
            // Full-screen dark cover that starts transparent; Fundir animates it.
            RectTransform telonRT = Nuevo("telon", lienzo);
            Estirar(telonRT);
            telonRT.gameObject.AddComponent<Image>().color = new Color(0.07f, 0.07f, 0.08f);
            telon = Grupo(telonRT, 0f);
        }

        private void ArmarCargando()
        {
            // Full-screen loading cover that hides and blocks the scene until Listo fades it.
            RectTransform crg = Nuevo("cargando", lienzo);
            Estirar(crg);
            crg.gameObject.AddComponent<Image>().color = new Color(0.953f, 0.949f, 0.937f);

            RectTransform caja = Nuevo("caja", crg);
            Anclar(caja, new Vector2(0.5f, 0.5f), Vector2.zero);
            Grupo<VerticalLayoutGroup>(caja, 12, new RectOffset(0, 0, 0, 0)).childAlignment = TextAnchor.MiddleCenter;
            Ajustar(caja);

            Texto(caja, "El Paseo de los stickers", true, 40, Tinta, TextAnchor.MiddleCenter).horizontalOverflow = HorizontalWrapMode.Overflow;
            cargandoTexto = Texto(caja, "", false, 16, Gris, TextAnchor.MiddleCenter);
            cargandoTexto.horizontalOverflow = HorizontalWrapMode.Overflow;

            RectTransform barra = Nuevo("barra", caja);
            LayoutElement le = barra.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = 320;
            le.preferredHeight = 6;
            Fondo(barra, new Color(0.85f, 0.84f, 0.82f), circulo, 8f);
            // The fill's right anchor starts at x 0, giving zero width; Cargando moves that
            // anchor.
            RectTransform lleno = Nuevo("lleno", barra);
            lleno.anchorMin = Vector2.zero;
            lleno.anchorMax = new Vector2(0, 1);
            lleno.offsetMin = lleno.offsetMax = Vector2.zero;
            cargandoBarra = Fondo(lleno, Rojo, circulo, 8f);

            // Alpha 1 here, so it blocks input until Desvanecer turns that off.
            cargando = Grupo(crg, 1f);
        }

        /// <summary>
        /// avance is clamped to 0–1 and becomes the fill's right anchor: 0.4 fills 128 of the
        /// 320-unit bar, and 1.5 fills it completely.
        /// </summary>
        public void Cargando(string texto, float avance)
        {
            cargandoTexto.text = texto;
            ((RectTransform)cargandoBarra.transform).anchorMax = new Vector2(Mathf.Clamp01(avance), 1f);
        }

        /// <summary>
        /// Runs the fade as a coroutine on this component; the loading cover ends transparent and
        /// click-through.
        /// </summary>
        public void Listo() => StartCoroutine(Desvanecer(cargando, 0.6f));

        private System.Collections.IEnumerator Desvanecer(CanvasGroup g, float dur)
        {
            // Linear fade on real time, so it keeps running even with Time.timeScale at 0; with
            // dur 0.6, alpha is 0.5 at 0.3 s. The exact 0 and the input switch-off come after the
            // loop, since the last frame rarely lands exactly on dur.
            float inicio = Time.realtimeSinceStartup;
            for (float t = 0f; t < dur; t = Time.realtimeSinceStartup - inicio)
            {
                g.alpha = 1f - t / dur;
                yield return null;
            }
            g.alpha = 0f;
            g.blocksRaycasts = g.interactable = false;
        }

        /// <summary>Lleva el telón hasta el alfa pedido en el tiempo dado.</summary>
        public System.Collections.IEnumerator Fundir(float objetivo, float dur)
        {
            // The caller must run this as a coroutine. It starts from the current alpha, so a new
            // fade continues from wherever the curtain already is. A dur of 0 or less skips the
            // loop and jumps straight to objetivo.
            float desde = telon.alpha;
            // Input stays blocked for the whole fade; afterwards it stays blocked only if the
            // final alpha is above 0.5.
            telon.blocksRaycasts = true;
            float inicio = Time.realtimeSinceStartup;
            for (float t = 0f; t < dur; t = Time.realtimeSinceStartup - inicio)
            {
                telon.alpha = Mathf.Lerp(desde, objetivo, t / dur);
                yield return null;
            }
            telon.alpha = objetivo;
            telon.blocksRaycasts = objetivo > 0.5f;
        }

        // ---------------------------------------------------------------
        // La voz de los eventos
        // ---------------------------------------------------------------

        /// <summary>Abre o cierra el titular; el texto ya está armado al cargar.</summary>
        public void Intro(bool visible)
        {
            // Only the target changes; Update fades the card at 0.6 times the usual rate.
            alfaIntro = visible ? 1f : 0f;
            ActualizarAyuda();
        }

        public void ModoCambiado(Modo m)
        {
            for (int i = 0; i < botonesModo.Count; i++)
            {
                bool activo = i == (int)m;
                botonesModo[i].color = activo ? Tinta : Claro;
                botonesModo[i].GetComponentInChildren<Text>().color = activo ? Papel : Tinta;
            }
            // Leaving Libre clears any notice; inside Libre a current notice stays.
            if (m != Modo.Libre) Aviso(null);
            ActualizarFilas();
            ActualizarAyuda();
        }

        public void Viajando(Parada p)
        {
            // Hides the card and controls and shows the travel banner, which MostrarPieza hides
            // again.
            OcultarFicha();
            viajeTexto.text = "Hacia la parada " + p.Numero + " · " + p.Datos.nombre;
            alfaViaje = 1f;
            ActualizarAyuda();
        }

        public void MostrarPieza(Pieza p, bool llegada)
        {
            Parada parada = p.Parada;
            // Reads Arranque.Catalogo without a null check, so a loaded catalogue is expected
            // here.
            int total = Arranque.Catalogo.paradas.Length;
            // Uppercased header: a new piece at stop 2 of 5 reads "NUEVA · PARADA 2 DE 5 · "
            // followed by the stop name.
            fichaEncabezado.text = ((p.Datos.nueva ? "Nueva · " : "") + "Parada " + parada.Numero + " de " + total + " · " + parada.Datos.nombre).ToUpperInvariant();
            fichaTitulo.text = p.Datos.titulo;
            fichaDetalle.text = p.Datos.detalle;
            fichaAutor.text = p.Datos.autor;
            // Shows the donor when donante is set; otherwise it shows the collection.
            fichaLicencia.text = "Licencia " + p.Datos.licencia + " · " + (string.IsNullOrEmpty(p.Datos.donante) ? p.Datos.coleccion : "Donado por " + p.Datos.donante);

            // La historia de la parada solo en la llegada y en la primera pieza
            bool primera = llegada || p.Indice == 0;
            fichaParada.text = primera ? parada.Datos.texto : "";
            // Deactivating the line, rather than only emptying it, takes it out of the vertical
            // layout so the card shrinks.
            fichaParada.gameObject.SetActive(primera);
            fichaPie.text = "Obra " + (p.Indice + 1) + " de " + parada.Piezas.Count + " en esta parada";

            alfaFicha = 1f;
            alfaControles = 1f;
            alfaViaje = 0f;

            for (int i = 0; i < botonesParada.Count; i++)
            {
                // Stop numbers are treated as starting at 1 and compared against the 0-based
                // button index.
                bool activo = i == parada.Numero - 1;
                botonesParada[i].color = activo ? Tinta : Claro;
                botonesParada[i].GetComponentInChildren<Text>().color = activo ? Papel : Tinta;
            }
            ActualizarFilas();
            ActualizarAyuda();
        }

        public void OcultarFicha()
        {
            alfaFicha = 0f;
            alfaControles = 0f;
            ActualizarAyuda();
        }

        public void AnguloCambiado(int angulo, bool dadaVuelta)
        {
            for (int i = 0; i < botonesAngulo.Count; i++)
            {
                bool activo = i == angulo;
                botonesAngulo[i].color = activo ? Tinta : Claro;
                botonesAngulo[i].GetComponentInChildren<Text>().color = activo ? Papel : Tinta;
            }
            // The same button alternates between its two labels as the piece is turned.
            vueltaTexto.text = dadaVuelta ? "Volver al frente" : "Dar vuelta";
        }

        public void Aviso(string texto)
        {
            // Null or empty hides the notice but leaves the old text in place, so it fades out
            // still readable.
            if (!string.IsNullOrEmpty(texto)) avisoTexto.text = texto;
            alfaAviso = string.IsNullOrEmpty(texto) ? 0f : 1f;
        }

        private void AlternarSonido()
        {
            // Without a Sonido instance, the click neither toggles anything nor changes the label.
            if (Sonido.Instancia != null)
            {
                Sonido.Instancia.Alternar();
                SonidoCambiado(Sonido.Instancia.Activo);
            }
        }

        /// <summary>
        /// Also public, so sound changes made elsewhere can keep the label in step.
        /// </summary>
        public void SonidoCambiado(bool activo) => sonidoTexto.text = activo ? "Sonido: sí" : "Sonido: no";

        public void AlternarAyuda()
        {
            // Rebuilds the text at once, so showing help again reflects the current context.
            ayudaVisible = !ayudaVisible;
            ActualizarAyuda();
        }

        private void ActualizarFilas()
        {
            // Returns before Completar has built the rows.
            if (filaSeguir == null) return;
            Modo m = rec != null ? rec.Modo : Modo.Guiado;
            filaSeguir.SetActive(m == Modo.Guiado);
            filaCaminar.SetActive(m == Modo.Libre);
            filaSaltos.SetActive(m == Modo.Saltos);
            // The stop bar's target follows the mode as well.
            alfaBarra = m == Modo.Saltos ? 1f : 0f;
        }

        private void ActualizarAyuda()
        {
            // Returns before ArmarAyuda has run.
            if (ayudaTexto == null) return;
            string texto;
            bool enPieza = rec != null && rec.Pieza != null;
            Modo m = rec != null ? rec.Modo : Modo.Guiado;

            // Order of precedence: nothing during the intro or without a Recorrido, then piece
            // controls with a mode-specific suffix, then walking keys in Libre, then the general
            // keys.
            if (rec == null || rec.EnIntro)
                texto = "";
            else if (enPieza)
            {
                string extra;
                switch (m)
                {
                    case Modo.Libre: extra = " · Esc: volver a caminar"; break;
                    case Modo.Guiado: extra = " · Espacio: seguir"; break;
                    // default covers Saltos and any other Modo value.
                    default: extra = " · N / P o deslizá: otra parada"; break;
                }
                texto = "Arrastrá para girar · rueda: acercar · 1–5: ángulos · F: dar vuelta · ← →: otra obra · L: simular una llegada" + extra;
            }
            else if (m == Modo.Libre)
                texto = "WASD o flechas: caminar · arrastrá para mirar · clic en el piso: ir · clic en una obra: ir a verla · E: mirar de cerca";
            else
                texto = "M: cambiar de modo · V: sonido · H: ocultar la ayuda";

            // While help is hidden the text is emptied, so no fade applies to it.
            ayudaTexto.text = ayudaVisible ? texto : "";
        }

        // ===================================================================
        // Animaciones
        // ===================================================================

        private void Update()
        {
            // Frame-rate independent easing: k = 1 − e^(−8·dt) is the fraction of the remaining
            // gap closed this frame. At 60 fps dt ≈ 0.0167 and k ≈ 0.125; after a stall the 0.25 s
            // clamp caps k near 0.86. Real time keeps panels easing while the game is paused.
            float t = Time.realtimeSinceStartup;
            float dt = Mathf.Clamp(t - ultimoCuadro, 0f, 0.25f);
            ultimoCuadro = t;
            float k = 1f - Mathf.Exp(-dt * 8f);

            Acercar(ficha, alfaFicha, k);
            Acercar(controles, alfaControles, k);
            Acercar(barraParadas, alfaBarra, k);
            Acercar(viaje, alfaViaje, k);
            Acercar(aviso, alfaAviso, k);
            // The title card moves at 0.6 times the normal rate, so it fades more slowly.
            Acercar(intro, alfaIntro, k * 0.6f);
        }

        private static void Acercar(CanvasGroup g, float objetivo, float k)
        {
            // Skips groups not built yet, which between Armar and Completar means all of them.
            if (g == null) return;
            // Snaps once within 0.01 so the alpha lands exactly on the target instead of
            // approaching it forever.
            g.alpha = Mathf.Abs(g.alpha - objetivo) < 0.01f ? objetivo : Mathf.Lerp(g.alpha, objetivo, k);
            // Input follows the target, not the current alpha, so a panel fading out stops taking
            // clicks at once and a panel fading in takes them right away.
            g.interactable = g.blocksRaycasts = objetivo > 0.5f;
        }
    }
}
