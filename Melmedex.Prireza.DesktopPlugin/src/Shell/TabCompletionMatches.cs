/*
 * Collects completion candidates for the word at the end of a shell input line and lets the caller
 * cycle through them. FindMatches takes the trailing run of letters, digits, dots and underscores
 * and splits it at the last dot into a qualifier and a prefix. It asks the scripting engine for
 * the symbols defined under the qualifier and keeps the sorted ones matching the prefix. Root
 * holds the input up to where a chosen match belongs, so the completed line is Root followed by a
 * match. GetNext and GetPrevious then wrap around the list.
 */
using System;
using System.Collections.Generic;

namespace Melmedex.Prireza.DesktopPlugin.Shell
{
    class TabCompletionMatches
    {
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public string Root
        {
            get
            {
                return _root;
            }
        }

        /// <summary>
        /// The first call selects the last match; later calls step backward with wrap-around, e.g.
        /// with 3 matches index 0 goes to (0-1+3)%3 = 2.
        /// </summary>
        public string GetPrevious()
        {
            if (_list.Count > 0)
            {
                if (_index == -1)
                {
                    _index = _list.Count - 1;
                }
                else
                {
                    _index = (_index - 1 + _list.Count) % _list.Count;
                }
            }
            return _list[_index];
        }

        /// <summary>
        /// Starting from -1, the first call returns the first match; from the last match it wraps
        /// to index 0.
        /// </summary>
        public string GetNext()
        {
            if (_list.Count > 0)
            {
                _index = (_index + 1) % _list.Count;
            }
            return _list[_index];
        }

        public static TabCompletionMatches FindMatches(Melmedex.Prireza.PluginCoreDotNet.Scripting.IScriptingEngine scriptingEngine, string input)
        {
            // find last sequence of letters ([a-zA-Z]), digits, '.' and '_'
            TabCompletionMatches matches = new TabCompletionMatches();

            int endIndex = input.Length;
            // Scans backward until a character outside the word set; for "print(os.pa" it stops at
            // '(' with endIndex 6.
            for (; endIndex > 0; --endIndex)
            {
                char lastChar = input[endIndex - 1];
                if (!char.IsLetterOrDigit(lastChar) && lastChar != '.' && lastChar != '_')
                {
                    break;
                }
            }
            string matchString = input.Substring(endIndex).Trim();

            if (matchString.Length > 0)
            {
                int lastDot = matchString.LastIndexOf('.');
                string qualifier;
                string prefix;
                string root;
                if (lastDot == -1)
                {
                    qualifier = string.Empty;
                    prefix = matchString;
                    // No dot: the whole word is the prefix, e.g. "x = ab" gives prefix "ab" and
                    // root "x = ".
                    root = input.Substring(0, endIndex);
                }
                else
                {
                    qualifier = matchString.Substring(0, lastDot);
                    if (qualifier == string.Empty)
                    {
                        // A leading dot such as ".x" yields an empty qualifier and prefix, so no
                        // lookup is made and no matches result.
                        prefix = string.Empty;
                    }
                    else
                    {
                        prefix = matchString.Substring(lastDot + 1);
                    }
                    // Root ends just after the last dot, e.g. "print(os.pa" gives qualifier "os",
                    // prefix "pa" and root "print(os." (length 6+2+1).
                    root = input.Substring(0, endIndex + lastDot + 1);
                }
                matches._root = root;

                // Root is set even when no lookup runs; it stays null only when the trailing word
                // is empty.
                if (qualifier != string.Empty || prefix != string.Empty)
                {
                    try
                    {
                        IList<string> symbols = scriptingEngine.GetDefinedSymbols(qualifier);
                        if (symbols.Count > 0)
                        {
                            List<string> sortedVisibleSymbols = new List<string>(symbols);
                            sortedVisibleSymbols.Sort();
                            if (prefix != string.Empty)
                            {
                                foreach (string sym in sortedVisibleSymbols)
                                {
                                    // Matching ignores case under the current culture, and results
                                    // keep the sorted order.
                                    if (sym.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        matches.Add(sym);
                                    }
                                }
                            }
                            else
                            {
                                // With only a qualifier such as "os.", all its symbols are listed
                                // except names starting with "__".
                                foreach (string sym in sortedVisibleSymbols)
                                {
                                    if (!sym.StartsWith("__"))
                                    {
                                        matches.Add(sym);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return matches;
        }

        private void Add(string line)
        {
            if (line != null && line.Length > 0)
            {
                _list.Add(line);
            }
        }

        List<string> _list = new List<string>();
        string _root;

        /// <summary>
        /// -1 means nothing selected yet, so the first GetNext or GetPrevious picks an end of the
        /// list.
        /// </summary>
        int _index = -1;
    }
}
