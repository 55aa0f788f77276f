using UnityEngine;

namespace Paseo
{
    /// <summary>Primitivas con material y a la medida.</summary>
    public static class Formas
    {
        public static readonly Color Papel = new Color(0.980f, 0.976f, 0.965f);
        public static readonly Color Tinta = new Color(0.094f, 0.090f, 0.106f);
        public static readonly Color Rojo = new Color(0.867f, 0.192f, 0.153f);
        public static readonly Color Vinilo = new Color(0.970f, 0.965f, 0.95f);

        public static GameObject Primitiva(PrimitiveType tipo, Transform padre, Vector3 posLocal, Vector3 escala, Material m,
                                           bool colision = true, Quaternion? rot = null)
        {
            var go = GameObject.CreatePrimitive(tipo);
            go.transform.SetParent(padre, false);
            go.transform.localPosition = posLocal;
            go.transform.localScale = escala;
            go.transform.localRotation = rot ?? Quaternion.identity;
            go.GetComponent<Renderer>().sharedMaterial = m;
            if (!colision) Object.Destroy(go.GetComponent<Collider>());
            return go;
        }

        public static GameObject Cubo(Transform padre, Vector3 pos, Vector3 escala, Material m, bool colision = true,
                                      Quaternion? rot = null)
            => Primitiva(PrimitiveType.Cube, padre, pos, escala, m, colision, rot);

        /// <summary>Cilindro de radio y alto dados (la primitiva de Unity mide 2 de diámetro y 2 de alto).</summary>
        public static GameObject Cilindro(Transform padre, Vector3 pos, float radio, float alto, Material m, bool colision = true)
            => Primitiva(PrimitiveType.Cylinder, padre, pos + Vector3.up * alto * 0.5f, new Vector3(radio * 2f, alto * 0.5f, radio * 2f), m, colision);

        /// <summary>Un objeto con su malla y sus materiales.</summary>
        public static GameObject Objeto(string nombre, Transform padre, Mesh malla, params Material[] mats)
        {
            var go = new GameObject(nombre);
            go.transform.SetParent(padre, false);
            go.AddComponent<MeshFilter>().sharedMesh = malla;
            go.AddComponent<MeshRenderer>().sharedMaterials = mats;
            return go;
        }

        /// <summary>La rotación en planta cuyo frente apunta de <c>hacia</c> a <c>desde</c>.</summary>
        public static Quaternion MirandoA(Vector3 desde, Vector3 hacia)
        {
            var d = desde - hacia; d.y = 0f;
            return d.sqrMagnitude >= 1e-6f ? Quaternion.LookRotation(d.normalized, Vector3.up) : Quaternion.identity;
        }

        /// <summary>El color aclarado hacia el blanco en t.</summary>
        public static Color Aclarar(Color c, float t) => Color.Lerp(c, Color.white, t);
    }
}
