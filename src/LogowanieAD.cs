/*
 * Exposes a component, visible to COM and exported through MEF, that looks up one directory user
 * over LDAP and returns that user's attributes as XML. WeryfikacjaAD builds an entry path from a
 * template, binds with either the process identity or the given login and password, then searches
 * for a matching userPrincipalName. It writes every property value of the hit into an XML string.
 * Results and errors come back only through out parameters.
 */
using System;
using System.ComponentModel.Composition;
using System.DirectoryServices;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace LogowanieAD
{
    /// <summary>
    /// Declared IUnknown-only, so COM clients call through the vtable, and reordering these methods
    /// would break compiled callers.
    /// </summary>
    [Guid("865CA6A9-4C80-434F-A57B-10ED4A2CD45B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface ILogowanie
    {
        string HelloWorld();

        void WeryfikacjaAD(string Login,
            string Haslo,
            string AdresSerwera,
            string SciezkaAD,
            string LogowanieWindows,
            out string WynikADXML,
            out bool Wynik,
            out string Blad,
            out string BladSzczeg);

    }

    /// <summary>
    /// ClassInterfaceType.None means COM clients reach the object only through ILogowanie.
    /// </summary>
    [Guid("A4CCDF10-111B-4F4E-8AE1-281FBE75F145"),
    ClassInterface(ClassInterfaceType.None),
    ProgId("LogowanieAD"),
    ComVisible(true),
    Export(typeof(ILogowanie))]
    public class LogowanieAD : ILogowanie
    {
        public string HelloWorld()
        {
            // Returns a constant and does no directory work.
            return  "test";
        }

        public void WeryfikacjaAD(string Login,
            string Haslo,
            string AdresSerwera,
            string SciezkaAD,
            string LogowanieWindows,
            out string WynikADXML,
            out bool Wynik,
            out string Blad,
            out string BladSzczeg)
        {

            // Out values are set first so that a search with no match ends with Wynik false and
            // empty strings.
            Wynik = false;
            WynikADXML = string.Empty;
            Blad = string.Empty;
            BladSzczeg = string.Empty;

            string Sciezka = AdresSerwera + SciezkaAD.Replace("*", Login);

            // Only the exact, case-sensitive "T" binds without explicit credentials.
            DirectoryEntry de = LogowanieWindows == "T" ? new DirectoryEntry(Sciezka) : new DirectoryEntry(Sciezka, Login, Haslo);

            using (DirectorySearcher ds = new DirectorySearcher(de))
            {
                try
                {
                    ds.Filter = "(userPrincipalName=" + EscapeLdapFilter(Login) + ")";


                    // The entry binds lazily, so bad credentials or an unreachable server usually
                    // throw here.
                    SearchResult sr = ds.FindOne();

                    if (sr != null)
                    {
                        ResultPropertyCollection resultPropColl = sr.Properties;

                        StringWriter tw = new StringWriter();

                        XmlTextWriter writer = new XmlTextWriter(tw);

                        writer.Formatting = Formatting.Indented;
                        writer.WriteStartElement("XML");

                        // Multivalued attributes produce one repeated element per value.
                        foreach (String myKey in resultPropColl.PropertyNames)
                        {
                            foreach (Object myValue in resultPropColl[myKey])
                            {
                                writer.WriteElementString(myKey, myValue.ToString());
                            }
                        }

                        writer.WriteEndElement();
                        writer.Flush();

                        WynikADXML = tw.ToString();
                        Wynik = true;
                    }
                }
                catch (DirectoryServicesCOMException cex)
                {
                    Wynik = false;
                    Blad = cex.Message;
                    // Only directory COM errors also fill BladSzczeg.
                    BladSzczeg = cex.ExtendedErrorMessage;
                }
                catch (Exception ex)
                {
                    Wynik = false;
                    Blad = ex.Message;
                }
                finally
                {
                    // Runs on success and on failure.
                    de.Close();
                }
            }
        }

        /// <summary>
        /// Replaces backslash, "*", parentheses and NUL with a backslash plus two hex digits in one
        /// pass, e.g. "a*b" becomes "a\2ab"; null or empty input is returned as is.
        /// </summary>
        private static string EscapeLdapFilter(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
