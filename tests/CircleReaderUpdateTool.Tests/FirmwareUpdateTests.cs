/*
 * Drives complete firmware updates through the main window's own updater and checks the progress
 * events, the window's output, the log and the reader details afterwards. Each test builds one
 * package and one reader, selects the reader and starts the update. It then pumps window messages
 * on the test thread until the updater reports FWUpdateCompleted or a minute passes. The Recorder
 * listener collects every progress event, so tests can ask whether a step reached 100 with a given
 * result and what came last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Firmware;
using NUnit.Framework;
using PCSC;
using Utilities;

namespace CircleReaderUpdateTool.Tests
{
    /// <summary>
    /// Firmware updates run by the main window's updater on the reader stand-in.
    /// </summary>
    [TestFixture]
    public class FirmwareUpdateTests
    {
        /// <summary>
        /// Its reader name must match the reader's, so tests rewrite the prefix with Replace to
        /// keep the two in step.
        /// </summary>
        const string PathIni = "rdn#Upd CIR315 PICC\ncmd#FF 00 51 00 01 01#9000#Enable the buzzer\n";

        class Recorder : IFWUpdateProgressListener
        {
            public readonly List<Tuple<FirmwareUpdateStep, int, ErrorCode>> Events = new List<Tuple<FirmwareUpdateStep, int, ErrorCode>>();
            public volatile bool Completed;

            public void OnFirmwareUpdateProgressChanged(FirmwareUpdateStep step, int progress, ErrorCode result)
            {
                Events.Add(Tuple.Create(step, progress, result));
                // Completed follows the latest event, so it is true only while the last reported
                // step is FWUpdateCompleted; volatile makes the write visible to the loop that
                // polls it.
                Completed = step == FirmwareUpdateStep.FWUpdateCompleted;
            }

            public bool Has(FirmwareUpdateStep step, int progress, ErrorCode result)
            {
                return Events.Contains(Tuple.Create(step, progress, result));
            }
        }

        CircleReaderUpdateToolForm _form;
        /// <summary>
        /// The reader as it was selected for the update.
        /// </summary>
        SmartCardReader _reader;

        [TearDown]
        public void TearDown()
        {
            _form.Dispose();
        }

        /// <summary>
        /// Selects the reader and updates it to the one package, as the Update button does once
        /// the disclaimer is answered, while this thread runs the window's messages.
        /// </summary>
        Recorder Update(string reader, string pathIni, string csIni)
        {
            Fixtures.ClearFirmwareFolder();
            Fixtures.AddPackage("package", "CIR315_V0102_a.hex", Fixtures.Hex0102, pathIni, csIni);
            Fixtures.UseReaders(reader);
            _form = new CircleReaderUpdateToolForm();
            // Reading Handle creates the window handle, so the form exists as a window before the
            // reader is selected and the update starts.
            Assert.AreNotEqual(IntPtr.Zero, _form.Handle);
            Fixtures.SelectOnlyReader(_form);
            // Taken before the update because the window's selected reader can differ afterwards,
            // as the DFU-mode test shows.
            _reader = Fixtures.Get<SmartCardHandler>(_form, "_smartCardHandler").SelectedReader;

            var recorder = new Recorder();
            var updater = Fixtures.Get<FirmwareUpdater>(_form, "_firmwareUpdater");
            updater.AddFWUpdateProgressListener(recorder);
            updater.UpdateFirmware(Fixtures.Get<FirmwarePackages>(_form, "_firmwarePackages").GetAllFirmwarePackages.Single());

            var watch = Stopwatch.StartNew();
            // DoEvents lets the window process messages on this thread while the update runs; the
            // 60-second cap turns a stuck update into a failed assertion instead of a hang.
            while (!recorder.Completed && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.IsTrue(recorder.Completed);
            return recorder;
        }

        string Output()
        {
            return Fixtures.Get<MyRichTextBox>(_form, "progressRichTextBox").Text;
        }

        [Test]
        public void Update_ReachesEveryStepAndTheReaderShowsTheNewVersion()
        {
            // The check configuration uses the response pattern 90XX, and every step is still
            // expected to succeed.
            var recorder = Update("Upd CIR315 PICC 0|Upd CIR315 DFU 0|CIR315_0101|SN1||", PathIni, "cmd#FF 00 52 00 00#90XX#Check\n");

            Assert.IsTrue(recorder.Events.All(e => e.Item3 == ErrorCode.NoError));
            for (var step = FirmwareUpdateStep.FWUpdateInitialise; step <= FirmwareUpdateStep.FWUpdateCheckConfigReader; ++step)
            {
                Assert.IsTrue(recorder.Has(step, 100, ErrorCode.NoError), step.ToString());
            }
            // A full update writes the Done text followed by a newline eight times.
            Assert.AreEqual(8, Regex.Matches(Output(), LanguageHelper.GetString("Done") + "\n").Count);
            StringAssert.Contains(LanguageHelper.GetString("FWUpdateCompleted"), Output());
            // The newest file in the Logs folder by write time is taken as this run's log.
            string log = new DirectoryInfo(Helper.GetApplicationPath("Logs")).GetFiles().OrderBy(f => f.LastWriteTime).Last().FullName;
            StringAssert.Contains(LanguageHelper.GetString("FWUpdateCompleted"), File.ReadAllText(log));
            // Afterwards the reader reports the version carried by the package's hex file name,
            // CIR315_0102.
            Assert.AreEqual("CIR315_0102", Fixtures.Get<Label>(_form, "valueFirmwareVersion").Text);
        }

        [Test]
        public void Update_OfAReaderLeftInDFUModeSkipsTheSwitchAndShowsItInAppMode()
        {
            // A switch to DFU mode sent to a reader already in DFU mode gets an error answer.
            var recorder = Update("Dfu CIR315 PICC 0|Dfu CIR315 DFU 0|CIR315_0101|SN4||dfu", PathIni.Replace("Upd", "Dfu"), "cmd#FF 00 52 00 00#9000\n");

            // The selected reader was the DFU-named one, yet afterwards the window shows the
            // application-mode name.
            Assert.AreEqual("Dfu CIR315 DFU 0", _reader.ReaderName);
            Assert.IsTrue(recorder.Events.All(e => e.Item3 == ErrorCode.NoError));
            for (var step = FirmwareUpdateStep.FWUpdateInitialise; step <= FirmwareUpdateStep.FWUpdateCheckConfigReader; ++step)
            {
                Assert.IsTrue(recorder.Has(step, 100, ErrorCode.NoError), step.ToString());
            }
            Assert.AreEqual("Dfu CIR315 PICC 0", Fixtures.Get<Label>(_form, "valueReaderConnected").Text);
            Assert.AreEqual("CIR315_0102", Fixtures.Get<Label>(_form, "valueFirmwareVersion").Text);
        }

        [Test]
        public void Update_StopsAtAConfigurationCommandWithAnotherResponse()
        {
            // The path.ini command now expects 9001, so the configuration step's answer does not
            // match and the update stops before the check step.
            var recorder = Update("Cfg CIR315 PICC 0|Cfg CIR315 DFU 0|CIR315_0101|SN2||", PathIni.Replace("Upd", "Cfg").Replace("#9000#", "#9001#"), null);

            Assert.IsTrue(recorder.Has(FirmwareUpdateStep.FWUpdateConfigReader, 100, ErrorCode.ReaderConfigurationInvalidResponse));
            Assert.IsFalse(recorder.Events.Any(e => e.Item1 == FirmwareUpdateStep.FWUpdateCheckConfigReader));
            Assert.AreEqual(Tuple.Create(FirmwareUpdateStep.FWUpdateCompleted, 100, ErrorCode.FirmwareUpdateFailed), recorder.Events.Last());
            StringAssert.Contains(LanguageHelper.GetString("FWUpdateConfigReader") + " " + LanguageHelper.GetString("Failed") + "!\n"
                                  + ErrorCode.ReaderConfigurationInvalidResponse, Output());
            // A failed update still hands the Refresh button back.
            Assert.IsTrue(Fixtures.Get<Button>(_form, "buttonRefresh").Enabled);
        }

        [Test]
        public void Update_StopsWhenTheReaderRejectsTheSwitchToDFUMode()
        {
            // The noescape reader refuses the switch to DFU mode, so that step fails and
            // authentication never starts.
            var recorder = Update("Rej CIR315 PICC 0|Rej CIR315 DFU 0|CIR315_0101|SN3||noescape", PathIni.Replace("Upd", "Rej"), null);

            Assert.IsTrue(recorder.Has(FirmwareUpdateStep.FWUpdateReaderDFUMode, 100, ErrorCode.SmartCardReaderHasProblem));
            Assert.IsFalse(recorder.Has(FirmwareUpdateStep.FWUpdateReaderDFUMode, 100, ErrorCode.NoError));
            Assert.IsFalse(recorder.Events.Any(e => e.Item1 == FirmwareUpdateStep.FWUpdateAuthenticate));
        }
    }
}
