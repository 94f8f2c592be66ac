using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Defines scenario in which the problem string is going to be used.
    /// </summary>
    public enum TestScenario
    {
        /// <summary>
        /// Reserved for future use.
        /// </summary>
        General,
        /// <summary>
        /// The string is used for file naming reason (CreateFile, FindFile APIs)
        /// </summary>
        Filename,
        /// <summary>
        /// The string is used for network connection (Mount attacked storage) reason
        /// </summary>
        Network,
        /// <summary>
        /// The string is used for parapmeter convertion functionality test
        /// such as sprintf, strcat, strcpy etc.
        /// </summary>
        ConvertRoundTrip,
        /// <summary>
        /// The string is used for testing Whitespace process ability
        /// in OS (white space symbol may has special treatment in string processing)
        /// </summary>
        WhitespaceProcessing,
        /// <summary>
        /// The string is used for testing display ability of Text field (Static/HTML/Window)
        /// </summary>
        TextDisplay
    }

    /// <summary>
    /// Provide test characters in some Language (without modify language setting)
    /// </summary>
    public class InternationalProblemString
    {
        /// <summary>
        /// define list of difficult characters for parsing strings into various scenarios
        /// </summary>
        private static Dictionary<string, SupportedLanguage> supportedLang
            = new Dictionary<string, SupportedLanguage>();

        /// <summary>
        /// English Language Object Instance
        /// </summary>
        private static EnglishLanguage english = new EnglishLanguage();

        /// <summary>
        /// Get Problem String in default scenario in current OS language
        /// </summary>
        /// <returns>Test String</returns>
        public static string GetProblemString()
        {
            return ProblemStringForScenario(TestScenario.General);
        }

        /// <summary>
        /// Get Problem String for particular scenario in particular language
        /// </summary>
        /// <param name="lang">Target Language Locale ID (defined in winnls.h)</param>
        /// <param name="scenario">Test Scenario, could be combination</param>
        /// <returns>Test Sting</returns>
        public static string ProblemStringForScenario(string lang, TestScenario scenario)
        {
            // An unknown locale falls back to English with a warning and does not throw.
            return new String(GetLanguageObject(lang).GetCharacterByScenario(scenario));
        }

        /// <summary>
        /// Get Problem String for particular scenario in current OS language
        /// </summary>
        /// <param name="scenario">Test Scenario, could be combination</param>
        /// <returns>Test String</returns>
        public static string ProblemStringForScenario(TestScenario scenario)
        {
            // Language comes from the device as a locale ID string, matching the id attributes
            // loaded from the resource.
            return ProblemStringForScenario(Microsoft.WindowsCE.Utils.DeviceInformation.Device.Language, scenario);
        }

        /// <summary>
        /// Get Problem String for particular type in particular language
        /// </summary>
        /// <param name="lang">Target langauge</param>
        /// <param name="type">Type of character</param>
        /// <returns>Test String</returns>
        public static string ProblemStringForType(string lang, ProblemCharacterType type)
        {
            return new String(GetLanguageObject(lang).GetCharacterByType(type));
        }

        /// <summary>
        /// Get Problem String for particular type in current OS language
        /// </summary>
        /// <param name="type">Type of character</param>
        /// <returns>Test String</returns>
        public static string ProblemStringForType(ProblemCharacterType type)
        {
            return ProblemStringForType(Microsoft.WindowsCE.Utils.DeviceInformation.Device.Language, type);
        }

        /// <summary>
        /// parse xml file for localized difficult characters
        /// </summary>
        static InternationalProblemString()
        {
            // get reference to this assembly
            System.Reflection.Assembly executingAssem = System.Reflection.Assembly.GetExecutingAssembly();

            // create a new xml object
            XmlDocument document = new XmlDocument();

            // load the xml file
            using (System.IO.Stream resource = executingAssem.GetManifestResourceStream("internationalstring.xml"))
            {
                document.Load(resource);
            }

            // only looking for the language nodes
            XmlNodeList xllLanguages = document.SelectNodes("/languages/language");

            // Iterate through the Language nodes
            foreach (XmlNode languageNode in xllLanguages)
            {
                SupportedLanguage tmpLang = new SupportedLanguage(languageNode);
                // A locale id repeated in the resource makes Add throw, and the static constructor
                // then fails for the whole type.
                supportedLang.Add(tmpLang.Locale, tmpLang);
            }
            
            // English is added after the resource languages, so a resource language with id 1033
            // makes this Add throw.
            supportedLang.Add(english.Locale, english);
        }

        /// <summary>
        /// Get Language Object based on its Local ID
        /// </summary>
        /// <param name="lang">Locale ID</param>
        /// <returns>Language object, English if the language is not supported</returns>
        private static SupportedLanguage GetLanguageObject(string lang)
        {
            SupportedLanguage targetLanguage = null;

            if (supportedLang.ContainsKey(lang))
            {
                targetLanguage = supportedLang[lang];
            }
            else
            {
                WindowsCE.Logging.GlobalLogger.AddComment(
                    "[Warning] Language {0} is not supported. Using default English string.", lang);
                targetLanguage = english;
            }

            return targetLanguage;
        }
    }

    /// <summary>
    /// Store Test String for every difficult characters
    /// </summary>
    class SupportedLanguage
    {
        /// <summary>protected constructor</summary>
        protected SupportedLanguage() { }

        /// <summary>actual constructor</summary>
        public SupportedLanguage(XmlNode node)
        {
            ProcessXmlNode(node);
            // The textDisplay characters are not put in the table; they are read only by the
            // TextDisplay scenario.
            table.Add(ProblemCharacterType.BoundaryCharacter, boundary);
            table.Add(ProblemCharacterType.DoubleByteSpace, doubleByteSpace);
            table.Add(ProblemCharacterType.SpecialSymbol, specialSymbol);
            table.Add(ProblemCharacterType.TrailByte, trailByte);
        }

        /// <summary>
        /// Locale ID of the language.
        /// </summary>
        protected string locale;

        /// <summary>
        /// a bunch of boundary, problem characters
        /// </summary>
        protected char[] boundary;

        /// <summary>
        /// a list of double byte space characters
        /// </summary>
        protected char[] doubleByteSpace;

        /// <summary>
        /// special characters such as wildcard, file path symbols and so on.
        /// </summary>
        protected char[] specialSymbol;

        /// <summary>
        /// a list of characters which carrys a trail byte 
        /// </summary>
        protected char[] trailByte;

        /// <summary>
        /// A good language sampling for text display
        /// </summary>
        protected char[] textDisplay;

        /// <summary>
        /// Table for all characters indexed by their type
        /// </summary>
        protected Dictionary<ProblemCharacterType, char[]> table =
            new Dictionary<ProblemCharacterType, char[]>();

        /// <summary>
        /// Return characters of specific type
        /// </summary>
        /// <param name="type">type to be query</param>
        /// <returns>Character List</returns>
        public virtual char[] GetCharacterByType(ProblemCharacterType type)
        {
            if (!table.ContainsKey(type))
            {
                // The second argument is ArgumentException's paramName, so "{0}" stays in the
                // message unformatted.
                throw new ArgumentException(
                    "Invalid Character Type {0}", type.ToString());
            }

            return table[type];
        }

        /// <summary>
        /// Return characters of specific Test Scenario
        /// </summary>
        /// <param name="scenario">Testing Scenario</param>
        /// <returns>Character List</returns>
        public virtual char[] GetCharacterByScenario(TestScenario scenario)
        {
            List<char> returnString = new List<char>();

            switch (scenario)
            {
                case TestScenario.General:
                    // The General scenario joins the four types in this order; there is no
                    // separator between the groups.
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.TrailByte));
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.BoundaryCharacter));
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.DoubleByteSpace));
                    break;
                case TestScenario.Filename:
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.TrailByte));
                    break;
                case TestScenario.Network:
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    break;
                case TestScenario.ConvertRoundTrip:
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.SpecialSymbol));
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.BoundaryCharacter));
                    break;
                case TestScenario.WhitespaceProcessing:
                    returnString.AddRange(GetCharacterByType(ProblemCharacterType.DoubleByteSpace));
                    break;
                case TestScenario.TextDisplay:
                    returnString.AddRange(this.textDisplay);
                    break;
                default:
                    throw new NotSupportedException(
                        string.Format("Unkown test scenario: {0}", scenario.ToString()));
            }

            return returnString.ToArray();
        }

        /// <summary>
        /// Property for <c>locale</c>
        /// </summary>
        public string Locale
        {
            get { return this.locale; }
        }

        /// <summary>
        /// Process XML node.
        /// </summary>
        /// <param name="node">node to be processed.</param>
        protected void ProcessXmlNode(XmlNode node)
        {
            // A language element without an id attribute makes this throw.
            this.locale = node.Attributes["id"].Value;
            this.boundary = BuildCharArray(node, "boundary");
            this.doubleByteSpace = BuildCharArray(node, "doubleByteSpace");
            this.specialSymbol = BuildCharArray(node, "specialSymbol");
            this.trailByte = BuildCharArray(node, "trailByte");
            this.textDisplay = BuildCharArray(node, "textDisplay");
        }

        /// <summary>
        /// Find the selected node and remove all non-critical characters inside XML Node.
        /// </summary>
        /// <param name="langRoot">Start Point of xml-tags</param>
        /// <param name="tag">Tag whose content need to be retrived.</param>
        /// <returns>XML value as char array</returns>
        protected char[] BuildCharArray(XmlNode langRoot, string tag)
        {
            XmlNode tagNode = langRoot.SelectSingleNode("./" + tag);
            if (tagNode == null)
            {
                // A missing tag gives an empty array, so that type or scenario returns an empty
                // string.
                return new char[0];
            }

            string originalString = tagNode.InnerText;
            List<char> result = new List<char>();

            string[] splittedString = originalString.Split(new char[] { ',' });
            for (int i = 0; i < splittedString.Length; i++)
            {
                string s = splittedString[i];

                string preliminaryString = s.Trim();
                string convertedHexString = preliminaryString.Trim(new char[] { ' ', '\'' });

                if (convertedHexString.StartsWith("\\u"))
                {
                    int value = Int32.Parse(
                        convertedHexString.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
                    // Values above 0xFFFF are cut down to 16 bits by the cast, and hex that does
                    // not parse throws.
                    result.Add((char)value);
                }
            }

            return result.ToArray();
        }
    }

    /// <summary>
    /// Simplfied Language Object for English
    /// </summary>
    class EnglishLanguage : SupportedLanguage
    {
        /// <summary>
        /// ctor
        /// </summary>
        public EnglishLanguage()
        {
            // The table stays empty for English, so both overrides below return fixed strings.
            this.locale = "1033"; // LCID
        }

        /// <summary>
        /// Since we know there's no boundary etc for English
        /// We just need a Empty String
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Empty Character List</returns>
        public override char[] GetCharacterByType(ProblemCharacterType type)
        {
            return new char[0];
        }

        /// <summary>
        /// Since we know there's no boundary etc for English
        /// We just need a Test String
        /// </summary>
        /// <param name="scenario">Test Scenario</param>
        /// <returns>Test Character List</returns>
        public override char[] GetCharacterByScenario(TestScenario scenario)
        {
            string returnString;

            switch (scenario)
            {
                case TestScenario.General:
                case TestScenario.Filename:
                case TestScenario.Network:
                case TestScenario.ConvertRoundTrip:
                case TestScenario.WhitespaceProcessing:
                    returnString = "TestString";
                    break;
                case TestScenario.TextDisplay:
                    returnString = "The quick brown fox jumps over the lazy dog. ";
                    break;
                default:
                    throw new NotSupportedException(
                        string.Format("Unkown test scenario: {0}", scenario.ToString()));
            }

            return returnString.ToCharArray();
        }
    }
}
