using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Unity.Cinemachine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Paseo
{
    /// <summary>
    /// Las tres formas de recorrer la sala, sobre una misma escena.
    /// </summary>
    /// <remarks>
    /// Cada forma usa su propia cámara: la guiada recorre el camino, la libre
    /// va con los ojos del caminante y la de inspección orbita alrededor de
    /// un foco puesto sobre la pieza. Una cámara alta sirve para la intro.
    /// </remarks>
    public class Recorrido : MonoBehaviour
    {
        Camino camino;
        Interfaz ui;

        public Modo Modo { get; private set; }
        public int ParadaActual { get; private set; } = -1;
        public List<Parada> Paradas { get; private set; }
        public Pieza Pieza { get; private set; }

        public bool Viajando { get; private set; }       // avance guiado hacia una parada
        public bool EnIntro { get; private set; }

        // --- cámaras -------------------------------------------------------

        Camera camara;
        CinemachineBrain cerebro;
        CinemachineCamera camRiel, camLibre, camInsp, camDron;
        CinemachineSplineDolly dolly;
        CinemachineOrbitalFollow orbita;

        Transform miradaRiel;       // a dónde mira la cámara guiada
        Transform focoInsp;         // el foco de la inspección
        Transform marcaDestino;

        NavMeshAgent agente;
        Transform caminante, ojos;

        public Camera Camara => camara;

        // --- cámara guiada: recorrido continuo y viajes de un salto --------

        float distRiel;
        float viajeDesde, viajeHasta, viajeT, viajeDur;
        int viajeDestino;
        public float VelocidadGuiado = 2.8f;     // metros por segundo

        public float ProgresoViaje => Viajando ? viajeT / viajeDur : 1f;

        // --- inspección: ángulos y movimiento suave ------------------------

        public static readonly string[] Angulos = { "Frente", "Perfil", "Dorso", "Arriba", "Detalle" };

        public int Angulo { get; private set; }
        float h, v, zoom = 1f, radio = 2f;                 // lo que se muestra
        float hObj, vObj, zoomObj = 1f, radioBase = 2f;    // a dónde va
        float ultimaInteraccion;
        Vector2 detalle, detalleObj;             // desplazamiento del foco sobre la pieza
        Pieza irA;

        // --- cámara libre --------------------------------------------------

        float yaw, pitch;
        public bool AnguloListo =>
            Pieza != null
            && Mathf.Abs(Mathf.DeltaAngle(h, hObj)) < 1f
            && Mathf.Abs(v - vObj) < 1f
            && Mathf.Abs(zoom - zoomObj) < 0.02f
            && !Mezclando;
        public Pieza Cercana { get; private set; }
        float proximaCercana;

        Coroutine salto;
        public bool AutoInicio = true;       // al entrar, la guiada arranca sola
        public bool Saltando => salto != null;

        // ---------------------------------------------------------------- inicio

        public void Iniciar(List<Parada> paradas, Camino camino, Interfaz ui)
        {
            Paradas = paradas;
            this.camino = camino;
            this.ui = ui;

            // la cámara
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            camara = go.AddComponent<Camera>();
            camara.nearClipPlane = 0.1f;
            camara.farClipPlane = 400;
            camara.clearFlags = CameraClearFlags.Skybox;
            camara.allowMSAA = true;
            go.AddComponent<AudioListener>();
            cerebro = go.AddComponent<CinemachineBrain>();
            cerebro.DefaultBlend = new CinemachineBlendDefinition(
                CinemachineBlendDefinition.Styles.EaseInOut, 1.4f);

            // guiada: la cámara recorre el camino y mira por delante
            miradaRiel = new GameObject("mirada-del-paseo").transform;
            focoInsp = new GameObject("foco-de-inspeccion").transform;

            camRiel = NuevaCamara("Cam paseo guiado");
            dolly = camRiel.gameObject.AddComponent<CinemachineSplineDolly>();
            dolly.Spline = camino.Contenedor;
            dolly.SplineSettings.Units = UnityEngine.Splines.PathIndexUnit.Normalized;
            dolly.SplineOffset = new Vector3(0, 1.62f, 0);

            var aim = camRiel.gameObject.AddComponent<CinemachineRotationComposer>();
            aim.Damping = new Vector2(0.8f, 0.8f);
            camRiel.LookAt = miradaRiel;

            // caminando: un caminante y la cámara en primera persona
            caminante = new GameObject("Caminante").transform;
            ojos = new GameObject("ojos").transform;
            ojos.SetParent(caminante, false);
            ojos.localPosition = Vector3.up * 1.6f;

            camLibre = NuevaCamara("Cam caminata libre");
            camLibre.transform.SetParent(ojos, false);

            // inspección: el foco se posiciona sobre la pieza y la cámara
            // orbita alrededor de él
            camInsp = NuevaCamara("Cam inspeccion");
            orbita = camInsp.gameObject.AddComponent<CinemachineOrbitalFollow>();
            orbita.OrbitStyle = CinemachineOrbitalFollow.OrbitStyles.Sphere;
            var ts = orbita.TrackerSettings;
            ts.BindingMode = Unity.Cinemachine.TargetTracking.BindingMode.LockToTargetWithWorldUp;
            ts.PositionDamping = Vector3.zero;       // movimiento suave lo damos
            ts.RotationDamping = Vector3.zero;       // nosotros, en ActualizarInspeccion
            ts.QuaternionDamping = 0;
            orbita.TrackerSettings = ts;
            orbita.HorizontalAxis.Range = new Vector2(-180, 180);
            orbita.HorizontalAxis.Wrap = true;
            orbita.VerticalAxis.Range = new Vector2(-30, 89);
            camInsp.gameObject.AddComponent<CinemachineHardLookAt>();
            camInsp.Follow = focoInsp;
            camInsp.LookAt = focoInsp;

            // intro: una vista alta sobre toda la sala, desde la que la
            // cámara baja al empezar
            camDron = NuevaCamara("Cam dron");
            Vector3 todas = Vector3.zero;
            foreach (var p in paradas) todas += p.Centro / paradas.Count;
            camDron.transform.position = todas + new Vector3(-14, 46, -50);
            camDron.transform.rotation = Quaternion.LookRotation(
                todas + Vector3.up * 2 - camDron.transform.position);

            // marca del destino a donde va el caminante
            marcaDestino = Formas.Objeto("destino", null,
                Malla.Disco(0.35f, 1f, 32), new[] { Arranque.Mat.Color(Formas.Rojo, 0.3f) }).transform;
            marcaDestino.gameObject.SetActive(false);

            // arranca siete metros antes del comienzo del camino
            distRiel = camino.Normalizar(-7);
            dolly.CameraPosition = camino.T(distRiel);
            ActualizarMiradaRiel(99);
            ColocarCaminante(camino.Posicion(distRiel), camino.Direccion(distRiel));

            StartCoroutine(Intro());
        }

        CinemachineCamera NuevaCamara(string nombre)
        {
            var c = new GameObject(nombre).AddComponent<CinemachineCamera>();
            var l = LensSettings.Default;
            l.FieldOfView = 52;
            l.NearClipPlane = 0.1f;
            l.FarClipPlane = 400;
            c.Lens = l;
            c.Priority = 0;
            return c;
        }

        void Activar(CinemachineCamera c)
        {
            foreach (var o in new[] { camRiel, camLibre, camInsp, camDron })
                o.Priority = o == c ? 20 : 0;
        }

        IEnumerator Intro()
        {
            EnIntro = true;
            Activar(camDron);
            ui.Intro(true);
            yield return new WaitForSeconds(2.5f);

            // la cámara baja hasta donde corresponda
            var normal = cerebro.DefaultBlend;
            cerebro.DefaultBlend = new CinemachineBlendDefinition(
                CinemachineBlendDefinition.Styles.EaseInOut, 3.2f);
            if (Modo == Modo.Guiado && Pieza == null) Activar(camRiel);
            ui.Intro(false);

            yield return new WaitForSeconds(3.4f);
            cerebro.DefaultBlend = normal;
            EnIntro = false;

            if (AutoInicio && Modo == Modo.Guiado && Pieza == null && !Viajando)
                ViajarA(0);
        }

        // --------------------------------------------------------- cámara guiada

        /// <summary>Viaje por el camino hasta una parada; la mira desde lejos y se acerca al final.</summary>
        public void ViajarA(int k)
        {
            if (Modo != Modo.Guiado) CambiarModo(Modo.Guiado, continuar: false);
            SalirDeInspeccion();

            viajeDestino = k;
            viajeDesde = distRiel;
            float hasta = Paradas[k].Distancia;
            while (hasta <= viajeDesde + 0.5f) hasta += camino.Largo;
            viajeHasta = hasta;
            viajeDur = (viajeHasta - viajeDesde) / Mathf.Max(0.5f, VelocidadGuiado) + 1.2f;
            viajeT = 0;
            Viajando = true;
            Activar(camRiel);
            ui.Viajando(Paradas[k]);
        }

        /// <summary>Avanza a la parada siguiente; después de la última vuelve a la primera.</summary>
        public void Seguir()
        {
            if (Modo != Modo.Guiado || Viajando) return;
            ViajarA((ParadaActual + 1 + Paradas.Count) % Paradas.Count);
        }

        void ActualizarViaje()
        {
            viajeT += Time.deltaTime;
            float u = Mathf.Clamp01(viajeT / viajeDur);
            u = u * u * u * (u * (6f * u - 15f) + 10f);     // smootherstep
            distRiel = Mathf.Lerp(viajeDesde, viajeHasta, u);
            dolly.CameraPosition = camino.T(distRiel);
            ActualizarMiradaRiel(viajeHasta - distRiel);

            if (viajeT >= viajeDur)
            {
                Viajando = false;
                distRiel = camino.Normalizar(viajeHasta);
                ParadaActual = viajeDestino;
                Inspeccionar(Paradas[viajeDestino].Piezas[0], llegada: true);
            }
        }

        /// <summary>
        /// Mira siete metros por delante en el camino. Sobre el final del tramo,
        /// con el destino a la vista, el punto de mira se desliza hasta la pieza.
        /// </summary>
        void ActualizarMiradaRiel(float restante)
        {
            Vector3 ahora = camino.Posicion(distRiel + 7) + Vector3.up * 1.45f;
            Vector3 sigue = ahora;
            if (Viajando && restante < 14)
            {
                var p = Paradas[viajeDestino];
                p.PoseDeInspeccion(p.Piezas[0], out var pos, out var _);
                float k = Mathf.SmoothStep(0, 1, 1f - restante / 14f);
                sigue = Vector3.Lerp(ahora, pos, k);
            }
            miradaRiel.position = sigue;
        }

        // ------------------------------------------------------------- inspección

        /// <summary>
        /// Lleva el foco a la pieza y la mira de frente. Si ya se miraba otra
        /// pieza, la cámara va hasta ella con suavidad; si no, se coloca de una vez.
        /// </summary>
        /// <param name="llegada">Se llega a la parada: suena la campana.</param>
        /// <param name="corte">Salto entre paradas: la cámara aparece en su sitio, sin empalme.</param>
        public void Inspeccionar(Pieza p, bool llegada = false, bool corte = false)
        {
            bool dentro = Pieza != null && !corte;
            if (Pieza != null && Pieza != p)
            {
                if (Pieza.Parada != p.Parada) Pieza.Parada.TerminarInspeccion();
                else Pieza.Enderezar();
            }
            Pieza = p;
            ParadaActual = Paradas.IndexOf(p.Parada);
            p.Parada.EmpezarInspeccion(p);
            if (llegada && Sonido.Instancia != null) Sonido.Instancia.SonarCampana();
            if (p.Datos.nueva && vistas.Add(p)) SimularLlegada();

            radioBase = Mathf.Max(1.1f, p.Tamano * 1.45f);
            Angulo = 0;
            Preajuste(0, p, out hObj, out vObj, out zoomObj, out detalleObj);

            if (!dentro)
            {
                h = hObj; v = vObj; zoom = zoomObj; detalle = detalleObj;
                radio = radioBase;
                ColocarFoco(true);
                AplicarOrbita();
            }

            ultimaInteraccion = Time.time;
            irA = null;
            Activar(camInsp);
            if (corte) camInsp.PreviousStateIsValid = false;
            ui.MostrarPieza(p, llegada);
            ui.AnguloCambiado(Angulo, p.DadaVuelta);
        }

        void SalirDeInspeccion()
        {
            if (Pieza == null) return;
            Pieza.Parada.TerminarInspeccion();
            Pieza = null;
            ui.OcultarFicha();
        }

        // cada ángulo fija la vuelta, la altura, la distancia y el
        // desplazamiento del foco sobre la pieza
        static void Preajuste(int i, Pieza p, out float h, out float v, out float zoom, out Vector2 detalle)
        {
            detalle = Vector2.zero;
            zoom = 1;
            switch (i)
            {
                case 1: // de perfil
                    h = p.Parada.Datos.tipo == "tendedero" ? 55 : 78; v = 6; break;
                case 2: // de dorso
                    h = 180; v = 8; break;
                case 3: // de arriba, mirando hacia abajo
                    h = 25; v = 68; zoom = 1.05f; break;
                case 4: // de detalle: se acerca hasta una parte concreta
                    h = -20; v = 3; zoom = 0.42f;
                    detalle = new Vector2(0.12f, 0.18f); break;
                default: // de frente
                    h = 0; v = 8; break;
            }
        }

        public void PonerAngulo(int i)
        {
            if (Pieza == null) return;
            Angulo = i;
            Preajuste(i, Pieza, out hObj, out vObj, out zoomObj, out detalleObj);
            ultimaInteraccion = Time.time;
            ui.AnguloCambiado(i, Pieza.DadaVuelta);
        }

        public void DarVuelta()
        {
            if (Pieza == null) return;
            Pieza.DarVuelta();
            if (Sonido.Instancia != null) Sonido.Instancia.SonarVuelta();
            ultimaInteraccion = Time.time;
            ui.AnguloCambiado(Angulo, Pieza.DadaVuelta);
        }

        /// <summary>La obra vuelve a entrar a la vista, con su sonido de llegada.</summary>
        public void SimularLlegada()
        {
            if (Pieza == null) return;
            Pieza.Aparecer(2.4f);
            if (Sonido.Instancia != null) Sonido.Instancia.SonarLlegada(Pieza.Foco.position);
            ultimaInteraccion = Time.time;
        }

        /// <summary>
        /// Otra pieza de la misma parada, sin salir a recorrerla. Después de la
        /// última vuelve a la primera.
        /// </summary>
        public void OtraPieza(int paso)
        {
            if (Pieza == null) return;
            var lista = Pieza.Parada.Piezas;
            int i = (Pieza.Indice + paso + lista.Count) % lista.Count;
            Inspeccionar(lista[i]);
        }

        /// <summary>
        /// Lleva el foco a la pose de inspección de la pieza y lo desplaza
        /// según el detalle elegido.
        /// </summary>
        void ColocarFoco(bool inmediato)
        {
            Vector3 pos;
            Quaternion rot;
            Pieza.Parada.PoseDeInspeccion(Pieza, out pos, out rot);
            // el detalle corre el centro del encuadre sobre la pieza
            pos += rot * new Vector3(
                detalle.x * Pieza.Ancho,
                detalle.y * Pieza.Alto,
                0);
            if (inmediato)
            {
                focoInsp.SetPositionAndRotation(pos, rot);
                return;
            }
            float k = 1 - Mathf.Exp(-Time.deltaTime * 5f);
            focoInsp.SetPositionAndRotation(
                Vector3.Lerp(focoInsp.position, pos, k),
                Quaternion.Slerp(focoInsp.rotation, rot, k));
        }

        void AplicarOrbita()
        {
            orbita.HorizontalAxis.Value = h;
            orbita.VerticalAxis.Value = v;
            orbita.Radius = radio * zoom;
        }

        void ActualizarInspeccion()
        {
            float k = 1 - Mathf.Exp(-Time.deltaTime * 4.5f);
            h = Mathf.Repeat(h + Mathf.DeltaAngle(h, hObj) * k + 180, 360) - 180;
            v = Mathf.Lerp(v, vObj, k);
            zoom = Mathf.Lerp(zoom, zoomObj, k);
            radio = Mathf.Lerp(radio, radioBase, k);
            detalle = Vector2.Lerp(detalle, detalleObj, k);
            ColocarFoco(false);
            AplicarOrbita();

            // tras ocho segundos sin tocar nada, un ángulo elegido a mano
            // vuelve solo al de frente
            if (Angulo < 0 && Time.time - ultimaInteraccion > 8f)
                PonerAngulo(0);
        }

        /// <summary>
        /// Durante el empalme no se ofrece el ángulo: la cámara todavía está
        /// viajando.
        /// </summary>
        public bool Mezclando => cerebro != null && cerebro.IsBlending;

        // ------------------------------------------------------------- caminando

        void ColocarCaminante(Vector3 pos, Vector3 mirando)
        {
            if (NavMesh.SamplePosition(pos, out var hit, 8, NavMesh.AllAreas))
                pos = hit.position;
            if (agente == null)
            {
                caminante.position = pos;
                agente = caminante.gameObject.AddComponent<NavMeshAgent>();
                agente.radius = 0.3f;
                agente.height = 1.7f;
                agente.speed = 2.4f;
                agente.angularSpeed = 0;
                agente.acceleration = 10;
                agente.stoppingDistance = 0.15f;
                agente.updateRotation = false;
            }
            agente.Warp(pos);
            mirando.y = 0;
            if (mirando.sqrMagnitude > 1e-4f)
                yaw = Mathf.Atan2(mirando.x, mirando.z) * Mathf.Rad2Deg;
            pitch = 4;
            AplicarMirada();
        }

        /// <summary>Ubica al caminante de pie frente a la pieza, mirándola.</summary>
        public void ColocarCaminanteEn(Vector3 pos, Vector3 mirarA)
        {
            ColocarCaminante(pos, mirarA - pos);
            Vector3 mirada = caminante.position + Vector3.up * 1.6f;
            Vector3 d = mirarA - mirada;
            pitch = -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
            AplicarMirada();
        }

        void AplicarMirada()
        {
            caminante.rotation = Quaternion.Euler(0, yaw, 0);
            ojos.localRotation = Quaternion.Euler(pitch, 0, 0);
        }

        public void CaminarA(Vector3 destino)
        {
            if (NavMesh.SamplePosition(destino, out var hit, 3, NavMesh.AllAreas))
            {
                agente.SetDestination(hit.position);
                marcaDestino.position = hit.position + Vector3.up * 0.09f;
                marcaDestino.gameObject.SetActive(true);
            }
        }

        public void IrAVer(Pieza p)
        {
            irA = p;
            CaminarA(p.Parada.PuntoDeMirada(p));
        }

        /// <summary>
        /// Deja la pieza y vuelve a la cámara del caminante; sólo en caminata libre.
        /// </summary>
        public void VolverACaminar()
        {
            if (Modo != Modo.Libre) return;
            SalirDeInspeccion();
            Activar(camLibre);
            ui.ModoCambiado(Modo);
        }

        void ActualizarCaminata()
        {
            // teclado
            var teclado = Keyboard.current;
            Vector2 d = Vector2.zero;
            if (teclado != null)
            {
                if (teclado.wKey.isPressed || teclado.upArrowKey.isPressed) d.y += 1;
                if (teclado.sKey.isPressed || teclado.downArrowKey.isPressed) d.y -= 1;
                if (teclado.dKey.isPressed || teclado.rightArrowKey.isPressed) d.x += 1;
                if (teclado.aKey.isPressed || teclado.leftArrowKey.isPressed) d.x -= 1;
            }

            if (d != Vector2.zero)
            {
                if (agente.hasPath) agente.ResetPath();
                irA = null;
                marcaDestino.gameObject.SetActive(false);
                Vector3 paso = Quaternion.Euler(0, yaw, 0) * new Vector3(d.x, 0, d.y).normalized;
                agente.Move(paso * agente.speed * Time.deltaTime);
            }
            else if (agente.hasPath && !arrastrando)
            {
                // mira hacia donde camina
                Vector3 vel = agente.velocity;
                if (vel.sqrMagnitude > 0.04f)
                {
                    float a = Mathf.Atan2(vel.x, vel.z) * Mathf.Rad2Deg;
                    yaw = Mathf.MoveTowardsAngle(yaw, a, 140 * Time.deltaTime);
                }
            }

            if (!agente.pathPending && agente.hasPath
                && agente.remainingDistance <= agente.stoppingDistance + 0.05f)
            {
                agente.ResetPath();
                marcaDestino.gameObject.SetActive(false);
                if (irA != null) { var q = irA; irA = null; Inspeccionar(q); }
            }

            AplicarMirada();

            // la pieza que quedó enfrente, para ofrecérsela
            if (Time.time >= proximaCercana)
            {
                proximaCercana = Time.time + 0.2f;
                Cercana = BuscarCercana();
                ui.Aviso(Cercana != null ? "E · Mirar de cerca: «" + Cercana.Datos.titulo + "»" : null);
            }
        }

        Pieza BuscarCercana()
        {
            Pieza mejor = null;
            float mejorA = 38;
            Vector3 ojo = ojos.position;
            Vector3 fwd = ojos.forward;
            foreach (var par in Paradas)
            {
                if (Vector3.Distance(caminante.position, par.Centro) > par.Radio + 8) continue;
                foreach (var p in par.Piezas)
                {
                    Vector3 hacia = p.Foco.position - ojo;
                    if (hacia.magnitude > p.Tamano + 3.2f) continue;
                    float a = Vector3.Angle(fwd, hacia);
                    if (a < mejorA) { mejorA = a; mejor = p; }
                }
            }
            return mejor;
        }

        // ------------------------------------------- saltos entre paradas

        /// <summary>Salta a una parada; el índice da la vuelta sobre la lista.</summary>
        public void Saltar(int k)
        {
            if (salto == null) salto = StartCoroutine(SaltarA((k + Paradas.Count) % Paradas.Count));
        }

        public void SaltarRelativo(int paso)
        {
            Saltar((ParadaActual < 0 ? 0 : ParadaActual) + paso);
        }

        IEnumerator SaltarA(int k)
        {
            if (Sonido.Instancia != null) Sonido.Instancia.SonarVuelta();
            // la imagen se funde a negro, la cámara cambia de sitio sin
            // empalme y la luz vuelve: a oscuras el corte no se ve
            yield return ui.Fundir(1f, 0.3f);

            Viajando = false;
            distRiel = Paradas[k].Distancia;
            dolly.CameraPosition = camino.T(distRiel);
            var normal = cerebro.DefaultBlend;
            cerebro.DefaultBlend = new CinemachineBlendDefinition(
                CinemachineBlendDefinition.Styles.Cut, 0);

            SalirDeInspeccion();
            Inspeccionar(Paradas[k].Piezas[0], llegada: true, corte: true);
            yield return null;                  // la cámara ya quedó en su sitio
            yield return null;
            cerebro.DefaultBlend = normal;

            yield return ui.Fundir(0f, 0.35f);
            salto = null;
        }

        public void CambiarModo(Modo m) => CambiarModo(m, true);

        void CambiarModo(Modo m, bool continuar)
        {
            if (m == Modo || salto != null) return;
            Modo anterior = Modo;
            Modo = m;

            switch (m)
            {
                case Modo.Libre:
                {
                    Viajando = false;
                    if (Pieza != null)
                    {
                        // el caminante queda de pie frente a la pieza que se miraba
                        Vector3 pos = Pieza.Parada.PuntoDeMirada(Pieza);
                        Vector3 mira = Pieza.Foco.position;
                        SalirDeInspeccion();
                        ColocarCaminanteEn(pos, mira);
                    }
                    else
                    {
                        Transform c = camara.transform;
                        ColocarCaminante(c.position, c.forward);
                    }
                    Activar(camLibre);
                    break;
                }
                case Modo.Guiado:
                {
                    // si venía de mirar una pieza, arranca donde la dejó
                    if (Pieza != null)
                    {
                        distRiel = Pieza.Parada.Distancia;
                        dolly.CameraPosition = camino.T(distRiel);
                    }
                    else if (continuar)
                    {
                        distRiel = camino.DistanciaMasCercana(
                            anterior == Modo.Libre ? caminante.position : camara.transform.position);
                        dolly.CameraPosition = camino.T(distRiel);
                        ActualizarMiradaRiel(99);
                        // sigue hasta la próxima parada del camino
                        ViajarA(SiguienteParada(distRiel));
                    }
                    break;
                }
                case Modo.Saltos:
                {
                    bool viajaba = Viajando;
                    Viajando = false;
                    if (Pieza == null)
                    {
                        int k = viajaba ? viajeDestino
                              : ParadaActual >= 0 ? ParadaActual
                              : SiguienteParada(distRiel);
                        // si el caminante fue hasta otra parada, ahí está la más cercana
                        if (anterior == Modo.Libre) k = ParadaMasCercana(caminante.position);
                        Saltar(k);
                    }
                    break;
                }
            }

            if (m != Modo.Libre)
            {
                marcaDestino.gameObject.SetActive(false);
                ui.Aviso(null);
            }
            ui.ModoCambiado(m);
            if (Pieza != null) ui.MostrarPieza(Pieza, false);
        }

        int SiguienteParada(float d)
        {
            int mejor = 0;
            float md = float.MaxValue;
            for (int i = 0; i < Paradas.Count; i++)
            {
                float delante = Mathf.Repeat(Paradas[i].Distancia - d - 1f, camino.Largo);
                if (delante < md) { md = delante; mejor = i; }
            }
            return mejor;
        }

        int ParadaMasCercana(Vector3 p)
        {
            int mejor = 0;
            for (int i = 1; i < Paradas.Count; i++)
                if (Vector3.Distance(p, Paradas[i].Centro) < Vector3.Distance(p, Paradas[mejor].Centro))
                    mejor = i;
            return mejor;
        }

        // ------------------------------------------------------- entradas

        readonly HashSet<Pieza> vistas = new();
        Pieza[] resaltadas = new Pieza[0];

        void Update()
        {
            if (Paradas == null) return;
            LeerPuntero();
            LeerTeclado();
            ActualizarResaltado();

            if (Viajando) ActualizarViaje();
            if (Pieza != null) ActualizarInspeccion();
            else if (Modo == Modo.Libre) ActualizarCaminata();
        }

        // se resaltan la pieza que queda bajo el puntero y, en caminata
        // libre, la de enfrente
        void ActualizarResaltado()
        {
            Pieza mirada = null;
            var mouse = Mouse.current;
            if (mouse != null && !arrastrando && !SobreInterfaz())
            {
                var rayo = camara.ScreenPointToRay(mouse.position.ReadValue());
                if (Physics.Raycast(rayo, out RaycastHit hit, 80))
                {
                    var p = hit.collider.GetComponentInParent<Pieza>();
                    bool valida = Pieza == null
                        ? Modo == Modo.Libre
                        : p != Pieza && p != null && p.Parada == Pieza.Parada;
                    if (p != null && valida) mirada = p;
                }
            }
            var cercana = Modo == Modo.Libre && Pieza == null ? Cercana : null;     // la de cerca, en modo libre
            Pieza[] dentro = { mirada, cercana };

            foreach (var p in resaltadas)
                if (p != null && System.Array.IndexOf(dentro, p) < 0) p.Resaltar(false);
            foreach (var p in dentro)
                if (p != null) p.Resaltar(true);
            resaltadas = dentro;
        }

        /// <summary>
        /// Teclado. En la inspección, 1–5 ponen un ángulo, F le da vuelta, M
        /// cambia el modo y L hace llegar la obra de nuevo. En caminata libre,
        /// E se acerca a la obra de enfrente.
        /// </summary>
        void LeerTeclado()
        {
            var k = Keyboard.current;
            if (k == null) return;

            if (k.mKey.wasPressedThisFrame) CambiarModo((Modo)(((int)Modo + 1) % 3));
            if (k.hKey.wasPressedThisFrame) ui.AlternarAyuda();
            if (k.vKey.wasPressedThisFrame && Sonido.Instancia != null)
            {
                Sonido.Instancia.Alternar();
                ui.SonidoCambiado(Sonido.Instancia.Activo);
            }

            if (Pieza != null)
            {
                for (int i = 0; i < Angulos.Length; i++)
                    if (k[Key.Digit1 + i].wasPressedThisFrame || k[Key.Numpad1 + i].wasPressedThisFrame)
                        PonerAngulo(i);
                if (k.fKey.wasPressedThisFrame) DarVuelta();
                if (k.lKey.wasPressedThisFrame) SimularLlegada();
                if (k.leftArrowKey.wasPressedThisFrame) OtraPieza(-1);
                if (k.rightArrowKey.wasPressedThisFrame) OtraPieza(1);
                if (Modo == Modo.Guiado && (k.spaceKey.wasPressedThisFrame || k.enterKey.wasPressedThisFrame))
                    Seguir();
                if (Modo == Modo.Libre && (k.escapeKey.wasPressedThisFrame || k.backspaceKey.wasPressedThisFrame))
                    VolverACaminar();
            }
            else
            {
                if (Modo == Modo.Libre && Cercana != null && k.eKey.wasPressedThisFrame)
                    Inspeccionar(Cercana);
            }

            if (Modo == Modo.Saltos)
            {
                if (k.nKey.wasPressedThisFrame || k.pageDownKey.wasPressedThisFrame) SaltarRelativo(1);
                if (k.pKey.wasPressedThisFrame || k.pageUpKey.wasPressedThisFrame) SaltarRelativo(-1);
            }
        }

        // -------------------------------------- puntero, arrastre y pellizco

        Vector2 inicioPuntero, ultimoPuntero, ultimoClicPos;
        bool apretado, arrastrando, sobreUI;
        float inicioTiempo, ultimoClic = -10, distPellizco;

        void LeerPuntero()
        {
            var mouse = Mouse.current;
            var tacto = Touchscreen.current;

            // --- rueda y pellizco: acercan o alejan la pieza que se mira
            bool estaArriba = false;
            Vector2 posArriba = Vector2.zero;
            int dedos = 0;
            if (tacto != null)
            {
                foreach (var t in tacto.touches)
                    if (t.isInProgress) dedos++;
                if (dedos > 0)
                {
                    estaArriba = true;
                    posArriba = tacto.primaryTouch.position.ReadValue();
                }
                if (dedos >= 2)
                {
                    float d = Vector2.Distance(
                        tacto.touches[0].position.ReadValue(),
                        tacto.touches[1].position.ReadValue());
                    if (distPellizco > 0 && Pieza != null)
                    {
                        zoomObj = Mathf.Clamp(zoomObj * distPellizco / Mathf.Max(1, d), 0.35f, 2.2f);
                        zoom = zoomObj;
                        Angulo = -1;
                        ultimaInteraccion = Time.time;
                    }
                    distPellizco = d;
                }
                else distPellizco = 0;
            }
            if (!estaArriba && mouse != null)
            {
                posArriba = mouse.position.ReadValue();
                estaArriba = mouse.leftButton.isPressed || mouse.rightButton.isPressed;
                float rueda = mouse.scroll.ReadValue().y;
                if (Mathf.Abs(rueda) > 0.01f && Pieza != null && !SobreInterfaz())
                {
                    zoomObj = Mathf.Clamp(zoomObj * (rueda > 0 ? 0.87f : 1.15f), 0.35f, 2.2f);
                    Angulo = -1;
                    ultimaInteraccion = Time.time;
                    ui.AnguloCambiado(Angulo, Pieza.DadaVuelta);
                }
            }

            // --- el arrastre es continuo; el toque, sólo el que se suelta quieto
            if (estaArriba && !apretado)
            {
                apretado = true;
                arrastrando = false;
                ultimoPuntero = inicioPuntero = posArriba;
                inicioTiempo = Time.realtimeSinceStartup;
                sobreUI = SobreInterfaz();
                return;
            }

            if (estaArriba)
            {
                Vector2 movido = posArriba - ultimoPuntero;
                ultimoPuntero = posArriba;
                if (!sobreUI && dedos < 2)
                {
                    if (!arrastrando && (posArriba - inicioPuntero).magnitude > 8) arrastrando = true;
                    if (arrastrando) { Arrastrar(movido); return; }
                }
            }
            else if (apretado)
            {
                apretado = false;
                if (!sobreUI)
                {
                    float tiempo = Time.realtimeSinceStartup - inicioTiempo;
                    var fin = ultimoPuntero - inicioPuntero;
                    if (!arrastrando && tiempo < 0.45f) Clic(ultimoPuntero);
                    // un barrido horizontal también avanza, pero sólo en los
                    // saltos: en los otros modos lo suyo es arrastrar la vuelta
                    else if (Modo == Modo.Saltos && tiempo < 0.35f
                        && Mathf.Abs(fin.x) > Screen.width * 0.18f
                        && Mathf.Abs(fin.x) > 2 * Mathf.Abs(fin.y))
                        SaltarRelativo(fin.x < 0 ? 1 : -1);
                }
                arrastrando = false;
            }
        }

        /// <summary>
        /// Con una pieza abierta, arrastrar la rodea; en caminata libre, gira
        /// la mirada.
        /// </summary>
        void Arrastrar(Vector2 delta)
        {
            float k = 1f / Mathf.Max(200, Screen.height);
            if (Pieza != null)
            {
                hObj = Mathf.Repeat(hObj + delta.x * k * 200 + 180, 360) - 180;
                vObj = Mathf.Clamp(vObj - delta.y * k * 120, -12, 85);
                h = hObj; v = vObj;
                Angulo = -1;
                ultimaInteraccion = Time.time;
                ui.AnguloCambiado(Angulo, Pieza.DadaVuelta);
            }
            else if (Modo == Modo.Libre)
            {
                yaw += delta.x * k * 110;
                pitch = Mathf.Clamp(pitch - delta.y * k * 80, -60, 70);
            }
        }

        void Clic(Vector2 pos)
        {
            // doble clic: vuelve a mirar de frente
            bool doble = Time.realtimeSinceStartup - ultimoClic < 0.35f
                         && (pos - ultimoClicPos).magnitude < 24;
            ultimoClic = Time.realtimeSinceStartup;
            ultimoClicPos = pos;
            if (doble && Pieza != null) { PonerAngulo(0); return; }

            var rayo = camara.ScreenPointToRay(pos);
            if (!Physics.Raycast(rayo, out RaycastHit hit, 250)) return;
            var p = hit.collider.GetComponentInParent<Pieza>();

            if (Pieza != null)
            {
                if (p != null && p != Pieza && p.Parada == Pieza.Parada) Inspeccionar(p);
                return;
            }
            if (Modo == Modo.Libre)
            {
                if (p != null) IrAVer(p);
                else { irA = null; CaminarA(hit.point); }
            }
        }

        static bool SobreInterfaz() => EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>Las tres formas de recorrer la sala, en el orden de sus botones.</summary>
    public enum Modo { Guiado, Libre, Saltos }
}
