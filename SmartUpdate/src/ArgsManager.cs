using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;

namespace SmartOrders.SmartUpdate
{
    /// <summary>
    /// Klasa służąca do przetwarzania parametrów uruchomienia.
    /// </summary>
    public class ArgsManager
    {
        /// <summary>
        /// Parametry pary wartość-typ.
        /// </summary>
        private StringDictionary parameters;

        /// <summary>
        /// Pobiera wartość parametru.
        /// </summary>
        /// <param name="Param">Nazwa wyszukiwanego parametru.</param>
        /// <returns>Wartość wyszukiwanego parametru.</returns>
        public string this[string Param]
        {
            // Keys in StringDictionary are case-insensitive, so "-S" and "-s" reach the same
            // entry. A name that was never given returns null.
            get { return (parameters[Param]); }
        }

        /// <summary>
        /// Pobiera ilość parametrów.
        /// </summary>
        public int ArgsCount
        {
            get { return parameters.Count; }
        }

        /// <summary>
        /// Tworzy nową listę parametrów.
        /// </summary>
        /// <param name="args">Tablica argumentów przekazanych przez linię poleceń.</param>
        public ArgsManager(string[] args)
        {
            // Lista do przechowania parametrów uruchomieniowych
            parameters = new StringDictionary();
            // Splits off a leading "-", "--" or "/" and the first "=" or ":" after the name. For
            // example, "--out=a.txt" gives "", "out", "a.txt"; "-s" gives "", "s"; "a.txt" gives
            // only "a.txt". The limit of 3 keeps later colons in the value, so "/d:C:\x" gives "",
            // "d", "C:\x".
            Regex Spliter = new Regex(@"^-{1,2}|^/|(?<=^(?:-{1,2}|/)\w+)[=:]",
                                       RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Drops at most one quote character at each end, so "'abc'" becomes abc.
            Regex Remover = new Regex("^['\"]?(.*?)['\"]?$",
                          RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Wyszukane parametry do zapisania
            string Parameter = null;
            string[] Parts;

            // Najpierw sprawdzamy, czy nie startujemy Updatera w trybie SimpleRunMode
            // Tryb SimpleRunMode polega na tym, że Updater przyjmuje tylko dwa parametry: Id procesu do wygaszenia i ścieżkę do pakietu.
            // Dla tego modu uruchomienia procesu, nazwijmy go private, żadne parametry nie mogą zaczynać się od myślnika. 
            if (args.Length == 2)
            {
                // An invalid path in args[1] can make GetDirectoryName throw. The exception is
                // swallowed, and the arguments are then parsed as ordinary dash parameters.
                try
                {
                    int processToKill = 0;

                    if (Int32.TryParse(args[0], out processToKill))
                    {
                        if (System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(args[1])))
                        {
                            // Stored under the same keys "p" and "d" that the dash form uses, so
                            // Program handles both forms the same way.
                            parameters.Add("p", processToKill.ToString());
                            parameters.Add("d", args[1]);
                            return;
                        }
                    }
                }
                catch { }
            }

            // Parameter holds a name that is still waiting for a possible value in the next
            // argument.
            foreach (string Txt in args)
            {
                // Parsowanie parametrów.
                Parts = Spliter.Split(Txt, 3);
                switch (Parts.Length)
                {

                    // Znaleziono nieparzystą ilość parametrów.
                    case 1:
                        // Znaleziono wcześniej pasujący parametr - zapisujemy go i wyszykujemy następny.
                        if (Parameter != null)
                        {
                            // The first occurrence of a name wins, and later duplicates are
                            // ignored. A bare value with no pending name is dropped.
                            if (!parameters.ContainsKey(Parameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        break;

                    // Znaleziono parametr - na razie zostaje "zapamiętany", by sprawdzić czy nie posiada argumentu.
                    case 2:
                        // The pending name got no value, so it is stored as the flag "true".
                        if (Parameter != null)
                            if (!parameters.ContainsKey(Parameter))
                                parameters.Add(Parameter, "true");
                        Parameter = Parts[1];
                        break;

                    // Znaleziono parametr z argument. Można go od razu zapisać.
                    case 3:
                        if (Parameter != null)
                            if (!parameters.ContainsKey(Parameter))
                                parameters.Add(Parameter, "true");
                        Parameter = Parts[1];

                        if (!parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            parameters.Add(Parameter, Parts[2]);
                        }
                        Parameter = null;
                        break;
                }
            }
            // A name in the last argument with no value becomes a flag.
            if (Parameter != null)
                if (!parameters.ContainsKey(Parameter))
                    parameters.Add(Parameter, "true");
        }
    }
}
