using System;
using System.Globalization;

namespace SmartShareTray
{
    /// <summary>
    /// What the dialogs know of the Windows user: the name in their titles and helper window
    /// names, and the language that names the language files.
    /// </summary>
    public static class csInfo
    {
        public static string UserName
        {
            get { return Environment.UserName; }
        }

        /// <summary>
        /// The three-letter ISO language name, "eng" for English.
        /// </summary>
        public static string UserLang
        {
            get { return CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName; }
        }
    }
}
