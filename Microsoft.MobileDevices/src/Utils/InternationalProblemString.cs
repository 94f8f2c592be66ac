using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Microsoft.WindowsCE.Logging;
using static Microsoft.WindowsCE.Utils.DeviceInformation;

namespace Microsoft.MobileDevices.Utils
{
    public class InternationalProblemString
    {
        /// <summary>
        /// Maps a locale string to its language object; it is filled once in the static constructor
        /// and only read afterwards.
        /// </summary>
        private static Dictionary<string, SupportedLanguage> supportedLang;
        /// <summary>
        /// Fallback for unknown locales; it is also registered in supportedLang under its own
        /// locale.
        /// </summary>
        private static EnglishLanguage english;

        public static string GetProblemString()
        {
            // The General scenario joins all four character types for the device's current
            // language.
            return ProblemStringForScenario(TestScenario.General);
        }

        /// <summary>
        /// Returning whole problem array for scenario
        /// </summary>
        /// <param name="lang">Locale id</param>
        /// <param name="scenario">The test scenario</param>
        /// <returns></returns>
        public static string ProblemStringForScenario(string lang,TestScenario scenario)
        {
            // An unknown lang does not throw: GetLanguageObject logs a warning and substitutes the
            // English fallback.
            return new string(GetLanguageObject(lang).GetCharacterByScenario(scenario));
        }

        /// <summary>
        /// Returning whole problem array for scenario
        /// The selection of locale id is from running environment
        /// </summary>
        /// <param name="scenario">The test scenario</param>
        /// <returns></returns>
        public static string ProblemStringForScenario(TestScenario scenario)
        {
            return ProblemStringForScenario(Device.Language, scenario);
        }

        /// <summary>
        /// Returning array for specified type of language
        /// </summary>
        /// <param name="lang">Locale id</param>
        /// <param name="type">The type of problem characters</param> 
        /// <returns></returns>
        public static string ProblemStringForType(string lang,ProblemCharacterType type)
        {
            // For the English fallback this is always an empty string, since EnglishLanguage
            // returns no characters by type.
            return new string(GetLanguageObject(lang).GetCharacterByType(type));
        }

        /// <summary>
        /// Returning array for specified type of language
        /// The selection of locale id is from running environment
        /// </summary>
        /// <param name="type">The type of problem characters</param>
        /// <returns></returns>
        public static string ProblemStringForType(ProblemCharacterType type)
        {
            return ProblemStringForType(Device.Language, type);
        }

        static InternationalProblemString()
        {
            supportedLang = new Dictionary<string, SupportedLanguage>();
            english = new EnglishLanguage();

            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            XmlDocument doc = new XmlDocument();
            // The resource is looked up by this exact manifest name, and the stream is closed as
            // soon as the XML is loaded.
            using (System.IO.Stream resource = currentAssembly.GetManifestResourceStream("internationalstring.xml"))
            {
                doc.Load(resource);
            }

            XmlNodeList languageNodes = doc.SelectNodes("/languages/language");

            foreach (XmlNode node in languageNodes)
            {
                SupportedLanguage sl = new SupportedLanguage(node);
                // Dictionary.Add throws on a repeated id, so each language node must carry a
                // distinct locale.
                supportedLang.Add(sl.Locale,sl);
            }

            // This is added after the XML languages, so an XML language whose id equals the
            // English locale makes this Add throw.
            supportedLang.Add(english.Locale, english);
        }

        private static SupportedLanguage GetLanguageObject(string lang)
        {
            SupportedLanguage sl=null;
            // Lookup is an exact, case-sensitive string match on the locale id.
            if (supportedLang.ContainsKey(lang))
            {
                sl = supportedLang[lang];
            }
            else
            {
                GlobalLogger.AddComment("[Warning] Language {0} is not supported. Using default English string.", lang);
                sl = english;
            }

            return sl;
        }
    }

    /// <summary>
    /// Holds one language's character sets parsed from its XML node. The table maps each of the
    /// four ProblemCharacterType values to its array, while textDisplay is kept outside the table
    /// and used only by the TextDisplay scenario.
    /// </summary>
    class SupportedLanguage
    {
        /// <summary>
        /// Leaves every array and the table empty, for subclasses such as EnglishLanguage that
        /// supply their characters themselves.
        /// </summary>
        protected SupportedLanguage(){}

        public SupportedLanguage(XmlNode node)
        {
            // Must run before the table is filled, because the Add calls below store the arrays
            // that ProcessXmlNode assigns.
            ProcessXmlNode(node);

            table.Add(ProblemCharacterType.BoundaryCharacter,boundary);
            table.Add(ProblemCharacterType.DoubleByteSpace,doubleByteSpace);
            table.Add(ProblemCharacterType.SpecialSymbol,specialSymbol);
            table.Add(ProblemCharacterType.TrailByte,trailByte);
        }

        public virtual char[] GetCharacterByType(ProblemCharacterType type)
        {
            if (table.ContainsKey(type) == false)
            {
                // Reached for a type that was never put in the table, which is any value other
                // than the four added by the XML constructor.
                throw new ArgumentException("Invalid Character Type {0}", type.ToString());
            }

            return table[type];
        }

        /// <summary>
        /// Concatenates the type arrays in the order listed for each case. General, for example,
        /// yields special symbols, then trail bytes, then boundary characters, then double-byte
        /// spaces, so sets of 2, 3, 1 and 1 characters give a result of 7.
        /// </summary>
        public virtual char[] GetCharacterByScenario(TestScenario scenario)
        {
            List<char> chars = new List<char>();

            switch (scenario)
            {
                case TestScenario.General:
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.TrailByte));
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.BoundaryCharacter));
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.DoubleByteSpace));
                    break;
                case TestScenario.Filename:
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.TrailByte));
                    break;
                case TestScenario.Network:
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    break;
                case TestScenario.ConvertRoundTrip:
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.BoundaryCharacter));
                    break;
                case TestScenario.WhitespaceProcessing:
                    chars.AddRange(GetCharacterByType(ProblemCharacterType.DoubleByteSpace));
                    break;
                case TestScenario.TextDisplay:
                    // Read from the field directly, because TextDisplay has no entry in the table.
                    chars.AddRange(textDisplay);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unkown test scenario: {0}", scenario.ToString()));
            }

            return chars.ToArray();
        }

        public string Locale
        {
            get
            {
                return locale;
            }
        }

        protected void ProcessXmlNode(XmlNode node)
        {
            // Throws NullReferenceException if the node lacks an id attribute.
            locale = node.Attributes["id"].Value;     

            boundary = BuildCharArray(node, "boundary");
            doubleByteSpace = BuildCharArray(node, "doubleByteSpace");
            specialSymbol = BuildCharArray(node, "specialSymbol");
            trailByte = BuildCharArray(node, "trailByte");
            textDisplay = BuildCharArray(node, "textDisplay");
        }

        protected char[] BuildCharArray(XmlNode langRoot, string tag)
        {
            XmlNode typeNode = langRoot.SelectSingleNode("./" + tag);

            if (typeNode == null)
            {
                return new char[] { };
            }

            string typeString = typeNode.InnerText;

            List<char> list = new List<char>();

            foreach(string s in typeString.Split(','))
            {
                string trimmed = s.Trim();

                string unquoted = trimmed.Trim(new char[] { ' ', '\'' });

                if (unquoted.StartsWith("\\u"))
                {
                    int value = int.Parse(unquoted.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    // The int is cast to char, so each entry yields one UTF-16 code unit.
                    list.Add((char)value);
                }
            }

            return list.ToArray();
        }

        protected string locale;
        protected char[] boundary;
        protected char[] doubleByteSpace;
        protected char[] specialSymbol;
        protected char[] trailByte;
        protected char[] textDisplay;
        /// <summary>
        /// Filled only by the XML constructor; it stays empty for EnglishLanguage.
        /// </summary>
        protected Dictionary<ProblemCharacterType, char[]> table = new Dictionary<ProblemCharacterType, char[]>();
    }

    /// <summary>
    /// Fallback language that needs no XML: it never fills the table or the arrays, and it
    /// overrides both lookups instead.
    /// </summary>
    class EnglishLanguage : SupportedLanguage
    {
        public EnglishLanguage()
        {
            // Only the locale is set; it is the key under which this object is stored in
            // supportedLang.
            this.locale = "1033"; ;
        }

        public override char[] GetCharacterByType(ProblemCharacterType type)
        {
            return new char[] { };
        }

        /// <summary>
        /// Returns fixed ASCII text. Every scenario except TextDisplay gets the same string, and an
        /// unknown scenario throws, as in the base class.
        /// </summary>
        public override char[] GetCharacterByScenario(TestScenario scenario)
        {
            string s;

            switch (scenario)
            {
                case TestScenario.General:
                    s = "TestString";
                    break;
                case TestScenario.Filename:
                    s = "TestString";
                    break;
                case TestScenario.Network:
                    s = "TestString";
                    break;
                case TestScenario.ConvertRoundTrip:
                    s = "TestString";
                    break;
                case TestScenario.WhitespaceProcessing:
                    s = "TestString";
                    break;
                case TestScenario.TextDisplay:
                    s = "The quick brown fox jumps over the lazy dog. ";
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unkown test scenario: {0}", scenario.ToString()));
            }

            return s.ToCharArray();
        }
    }
}
