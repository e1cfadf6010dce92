using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Used by ListTranslationLanguages.
    /// LangId is used to identify the language in the future.
    /// LanguageNameInEnglish is the name of the language in English.
    /// LanguageNameInLanguage is the name of the language in its own language
    /// (for example "Francais" for French).
    /// </summary>
    [Serializable]
    [RequiresBackwardCompatibility]
    public class TranslationLanguageInfo
    {
        public string LangId { get; set; }
        public string LanguageNameInEnglish { get; set; }
        public string LanguageNameInLanguage { get; set; }
        public bool IsDefaultLang { get; set; }
    }
}
