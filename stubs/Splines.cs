// Stand-in for UnityEngine.Splines and Unity.Mathematics' float3, written from the callers in src/:
// an AutoSmooth spline is a Catmull-Rom curve, a smooth cubic through every knot; t runs from 0 to 1
// over the whole spline (around the ring when it is closed), a knot every 1/n.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator Vector3(float3 f) => new Vector3(f.x, f.y, f.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
    }
}

namespace UnityEngine.Splines
{
    public enum TangentMode { AutoSmooth, Linear, Broken }
    public enum PathIndexUnit { Distance, Normalized, Knot }

    public struct BezierKnot
    {
        public Unity.Mathematics.float3 Position;
        public BezierKnot(Unity.Mathematics.float3 position) => Position = position;
    }

    public class Spline
    {
        internal readonly List<Vector3> nudos = new List<Vector3>();
        public bool Closed { get; set; }

        public void Add(BezierKnot knot, TangentMode mode) => nudos.Add(knot.Position);

        Vector3 Nudo(int i) => nudos[Closed ? (i % nudos.Count + nudos.Count) % nudos.Count : Mathf.Clamp(i, 0, nudos.Count - 1)];

        /// <summary>The Hermite segment around t: its two knots and their tangents, and s within it.</summary>
        void Tramo(float t, out Vector3 p0, out Vector3 p1, out Vector3 m0, out Vector3 m1, out float s, out int tramos)
        {
            tramos = Closed ? nudos.Count : nudos.Count - 1;
            float u = Mathf.Clamp01(t) * tramos;
            int i = Mathf.Clamp((int)u, 0, tramos - 1);
            s = u - i;
            p0 = Nudo(i);
            p1 = Nudo(i + 1);
            m0 = (Nudo(i + 1) - Nudo(i - 1)) * 0.5f;
            m1 = (Nudo(i + 2) - Nudo(i)) * 0.5f;
        }

        internal Vector3 Posicion(float t)
        {
            Tramo(t, out var p0, out var p1, out var m0, out var m1, out float s, out _);
            float s2 = s * s, s3 = s2 * s;
            return p0 * (2f * s3 - 3f * s2 + 1f) + m0 * (s3 - 2f * s2 + s) + p1 * (3f * s2 - 2f * s3) + m1 * (s3 - s2);
        }

        internal Vector3 Tangente(float t)
        {
            Tramo(t, out var p0, out var p1, out var m0, out var m1, out float s, out int tramos);
            float s2 = s * s;
            return (p0 * (6f * s2 - 6f * s) + m0 * (3f * s2 - 4f * s + 1f) + p1 * (6f * s - 6f * s2) + m1 * (3f * s2 - 2f * s)) * tramos;
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        const int Muestras = 1024;
        float[] largos;

        public Spline Spline { get; set; }

        public Unity.Mathematics.float3 EvaluatePosition(float t) => transform.TransformPoint(Spline.Posicion(t));
        public Unity.Mathematics.float3 EvaluateTangent(float t) => transform.rotation * Spline.Tangente(t);

        /// <summary>The t that lies the given metres along the spline (around the ring when it is closed).</summary>
        internal float TDeDistancia(float metros)
        {
            if (largos == null)
            {
                largos = new float[Muestras + 1];
                for (int i = 1; i <= Muestras; i++)
                    largos[i] = largos[i - 1] + Vector3.Distance(Spline.Posicion((i - 1f) / Muestras), Spline.Posicion((float)i / Muestras));
            }
            metros = Spline.Closed ? Mathf.Repeat(metros, largos[Muestras]) : Mathf.Clamp(metros, 0f, largos[Muestras]);
            int k = 1;
            while (k < Muestras && largos[k] < metros) k++;
            float tramo = largos[k] - largos[k - 1];
            return (k - 1 + (tramo > 0f ? (metros - largos[k - 1]) / tramo : 0f)) / Muestras;
        }
    }
}
