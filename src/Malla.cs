/*
 * Generates Unity meshes in code for a thin extruded piece, a flat panel, a two-sided cloth, a
 * disc, a tiled ground slab and a ribbon that follows a path. Each public builder scales and
 * places its geometry, then feeds quads into a Constructor. The Constructor stores four separate
 * vertices per quad and chooses each quad's winding from a "visible" direction. Armar then packs
 * the lists into a Mesh with one submesh per requested index list. Submesh indices matter to
 * callers, because Lamina and Tela put different faces in different submeshes so each can get its
 * own material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Paseo
{
    /// <summary>
    /// Construye mallas procedurales: láminas extruidas a partir del contorno plano de una pieza,
    /// planos, telas, discos, losas y cintas a lo largo del camino.
    /// </summary>
    public static class Malla
    {
        /// <summary>Escala métrica a partir de la altura del modelo en metros.</summary>
        public static float Escala(PiezaDatos d, float alto)
        {
            // Metres per piece unit, taken from the height of caja (caja[3] minus caja[1]); the
            // 0.01 floor keeps a flat or degenerate box from dividing by zero. Example: alto 2 and
            // a box height of 0.5 give s = 4.
            return alto / Mathf.Max(0.01f, d.caja[3] - d.caja[1]);
        }

        private static Vector3 Punto(PiezaDatos d, float s, float u, float v, float z)
        {
            // Centres the piece horizontally on the middle of caja and puts the bottom of caja at
            // y = 0, so the mesh pivot sits at the base centre and z stays unscaled.
            float cx = (d.caja[0] + d.caja[2]) * 0.5f;
            return new Vector3((u - cx) * s, (v - d.caja[1]) * s, z);
        }

        /// <summary>
        /// Lámina fina: la cara delantera, la trasera y el canto siguiendo el contorno.
        /// </summary>
        public static Mesh Lamina(PiezaDatos d, float alto, float espesor, out float ancho)
        {
            // ancho is the box width in metres at the same scale, returned so callers can space or
            // size things around the sheet.
            float s = Escala(d, alto);
            ancho = (d.caja[2] - d.caja[0]) * s;
            Constructor c = new Constructor(4);
            float frente = -espesor * 0.5f;
            float fondo = espesor * 0.5f;
            // The extra front layer sits this far in front of the real front face, at least 1.5
            // mm. Example: espesor 0.02 gives 0.0006, so the 0.0015 floor wins.
            float margen = Mathf.Max(0.0015f, espesor * 0.03f);

            // Submesh order is a fixed contract: 0 is the offset front layer, 1 the front face, 2
            // the back face facing +z, and 3 all the side edges.
            Cara(c, 0, d, s, frente - margen, false);
            Cara(c, 1, d, s, frente, false);
            Cara(c, 2, d, s, fondo, true);
            // With no outlines the sheet has faces but no sides; each outline becomes its own
            // closed band of edge quads in submesh 3.
            if (d.contornos != null)
            {
                foreach (Contorno cc in d.contornos)
                    Canto(c, 3, d, s, cc.p, frente, fondo);
            }
            return c.Armar("lamina-" + d.id);
        }

        /// <summary>Dorso plano del rectángulo de la pieza.</summary>
        public static Mesh Dorso(PiezaDatos d, float alto)
        {
            Constructor c = new Constructor(1);
            // A single quad at z = 0 facing +z, in one submesh, with the same mirrored UVs as the
            // back of Lamina.
            Cara(c, 0, d, Escala(d, alto), 0f, true);
            return c.Armar("dorso-" + d.id);
        }

        /// <param name="dorso">Si la cara mira hacia +z; en ese caso las UV quedan espejadas.</param>
        private static void Cara(Constructor c, int s, PiezaDatos d, float esc, float z, bool dorso)
        {
            // The corners come from Punto at u and v of 0 or 1, so the face spans that part of the
            // piece's coordinate space after centring and scaling.
            Vector3 a = Punto(d, esc, 0, 0, z);
            Vector3 b = Punto(d, esc, 0, 1, z);
            Vector3 f = Punto(d, esc, 1, 1, z);
            Vector3 e = Punto(d, esc, 1, 0, z);
            // The back face flips U (1 to 0) so a texture seen from behind is not mirrored; the
            // front keeps plain 0 to 1 UVs.
            if (dorso)
                c.Quad(s, a, b, f, e, Vector3.forward,
                    new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0));
            else
                c.Quad(s, a, b, f, e, Vector3.back,
                    new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0));
        }

        private static void Canto(Constructor c, int s, PiezaDatos d, float esc, float[] p, float zf, float zb)
        {
            // p is a flat x,y list; with fewer than three points there is no closed outline, so no
            // edge is built.
            int n = p.Length / 2;
            if (n < 3) return;

            Vector2[] pts = new Vector2[n];
            // Shoelace sum over the closed loop, giving twice the signed area; its sign tells
            // which way the outline winds.
            float area = 0f;
            for (int i = 0; i < n; i++)
                pts[i] = new Vector2(p[2 * i], p[2 * i + 1]);
            for (int i = 0; i < n; i++)
            {
                Vector2 a = pts[i], b = pts[(i + 1) % n];
                area += a.x * b.y - b.x * a.y;
            }
            bool horario = area > 0;

            // The perpendicular is chosen by that sign so each edge normal points away from the
            // polygon interior for either winding, and it becomes the quad's visible direction.
            Vector2[] normal = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                Vector2 arista = pts[(i + 1) % n] - pts[i];
                normal[i] = horario ? new Vector2(arista.y, -arista.x).normalized
                                     : new Vector2(-arista.y, arista.x).normalized;
            }

            float lado = 0f;
            for (int i = 0; i < n; i++)
            {
                int sig = (i + 1) % n;
                // Each corner normal is the average of the two adjacent edge normals, so gentle
                // curves shade smoothly.
                Vector2 nIn = (normal[(i + n - 1) % n] + normal[i]).normalized;
                Vector2 nOut = (normal[i] + normal[sig]).normalized;
                // A dot below 0.5 means the turn is sharper than 60 degrees; that corner keeps the
                // edge's own flat normal and gets a hard crease. Example: a square's corners have
                // dot 0, so every side is flat-shaded.
                if (Vector2.Dot(normal[(i + n - 1) % n], normal[i]) < 0.5f) nIn = normal[i];
                if (Vector2.Dot(normal[i], normal[sig]) < 0.5f) nOut = normal[i];

                Vector3 nIn3 = new Vector3(nIn.x, nIn.y, 0);
                Vector3 nOut3 = new Vector3(nOut.x, nOut.y, 0);

                // U runs along the outline in metres, accumulated in lado, so an edge texture
                // tiles evenly whatever the segment lengths. V goes from 0 at the front to 1 at
                // the back.
                float largo = Vector2.Distance(pts[i], pts[sig]) * esc;
                Vector2 uA = new Vector2(lado, 0f);
                Vector2 uB = new Vector2(lado + largo, 0f);
                lado += largo;

                // The corners run front i, front next, back next, back i, with per-corner smoothed
                // normals; the flat edge normal is passed as the visible direction so the winding
                // faces outward.
                c.Quad(s,
                    Punto(d, esc, pts[i].x, pts[i].y, zf), Punto(d, esc, pts[sig].x, pts[sig].y, zf),
                    Punto(d, esc, pts[sig].x, pts[sig].y, zb), Punto(d, esc, pts[i].x, pts[i].y, zb),
                    nIn3, nOut3, nOut3, nIn3,
                    new Vector3(normal[i].x, normal[i].y, 0),
                    uA, uB, uB + Vector2.up, uA + Vector2.up);
            }
        }

        /// <summary>Rectángulo en el plano XY con pivote relativo (px, py); el dorso va en una segunda submalla.</summary>
        public static Mesh Plano(float w, float h, float px = 0.5f, float py = 0f, bool dorso = false)
        {
            Constructor c = new Constructor(dorso ? 2 : 1);
            // px and py are fractions of the size. Example: w 4.4 with px 0.5 gives x0 = -2.2, so
            // the plane spans -2.2 to 2.2 around its pivot.
            float x0 = -px * w;
            float y0 = -py * h;
            Vector3 a = new Vector3(x0, y0, 0f);
            Vector3 b = new Vector3(x0, y0 + h, 0f);
            Vector3 f = new Vector3(x0 + w, y0 + h, 0f);
            Vector3 e = new Vector3(x0 + w, y0, 0f);
            c.Quad(0, a, b, f, e, Vector3.back,
                new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0));
            // The back is a second quad over the same corners, in submesh 1, facing +z with U
            // mirrored.
            if (dorso)
                c.Quad(1, a, b, f, e, Vector3.forward,
                    new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1), new Vector2(0, 0));
            return c.Armar("plano");
        }

        /// <summary>Tela subdividida colgando hacia abajo desde y = 0, con frente y dorso separados apenas.</summary>
        public static Mesh Tela(float w, float h, int nx = 18, int ny = 26)
        {
            Constructor c = new Constructor(2);
            // An nx by ny grid of quads per side. The defaults give 468 quads and 1872 vertices
            // per side, well below the 65000 limit in Armar.
            for (int fila = 0; fila < ny; fila++)
            {
                for (int col = 0; col < nx; col++)
                {
                    float u0 = (float)col / nx;
                    float u1 = (float)(col + 1) / nx;
                    float v0 = (float)fila / ny;
                    float v1 = (float)(fila + 1) / ny;
                    // y = -(1 - v) * h puts row v = 0 at the bottom (y = -h) and v = 1 at the top
                    // edge y = 0, so the cloth hangs from its origin.
                    Vector3 a = new Vector3(u0 * w, -(1f - v0) * h, 0f);
                    Vector3 b = new Vector3(u0 * w, -(1f - v1) * h, 0f);
                    Vector3 f = new Vector3(u1 * w, -(1f - v1) * h, 0f);
                    Vector3 e = new Vector3(u1 * w, -(1f - v0) * h, 0f);
                    // The front sits 2 mm toward -z and the back 2 mm toward +z, so the two sides
                    // never overlap in depth.
                    Vector3 separacion = new Vector3(0f, 0f, 0.002f);
                    c.Quad(0, a - separacion, b - separacion, f - separacion, e - separacion, Vector3.back,
                        new Vector2(u0, v0), new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0));
                    // The back in submesh 1 mirrors U so its texture reads correctly when seen
                    // from behind.
                    c.Quad(1, a + separacion, b + separacion, f + separacion, e + separacion, Vector3.forward,
                        new Vector2(1f - u0, v0), new Vector2(1f - u0, v1), new Vector2(1f - u1, v1), new Vector2(1f - u1, v0));
                }
            }
            return c.Armar("tela");
        }

        /// <summary>Disco horizontal con UV en coordenadas de mundo divididas por la repetición.</summary>
        public static Mesh Disco(float radio, float repeticion, int lados = 64)
        {
            Constructor c = new Constructor(1);
            // A fan of lados wedges. Each wedge is a quad whose fourth corner repeats the centre,
            // so its second triangle has zero area.
            for (int i = 0; i < lados; i++)
            {
                float a0 = i * Mathf.PI * 2f / lados;
                float a1 = (i + 1) * Mathf.PI * 2f / lados;
                Vector3 p0 = new Vector3(Mathf.Cos(a0), 0f, Mathf.Sin(a0)) * radio;
                Vector3 p1 = new Vector3(Mathf.Cos(a1), 0f, Mathf.Sin(a1)) * radio;
                // UVs come from world x,z divided by repeticion, so the texture tiles every
                // repeticion metres and lines up with the Losa and Disco meshes.
                c.Quad(0, Vector3.zero, p0, p1, Vector3.zero, Vector3.up,
                    UvPlano(Vector3.zero, repeticion), UvPlano(p0, repeticion),
                    UvPlano(p1, repeticion), UvPlano(Vector3.zero, repeticion));
            }
            return c.Armar("disco");
        }

        /// <summary>Losa horizontal centrada, partida en celdas para no estirar demasiado los triángulos.</summary>
        public static Mesh Losa(float ancho, float largo, float repeticion, float celda = 30f)
        {
            Constructor c = new Constructor(1);
            // The cell count rounds up so no cell exceeds celda. Example: 220 / 30 = 7.33, which
            // gives 8 cells of 27.5 m per side.
            int nx = Mathf.Max(1, Mathf.CeilToInt(ancho / celda));
            int nz = Mathf.Max(1, Mathf.CeilToInt(largo / celda));
            for (int ix = 0; ix < nx; ix++)
            {
                for (int iz = 0; iz < nz; iz++)
                {
                    // Cell edges come straight from the index fraction, so neighbouring cells
                    // share exact edge coordinates and the slab stays centred on the origin.
                    float x0 = -ancho / 2f + ancho * ix / nx;
                    float x1 = -ancho / 2f + ancho * (ix + 1) / nx;
                    float z0 = -largo / 2f + largo * iz / nz;
                    float z1 = -largo / 2f + largo * (iz + 1) / nz;
                    Vector3 a = new Vector3(x0, 0f, z0);
                    Vector3 b = new Vector3(x0, 0f, z1);
                    Vector3 f = new Vector3(x1, 0f, z1);
                    Vector3 e = new Vector3(x1, 0f, z0);
                    // UVs are planar in world x,z, so the texture runs on across cells without
                    // seams.
                    c.Quad(0, a, b, f, e, Vector3.up,
                        UvPlano(a, repeticion), UvPlano(b, repeticion), UvPlano(f, repeticion), UvPlano(e, repeticion));
                }
            }
            return c.Armar("losa");
        }

        /// <summary>Cinta del ancho dado que sigue el camino a una altura fija sobre el suelo.</summary>
        public static Mesh Cinta(Camino camino, float ancho, float altura, float repeticion, float paso = 0.5f)
        {
            Constructor c = new Constructor(1);
            // The segment count is rounded up so no step is longer than paso. Example: Largo 100.2
            // and paso 0.5 give 201 steps of about 0.4985 m; a zero length gives an empty mesh.
            int tramos = Mathf.CeilToInt(camino.Largo / paso);
            for (int i = 0; i < tramos; i++)
            {
                // Each step ends exactly where the next one starts, so consecutive quads share
                // edge positions and the ribbon has no gaps.
                float t0 = i * camino.Largo / tramos;
                float t1 = (i + 1) * camino.Largo / tramos;
                Vector3 p0 = camino.Posicion(t0);
                Vector3 p1 = camino.Posicion(t1);
                // Izquierda is scaled to half the width, so the ribbon extends equally to both
                // sides of the centre line.
                Vector3 l0 = camino.Izquierda(t0) * ancho * 0.5f;
                Vector3 l1 = camino.Izquierda(t1) * ancho * 0.5f;
                Vector3 alto = Vector3.up * altura;
                // U spans the width in units of repeticion and V is the distance along the path
                // over repeticion, so tiles keep a square aspect along curves.
                c.Quad(0, p0 - l0 + alto, p0 + l0 + alto, p1 + l1 + alto, p1 - l1 + alto, Vector3.up,
                    new Vector2(0f, t0 / repeticion), new Vector2(ancho / repeticion, t0 / repeticion),
                    new Vector2(ancho / repeticion, t1 / repeticion), new Vector2(0f, t1 / repeticion));
            }
            return c.Armar("camino");
        }

        private static Vector2 UvPlano(Vector3 p, float repeticion)
        {
            // Maps world x,z to UV, one texture repeat per repeticion metres.
            return new Vector2(p.x, p.z) / repeticion;
        }

        /// <summary>Acumula vértices y triángulos por submalla; cada cuadrilátero se orienta hacia la dirección visible.</summary>
        public class Constructor
        {
            /// <summary>
            /// v, n and uv are parallel lists, where index i of each describes vertex i.
            /// </summary>
            private readonly List<Vector3> v = new List<Vector3>();
            private readonly List<Vector3> n = new List<Vector3>();
            private readonly List<Vector2> uv = new List<Vector2>();
            /// <summary>
            /// One index list per submesh, created in the constructor. A submesh index outside that
            /// count makes Quad throw.
            /// </summary>
            private readonly List<List<int>> sub = new List<List<int>>();

            public Constructor(int submallas)
            {
                for (int i = 0; i < submallas; i++) sub.Add(new List<int>());
            }

            /// <summary>
            /// Every call appends a new vertex and nothing is shared, so each quad keeps its own
            /// normals and UVs.
            /// </summary>
            private int Vertice(Vector3 p, Vector3 normal, Vector2 t)
            {
                v.Add(p);
                n.Add(normal);
                uv.Add(t);
                return v.Count - 1;
            }

            public void Quad(
                int s,
                Vector3 a, Vector3 b, Vector3 c, Vector3 d,
                Vector3 na, Vector3 nb, Vector3 nc, Vector3 nd,
                Vector3 visible,
                Vector2 ta, Vector2 tb, Vector2 tc, Vector2 td)
            {
                int ia = Vertice(a, na, ta);
                int ib = Vertice(b, nb, tb);
                int ic = Vertice(c, nc, tc);
                int id = Vertice(d, nd, td);
                List<int> t = sub[s];
                // The sign of the quad's geometric normal (from b - a and c - a) against visible
                // picks one of two index orders. Callers can therefore list the corners either way
                // round and still get a face oriented toward visible.
                if (Vector3.Dot(Vector3.Cross(b - a, c - a), visible) >= 0f)
                {
                    t.AddRange(new[] { ia, ib, ic, ia, ic, id });
                }
                else
                {
                    t.AddRange(new[] { ia, ic, ib, ia, id, ic });
                }
            }

            /// <summary>Cuadrilátero con la misma normal en los cuatro vértices.</summary>
            public void Quad(int s, Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 normal,
                Vector2 ta, Vector2 tb, Vector2 tc, Vector2 td)
            {
                Quad(s, a, b, c, d, normal, normal, normal, normal, normal, ta, tb, tc, td);
            }

            public Mesh Armar(string nombre)
            {
                Mesh m = new Mesh { name = nombre };
                // Beyond about 65000 vertices 16-bit indices would overflow, so the mesh switches
                // to 32-bit indices.
                if (v.Count > 65000) m.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                m.SetVertices(v);
                m.SetNormals(n);
                m.SetUVs(0, uv);
                // The submesh count must be set before SetTriangles for each index, or higher
                // submesh indices would not exist.
                m.subMeshCount = sub.Count;
                for (int i = 0; i < sub.Count; i++) m.SetTriangles(sub[i], i);
                m.RecalculateBounds();
                return m;
            }
        }
    }
}
