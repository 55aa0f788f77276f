using System;
using System.IO;
using System.Linq;
using Paseo.Ejemplo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Paseo.Tests
{
    /// <summary>Arranca la escena como el anfitrión de ejemplo/ y junta lo que imprime.</summary>
    public sealed class Escenario : IDisposable
    {
        readonly StringWriter salida = new StringWriter();
        readonly TextWriter antes = Console.Out;

        public Anfitrion Anfitrion { get; }
        public Recorrido Rec => Anfitrion.Recorrido;
        public string Salida => salida.ToString();

        public static string Raiz
        {
            get
            {
                var d = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(d, "StreamingAssets", "Paseo", "paseo.json"))) d = Path.GetDirectoryName(d);
                return d;
            }
        }

        public static string Datos => Path.Combine(Raiz, "StreamingAssets");

        public Escenario(string datos = null)
        {
            Console.SetOut(salida);
            Anfitrion = new Anfitrion(datos ?? Datos);
        }

        /// <summary>Corre las órdenes del anfitrión y devuelve lo que imprimieron.</summary>
        public string Orden(params string[] ordenes)
        {
            int desde = salida.GetStringBuilder().Length;
            foreach (var o in ordenes) Anfitrion.Ejecutar(o);
            return Salida.Substring(desde);
        }

        /// <summary>Corre cuadros hasta que se cumpla la condición, o hasta el máximo de segundos.</summary>
        public bool Esperar(Func<bool> condicion, float maximo = 30f)
        {
            for (float t = 0f; t < maximo && !condicion(); t += Anfitrion.Cuadro) Escena.Avanzar(Anfitrion.Cuadro);
            return condicion();
        }

        /// <summary>El primer objeto de la escena con ese nombre, activo o no.</summary>
        public static Transform Objeto(string nombre) =>
            UnityEngine.Object.FindObjectsOfType<Transform>(true).First(t => t.name == nombre);

        /// <summary>Si el botón de esa etiqueta está marcado (en tinta, como el modo o el ángulo activos).</summary>
        public static bool Marcado(string etiqueta) =>
            UnityEngine.Object.FindObjectsOfType<Button>(true).First(b => b.GetComponentInChildren<Text>().text == etiqueta)
                .GetComponent<Image>().color.r < 0.2f;

        public Vector3 Camara => Rec.Camara.transform.position;

        public void Dispose() => Console.SetOut(antes);
    }
}
