/*
 * Exercises WebConfig's round trip: SetValue writes to the application's configuration file, and
 * GetValue reads the value back typed. GetValue falls back to the given default when the key is
 * missing or the stored text does not convert to the default's type. The second test checks that a
 * failed conversion is appended to Log/FILE.log with the cast exception's message.
 */
using System;
using System.IO;
using Xunit;

namespace MIVETRO.Web.Tests
{
    public class WebConfigTests
    {
        [Fact]
        public void SetValue_IsSavedAndReadBack()
        {
            WebConfig.SetValue("count", 7);
            Assert.Equal(7, WebConfig.GetValue("count", -1));
            WebConfig.SetValue("count", 8);
            Assert.Equal(8, WebConfig.GetValue("count", -1));

            WebConfig.SetValue("enabled", true);
            Assert.True(WebConfig.GetValue("enabled", false));
            string saved = File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // Booleans are expected to be saved as "1" rather than "True".
            Assert.Contains("key=\"enabled\" value=\"1\"", saved);
            WebConfig.SetValue("enabled", false);
            Assert.False(WebConfig.GetValue("enabled", true));

            WebConfig.SetValue("word", "x");
            Assert.Equal(5, WebConfig.GetValue("word", 5));
            Assert.Equal(5, WebConfig.GetValue("no-such-key", 5));
            Assert.True(WebConfig.GetValue("no-such-key", true));
            Assert.Equal("none", WebConfig.GetValue("no-such-key", "none"));
        }

        [Fact]
        public void GetValue_OfAnUnhandledType_LogsTheErrorToTheFile()
        {
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "FILE.log");
            // Notes the log's length beforehand so only text appended during this test is
            // searched.
            long before = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            WebConfig.SetValue("ratio", "0.5");

            Assert.Equal(1.5, WebConfig.GetValue("ratio", 1.5));

            // The expected message comes from the same failing unboxing cast, so the check does
            // not depend on the runtime's wording.
            string expected = Record.Exception(() => (double)(object)"0.5").Message;
            using (FileStream stream = File.OpenRead(logFile))
            {
                stream.Seek(before, SeekOrigin.Begin);
                Assert.Contains("[FILE] " + expected, new StreamReader(stream).ReadToEnd());
            }
        }
    }
}
