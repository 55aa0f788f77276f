using UnityEngine;
using UnityEngine.Splines;

namespace Paseo
{
    /// <summary>
    /// El camino es UN Spline (un anillo de nudos). Lo guardo muestreado a 4096
    /// puntos (arc-length real, no parámetro t) y las consultas por distancia
    /// son búsquedas en esa tabla.
    /// </summary>
    public class Camino : MonoBehaviour
    {
        const int Muestras = 4096;

        public SplineContainer Contenedor { get; private set; }
        public float Largo { get; private set; }

        float[] distancias;
        Vector3[] puntos;

        public void Armar(PuntoXZ[] nudos)
        {
            Contenedor = gameObject.AddComponent<SplineContainer>();
            var spline = new Spline();
            foreach (var n in nudos)
                spline.Add(new BezierKnot(new Unity.Mathematics.float3(n.x, 0f, n.z)), TangentMode.AutoSmooth);
            spline.Closed = true;
            Contenedor.Spline = spline;

            distancias = new float[Muestras + 1];
            puntos = new Vector3[Muestras + 1];
            puntos[0] = PosicionT(0f);
            for (int i = 1; i <= Muestras; i++)
            {
                puntos[i] = PosicionT(i / (float)Muestras);
                distancias[i] = distancias[i - 1] + Vector3.Distance(puntos[i - 1], puntos[i]);
            }
            Largo = distancias[Muestras];
        }

        Vector3 PosicionT(float t) => Contenedor.EvaluatePosition(t);

        /// <summary>Una distancia llevada a la vuelta del anillo (0..Largo).</summary>
        public float Normalizar(float d) => Mathf.Repeat(d, Largo);

        /// <summary>El parámetro t (0..1) que corresponde a una distancia dada.</summary>
        public float T(float d)
        {
            d = Normalizar(d);
            int lo = 0, hi = Muestras;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (distancias[mid] <= d) lo = mid; else hi = mid;
            }
            float resto = distancias[hi] - distancias[lo];
            float frac = resto > 1e-6f ? (d - distancias[lo]) / resto : 0f;
            return (lo + frac) / Muestras;
        }

        public Vector3 Posicion(float d) => PosicionT(T(d));

        /// <summary>Hacia dónde se camina a esa distancia (normalizado, en el plano).</summary>
        public Vector3 Direccion(float d)
        {
            Vector3 tg = Contenedor.EvaluateTangent(T(d));
            tg.y = 0f;
            return tg.sqrMagnitude > 1e-8f ? tg.normalized : Vector3.forward;
        }

        /// <summary>El lado izquierdo del camino a esa distancia.</summary>
        public Vector3 Izquierda(float d)
        {
            Vector3 dir = Direccion(d);
            return new Vector3(-dir.z, 0f, dir.x);
        }

        /// <summary>La distancia del tramo del camino más cerca de un punto.</summary>
        public float DistanciaMasCercana(Vector3 p)
        {
            float mejor = float.MaxValue, dMejor = 0f;
            for (int i = 0; i < Muestras; i += 2)
            {
                Vector3 q = puntos[i];
                float dx = q.x - p.x, dz = q.z - p.z, d2 = dx * dx + dz * dz;
                if (d2 < mejor) { mejor = d2; dMejor = distancias[i]; }
            }
            return dMejor;
        }

        /// <summary>A cuánto del camino (en recta, en planta) está un punto.</summary>
        public float DistanciaAlCamino(Vector3 p)
        {
            return Vector3.Distance(Vector3.ProjectOnPlane(Posicion(DistanciaMasCercana(p)), Vector3.up), Vector3.ProjectOnPlane(p, Vector3.up));
        }
    }
}
