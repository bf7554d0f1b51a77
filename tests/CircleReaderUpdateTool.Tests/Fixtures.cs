using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using PCSC;
using Utilities;

namespace CircleReaderUpdateTool.Tests
{
    /// <summary>
    /// Firmware packages in the Firmware folder beside the running exe (the test runner), readers
    /// for the reader stand-in, and access to the private parts of the program's classes.
    /// </summary>
    static class Fixtures
    {
        public static readonly string FirmwareFolder = Helper.GetApplicationPath("Firmware");

        /// <summary>
        /// Hex lines of 32 bytes each that carry the version text "CIR315_0102".
        /// </summary>
        public static readonly string[] Hex0102 =
        {
            ":" + ToHex("stub image line one carrying...."),
            ":" + ToHex("the version text CIR315_0102 ok"),
        };

        public static string ToHex(string ascii)
        {
            return Helper.ByteArrayToHexString(Encoding.ASCII.GetBytes(ascii.PadRight(32)), false);
        }

        public static void ClearFirmwareFolder()
        {
            if (Directory.Exists(FirmwareFolder))
            {
                Directory.Delete(FirmwareFolder, true);
            }
            Directory.CreateDirectory(FirmwareFolder);
        }

        /// <summary>
        /// Writes a package folder; a null ini text leaves that file out.
        /// </summary>
        public static string AddPackage(string folder, string hexFileName, string[] hexLines, string pathIni, string csIni = null)
        {
            string path = Path.Combine(FirmwareFolder, folder);
            Directory.CreateDirectory(path);
            File.WriteAllLines(Path.Combine(path, hexFileName), hexLines);
            if (pathIni != null)
            {
                File.WriteAllText(Path.Combine(path, "path.ini"), pathIni);
            }
            if (csIni != null)
            {
                File.WriteAllText(Path.Combine(path, "cs.ini"), csIni);
            }
            return path;
        }

        /// <summary>
        /// Points the reader stand-in at a readers file with these lines.
        /// </summary>
        public static void UseReaders(params string[] lines)
        {
            string path = Path.Combine(Path.GetTempPath(), "readers-" + Guid.NewGuid() + ".txt");
            File.WriteAllLines(path, lines);
            Environment.SetEnvironmentVariable("WINSCARD_STUB_READERS", path);
        }

        /// <summary>
        /// Selects the one listed reader in the window's smart-card handler, without the newer
        /// firmware prompt that the reader list shows.
        /// </summary>
        public static void SelectOnlyReader(CircleReaderUpdateToolForm form)
        {
            var smartCardHandler = Get<SmartCardHandler>(form, "_smartCardHandler");
            var readers = new List<string>();
            smartCardHandler.GetReaderList(ref readers);
            smartCardHandler.SetSelectedReader(readers.Single());
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        public static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
    }
}
