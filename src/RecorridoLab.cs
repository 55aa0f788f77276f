using System.Collections;
using UnityEngine;

namespace Paseo
{
    /// <summary>
    /// El laboratorio: arrancado con -lab, recorre solo la exposición entera (cada parada, cada
    /// obra, cada ángulo) y deja una línea por vista.
    /// </summary>
    public class RecorridoLab : MonoBehaviour
    {
        /// <summary>Si el programa se arrancó con -lab en la línea de comandos.</summary>
        public static bool Pedido() => System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "-lab") >= 0;

        public void Empezar(Recorrido rec) => StartCoroutine(Recorrer(rec));

        IEnumerator Recorrer(Recorrido rec)
        {
            int vistas = 0;
            for (int k = 0; k < rec.Paradas.Count; k++)
            {
                rec.Saltar(k);
                while (rec.Saltando) yield return null;
                var parada = rec.Paradas[k];
                for (int i = 0; i < parada.Piezas.Count; i++)
                {
                    if (i > 0) rec.OtraPieza(1);
                    for (int a = 0; a < Recorrido.Angulos.Length; a++)
                    {
                        rec.PonerAngulo(a);
                        // se espera a que la cámara se asiente en el ángulo
                        do yield return null; while (!rec.AnguloListo);
                        vistas++;
                        Debug.Log("[Lab] Parada " + parada.Numero + " · " + rec.Pieza.Datos.titulo + " · " + Recorrido.Angulos[a]);
                    }
                }
            }
            Debug.Log("[Lab] Listo: " + vistas + " vistas");
        }
    }
}
