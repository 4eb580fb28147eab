// Stand-in for the game's Language (RoR2): languages holding token -> text, the current language and its change event.
using System;
using System.Collections.Generic;

namespace RoR2
{
    public class Language
    {
        public readonly string name;
        /// <summary>
        /// Only tokens set through SetStringByToken are held here; the game also fills each
        /// language from its language files.
        /// </summary>
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        static readonly Dictionary<string, Language> languages = new Dictionary<string, Language>();
        static Language current;

        public static event Action onCurrentLanguageChanged;

        public Language(string name) { this.name = name; }

        public static Language english => FindLanguageByName("en") ?? Register("en");
        public static Language currentLanguage => current ?? english;
        public static string currentLanguageName => currentLanguage.name;

        public static Language FindLanguageByName(string name) => name != null && languages.TryGetValue(name, out var l) ? l : null;

        static Language Register(string name) => languages[name] = new Language(name);

        // Switches the current language (made on first use) and raises onCurrentLanguageChanged.
        public static void SetCurrentLanguage(string name)
        {
            current = FindLanguageByName(name) ?? Register(name);
            onCurrentLanguageChanged?.Invoke();
        }

        public void SetStringByToken(string token, string text) => strings[token] = text;

        public string GetLocalizedStringByToken(string token)
        {
            if (token == null) return "";
            if (strings.TryGetValue(token, out var text)) return text;
            if (this != english && english.strings.TryGetValue(token, out text)) return text;
            return token;
        }

        public static string GetString(string token) => currentLanguage.GetLocalizedStringByToken(token);
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }
}
