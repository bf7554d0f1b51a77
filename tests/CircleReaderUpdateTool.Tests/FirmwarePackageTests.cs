/*
 * Checks which firmware package folders count as valid and how their configuration text is parsed.
 * Each test starts from an empty firmware folder and builds packages with Fixtures.AddPackage. It
 * passes a folder name, a hex file name, hex lines, the path.ini text and, optionally, a second
 * configuration text.
 */
using System.IO;
using System.Linq;
using Firmware;
using NUnit.Framework;

namespace CircleReaderUpdateTool.Tests
{
    [TestFixture]
    public class FirmwarePackageTests
    {
        /// <summary>
        /// A reader-name line and one command whose expected answer is 9000, with fields separated
        /// by #.
        /// </summary>
        const string PathIni = "rdn#Test CIR315 PICC\ncmd#FF 00 51 00 01 01#9000#Enable the buzzer\n";

        [SetUp]
        public void SetUp()
        {
            Fixtures.ClearFirmwareFolder();
        }

        [Test]
        public void FirmwarePackages_ListOnlyValidPackagesUnderTheirNames()
        {
            Fixtures.AddPackage("valid", "CIR315_V0102_a.hex", Fixtures.Hex0102, PathIni);
            string twoHex = Fixtures.AddPackage("two hex files", "CIR315_V0103_a.hex", Fixtures.Hex0102, PathIni);
            File.WriteAllLines(Path.Combine(twoHex, "CIR315_V0103_b.hex"), Fixtures.Hex0102);
            Fixtures.AddPackage("no path.ini", "CIR315_V0104_a.hex", Fixtures.Hex0102, null);
            Fixtures.AddPackage("odd record", "CIR315_V0105_a.hex", new[] { Fixtures.Hex0102[0], ":0A1" }, PathIni);
            Fixtures.AddPackage("bad cmd", "CIR315_V0106_a.hex", Fixtures.Hex0102, "rdn#Test CIR315 PICC\ncmd#FF 00 5#9000\n");
            Fixtures.AddPackage("non-hex record", "CIR315_V0107_a.hex", new[] { Fixtures.Hex0102[0], ":0G" }, PathIni);
            Fixtures.AddPackage("non-hex cmd", "CIR315_V0108_a.hex", Fixtures.Hex0102, "rdn#Test CIR315 PICC\ncmd#FF 0Z 00#9000\n");
            Fixtures.AddPackage("no version marker", "CIR315_0109_a.hex", Fixtures.Hex0102, PathIni);
            Fixtures.AddPackage("no model", "Stub_V0110_a.hex", Fixtures.Hex0102, PathIni);

            var names = new FirmwarePackages().GetAllFirmwarePackages.Select(package => package.PackageName);

            // Only two folders pass. The package name joins the reader name without its last word
            // to "_FW" and the digits after "_V", so "Test CIR315 PICC" with CIR315_V0102 gives
            // Test CIR315_FW0102. A file name without a model prefix is still accepted, but one
            // without "_V" is not.
            CollectionAssert.AreEquivalent(new[] { "Test CIR315_FW0102", "Test CIR315_FW0110" }, names);
        }

        [Test]
        public void FirmwarePackage_WithMalformedCheckConfigIsInvalid()
        {
            // The second command in the check configuration has no expected response, which is
            // enough to make the whole package invalid.
            string path = Fixtures.AddPackage("bad cs", "CIR315_V0102_a.hex", Fixtures.Hex0102, PathIni, "cmd#FF 00 52 00 00#9000\ncmd#FF 00 52 00 00\n");

            Assert.IsFalse(new FirmwarePackage(path).PackageOK);
        }

        [Test]
        public void ConfigIni_ReadsReaderNameAndCommands()
        {
            string path = Fixtures.AddPackage("p", "CIR315_V0102_a.hex", Fixtures.Hex0102,
                "; lines without a separator are skipped\nRDN#Reader A ICC\ncmd#FF 00 01#9000#first\ncmd#FF02#XX00#a#b\n");

            var configIni = new ConfigIni(path);

            Assert.IsTrue(configIni.FileValid);
            // The key matches regardless of case, and the trailing ICC word is dropped from the
            // reader name.
            Assert.AreEqual("Reader A", configIni.ReaderName);
            Assert.AreEqual(2, configIni.Commands.Count);
            CollectionAssert.AreEqual(new byte[] { 0xFF, 0x00, 0x01 }, configIni.Commands[0].Command);
            Assert.AreEqual("9000", configIni.Commands[0].Response);
            Assert.AreEqual("first", configIni.Commands[0].Comment);
            // X is accepted in a response although G makes one invalid, and with two texts after
            // the response the comment stays empty.
            Assert.AreEqual("XX00", configIni.Commands[1].Response);
            Assert.AreEqual("", configIni.Commands[1].Comment);
        }

        [TestCase("rdn#A PICC\nname#B\n", TestName = "a second reader name")]
        [TestCase("rdn#A PICC\ncmd#FF0001\n", TestName = "a command without a response")]
        [TestCase("rdn#A PICC\ncmd#FF001#9000\n", TestName = "a command of odd length")]
        [TestCase("rdn#A PICC\ncmd#FF0001#90G0\n", TestName = "a response that is not hex")]
        [TestCase("rdn#A PICC\ncmd#\n", TestName = "a line with one field")]
        public void ConfigIni_IsInvalidWith(string text)
        {
            string path = Fixtures.AddPackage("p", "CIR315_V0102_a.hex", Fixtures.Hex0102, text);

            Assert.IsFalse(new ConfigIni(path).FileValid);
        }
    }
}
