/*
 * Static localization helpers: normalizing a locale code, finding the content folder for a culture
 * with fallbacks, and checking text for Arabic script.
 */
using System;
using System.IO;

namespace mivaVel.Table.Utilities
{
    /// <summary>
    /// Helper class for multi language support.
    /// </summary>
    public class LanguageHelper
    {
        public static string GeneralizeCountryCode(string countryCode)
        {
            // For example, "en_US" becomes "en-us": underscores turn into hyphens, then everything
            // is lowercased.
            string replaced = countryCode.Replace("_", "-");
            replaced = replaced.ToLower();
            return replaced;
        }

        public static string DefaultContentPath(System.Globalization.CultureInfo locale)
        {
            // The fallback order is the full culture name (e.g. "fr-CA"), then the two-letter
            // language ("fr"), then "en". If none of these folders exists, the result is an empty
            // string.
            string path = Path.Combine(FileSystem.DefaultContentDirectory, locale.Name);
            if (!Directory.Exists(path))
            {
                path = Path.Combine(FileSystem.DefaultContentDirectory, locale.TwoLetterISOLanguageName);
                if (!Directory.Exists(path))
                {
                    path = Path.Combine(FileSystem.DefaultContentDirectory, "en");
                    if (!Directory.Exists(path))
                    {
                        path = string.Empty;
                    }
                }
            }
            return path;
        }

        public static bool ContainsArabicCharacters(string text)
        {
            // IsArabic is the .NET named block for the Arabic Unicode range, so a single such
            // character anywhere in the text is enough to match.
            System.Text.RegularExpressions.Regex unicodePattern = new System.Text.RegularExpressions.Regex(@"\p{IsArabic}+");
            return unicodePattern.IsMatch(text);
        }
    }
}
