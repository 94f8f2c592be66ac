#if TESTS_002
extern alias Utils001;
using ProblemCharacterType = Utils001::Microsoft.MobileDevices.Utils.ProblemCharacterType;
using TestScenario = Utils001::Microsoft.MobileDevices.Utils.TestScenario;
#endif
using System;
using Microsoft.MobileDevices.Utils;
using Xunit;

namespace Microsoft.MobileDevices.Tests
{
    public class ProblemStringTests
    {
        private const string Special = "\uFF3C\uFF5E\u2225\uFF0D\uFFE0\uFFE1\uFFE2";
        private const string TrailByte = "ソ表能十予構申";

        [Fact]
        public void JapaneseStringsByTypeAndScenario()
        {
            Assert.Equal(TrailByte, InternationalProblemString.ProblemStringForType("1041", ProblemCharacterType.TrailByte));
            Assert.Equal(TrailByte, InternationalProblemString.ProblemStringForScenario("1041", TestScenario.Filename));
            string general = InternationalProblemString.ProblemStringForScenario("1041", TestScenario.General);
            Assert.StartsWith(Special + TrailByte, general);
            Assert.EndsWith("\u3000", general);
            Assert.Equal("日本語のテキスト表示", InternationalProblemString.ProblemStringForScenario("1041", TestScenario.TextDisplay));
        }

        [Fact]
        public void EnglishIsBuiltInAndTheFallback()
        {
            Assert.Equal("TestString", InternationalProblemString.ProblemStringForScenario("1033", TestScenario.Network));
            Assert.Equal("", InternationalProblemString.ProblemStringForType("1033", ProblemCharacterType.SpecialSymbol));
            using (Captured output = new Captured())
            {
                Assert.Equal("The quick brown fox jumps over the lazy dog. ", InternationalProblemString.ProblemStringForScenario("9999", TestScenario.TextDisplay));
                Assert.Contains("[Warning] Language 9999 is not supported", output.Text);
            }
            Assert.Throws<NotSupportedException>(() => InternationalProblemString.ProblemStringForScenario("1041", (TestScenario)42));
        }

        [Fact]
        public void DeviceLanguageOverloadsFollowTheDevice()
        {
            bool japanese = (Environment.GetEnvironmentVariable("LANG") ?? "").StartsWith("ja_JP");
            Assert.Equal(japanese ? "\u3000" : "TestString", InternationalProblemString.ProblemStringForScenario(TestScenario.WhitespaceProcessing));
            Assert.Equal(japanese ? Special : "", InternationalProblemString.ProblemStringForType(ProblemCharacterType.SpecialSymbol));
        }
    }
}
