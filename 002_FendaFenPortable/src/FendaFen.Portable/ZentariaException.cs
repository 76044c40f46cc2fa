using System;

namespace FendaFen.Portable
{
    // Deja constancia de una excepcion y de donde se produjo.
    public static class ZentariaException
    {
        public static void CapturarExeption(Exception excepcion, string origen)
        {
            Console.WriteLine("Error en " + origen + ": " + excepcion);
        }
    }
}
