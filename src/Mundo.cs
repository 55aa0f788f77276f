/*
 * Assembles the walkable scene under a root transform: a grass slab with a floor collider, the
 * path ribbons, an entrance arch with sign panels, trees, the sun with ambient light, fog and
 * quality settings, and a NavMesh. Every tree is recorded in a static list, ocupados, which
 * Entrada and Ocupar also feed and Suelo empties when a new world begins. Arboles tests new
 * candidates against that list, so only points registered before it runs are kept clear.
 * Navegacion should run last, after the colliders exist, because it gathers colliders under the
 * root when it bakes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;

namespace Paseo
{
    /// <summary>
    /// Arma el escenario: terreno, camino, entrada, árboles, luz y navegación.
    /// </summary>
    public static class Mundo
    {
        /// <summary>
        /// NavMesh area index whose traversal cost is set to 1 in Navegacion, against CostoPasto
        /// for area 0.
        /// </summary>
        public const int AreaCamino = 4;
        private const float CostoPasto = 3f;

        /// <summary>
        /// Points kept clear of trees in the world being built; Suelo starts it empty.
        /// </summary>
        private static readonly List<Vector3> ocupados = new List<Vector3>();

        public static void Suelo(Transform raiz, Texture2D pasto, Materiales mat)
        {
            // The ground is the first piece of a new world, so points from an earlier build go.
            ocupados.Clear();
            // A 220 m square slab tiled every 7 m, centred at (10, 0, 20).
            GameObject suelo = Formas.Objeto("pasto", raiz,
                Malla.Losa(220f, 220f, 7f, 30f),
                new[] { mat.Repetida(pasto, Color.white, 0.05f) });
            suelo.transform.position = new Vector3(10f, 0f, 20f);
            // A 1 m thick box whose top face lies at y = 0, giving walking and NavMesh baking a
            // flat floor 160 m square.
            BoxCollider col = suelo.AddComponent<BoxCollider>();
            col.center = new Vector3(0f, -0.5f, 0f);
            col.size = new Vector3(160f, 1f, 160f);
        }

        public static void Camino(Transform raiz, Camino camino, Texture2D baldosa, Materiales mat)
        {
            // The 3.1 m border sits below the 2.7 m paving, at 0.015 m against 0.03 m, so a 0.2 m
            // strip shows on each side and the paving stays on top.
            Formas.Objeto("borde-del-camino", raiz,
                Malla.Cinta(camino, 3.1f, 0.015f, 2f), new[] { mat.Color(new Color(0.62f, 0.60f, 0.55f), 0.1f) });
            GameObject suelo = Formas.Objeto("camino", raiz,
                Malla.Cinta(camino, 2.7f, 0.03f, 2f), new[] { mat.Repetida(baldosa, new Color(0.96f, 0.94f, 0.9f), 0.10f) });
            Parada.Pisable(suelo);
        }

        /// <summary>Un arco con cartel marca el comienzo del recorrido.</summary>
        public static void Entrada(Transform raiz, Camino camino, Texture2D cartel, Materiales mat)
        {
            // The arch stands 1.5 m along the path, turned so its local +z follows the path
            // direction and the path runs through it.
            Vector3 p = camino.Posicion(1.5f);
            Vector3 dir = camino.Direccion(1.5f);

            Transform a = new GameObject("entrada").transform;
            a.SetParent(raiz, false);
            a.position = p;
            a.rotation = Quaternion.LookRotation(dir);

            Material tinta = mat.Color(Formas.Tinta, 0.35f);
            // Posts 3.6 m tall centred at 1.8 m, so they stand from the ground, at x = ±2.1 on
            // either side of the 2.7 m paving.
            Formas.Cubo(a, new Vector3(-2.1f, 1.8f, 0f), new Vector3(0.22f, 3.6f, 0.22f), tinta, true);
            Formas.Cubo(a, new Vector3(2.1f, 1.8f, 0f), new Vector3(0.22f, 3.6f, 0.22f), tinta, true);
            // The beam is 0.14 deep, so its faces lie at z = ±0.07; the sign planes below sit at
            // ±0.072, just in front of each face.
            Formas.Cubo(a, new Vector3(0f, 3.95f, 0f), new Vector3(4.6f, 1.15f, 0.14f), tinta, false);

            Material letras = mat.Textura(cartel, false, 0.2f);
            // Las letras quedan pegadas a ambas caras del travesaño.
            Formas.Objeto("cartel", a, Malla.Plano(4.4f, 1.1f, 0.5f, 0.5f),
                new[] { letras }).transform.localPosition = new Vector3(0f, 3.95f, -0.072f);
            GameObject otra = Formas.Objeto("cartel-atras", a,
                Malla.Plano(4.4f, 1.1f, 0.5f, 0.5f), new[] { letras });
            otra.transform.localPosition = new Vector3(0f, 3.95f, 0.072f);
            // The back panel is turned 180 degrees so its front side faces -z's opposite, outward
            // from the rear of the beam.
            otra.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

            // Registers the arch position so Arboles keeps trees at least 4 m away.
            ocupados.Add(p);
        }

        /// <summary>Registra una zona ya ocupada para no plantar árboles encima.</summary>
        public static void Ocupar(Vector3 centro)
        {
            ocupados.Add(centro);
        }

        public static void Arboles(Transform raiz, Camino camino, List<Parada> paradas, Materiales mat, int cantidad)
        {
            // A fixed seed gives the same tree layout on every run.
            System.Random azar = new System.Random(2026);
            // Stops after cantidad trees or cantidad * 30 attempts, whichever comes first, so
            // crowded areas can end with fewer trees.
            for (int colocados = 0, intentos = 0; intentos < cantidad * 30 && colocados < cantidad; intentos++)
            {
                // Candidates fall in x from -45 to 65 and z from -30 to 80.
                Vector3 p = new Vector3(
                    (float)azar.NextDouble() * 110f - 45f,
                    0f,
                    (float)azar.NextDouble() * 110f - 30f);

                // Keeps a 4.5 m gap between tree centres and the path centre line.
                if (camino.DistanciaAlCamino(p) < 4.5f) continue;

                bool libre = true;
                // Rejects points within Radio + 3 of a stop's centre, within 8 m of its Punto, or
                // within 4 m of anything in ocupados.
                foreach (Parada pa in paradas)
                    libre &= Vector3.Distance(p, pa.Centro) > pa.Radio + 3f
                          && Vector3.Distance(p, pa.Punto) > 8f;
                foreach (Vector3 o in ocupados)
                    libre &= Vector3.Distance(p, o) > 4f;
                if (!libre) continue;

                // The scale runs from 0.8 to 1.5, and the same generator also drives the trunk,
                // crown colour and clusters.
                Arbol(raiz, p, 0.8f + (float)azar.NextDouble() * 0.7f, mat, azar);
                ocupados.Add(p);
                colocados++;
            }
        }

        public static void ArbolesAlrededor(
            Transform raiz, Vector3 centro, float r0, float r1, int cantidad,
            Vector3 afuera, Materiales mat, System.Random azar)
        {
            for (int i = 0; i < cantidad; i++)
            {
                // The angle ranges ±120 degrees around afuera, a 240 degree arc. The distance from
                // centro is dist times the length of afuera.
                float ang = (float)(azar.NextDouble() * 240.0 - 120.0);
                float dist = r0 + (float)azar.NextDouble() * (r1 - r0);
                // These trees skip the clearance tests of Arboles but are still recorded in
                // ocupados.
                Vector3 p = centro + Quaternion.Euler(0f, ang, 0f) * afuera * dist;
                Arbol(raiz, p, 0.9f + (float)azar.NextDouble() * 0.6f, mat, azar);
                ocupados.Add(p);
            }
        }

        private static readonly Color[] Copas = {
            new Color(0.36f, 0.58f, 0.33f), new Color(0.43f, 0.64f, 0.36f),
            new Color(0.30f, 0.50f, 0.32f), new Color(0.52f, 0.68f, 0.38f) };

        private static void Arbol(Transform raiz, Vector3 p, float escala, Materiales mat, System.Random azar)
        {
            Transform a = new GameObject("arbol").transform;
            a.SetParent(raiz, false);
            a.position = p;
            a.localScale = Vector3.one * escala;

            // The trunk, clusters and offsets are all in local units, so the root scale resizes
            // the whole tree evenly.
            Formas.Cilindro(a, Vector3.zero, 0.16f, 2.2f, mat.Color(new Color(0.42f, 0.32f, 0.24f), 0.1f), true);
            Material materialCopa = mat.Color(Copas[azar.Next(Copas.Length)], 0.15f);
            // Next(2) returns 0 or 1, giving two or three clusters.
            int racimos = 2 + azar.Next(2);
            for (int i = 0; i < racimos; i++)
            {
                // Each cluster is nudged up to 0.5 in x and z and stacked 0.7 higher than the one
                // before, starting at 2.6.
                Vector3 pos = new Vector3(
                    (float)azar.NextDouble() - 0.5f,
                    2.6f + i * 0.7f,
                    (float)azar.NextDouble() - 0.5f);
                // The diameter falls by 0.45 per cluster, plus up to 0.4 at random, so upper
                // clusters are smaller.
                float diametro = 2.2f - i * 0.45f + (float)azar.NextDouble() * 0.4f;
                Formas.Primitiva(PrimitiveType.Sphere, a, pos, Vector3.one * diametro, materialCopa, false);
            }
        }

        public static Light Luz(Transform raiz)
        {
            GameObject o = new GameObject("sol");
            o.transform.SetParent(raiz, false);
            // Pitch 48 and yaw -38 send the directional light downward at an angle.
            o.transform.rotation = Quaternion.Euler(48f, -38f, 0f);
            Light l = o.AddComponent<Light>();
            l.type = LightType.Directional;
            l.color = new Color(1f, 0.96f, 0.90f);
            l.intensity = 1.15f;
            l.shadows = LightShadows.Soft;
            l.shadowStrength = 0.75f;
            l.shadowBias = 0.03f;
            l.shadowNormalBias = 0.3f;

            RenderSettings.sun = l;
            // Three-colour ambient light: sky, horizon and ground tones fill the shadows.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = new Color(0.74f, 0.80f, 0.90f);
            RenderSettings.ambientEquatorColor = new Color(0.70f, 0.72f, 0.68f);
            RenderSettings.ambientGroundColor = new Color(0.42f, 0.44f, 0.38f);
            // Linear fog begins at 45 m and is full at 170 m.
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.Linear;
            RenderSettings.fogColor = new Color(0.82f, 0.86f, 0.90f);
            RenderSettings.fogStartDistance = 45f;
            RenderSettings.fogEndDistance = 170f;

            // These are global quality settings, so they apply to everything rendered, not just
            // this scene.
            QualitySettings.shadows = ShadowQuality.All;
            QualitySettings.shadowResolution = ShadowResolution.High;
            QualitySettings.shadowDistance = 60f;
            QualitySettings.shadowCascades = 2;
            QualitySettings.antiAliasing = 4;
            return l;
        }

        public static NavMeshSurface Navegacion(GameObject raiz)
        {
            // Solo se colectan los colliders que cuelgan de la raíz.
            NavMeshSurface surf = raiz.AddComponent<NavMeshSurface>();
            // Only physics colliders are used, such as the floor box and any colliders on objects
            // under the root; meshes without colliders add nothing.
            surf.collectObjects = CollectObjects.Children;
            surf.useGeometry = NavMeshCollectGeometry.PhysicsColliders;
            surf.BuildNavMesh();

            // Andar por el pasto cuesta más: el camino siempre gana el trazado.
            NavMesh.SetAreaCost(0, CostoPasto);
            // Area costs are global across all NavMeshes. With grass at 3 and AreaCamino at 1, a
            // metre of grass costs as much as three metres of path.
            NavMesh.SetAreaCost(AreaCamino, 1f);
            return surf;
        }
    }
}
