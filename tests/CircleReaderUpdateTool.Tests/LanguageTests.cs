/*
 * Checks that switching to Japanese changes strings, characters and the texts of forms created
 * afterwards. TearDown switches back to English so later tests start in English.
 */
using System.Windows.Forms;
using Main;
using NUnit.Framework;
using Utilities;

namespace CircleReaderUpdateTool.Tests
{
    [TestFixture]
    public class LanguageTests
    {
        [TearDown]
        public void TearDown()
        {
            LanguageHelper.SetLanguage(LanguageHelper.Language.English);
        }

        [Test]
        public void Japanese_TextsComeFromTheJapaneseResources()
        {
            LanguageHelper.SetLanguage(LanguageHelper.Language.Japanese);

            Assert.AreEqual("完了", LanguageHelper.GetString("Done"));
            Assert.AreEqual('．', LanguageHelper.GetCharacter("Dot"));
            using (var launchWarning = new LaunchWarning())
            {
                // LaunchWarning is created after SetLanguage, so its button text comes from the
                // Japanese resources.
                Assert.AreEqual("キャンセル", Fixtures.Get<Button>(launchWarning, "buttonCancel").Text);
            }
        }
    }
}
