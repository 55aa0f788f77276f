using System;
using System.IO;
using Paseo.Ejemplo;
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

        public void Dispose() => Console.SetOut(antes);
    }
}
