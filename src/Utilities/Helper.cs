/*
 * Collects static helpers used across the tool. They cover conversion between hex strings and byte
 * arrays, with 'X' wildcards allowed when a hex pattern is compared to bytes, and the comparison
 * and joining of byte arrays. Others build paths relative to the executable's folder and the
 * window title from resources. One starts a bundled helper executable that matches the OS bitness,
 * from folders computed once from the executable's location when the class is first used.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace Utilities
{
    static class Helper
    {

        #region Static public methods
        /// <summary>
        /// Returns null for null, odd-length or non-hex input. Each pair of characters becomes one
        /// byte, so "0A1B" gives {0x0A, 0x1B}.
        /// </summary>
        public static byte[] HexStringToByteArray(string hexString)
        {
            byte[] hexArray = null;

            if (hexString != null)
            {
                // An empty string passes here and yields a zero-length array, even though
                // IsValidHexString would reject it because its pattern needs at least one
                // character.
                if (hexString.Length % 2 == 0 && (hexString.Length == 0 || IsValidHexString(hexString)))
                {
                    hexArray = new byte[hexString.Length / 2];
                    for (int i = 0; i < hexArray.Length; ++i)
                    {
                        string subString = hexString.Substring(i*2, 2);
                        hexArray[i] = Convert.ToByte(subString, 16);
                    }

                    return hexArray;
                }
            }

            return hexArray;
        }

        public static string ByteArrayToHexString(byte[] hexArray, bool insertSpaces)
        {
            string hexString = string.Empty;
            // Each byte becomes two uppercase digits, and the trailing space is trimmed, so {0x0A,
            // 0x1B} gives "0A 1B" with spaces or "0A1B" without.
            string format = insertSpaces ? "{0:X2} " : "{0:X2}";
            foreach (byte b in hexArray)
            {
                hexString += string.Format(format, b);
            }

            hexString = hexString.TrimEnd();
            return hexString;
        }

        public static string ByteArrayToAsciiString(byte[] array, int numberOfBytes)
        {
            string asciiString = string.Empty;

            // Decodes the first numberOfBytes bytes as UTF-8, so {0x41, 0x42, 0x43} with 2 gives
            // "AB". Asking for more bytes than the array holds returns an empty string rather than
            // throwing.
            if (numberOfBytes == array.Length)
            {
                asciiString = System.Text.Encoding.UTF8.GetString(array);
            }
            else if (numberOfBytes < array.Length)
            {
                byte[] tmp = new byte[numberOfBytes];
                Array.Copy(array, tmp, numberOfBytes);
                asciiString = System.Text.Encoding.UTF8.GetString(tmp);
            }

            return asciiString;
        }

        public static string RemoveWhiteSpace(string original)
        {
            // Removes every whitespace run, including ones inside the string, so "0A 1B\r\n"
            // becomes "0A1B".
            return Regex.Replace(original, @"\s+", "").Trim();
        }

        public static bool IsValidHexString(string input, bool wildcardsAllowed = false)
        {
            string hexRegex = @"^[0-9a-fA-F]+$";
            // Only uppercase X is accepted as a wildcard, matching the check in IsHexStringEqual.
            string hexWithXregex = @"^[0-9a-fA-FX]+$";
            if (!wildcardsAllowed)
            {
                return Regex.IsMatch(input, hexRegex);
            }
            else
            {
                return Regex.IsMatch(input, hexWithXregex);
            }
        }

        public static bool IsHexStringEqual(string hexString, byte[] hexArray)
        {
            bool isEqual = false;
            string hexArrayAsString = ByteArrayToHexString(hexArray, false);
            string hexStringAsHexString = RemoveWhiteSpace(hexString);

            // Comparison is character by character against uppercase text, so lowercase hex digits
            // in hexString never match, and an 'X' matches any digit. For example, "9X 00" against
            // {0x90, 0x00} compares "9X00" with "9000": same length, differing only at the
            // wildcard, so the result is true.
            if (hexArrayAsString.Length == hexStringAsHexString.Length)
            {
                isEqual = true;
                for (int i = 0; i < hexStringAsHexString.Length; ++i)
                {
                    if (hexStringAsHexString[i] != 'X')
                    {
                        if (hexStringAsHexString[i] != hexArrayAsString[i])
                        {
                            isEqual = false;
                            break;
                        }
                    }
                }
            }

            return isEqual;
        }

        /// <summary>
        /// Compares length bytes starting at each offset. Offsets 2 and 0 with length 3 compare
        /// array1[2..4] to array2[0..2], and length 0 within bounds gives true.
        /// </summary>
        public static bool ByteArraysEqual(byte[] array1, byte[] array2, int offset1, int offset2, int length)
        {
            bool isEqual = true;

            if (array1.Length < offset1 + length || array2.Length < offset2 + length)
            {
                // Not enough bytes between the offset and the end of the array, therefore the array is not equal
                isEqual = false;
            }
            else
            {
                for (int i = 0; i < length; ++i)
                {
                    isEqual = array1[offset1 + i] == array2[offset2 + i];
                    if (!isEqual)
                    {
                        break;
                    }
                }
            }
            return isEqual;
        }

        public static bool ByteArraysEqual(byte[] array1, byte[] array2, int length)
        {
            return ByteArraysEqual(array1, array2, 0, 0, length);
        }

        public static byte[] CombineByteArrays(byte[] array1, byte[] array2)
        {
            byte[] newArray = new byte[array1.Length + array2.Length];
            Array.Copy(array1, newArray, array1.Length);
            Array.Copy(array2, 0, newArray, array1.Length, array2.Length);
            return newArray;
        }

        public static string GetApplicationPath(string subPath)
        {
            // Application.ExecutablePath is the running program's file; its folder is the base for
            // the log folder and the helper executables.
            string execPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            return System.IO.Path.Combine(execPath, subPath);
        }

        public static string GetApplicationTitle()
        {
            string applicationTitle = LanguageHelper.GetString("ApplicationTitle");
            string applicationVersion = LanguageHelper.GetString("ApplicationVersion");

            // Missing resources fall back to a built-in title and version, so the title is never
            // empty.
            if (string.IsNullOrEmpty(applicationTitle))
            {
                applicationTitle = "EldaVo";
            }

            if (string.IsNullOrEmpty(applicationVersion))
            {
                applicationTitle += " v2.0.0";
            }
            else
            {
                applicationTitle += " v" + applicationVersion;
            }
            
            return applicationTitle;
        }

        public static int CallEnableEscapeCommand(bool waitForIt, bool runStealthy)
        {
            var exitCode = 0;
            string appFullPath;

            // The helper is chosen by the operating system's bitness, not the process's, from the
            // x64 or x86 subfolder under the application folder.
            if (Environment.Is64BitOperatingSystem)
            {
                appFullPath = Path.Combine(_enableEscapeAppPathX64, "SytemexEnableEscapeCommandx64.exe");
            }
            else
            {
                appFullPath = Path.Combine(_enableEscapeAppPathX86, "SytemexEnableEscapeCommandx86.exe");
            }

            // If the helper file is missing nothing runs and 0 is returned.
            if (File.Exists(appFullPath))
            {
                var arguments = string.Empty;
                Logger.AddLine("Enabling escape commands...");
                if (runStealthy)
                {
                    arguments = "-silent -nolog";
                }

                // Waits at most 4000 ms. If the process was not started or has not exited in time,
                // 0 is returned, so 0 does not prove the helper ran. Disposing the Process object
                // does not stop a helper that is still running.
                using (var process = Process.Start(appFullPath, arguments))
                {
                    if (process != null && process.WaitForExit(4000))
                    {
                        exitCode = process.ExitCode;
                    }
                }
            }

            return exitCode;
        }

        public static void EnableEscapeCommand()
        {
            // Runs the helper silently with its logging off and ignores the exit code.
            CallEnableEscapeCommand(true, true);
        }
        #endregion

        #region Private functions
        private static float GetOSVersion()
        {
            Version version = Environment.OSVersion.Version;
            int major = version.Major;
            int minor = version.Minor;
            // Packs major and minor into one number: version 6.1 gives 6 + 0.1 = 6.1f.
            return major + (float)(minor / 10d);
        }
        #endregion

        /// <summary>
        /// Static initializers run in order when the class is first used, so these paths are fixed
        /// for the life of the process.
        /// </summary>
        private static readonly float _osVersion = GetOSVersion();
        private static string _enableEscapeAppPathX64 = GetApplicationPath(@"SytemexEnableEscapeCommand\x64\");
        private static string _enableEscapeAppPathX86 = GetApplicationPath(@"SytemexEnableEscapeCommand\x86\");
    }
}
