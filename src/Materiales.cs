using System.Collections.Generic;
using UnityEngine;

namespace Paseo
{
    /// <summary>
    /// Los materiales base se clonan POR INSTANCIA y se les mete la textura, el
    /// tinte y el brillo de cada pieza. Los colores planos se cachean por color
    /// y brillo.
    /// </summary>
    public class Materiales
    {
        readonly Material lamina, opaco, tela, halo;
        readonly Dictionary<(Color, float), Material> colores = new Dictionary<(Color, float), Material>();
        readonly Dictionary<(Color, float), Material> coloresLamina = new Dictionary<(Color, float), Material>();

        public Materiales(Material lamina, Material opaco, Material tela, Material halo)
        {
            this.lamina = lamina; this.opaco = opaco; this.tela = tela; this.halo = halo;
        }

        public Material Color(Color c, float brillo = 0.2f)
        {
            if (!colores.TryGetValue((c, brillo), out var m))
            {
                m = new Material(opaco) { color = c };
                m.SetFloat("_Glossiness", brillo);
                colores[(c, brillo)] = m;
            }
            return m;
        }

        /// <summary>Color plano sobre el material de lámina, con textura blanca.</summary>
        public Material ColorLamina(Color c, float brillo = 0.2f)
        {
            if (!coloresLamina.TryGetValue((c, brillo), out var m))
            {
                m = new Material(lamina) { color = c, mainTexture = Texture2D.whiteTexture };
                m.SetFloat("_Glossiness", brillo);
                coloresLamina[(c, brillo)] = m;
            }
            return m;
        }

        public Material Halo(Texture silueta, bool rectangulo)
        {
            var m = new Material(halo) { mainTexture = silueta != null ? silueta : Texture2D.whiteTexture };
            m.SetFloat("_Rect", rectangulo ? 1f : 0f);
            return m;
        }

        public Material Textura(Texture t, bool recorte, float brillo = 0.3f)
        {
            var m = new Material(recorte ? lamina : opaco) { mainTexture = t };
            m.SetFloat("_Glossiness", brillo);   // el metallic se deja como venga del material del Paseo
            return m;
        }

        /// <summary>Una textura teñida sobre el material opaco, con un brillo bajo.</summary>
        public Material Repetida(Texture t, Color tinte, float brillo = 0.1f)
        {
            var m = new Material(opaco) { mainTexture = t, color = tinte };
            m.SetFloat("_Glossiness", brillo);
            return m;
        }

        public Material Tela(Texture t, float ancho, float fase)
        {
            var m = new Material(tela) { mainTexture = t };
            m.SetFloat("_Ancho", ancho);
            m.SetFloat("_Fase", fase);
            return m;
        }
    }
}
