/*
 * Loads the ILogowanie export from the interface's own assembly through MEF, prints its greeting,
 * then runs AD verification with command-line arguments and prints the outcome, error and XML.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using LogowanieAD;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            var kontener = new CompositionContainer(new AssemblyCatalog(typeof(ILogowanie).Assembly));
            ILogowanie logowanie = kontener.GetExportedValue<ILogowanie>();
            Console.WriteLine(logowanie.HelloWorld());

            // args must hold at least five entries, or indexing throws before verification starts;
            // the detailed error is not printed.
            logowanie.WeryfikacjaAD(args[0], args[1], args[2], args[3], args[4],
                out string WynikADXML, out bool Wynik, out string Blad, out string BladSzczeg);
            Console.WriteLine("Wynik: " + Wynik);
            Console.WriteLine("Blad: " + Blad);
            Console.WriteLine(WynikADXML);
        }
    }
}
