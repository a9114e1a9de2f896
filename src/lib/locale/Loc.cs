/*
 * Maps ISO-4217 currency codes to display symbols, and picks a UI language from the device locale
 * to serve translated strings for it. Loc's static state is the chosen language code, the active
 * key-to-text dictionary and a loaded flag. DetermineLanguage fills the language,
 * StoreOfflineTranslations or a finished download fills the dictionary, and T and _T read both.
 * Load starts a cached download of an XML file of trans-unit entries, and CompleteHandler asks the
 * caller's callback whether the outcome is usable. It then parses the text with a regex and raises
 * OnLoadSuccess or OnLoadFailure. English never needs a file: Load marks it loaded at once and T
 * returns the English argument unchanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using lib.utils;
using lib.Consts;

namespace lib.locale
{
    /// <summary>
    /// Holds a symbol and a pre flag per currency. The string constructor copies both from the
    /// SupportedCurrencies entry for a code, so the table's own entries are built with the
    /// two-argument constructor, which never reads the table.
    /// </summary>
    public class CurrencyClass
    {
        // <summary>
        // Key == ISO-4217 currency code, 
        // value == currency symbol.
        // </summary>
        public static Dictionary<String, CurrencyClass> SupportedCurrencies =
        new Dictionary<String, CurrencyClass>()
        { 
            {"USD", new CurrencyClass("$", true)},
            {"SGD", new CurrencyClass("S$", true)},
            {"RON", new CurrencyClass("LEU", false)},
            {"EUR", new CurrencyClass("€", true)},
            {"TRY", new CurrencyClass("₺", true)},
            {"SEK", new CurrencyClass("kr", false)},
            {"ZAR", new CurrencyClass("R", true)},
            {"BHD", new CurrencyClass("BD", true)},
            {"HKD", new CurrencyClass("HK$", true)},
            {"CHF", new CurrencyClass("Fr.", false)},
            {"NIO", new CurrencyClass("C$", true)},
            {"JPY", new CurrencyClass("¥", true)},
            {"ISK", new CurrencyClass("kr;", false)},
            {"TWD", new CurrencyClass("NT$", true)},
            {"NZD", new CurrencyClass("NZ$", true)},
            {"CZK", new CurrencyClass("Kč", true)},
            {"AUD", new CurrencyClass("A$", true)},
            {"THB", new CurrencyClass("฿", true)},
            {"BOB", new CurrencyClass("Bs", true)},
            {"BRL", new CurrencyClass("B$", true)},
            {"MXN", new CurrencyClass("Mex$", true)},
            {"ILS", new CurrencyClass("₪", true)},
            {"JOD", new CurrencyClass("JD", false)},
            {"HNL", new CurrencyClass("L", true)},
            {"MOP", new CurrencyClass("MOP$", true)},
            {"COP", new CurrencyClass("$", true)},
            {"UYU", new CurrencyClass("$U", true)},
            {"CRC", new CurrencyClass("₡", true)},
            {"DKK", new CurrencyClass("kr", false)},
            {"QAR", new CurrencyClass("QR", false)},
            {"PYG", new CurrencyClass("₲", true)},
            {"EGP", new CurrencyClass("E£", true)},
            {"CAD", new CurrencyClass("C$", true)},
            {"LVL", new CurrencyClass("Ls", true)},
            {"INR", new CurrencyClass("₹", true)},
            {"LTL", new CurrencyClass("Lt;", false)},
            {"KRW", new CurrencyClass("₩", true)},
            {"GTQ", new CurrencyClass("Q", true)},
            {"AED", new CurrencyClass("AED", false)},
            {"VEF", new CurrencyClass("Bs.F.", true)},
            {"SAR", new CurrencyClass("SR", false)},
            {"NOK", new CurrencyClass("kr", false)},
            {"UAH", new CurrencyClass("₴", true)},
            {"DOP", new CurrencyClass("RD$", true)},
            {"CNY", new CurrencyClass("¥", true)},
            {"BGN", new CurrencyClass("lev", false)},
            {"ARS", new CurrencyClass("$", true)},
            {"PLN", new CurrencyClass("zŁ", false)},
            {"GBP", new CurrencyClass("£", true)},
            {"PEN", new CurrencyClass("S/.", false)},
            {"PHP", new CurrencyClass("PhP", false)},
            {"VND", new CurrencyClass("₫", false)},
            {"RUB", new CurrencyClass("pyБ", false)},
            {"RSD", new CurrencyClass("RSD", false)},
            {"HUF", new CurrencyClass("Ft", false)},
            {"MYR", new CurrencyClass("RM", true)},
            {"CLP", new CurrencyClass("$", true)},
            {"HRK", new CurrencyClass("kn", false)},
            {"IDR", new CurrencyClass("Rp", true)}
        };


        public string symbol;
        public bool pre;

        public CurrencyClass(string inSymbol, bool inPre)
        {
            symbol = inSymbol;
            pre = inPre;
        }

        /// <summary>
        /// Copies symbol and pre from the table entry for inCurrencyCode. The lookup uses the
        /// default case-sensitive comparer, so "usd" misses. An unknown code gives symbol "?" with
        /// pre true, which IsValid reports as false, and a null code makes TryGetValue throw
        /// ArgumentNullException.
        /// </summary>
        public CurrencyClass(string inCurrencyCode)
        {
            CurrencyClass currencyClass = null;

            if (SupportedCurrencies.TryGetValue(inCurrencyCode, out currencyClass))
            {
                symbol = currencyClass.symbol;
                pre = currencyClass.pre;
            }
            else
            {
                symbol = "?";
                pre = true;
            }


        }

        /// <summary>
        /// Only the "?" placeholder marks a miss, e.g. new CurrencyClass("XYZ").IsValid is false
        /// while new CurrencyClass("JPY").IsValid is true. A symbol of "?" passed to the
        /// two-argument constructor would also read as invalid.
        /// </summary>
        public bool IsValid
        {
            get {
                return (symbol != "?");
            }
        }

        public string Symbol { get { return symbol; } }
        public bool Pre { get { return pre; } }
    }

    /// <summary>
    /// This class manages localisation by fetching localisation file from
    /// server and finding localised texts.
    /// </summary>
	public static class Loc
    {
        public delegate void LocLoadResultHandler();
        /// <summary>
        /// Both handlers are optional. OnLoadSuccess fires from the Loaded setter on its first
        /// change to true, and OnLoadFailure fires from CompleteHandler when the caller's callback
        /// rejects the outcome.
        /// </summary>
        public static LocLoadResultHandler OnLoadSuccess = null;
        public static LocLoadResultHandler OnLoadFailure = null;


        // 2013-11-22: Japanese!
        // 2014-03-04: Portuguese!
        // 2014-08-18: Thai!
        // 2014-12-24: Korean!
        /// <summary>
        ///  Simplified Chinese ("zh-Hans") must be in the list below
        ///  even though it has not been localised. This is because
        ///  if the mobile platform's current language is Chinese,
        ///  DetermineLanguage uses it to decide whether to use
        ///  Simplified Chinese. (Else it uses Traditional Chinese.)
        /// </summary>
		private static string[] _supportedLanguages = new string[]
		{
			"en", "fr", "it", "de", "es", "zh-Hans", "zh-Hant", "ja", "ko", "th", "pt-BR"
        };
		
        /// <summary>
        /// Backing field for Loaded; it only ever goes from false to true, so success is raised at
        /// most once per process.
        /// </summary>
        private static bool _loadedForGetterSetterOnly = false;

        /// <summary>
        /// Logs the file URL prefix, then fixes the language only if none is set yet, so repeated
        /// calls keep the first choice.
        /// </summary>
        public static void Initialise()
        {
            Common.OutputAppendText("Loc._languageUrl=" + _languageUrlPrefix, (uint)(LogLevel.INFO | LogLevel.FORCE_CONSOLE));

            if (_language == null)
            {
                _language = DetermineLanguage();
            }

            Common.OutputAppendText("Loc._language=" + _language, (uint)(LogLevel.INFO | LogLevel.FORCE_CONSOLE));
        }

        /// <summary>
        /// Determines whether the language has been determined.
        /// </summary>

		public static bool IsInitialised	// Should not reintroduce IsInitialized, wrong spelling.
		{							
			get
			{
				return (_language != null);
			}
		}
		
        /// <summary>
        /// The URL where the localisation file is available.
        /// </summary>
        private static string _languageUrlPrefix = ServerInterfaceClass.RootCDN_URL + "lang/Carpe_";

        /// <summary>
        /// eg pt-BR
        /// </summary>
		private static string _language;		
		
		/// <summary>
		/// Reads the device locale and reduces it to one of _supportedLanguages, writing _language
		/// as well as returning it. For example, "zh_CN" or "zh-Hans" give "zh-Hans", "zh_TW" gives
		/// "zh-Hant", any "pt…" gives "pt-BR", and "fr_CA" gives "fr". "nl_NL" gives "nl", which is
		/// not listed and so becomes "en".
		/// </summary>
		public static string DetermineLanguage()
		{
			// This default is overwritten on the next line, so the English fallback really comes
			// from the support check at the end.
			string lLocale = "en";
			
			lLocale = Common.GetAndroidLocaleLanguage();

			Common.OutputAppendText("Loc.locale=" + lLocale, (uint)(LogLevel.INFO | LogLevel.FORCE_CONSOLE));
			
			if (lLocale.StartsWith("zh"))
			{
				if (lLocale.Contains("Hans") || lLocale.Contains("CN"))
				{
					_language = "zh-Hans";
				}
				else
				{
					_language = "zh-Hant";
				}
			}
			else if(lLocale.StartsWith("pt"))
			{
				_language = "pt-BR";
			}
			else if(lLocale.Length >= 2)
			{
				// eg en_GB (Great Britain), en_IE (Ireland), en_NZ (New Zealand),
				// en_ZA (South Africa), and pt_BR (Brazil).
				_language = lLocale.Substring(0, 2);
			}

			// Any value not in the list falls back to "en", including the null left when a
			// first-call locale is under two characters. A locale under two characters on a later
			// call keeps the earlier choice instead.
			bool applyEnglish = true;

			foreach(string lang in _supportedLanguages)
			{
				if (lang == _language)
				{
					applyEnglish = false;
					break;
				}
			}
			
			if (applyEnglish == true)
			{
				_language = "en";
			}

			return _language;
		}

        /// <summary>
        /// Populated in OfflineLoc.Initialise
        /// </summary>
        private static Dictionary<String, String> _languageDictionary = null;

        /// <summary>
        /// Same array that DetermineLanguage and T check against.
        /// </summary>
        public static string[] SupportedLanguages
        {
            get { return _supportedLanguages; }
        }
        
        /// <summary>
        /// Asks Loc to use the given hard coded text map when saught instead of a map
        /// loaded from a text file from the server.
        /// </summary>
        public static void StoreOfflineTranslations(Dictionary<String, String> inOfflineTranslations)
        {
            // Replaces the active dictionary reference. A later successful Load swaps in the
            // parsed file, so these entries act only until then.
            _languageDictionary = inOfflineTranslations;
        }

        /// <summary>
        /// Set inLang to null to query according to current Loc._language.
        /// </summary>
        /// <param name="inLang"></param>
        /// <returns></returns>
		public static String GetLanguageFileURL(String inLang = null)
		{
            // inLang falls back to the current language and then to a fresh DetermineLanguage,
            // e.g. "ja" yields the prefix followed by "ja.xml".
            if (inLang == null)
            {
                inLang = _language;
            }

            if (inLang == null)
            {
                inLang = _language = DetermineLanguage();
            }

            String url = _languageUrlPrefix + inLang + ".xml";
            return url;
		}

		/// <summary>
		/// eg pt-BR
		/// </summary>
		public static String Language
		{
			get
			{
				// Reading Language lazily fixes _language, so the getter has that side effect on
				// first use.
				if (_language == null)
				{
					_language = DetermineLanguage();
				}
				
				return _language;
			}
		}
		
		public static bool Loaded
		{
			get
			{
				return _loadedForGetterSetterOnly;
			}
			
			// Only a change from false to true does anything. The flag is set before OnLoadSuccess
			// runs, so a handler reading Loaded sees true. Assigning false is ignored, so Loaded
			// never resets.
			private set
			{	
				bool valueChangedToTrue = ((_loadedForGetterSetterOnly == false) && value);
				
				if (valueChangedToTrue == true)
				{
					_loadedForGetterSetterOnly = true;

                    if (OnLoadSuccess != null)
                    {
                        OnLoadSuccess();    // Informs interested parties that loading localisation file has succeeded!
                    }
                }
			}
		}


        /// <summary>
        /// The callback judges a download outcome; returning true makes CompleteHandler parse the
        /// bytes, false raises OnLoadFailure.
        /// </summary>
        public delegate bool ProcessFileLoadOutcome(WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg);
        static ProcessFileLoadOutcome _processFileLoadOutcome = null;
		/// <summary>
		/// The callback is stored even when already loaded, replacing any earlier one. For "en" no
		/// file is fetched and Loaded becomes true at once, firing OnLoadSuccess. Other languages
		/// pass only the last path segment of GetLanguageFileURL to the cache loader, with
		/// CompleteHandler as its completion handler.
		/// </summary>
		public static void Load(ProcessFileLoadOutcome inProcessFileLoadOutcome)
		{
            _processFileLoadOutcome = inProcessFileLoadOutcome;
			if (Loaded == false)
			{
				if (IsInitialised == false)
				{
					Initialise();
				}
				
				if (Language == "en")
				{
					Loaded = true;
				}
				else
				{
                    WWWCacheLoader.LoadFromCacheOrDownload(System.IO.Path.GetFileName(GetLanguageFileURL()), CompleteHandler, 3, 10f);
				}
			}
		} // Load

        /// <summary>
        /// Without a stored callback nothing happens: the dictionary, Loaded and both events stay
        /// untouched. On acceptance the bytes are decoded as UTF-8 and the dictionary is replaced
        /// before Loaded is set, so OnLoadSuccess handlers already see the new translations.
        /// </summary>
        private static void CompleteHandler(string inFilename, byte[] inBytes, WWWCacheLoader.FileLoadOutcome inOutcome, string inMsg)
        {
            if (_processFileLoadOutcome != null)    // for real loading, compulsary
            {
                bool processed = _processFileLoadOutcome(inOutcome, inMsg);

                if (processed == true)
                {
                    _languageDictionary = ParseLoadedTranslationFile(Encoding.UTF8.GetString(inBytes));
                    Loaded = true;
                }
                else
                {
                    if(OnLoadFailure != null)
                    {
                        OnLoadFailure();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a key-to-text map from every trans-unit block the regex matches; blocks in any
        /// other layout are skipped silently. The resname must be upper-case letters, digits or
        /// underscores, matching the keys _T derives. Text runs from after &lt;source&gt; and its
        /// line break up to &lt;/source&gt; and cannot span a line feed, since . stops at \n. Long
        /// text therefore uses a literal backslash-n that _T later expands. Whitespace is required
        /// before &lt;source&gt; and &lt;/trans-unit&gt; but not before &lt;/source&gt;.
        /// </summary>
        public static Dictionary<String, String> ParseLoadedTranslationFile(String inLoaderText)
		{
            // <trans-unit id="6" resname="EULA_FOOTER_A">
            // . \r\n <source>
            // . \r\n Translated text
            // . \r\n <\/source>
            // . \r\n <\/trans-unit>

            Dictionary<String, String> translatedDict = new Dictionary<String, String>();
            Regex lineRegEx = new Regex("<trans-unit id=\"\\d+\" resname=\"([_A-Z0-9]+)\">\\r*\\n*\\s+<source>\\r*\\n*(.*)\\r*\\n*<\\/source>\\r*\\n*\\s+<\\/trans-unit>");

            MatchCollection lines = lineRegEx.Matches(inLoaderText);

            foreach (Match line in lines)
            {
                String key = line.Groups[1].Value;
                // The first occurrence of a key wins; Add would throw on a repeat, so later
                // duplicates are skipped.
                if (translatedDict.ContainsKey(key) == false)
                {
                    String value = line.Groups[2].Value;
                    translatedDict.Add(key, value);
                }
                // Duplicate keys are harmless, load continues.
            }

            return translatedDict;
		}
		
		/// <summary>
		/// Upper-cases with the current culture, so "Retry" gives "RETRY" and _T looks up
		/// "IDS_RETRY". Spaces and punctuation survive, so "Populating the pond..." yields a key
		/// the parser can never produce and needs an explicit id.
		/// </summary>
		static String GetStringIdFromText(string inText)
		{
			return inText.ToUpper();
		}

        private static String _T(String inEnglish, String inStringIdOverride, String[] inArgs = null, Dictionary<String, String> inDictionary = null)
        {
            // returns relevant language string for given string id, or "?????" if translation not found in map

            if (inDictionary == null)
            {
                // With no dictionary passed, this uses whatever StoreOfflineTranslations or the
                // last successful load installed.
                inDictionary = _languageDictionary;
            }

            String stringId = inStringIdOverride;
            if (stringId == null)
            {
                stringId = "IDS_" + GetStringIdFromText(inEnglish);
            }

            String localeString = null;
            inDictionary.TryGetValue(stringId, out localeString);
            if (localeString == null)
            {
                // A missing key returns the visible placeholder "?????" rather than the English
                // text, and logs a warning naming the id.
                localeString = "?????";

                Common.OutputAppendText("\n FAILED Loc::_T(" + stringId + ", " + inEnglish + ")",
                        (uint)(LogLevel.WARNING |
                                LogLevel.ONE_TIME |
                                LogLevel.FORCE_CONSOLE));
            }
            else
            {
                // Replace back slash n with actual Enter/CR/LF. Used for long HTML like XML.
                if (localeString.IndexOf("\\n") >= 0)
                {
                    localeString = localeString.Replace("\\n", "\n");
                }

                // Placeholders are filled only when arguments are given; with none, blocks such as
                // "{0:Name}" stay in the returned text.
                if (inArgs != null && inArgs.Length > 0)
                {
                    localeString = CompleteMessage(localeString, inArgs);
                }
            }

            return localeString;
        }

        /// <summary>
        /// Matches a block such as "{2:Rank}"; the lazy .*? ends each block at its first closing
        /// brace.
        /// </summary>
        private static Regex _argBlockRegex = new Regex("{([0-9]+):(.*?)}");
        private static Regex _argIndexRegex = new Regex("([0-9]+)");

        /// <summary>
        /// Blocks are found in the original text, then each block text is replaced by the argument
        /// at its index, e.g. "{0:Name} scored {1:Points}" with {"p1","40"} gives "p1 scored 40".
        /// Every index must be below inArgs.Length, or indexing throws IndexOutOfRangeException. A
        /// block repeated in the text is replaced everywhere on its first match, so later matches
        /// change nothing.
        /// </summary>
        public static String CompleteMessage(String inText, String[] inArgs)
        {
            // pattern: {0:Username} {1:Rank} is the {2:Rank} {3:RankSuffix} top scorer.
            // inArgs: string[] = {username, rank, rank, rankSuffix};

            MatchCollection blocks = _argBlockRegex.Matches(inText);
            foreach (Match block in blocks)
            {
                String blockText = block.Groups[0].Value;
                Match argIndexMatch = _argIndexRegex.Match(blockText);
                if (argIndexMatch.Success)
                {
                    int argIndex = -1;
                    int.TryParse(argIndexMatch.ToString(), out argIndex);

                    inText = inText.Replace(blockText, inArgs[argIndex]);
                }
            }

            return inText;
        } // CompleteMessage

        /// <summary>
        /// Returns inEnglish untouched for English and for any language not in the list, which
        /// includes a null _language before initialisation. Otherwise it looks up the active
        /// dictionary without checking Loaded, so before a download completes only keys in the
        /// stored offline map resolve.
        /// </summary>
        public static String T(String inEnglish, String inStringIdOverride = null, params String[] inArgs)
        {
            if (_language == "en" ||
                Array.IndexOf<String>(_supportedLanguages, _language) == -1)
            {
                return inEnglish;
            }

            return _T(inEnglish, inStringIdOverride, inArgs);
        }

        /// <summary>
        /// Looks up a caller-supplied map regardless of the current language. The English text is
        /// empty, so without an override the derived key is just "IDS_".
        /// </summary>
        public static String GrabTranslation(Dictionary<String, String> inTranslatedDict, String inStringIdOverride = null, String[] inArgs = null)
        {
            return _T(String.Empty, inStringIdOverride, inArgs, inTranslatedDict);
        }

        /// <summary>
        /// Upper-cases whatever T returns, including the English fallback and the "?????"
        /// placeholder.
        /// </summary>
        public static String TU(String inEnglish, String inStringIdOverride = null, String[] inArgs = null)
        {
            return T(inEnglish, inStringIdOverride, inArgs).ToUpper();
        }
	} // class Loc
} // namespace lib.locale
