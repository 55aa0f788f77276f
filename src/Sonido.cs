using System;
using UnityEngine;

namespace Paseo
{
    /// <summary>
    /// Los sonidos del Paseo. No hay archivos de audio: cada uno se sintetiza en código a partir de
    /// una fórmula corta, como los sprites de la interfaz. Una sola instancia, colgada del arranque.
    /// </summary>
    public class Sonido : MonoBehaviour
    {
        const int Frecuencia = 22050;
        const float DosPi = 2f * Mathf.PI;

        public static Sonido Instancia { get; private set; }
        public bool Activo { get; private set; } = true;

        AudioSource clic, campana, vuelta, llegada;
        AudioClip flameo;

        /// <summary>Arma la instancia bajo <c>padre</c>, con una fuente por sonido.</summary>
        public static Sonido Crear(Transform padre)
        {
            var go = new GameObject("Sonido");
            go.transform.SetParent(padre, false);
            var s = go.AddComponent<Sonido>();
            // Un chasquido seco para los botones.
            s.clic = s.Fuente("clic", 0.05f, t => Mathf.Sin(DosPi * 1800f * t) * Mathf.Exp(-t * 110f));
            // La campana de llegada a una parada: tres parciales que se apagan despacio.
            s.campana = s.Fuente("campana", 1.6f, t => 0.5f * Mathf.Exp(-t * 3f) *
                (Mathf.Sin(DosPi * 880f * t) + 0.5f * Mathf.Sin(DosPi * 2217f * t) + 0.25f * Mathf.Sin(DosPi * 3520f * t)));
            // La vuelta: un barrido de 300 a 930 Hz que sube y baja de volumen.
            s.vuelta = s.Fuente("vuelta", 0.35f, t => 0.6f * Mathf.Sin(Mathf.PI * t / 0.35f) * Mathf.Sin(DosPi * (300f * t + 900f * t * t)));
            // La llegada de una obra: dos notas en quinta, sonando donde está la obra.
            s.llegada = s.Fuente("llegada", 0.9f, t => 0.5f * (t < 0.3f
                ? Mathf.Sin(DosPi * 660f * t) * Mathf.Exp(-t * 4f)
                : Mathf.Sin(DosPi * 990f * t) * Mathf.Exp(-(t - 0.3f) * 4f)));
            s.llegada.spatialBlend = 1f;
            // El flameo de los estandartes: un rumor que late tres veces por segundo y vuelve a empezar sin costura.
            s.flameo = Clip("flameo", 2f, t => 0.2f * (0.5f + 0.5f * Mathf.Sin(DosPi * 3f * t)) *
                Mathf.Sin(DosPi * 97f * t) * Mathf.Sin(DosPi * 131f * t));
            Instancia = s;
            return s;
        }

        AudioSource Fuente(string nombre, float segundos, Func<float, float> onda)
        {
            var go = new GameObject(nombre);
            go.transform.SetParent(transform, false);
            var f = go.AddComponent<AudioSource>();
            f.playOnAwake = false;
            f.clip = Clip(nombre, segundos, onda);
            return f;
        }

        static AudioClip Clip(string nombre, float segundos, Func<float, float> onda)
        {
            int n = Mathf.CeilToInt(segundos * Frecuencia);
            var muestras = new float[n];
            for (int i = 0; i < n; i++) muestras[i] = onda((float)i / Frecuencia);
            var clip = AudioClip.Create(nombre, n, 1, Frecuencia, false);
            clip.SetData(muestras, 0);
            return clip;
        }

        public void SonarClic() => clic.Play();
        public void SonarCampana() => campana.Play();
        public void SonarVuelta() => vuelta.Play();

        public void SonarLlegada(Vector3 donde)
        {
            llegada.transform.position = donde;
            llegada.Play();
        }

        /// <summary>Cuelga de la tela un flameo que se repite mientras dure la escena.</summary>
        public void Flamear(Transform tela)
        {
            var f = tela.gameObject.AddComponent<AudioSource>();
            f.clip = flameo;
            f.loop = true;
            f.spatialBlend = 1f;
            f.volume = 0.35f;
            f.Play();
        }

        /// <summary>Apaga o prende todo el sonido.</summary>
        public void Alternar()
        {
            Activo = !Activo;
            AudioListener.volume = Activo ? 1f : 0f;
        }
    }
}
