// Stand-in for UnityEngine's core: objects, components, transforms, the frame loop with Start,
// Update and coroutines, time, log and application settings. Written from the callers in src/,
// ejemplo/ and tests/; it renders nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string nombre = "";
        public virtual string name { get => nombre; set => nombre = value; }

        /// <summary>
        /// Removes at once; Unity destroys at the end of the frame and calls OnDisable and
        /// OnDestroy, which this stub never calls.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is Component c) c.gameObject.Quitar(c);
            else if (o is GameObject g) g.Destruir();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Component
        {
            var lista = new List<T>();
            foreach (var g in Escena.objetos.ToArray())
                if (includeInactive || g.activeInHierarchy) lista.AddRange(g.componentes.OfType<T>());
            return lista.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> componentes = new List<Component>();
        bool activo = true;

        /// <summary>
        /// Accepts any string; Unity throws when the tag is not defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; }

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Sumar(transform);
            Escena.objetos.Add(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public bool activeSelf => activo;
        public bool activeInHierarchy => activo && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the object's behaviours.
        /// </summary>
        public void SetActive(bool value) => activo = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Awake is never called, whereas Unity calls it as the component is added; here a
        /// behaviour's first call is Start, on the next Avanzar.
        /// </summary>
        public Component AddComponent(Type tipo)
        {
            var c = (Component)Activator.CreateInstance(tipo, true);
            Sumar(c);
            return c;
        }

        void Sumar(Component c)
        {
            c.gameObject = this;
            componentes.Add(c);
            if (c is MonoBehaviour m) Escena.conductas.Add(m);
            if (c is Collider col) Escena.colisionadores.Add(col);
            if (c is AI.NavMeshAgent a) Escena.agentes.Add(a);
            if (c is Unity.Cinemachine.CinemachineBrain b) Escena.cerebros.Add(b);
            if (c is Unity.Cinemachine.CinemachineCamera cam) Escena.camaras.Add(cam);
        }

        internal void Quitar(Component c)
        {
            componentes.Remove(c);
            if (c is MonoBehaviour m) { m.quitado = true; Escena.conductas.Remove(m); }
            if (c is Collider col) Escena.colisionadores.Remove(col);
            if (c is AI.NavMeshAgent a) Escena.agentes.Remove(a);
            if (c is Unity.Cinemachine.CinemachineBrain b) Escena.cerebros.Remove(b);
            if (c is Unity.Cinemachine.CinemachineCamera cam) Escena.camaras.Remove(cam);
        }

        internal void Destruir()
        {
            foreach (var hijo in transform.hijos.ToArray()) hijo.gameObject.Destruir();
            foreach (var c in componentes.ToArray()) Quitar(c);
            transform.SetParent(null);
            Escena.objetos.Remove(this);
        }

        public T GetComponent<T>() => componentes.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var lista = new List<T>();
            Juntar(transform, includeInactive, lista);
            return lista.ToArray();
        }

        static void Juntar<T>(Transform t, bool inactivos, List<T> lista)
        {
            if (!inactivos && !t.gameObject.activeInHierarchy) return;
            lista.AddRange(t.gameObject.componentes.OfType<T>());
            foreach (var hijo in t.hijos) Juntar(hijo, inactivos, lista);
        }

        /// <summary>
        /// Looks through inactive objects too; Unity's GetComponentInParent without arguments skips
        /// components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>Cube and sphere measure 1, the cylinder 1 across and 2 high; each gets a box collider around it.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // Unity gives the sphere a SphereCollider and the cylinder a CapsuleCollider instead.
            go.AddComponent<BoxCollider>().size = type == PrimitiveType.Cylinder ? new Vector3(1f, 2f, 1f) : Vector3.one;
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool iniciado, quitado;

        /// <summary>
        /// No active check: Unity refuses to start a coroutine on an inactive GameObject, while
        /// here its first step runs at once.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Escena.corrutinas.Add(c);
            c.Paso();
            return c;
        }
    }

    /// <summary>Position, rotation and scale, local and through the parent chain.</summary>
    public class Transform : Component
    {
        Transform padre;
        internal readonly List<Transform> hijos = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => padre;

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 pos = position, escala = lossyScale;
            Quaternion rot = rotation;
            padre?.hijos.Remove(this);
            padre = parent;
            padre?.hijos.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
            Vector3 arriba = padre != null ? padre.lossyScale : Vector3.one;
            localScale = new Vector3(escala.x / arriba.x, escala.y / arriba.y, escala.z / arriba.z);
        }

        public void SetAsLastSibling()
        {
            if (padre == null) return;
            padre.hijos.Remove(this);
            padre.hijos.Add(this);
        }

        public Vector3 position
        {
            get => padre == null ? localPosition : padre.TransformPoint(localPosition);
            set => localPosition = padre == null ? value : padre.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => padre == null ? localRotation : padre.rotation * localRotation;
            set => localRotation = padre == null ? value : Quaternion.Inverse(padre.rotation) * value;
        }

        public Vector3 lossyScale => padre == null ? localScale : Vector3.Scale(padre.lossyScale, localScale);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 enPadre = localPosition + localRotation * Vector3.Scale(localScale, p);
            return padre == null ? enPadre : padre.TransformPoint(enPadre);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 enPadre = padre == null ? p : padre.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(localRotation) * (enPadre - localPosition);
            return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Plain, unlinked fields; in Unity offsetMin, offsetMax, anchoredPosition and sizeDelta
        /// describe one rectangle, so setting one changes the others.
        /// </summary>
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float segundos;
        public WaitForSeconds(float seconds) => segundos = seconds;
    }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get; internal set; }
    }

    /// <summary>A routine run as Unity runs it: a stack of nested enumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> pila = new Stack<IEnumerator>();
        internal readonly MonoBehaviour dueno;
        internal bool terminada;
        internal int ultimoCuadro;
        object espera;
        float hasta;

        internal Coroutine(MonoBehaviour dueno, IEnumerator rutina)
        {
            this.dueno = dueno;
            pila.Push(rutina);
        }

        internal bool Lista => espera switch
        {
            WaitForSeconds _ => Time.time >= hasta,
            AsyncOperation op => op.isDone,
            Coroutine c => c.terminada,
            _ => true,
        };

        internal void Paso()
        {
            ultimoCuadro = Time.frameCount;
            while (pila.Count > 0)
            {
                var e = pila.Peek();
                if (!e.MoveNext()) { pila.Pop(); continue; }
                espera = e.Current;
                if (espera is IEnumerator anidada) { pila.Push(anidada); continue; }
                if (espera is WaitForSeconds w) hasta = Time.time + w.segundos;
                return;
            }
            terminada = true;
        }
    }

    /// <summary>
    /// The stand-in's player loop. <see cref="Avanzar"/> runs one frame of dt seconds: Start, Update,
    /// coroutines, NavMesh agents, the Cinemachine brain, then the end of the frame for the input devices.
    /// </summary>
    public static class Escena
    {
        internal static readonly List<GameObject> objetos = new List<GameObject>();
        internal static readonly List<MonoBehaviour> conductas = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> corrutinas = new List<Coroutine>();
        internal static readonly List<Collider> colisionadores = new List<Collider>();
        internal static readonly List<AI.NavMeshAgent> agentes = new List<AI.NavMeshAgent>();
        internal static readonly List<Unity.Cinemachine.CinemachineBrain> cerebros = new List<Unity.Cinemachine.CinemachineBrain>();
        internal static readonly List<Unity.Cinemachine.CinemachineCamera> camaras = new List<Unity.Cinemachine.CinemachineCamera>();
        static readonly Dictionary<(Type, string), MethodInfo> metodos = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Only Start and Update are called on behaviours; Unity's FixedUpdate and LateUpdate never
        /// run here.
        /// </summary>
        public static void Avanzar(float dt)
        {
            Time.Avanzar(dt);
            foreach (var m in conductas.ToArray())
                if (!m.iniciado && m.isActiveAndEnabled)
                {
                    m.iniciado = true;
                    if (Llamar(m, "Start") is IEnumerator rutina) m.StartCoroutine(rutina);
                }
            foreach (var m in conductas.ToArray())
                if (m.iniciado && !m.quitado && m.isActiveAndEnabled) Llamar(m, "Update");
            foreach (var c in corrutinas.ToArray())
            {
                if (c.terminada || c.ultimoCuadro == Time.frameCount) continue;
                if (c.dueno.quitado || !c.dueno.gameObject.activeInHierarchy) c.terminada = true;
                else if (c.Lista) c.Paso();
            }
            corrutinas.RemoveAll(c => c.terminada);
            foreach (var a in agentes.ToArray()) if (a.isActiveAndEnabled) a.Avanzar(dt);
            foreach (var b in cerebros.ToArray()) if (b.isActiveAndEnabled) b.Actualizar();
            InputSystem.InputDevice.FinDeCuadro();
        }

        /// <summary>Whether a behaviour has yet to start, or still runs a coroutine.</summary>
        public static bool Corriendo(MonoBehaviour m) => !m.iniciado || corrutinas.Exists(c => c.dueno == m && !c.terminada);

        /// <summary>Empties the scene and sets time, chance, devices and settings back to their start.</summary>
        public static void Reiniciar()
        {
            objetos.Clear();
            conductas.Clear();
            corrutinas.Clear();
            colisionadores.Clear();
            agentes.Clear();
            cerebros.Clear();
            camaras.Clear();
            Time.Reiniciar();
            Random.Reiniciar();
            InputSystem.InputDevice.Reiniciar();
            AI.NavMesh.Reiniciar();
            AudioListener.volume = 1f;
            Application.streamingAssetsPath = Application.RutaInicial;
        }

        static object Llamar(MonoBehaviour m, string nombre)
        {
            var clave = (m.GetType(), nombre);
            if (!metodos.TryGetValue(clave, out var metodo))
            {
                for (var t = m.GetType(); metodo == null && t != null; t = t.BaseType)
                    metodo = t.GetMethod(nombre, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                metodos[clave] = metodo;
            }
            return metodo?.Invoke(m, null);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        /// <summary>
        /// Advances by dt, so it is game time rather than Unity's real elapsed time.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Avanzar(float dt)
        {
            frameCount++;
            deltaTime = dt;
            time += dt;
            realtimeSinceStartup += dt;
        }

        internal static void Reiniciar() { time = deltaTime = realtimeSinceStartup = 0f; frameCount = 0; }
    }

    public static class Random
    {
        /// <summary>
        /// Fixed seed, so every run and every Reiniciar gives the same sequence; Unity seeds its
        /// generator differently at each start.
        /// </summary>
        static System.Random azar = new System.Random(2026);
        public static float value => (float)azar.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => azar.Next(minInclusive, maxExclusive);
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive itself is never returned, whereas Unity's
        /// float Range can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + value * (maxInclusive - minInclusive);
        internal static void Reiniciar() => azar = new System.Random(2026);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        internal static string RutaInicial => Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static string streamingAssetsPath { get; set; } = RutaInicial;
        /// <summary>
        /// Stored only; frame length here is the dt given to Avanzar.
        /// </summary>
        public static int targetFrameRate { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, unlike Unity, which reports the real screen or window size.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }
}
