/*
 * Checks rules that need no running scene: the faces of the plate built by Malla.Lamina, quad
 * facing in Malla.Constructor, distance and parameter conversion on a closed Camino, and hex
 * parsing in Archivos.ColorHex. Triangulos recomputes each normal from the winding and takes the
 * centroid, so orientation is checked from geometry rather than from stored normals.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Paseo.Tests
{
    /// <summary>Las reglas que no necesitan una escena corriendo: mallas, el camino y los colores.</summary>
    public class ReglasTests
    {
        /// <summary>
        /// Piece data with a 0..1 box and one outline given as flat x, y pairs.
        /// </summary>
        static PiezaDatos Cuadrada(params float[] contorno) => new PiezaDatos
        {
            id = "prueba", caja = new[] { 0f, 0f, 1f, 1f }, contornos = new[] { new Contorno { p = contorno } },
        };

        /// <summary>La normal de cada triángulo de una submalla, con su centro.</summary>
        static (Vector3 normal, Vector3 centro)[] Triangulos(Mesh m, int submalla)
        {
            var v = m.vertices;
            var t = m.GetTriangles(submalla);
            return Enumerable.Range(0, t.Length / 3).Select(i =>
            {
                Vector3 a = v[t[3 * i]], b = v[t[3 * i + 1]], c = v[t[3 * i + 2]];
                // The cross product of two edges follows the triangle's winding; the centre is the
                // mean of its three corners.
                return (Vector3.Cross(b - a, c - a).normalized, (a + b + c) / 3f);
            }).ToArray();
        }

        [Fact]
        public void LaLaminaOrdenaSusSubmallas()
        {
            // A unit square of thickness 0.1 gives four submeshes. Submesh 0 faces −z at −0.053,
            // just in front of submesh 1 at −0.05. Submesh 2 faces +z at 0.05. Submesh 3 holds the
            // edges, two triangles per side, 8 in all.
            var m = Malla.Lamina(Cuadrada(0, 0, 1, 0, 1, 1, 0, 1), 1f, 0.1f, out float ancho);
            Assert.Equal(4, m.subMeshCount);
            Assert.Equal(1f, ancho, 3);
            Assert.All(Triangulos(m, 0), t => { Assert.Equal(-0.053f, t.centro.z, 4); Assert.True(t.normal.z < -0.99f); });
            Assert.All(Triangulos(m, 1), t => { Assert.Equal(-0.05f, t.centro.z, 4); Assert.True(t.normal.z < -0.99f); });
            Assert.All(Triangulos(m, 2), t => { Assert.Equal(0.05f, t.centro.z, 4); Assert.True(t.normal.z > 0.99f); });
            Assert.Equal(8, m.GetTriangles(3).Length / 3);
        }

        [Fact]
        public void ElQuadMiraHaciaLoVisibleSeaCualSeaElOrden()
        {
            // The same square is added three times: twice in opposite corner orders with up as the
            // visible side, then once with down. Each quad is two triangles, so the first four
            // must face up and the last two down.
            var c = new Malla.Constructor(1);
            Vector3 a = new Vector3(0, 0, 0), b = new Vector3(0, 0, 1), f = new Vector3(1, 0, 1), e = new Vector3(1, 0, 0);
            c.Quad(0, a, b, f, e, Vector3.up, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
            c.Quad(0, a, e, f, b, Vector3.up, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
            c.Quad(0, a, b, f, e, Vector3.down, Vector2.zero, Vector2.zero, Vector2.zero, Vector2.zero);
            var t = Triangulos(c.Armar("q"), 0);
            Assert.All(t.Take(4), x => Assert.True(x.normal.y > 0.99f));
            Assert.All(t.Skip(4), x => Assert.True(x.normal.y < -0.99f));
        }

        [Theory]
        [InlineData(new float[] { 0.2f, 0.2f, 0.8f, 0.2f, 0.8f, 0.8f, 0.2f, 0.8f })]
        [InlineData(new float[] { 0.2f, 0.2f, 0.2f, 0.8f, 0.8f, 0.8f, 0.8f, 0.2f })]
        public void LosCantosMiranAfueraEnCualquierSentido(float[] contorno)
        {
            var m = Malla.Lamina(Cuadrada(contorno), 1f, 0.1f, out _);
            var cantos = Triangulos(m, 3);
            Assert.Equal(8, cantos.Length);
            // Each edge normal must point away from (0, 0.5, 0) in mesh space, whichever direction
            // the outline runs.
            Assert.All(cantos, t => Assert.True(Vector3.Dot(t.normal, new Vector3(t.centro.x, t.centro.y - 0.5f, 0f)) > 0f));
        }

        [Fact]
        public void ElCaminoVaDeDistanciaATYVuelve()
        {
            Escena.Reiniciar();
            var camino = new GameObject("Camino").AddComponent<Camino>();
            // Eight points on an ellipse with radii 30 and 20, so the length must lie between
            // about 125.7 and 188.5.
            camino.Armar(Enumerable.Range(0, 8).Select(i => new PuntoXZ
            {
                x = 30f * Mathf.Cos(i * Mathf.PI / 4f), z = 20f * Mathf.Sin(i * Mathf.PI / 4f),
            }).ToArray());
            Assert.InRange(camino.Largo, 2f * Mathf.PI * 20f, 2f * Mathf.PI * 30f);
            foreach (float d in new[] { 0f, 13.7f, camino.Largo * 0.5f, camino.Largo - 2f })
            {
                // Position followed by nearest distance must return d within 0.2, and T must stay
                // in 0..1 and grow with distance.
                Assert.InRange(camino.DistanciaMasCercana(camino.Posicion(d)) - d, -0.2f, 0.2f);
                Assert.InRange(camino.T(d), 0f, 1f);
            }
            Assert.True(camino.T(10f) < camino.T(20f));
            // Normalizar wraps into the loop: −7 becomes Largo − 7 and Largo + 3 becomes 3, and
            // positions one length apart coincide.
            Assert.Equal(camino.Largo - 7f, camino.Normalizar(-7f), 3);
            Assert.Equal(3f, camino.Normalizar(camino.Largo + 3f), 3);
            Assert.True(Vector3.Distance(camino.Posicion(5f), camino.Posicion(camino.Largo + 5f)) < 1e-3f);
        }

        [Fact]
        public void ColorHexLeeElColorOUsaElDeRepuesto()
        {
            // #FF8000 gives r = 1, g = 128/255, b = 0 and opaque alpha. A colour name, a
            // four-digit code or null yields the fallback colour.
            var c = Archivos.ColorHex("#FF8000", Color.white);
            Assert.Equal((1f, 128 / 255f, 0f, 1f), (c.r, c.g, c.b, c.a));
            var repuesto = new Color(0.1f, 0.2f, 0.3f);
            Assert.Equal(repuesto, Archivos.ColorHex("naranja", repuesto));
            Assert.Equal(repuesto, Archivos.ColorHex("#FF80", repuesto));
            Assert.Equal(repuesto, Archivos.ColorHex(null, repuesto));
        }
    }
}
