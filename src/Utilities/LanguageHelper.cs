/*
 * Selects the UI language and reads localised strings from the executable's embedded resources.
 * SetLanguage sets the calling thread's UI and formatting cultures. GetString and GetCharacter
 * then resolve through a ResourceManager using the calling thread's UI culture, so the language
 * must be set on the thread that later reads strings. Missing resources give an empty string or
 * '\0' rather than null.
 */
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Threading;

namespace Utilities
{
    static class LanguageHelper
    {
        public enum Language
        {
            English,
            Japanese,
            Other
        }

        #region Private variables
        private static readonly ResourceManager _resourceManager = new ResourceManager(
            "CircleReaderUpdateTool.Resources.Strings", Assembly.GetExecutingAssembly());
        /// <summary>
        /// new Language() is the enum's default value, English, until SetLanguage is called.
        /// </summary>
        static Language _currentLanguage = new Language();
        #endregion

        #region Public static methods and properties

        public static Language CurrentOSUILanguage
        {
            get
            {
                Language language = Language.Other;
                string langName = CurrentOSUILanguageName;
                // Matches the culture name exactly: only "en" and "ja-JP" are recognised, so a
                // regional name such as "en-US" yields Other.
                switch (langName)
                {
                    case "en": language = Language.English; break;
                    case "ja-JP": language = Language.Japanese; break;
                }

                return language;
            }
        }

        public static string CurrentOSUILanguageName
        {
            get
            {
                return CultureInfo.CurrentUICulture.Name;
            }
        }

        public static Language CurrentLanguage
        {
            get { return _currentLanguage; }
        }

        public static void SetLanguage(Language language)
        {
            _currentLanguage = language;
            // Other leaves the UI culture as it is, but the next line still copies it into
            // CurrentCulture, so number and date formatting follow the UI language. Only the
            // calling thread is changed.
            switch (language)
            {
                case Language.English: Thread.CurrentThread.CurrentUICulture = new CultureInfo("en"); break;
                case Language.Japanese: Thread.CurrentThread.CurrentUICulture = new CultureInfo("ja-JP"); break;
            }

            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            System.Console.WriteLine("The current UI culture is {0}", Thread.CurrentThread.CurrentUICulture.Name);
        }

        public static string GetString(string stringName)
        {
            string stringValue = string.Empty;

            if (_resourceManager != null)
            {
                stringValue = _resourceManager.GetString(stringName);
                if (stringValue == null)
                {
                    stringValue = string.Empty;
                }
            }

            return stringValue;
        }

        public static char GetCharacter(string characterName)
        {
            char character = '\0';

            if (_resourceManager != null)
            {
                string characterValue = _resourceManager.GetString(characterName);
                if (characterValue != null)
                {
                    // Takes the first character of the resource value; a resource whose value is
                    // empty makes this index throw.
                    character = characterValue[0];
                }
            }

            return character;
        }

        #endregion
    }
}
