using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Paseo
{
    /// <summary>Un punto del recorrido, en el plano x,z.</summary>
    [Serializable] public class PuntoXZ { public float x; public float z; }
    /// <summary>Un contorno de la obra.</summary>
    [Serializable] public class Contorno { public float[] p; }

    /// <summary>Una obra del catálogo: medidas, rutas de imagen y los contornos ya medidos por la herramienta.</summary>
    [Serializable]
    public class PiezaDatos
    {
        public string id, clase, titulo, autor, licencia, coleccion, pagina, detalle, anio, donante, emojis;
        public string impresion, silueta, dorso, cartela, estandarte, estandarteDorso;
        public bool animado, nueva;
        public int columnas = 1, filas = 1, cuadros = 1;
        public int[] duraciones;
        public float[] caja;
        public Contorno[] contornos;
    }

    /// <summary>Una parada del recorrido: tema, color de acento y sus obras en orden.</summary>
    [Serializable]
    public class ParadaDatos
    {
        public string id, nombre, tema, tipo, color, texto, cartel;
        public int nudo;
        public PiezaDatos[] piezas;
    }

    /// <summary>El catálogo entero (paseo.json) — lo único que Unity necesita para armar la exposición.</summary>
    [Serializable]
    public class PaseoDatos
    {
        public string titulo;
        public PuntoXZ[] camino;
        public ParadaDatos[] paradas;
    }

    /// <summary>Rutas y carga de los archivos de StreamingAssets (disco local, o ruta de web).</summary>
    public static class Archivos
    {
        public static string Raiz => Path.Combine(Application.streamingAssetsPath, "Paseo");

        /// <summary>Lee un archivo de StreamingAssets desde cualquier plataforma (corrutina).</summary>
        public static IEnumerator Leer(string relativo, Action<byte[]> listo)
        {
            string ruta = Path.Combine(Raiz, relativo);
            if (ruta.Contains("://"))
            {
                using (var req = UnityEngine.Networking.UnityWebRequest.Get(ruta))
                {
                    yield return req.SendWebRequest();
                    listo(req.result == UnityEngine.Networking.UnityWebRequest.Result.Success ? req.downloadHandler.data : null);
                }
            }
            else listo(File.Exists(ruta) ? File.ReadAllBytes(ruta) : null);
        }

        /// <summary>Una textura desde bytes (PNG), con los filtros bonitos del Paseo.</summary>
        public static Texture2D Textura(byte[] datos, string nombre, bool repetir = false)
        {
            if (datos == null) { Debug.LogWarning("[Paseo] Falta la textura " + nombre); return Texture2D.whiteTexture; }
            var t = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            t.name = nombre;
            t.LoadImage(datos);
            t.wrapMode = repetir ? TextureWrapMode.Repeat : TextureWrapMode.Clamp;
            t.filterMode = FilterMode.Trilinear;
            t.anisoLevel = 4;
            t.Apply(true, true);
            return t;
        }

        /// <summary>#RRGGBB → Color, o el color dado si no se puede leer.</summary>
        public static Color ColorHex(string hex, Color siFalla)
            => ColorUtility.TryParseHtmlString(hex, out var c) ? c : siFalla;
    }
}
