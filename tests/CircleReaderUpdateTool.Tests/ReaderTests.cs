/*
 * Checks the main window's reader handling against readers given to Fixtures.UseReaders: which
 * readers the list keeps, what details and status icon a selected reader shows, and which packages
 * are offered. It also checks how a reader name sets model, DFU mode and old-CIR415 status. Each
 * reader is a |-separated text: the listed name, the DFU-mode name, firmware version, serial
 * number and bootloader version, with flags such as noescape last. Private methods such as
 * RefreshReaders are called through Fixtures.Call.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using PCSC;
using Utilities;

namespace CircleReaderUpdateTool.Tests
{
    /// <summary>
    /// The main window on the reader stand-in: the reader list, the reader details and the
    /// firmware list.
    /// </summary>
    [TestFixture]
    public class ReaderTests
    {
        CircleReaderUpdateToolForm _form;

        [SetUp]
        public void SetUp()
        {
            Fixtures.ClearFirmwareFolder();
        }

        [TearDown]
        public void TearDown()
        {
            if (_form != null)
            {
                _form.Dispose();
                _form = null;
            }
        }

        CircleReaderUpdateToolForm OpenForm()
        {
            _form = new CircleReaderUpdateToolForm();
            return _form;
        }

        string[] Items(string comboName)
        {
            return Fixtures.Get<ComboBox>(_form, comboName).Items.Cast<string>().ToArray();
        }

        string Text(string labelName)
        {
            return Fixtures.Get<Label>(_form, labelName).Text;
        }

        Color StatusIconColour()
        {
            // Only the pixel at (8, 8) is compared with the same pixel of the ok, error and
            // information icons, so those icons must differ there for the checks to tell them
            // apart.
            return ((Bitmap)Fixtures.Get<Label>(_form, "iconReaderStatus").Image).GetPixel(8, 8);
        }

        [Test]
        public void RefreshReaders_ListsOnlyCircleReadersAndSelectsTheFirst()
        {
            Fixtures.UseReaders("Other Reader 0|||S0||",
                                "List CIR315 PICC 0|List CIR315 DFU 0|CIR315_0101|S1||",
                                "List USBNFC4 0|List USBNFC4 DFU 0|USBNFC4_0100|S2||");
            OpenForm();

            Fixtures.Call(_form, "RefreshReaders");

            // Other Reader 0 is left out, the CIR315 and USBNFC4 readers stay in order, and the
            // first one is selected with its details shown.
            CollectionAssert.AreEqual(new[] { "List CIR315 PICC 0", "List USBNFC4 0" }, Items("comboReaders"));
            Assert.AreEqual(0, Fixtures.Get<ComboBox>(_form, "comboReaders").SelectedIndex);
            Assert.AreEqual("List CIR315 PICC 0", Text("valueReaderConnected"));

            var comboReaders = Fixtures.Get<ComboBox>(_form, "comboReaders");
            comboReaders.SelectedIndex = 1;
            Fixtures.Call(_form, "RefreshReaders");
            // The selection is set again after the refresh so the details below are those of the
            // second reader, whatever the refresh selected.
            comboReaders.SelectedIndex = 1;

            Assert.AreEqual("List USBNFC4 0", Text("valueReaderConnected"));
            Assert.AreEqual("USBNFC4_0100", Text("valueFirmwareVersion"));

            Fixtures.UseReaders("Other Reader 0|||S0||");
            Fixtures.Call(_form, "RefreshReaders");

            // With no reader kept, the list holds a single NoReadersConnected entry and the
            // details are cleared.
            CollectionAssert.AreEqual(new[] { LanguageHelper.GetString("NoReadersConnected") }, Items("comboReaders"));
            Assert.AreEqual("", Text("valueReaderConnected"));
            Assert.AreEqual(LanguageHelper.GetString("NoReaderSelected"), Text("valueReaderStatus"));
        }

        [Test]
        public void SelectingReader_ShowsItsDetails()
        {
            Fixtures.UseReaders("Info CIR315 PICC 0|Info CIR315 DFU 0|CIR315_0101|SN42||",
                                "Mute CIR315 PICC 0|Mute CIR315 DFU 0|CIR315_0101|SN43||noescape",
                                "Boot CIR415 DFU 0||||CIR415_BL_102.01|");
            OpenForm();
            Fixtures.Call(_form, "RefreshReaders");
            var comboReaders = Fixtures.Get<ComboBox>(_form, "comboReaders");

            Assert.AreEqual("CIR315_0101", Text("valueFirmwareVersion"));
            Assert.AreEqual("SN42", Text("valueSerialNumber"));
            Assert.AreEqual(LanguageHelper.GetString("Ok"), Text("valueReaderStatus"));
            Assert.AreEqual(Properties.Resources.ok_icon.GetPixel(8, 8), StatusIconColour());

            comboReaders.SelectedIndex = 1;

            Assert.AreEqual("Mute CIR315 PICC 0", Text("valueReaderConnected"));
            // A noescape reader gives no version or serial, and its status switches to the error
            // text and icon.
            Assert.AreEqual(LanguageHelper.GetString("CouldNotGetFirmwareVersion"), Text("valueFirmwareVersion"));
            Assert.AreEqual(LanguageHelper.GetString("CouldNotGetSerialNumber"), Text("valueSerialNumber"));
            Assert.AreEqual(LanguageHelper.GetString("CouldNotGetReaderDetails"), Text("valueReaderStatus"));
            Assert.AreEqual(Properties.Resources.error_icon.GetPixel(8, 8), StatusIconColour());

            comboReaders.SelectedIndex = 2;

            // A reader with empty version and serial fields shows a dash for both.
            Assert.AreEqual("-", Text("valueFirmwareVersion"));
            Assert.AreEqual("-", Text("valueSerialNumber"));

            // The first reader is unplugged after the listing, so the connect to it fails.
            Fixtures.UseReaders("Mute CIR315 PICC 0|Mute CIR315 DFU 0|CIR315_0101|SN43||noescape");
            // Index 0 still lists the Info reader because the list was not refreshed.
            comboReaders.SelectedIndex = 0;

            Assert.AreEqual(LanguageHelper.GetString("CouldNotGetReaderDetails"), Text("valueReaderStatus"));
        }

        [Test]
        public void FirmwareList_OffersOnlyMatchingPackages()
        {
            Fixtures.AddPackage("match", "CIR315_V0102_a.hex", Fixtures.Hex0102, "rdn#Pack CIR315 PICC\ncmd#FF00510001#9000\n");
            Fixtures.AddPackage("longer name", "CIR315_V0102_b.hex", Fixtures.Hex0102, "rdn#Pack CIR315 Plus PICC\ncmd#FF00510001#9000\n");
            Fixtures.AddPackage("cir415", "CIR415_V0300_a.hex", Fixtures.Hex0102, "rdn#Old CIR415\ncmd#FF00510001#9000\n");
            Fixtures.UseReaders("Pack CIR315 PICC 0|Pack CIR315 DFU 0|CIR315_0102|S1||",
                                "Bare CIR315 PICC 0|Bare CIR315 DFU 0|CIR315_0101|S2||",
                                "Old CIR415 PICC 0|Old CIR415 DFU 0|CIR415_0200|S3|CIR415_BL_101.00|");
            OpenForm();
            Fixtures.Call(_form, "RefreshReaders");
            var buttonUpdate = Fixtures.Get<Button>(_form, "buttonUpdate");

            // Only the package whose reader name equals this reader's model is offered; Pack
            // CIR315 Plus does not match Pack CIR315.
            CollectionAssert.AreEqual(new[] { "Pack CIR315_FW0102" }, Items("comboFirmware"));
            Assert.IsTrue(buttonUpdate.Enabled);

            foreach (int reader in new[] { 1, 2 })
            {
                Fixtures.Get<ComboBox>(_form, "comboReaders").SelectedIndex = reader;

                // Neither the reader without a package nor the CIR415 one with bootloader
                // CIR415_BL_101.00 gets a package, although the cir415 package names Old CIR415;
                // with nothing offered, Update is disabled.
                CollectionAssert.AreEqual(new[] { LanguageHelper.GetString("NoFirmwareFound") }, Items("comboFirmware"));
                Assert.IsFalse(buttonUpdate.Enabled);
            }
        }

        [Test]
        public void ReaderInformation_ShowsNewerFirmwareAvailable()
        {
            Fixtures.AddPackage("newer", "CIR315_V0102_a.hex", Fixtures.Hex0102, "rdn#New CIR315 PICC\ncmd#FF00510001#9000\n");
            Fixtures.UseReaders("New CIR315 PICC 0|New CIR315 DFU 0|CIR315_0101|S1||");
            OpenForm();
            Fixtures.SelectOnlyReader(_form);

            Fixtures.Call(_form, "RefreshReaderInformation");

            // Package version 0102 is above the reader's CIR315_0101, so the status says newer
            // firmware is available and uses the information icon.
            Assert.AreEqual(LanguageHelper.GetString("NewerFirmwareAvailable"), Text("valueReaderStatus"));
            Assert.AreEqual(Properties.Resources.information_icon.GetPixel(8, 8), StatusIconColour());
        }

        [TestCase("X CIR315 PICC 0", "", "X CIR315", false, false)]
        [TestCase("X CIR315 ICC 12", "", "X CIR315", false, false)]
        [TestCase("X CIR415 DFU 0", "", "CIR415", true, true)]
        [TestCase("X CIR415 SAM 0", "CIR415_BL_101.99", "X CIR415", false, true)]
        [TestCase("X CIR415 SAM 0", "CIR415_BL_102.01", "X CIR415", false, false)]
        public void SmartCardReader_ReadsModelAndModeFromItsName(string name, string bootLoader, string model, bool dfu, bool oldCIR415)
        {
            var reader = new SmartCardReader(name, "", "", bootLoader);

            // The model is the name without its last two words, so X CIR315 ICC 12 gives X CIR315,
            // but a CIR415 DFU name gives just CIR415. Bootloader CIR415_BL_101.99 marks an old
            // CIR415 while 102.01 does not, and the DFU name counts as old with no bootloader
            // given.
            Assert.AreEqual(model, reader.ReaderModelName);
            Assert.AreEqual(dfu, reader.IsInDFUMode);
            Assert.AreEqual(oldCIR415, reader.IsOldCIR415);
        }
    }
}
