using System;
using System.Linq;

namespace Paseo.Ejemplo
{
    /// <summary>
    /// dotnet run --project ejemplo -- [DATOS] [-lab]: juega la escena del Paseo en la consola y lee
    /// las órdenes de la entrada estándar, una por línea.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var anfitrion = new Anfitrion(args.FirstOrDefault(a => a != "-lab"));
            anfitrion.Ejecutar("pantalla");
            if (!anfitrion.Listo) return 1;
            string linea;
            while ((linea = Console.ReadLine()) != null) anfitrion.Ejecutar(linea);
            return 0;
        }
    }
}
