// Stand-in for UnityEngine's physics, written from the callers in src/: colliders hold their shape,
// and a raycast finds the nearest box collider of an active object, oriented by its transform.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>Where the ray enters the box, in metres along it; false when it misses or starts inside.</summary>
        internal bool Cruzar(Ray rayo, out float distancia)
        {
            Vector3 o = transform.InverseTransformPoint(rayo.origin);
            Vector3 d = transform.InverseTransformPoint(rayo.origin + rayo.direction) - o;
            float entra = float.NegativeInfinity, sale = float.PositiveInfinity;
            distancia = 0f;
            for (int eje = 0; eje < 3; eje++)
            {
                float oe = Eje(o, eje), de = Eje(d, eje);
                float min = Eje(center, eje) - Eje(size, eje) * 0.5f, max = Eje(center, eje) + Eje(size, eje) * 0.5f;
                if (MathF.Abs(de) < 1e-9f)
                {
                    if (oe < min || oe > max) return false;
                    continue;
                }
                float t0 = (min - oe) / de, t1 = (max - oe) / de;
                entra = MathF.Max(entra, MathF.Min(t0, t1));
                sale = MathF.Min(sale, MathF.Max(t0, t1));
            }
            distancia = entra;
            return entra >= 0f && entra <= sale;
        }

        static float Eje(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float mejor = maxDistance;
            bool toco = false;
            foreach (var c in Escena.colisionadores)
            {
                // Only box colliders are tested; a MeshCollider is never hit here, unlike Unity,
                // which casts against its mesh.
                if (!(c is BoxCollider caja) || !caja.enabled || !caja.gameObject.activeInHierarchy) continue;
                if (caja.Cruzar(ray, out float d) && d <= mejor)
                {
                    mejor = d;
                    toco = true;
                    hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = caja };
                }
            }
            return toco;
        }

        /// <summary>
        /// Does nothing, where Unity pushes pending transform changes to physics; here Cruzar reads
        /// each transform at the moment of the cast.
        /// </summary>
        public static void SyncTransforms() { }
    }
}
