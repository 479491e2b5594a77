/*
 * Runs xunit tests of the MEF-loaded ILogowanie against a local node LDAP stub that the SerwerAD
 * fixture starts once for the test class. Each verification test goes through Weryfikacja, which
 * fixes the server address and base path and returns outcome, error text and XML as a tuple.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using Xunit;

namespace LogowanieAD.Testy
{
    public class SerwerAD : IDisposable
    {
        /// <summary>
        /// The stub script is found four directories above the test output directory; stdout is
        /// redirected so the constructor can wait on it.
        /// </summary>
        Process proces = Process.Start(new ProcessStartInfo("node", AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/ad/server.js")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });

        public SerwerAD()
        {
            // Blocks until the stub writes its first line, so tests don't connect before it is
            // ready; the line's text is ignored.
            proces.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            // Ends the node process when xunit disposes the fixture after the class's tests.
            proces.Kill();
        }
    }

    public class LogowanieADTesty : IClassFixture<SerwerAD>
    {
        ILogowanie logowanie = new CompositionContainer(new AssemblyCatalog(typeof(ILogowanie).Assembly)).GetExportedValue<ILogowanie>();

        (bool Wynik, string Blad, string WynikADXML) Weryfikacja(string Login, string Haslo, string LogowanieWindows)
        {
            // The detailed error output is discarded.
            logowanie.WeryfikacjaAD(Login, Haslo, "LDAP://127.0.0.1:3890", "/DC=firma,DC=local", LogowanieWindows,
                out string WynikADXML, out bool Wynik, out string Blad, out _);
            return (Wynik, Blad, WynikADXML);
        }

        [Fact]
        public void HostLadujeILogowaniePrzezMEF()
        {
            Assert.Equal("test", logowanie.HelloWorld());
        }

        [Fact]
        public void WlasnyLoginIHasloZwracajaWszystkieAtrybuty()
        {
            var w = Weryfikacja("jan@firma.local", "Tajne123", "N");
            Assert.True(w.Wynik);
            Assert.Equal("", w.Blad);
            Assert.Contains("<mail>jan.kowalski@firma.local</mail>", w.WynikADXML);
            Assert.Contains("<memberof>CN=Ksiegowosc,CN=Users,DC=firma,DC=local</memberof>", w.WynikADXML);
            Assert.Contains("<memberof>CN=Kadry,CN=Users,DC=firma,DC=local</memberof>", w.WynikADXML);
        }

        [Fact]
        public void ZleHasloDajeBlad()
        {
            var w = Weryfikacja("jan@firma.local", "zle", "N");
            Assert.False(w.Wynik);
            Assert.NotEmpty(w.Blad);
            Assert.Equal("", w.WynikADXML);
        }

        [Fact]
        public void LogowanieWindowsBezHasla()
        {
            Assert.True(Weryfikacja("jan@firma.local", "", "T").Wynik);
        }

        [Fact]
        public void GwiazdkaWLoginieNieZnajdujeNikogo()
        {
            // A wildcard login must not match an entry: the result is false, yet the error text
            // stays empty, unlike a wrong password.
            var w = Weryfikacja("*", "", "T");
            Assert.False(w.Wynik);
            Assert.Equal("", w.Blad);
        }
    }
}
