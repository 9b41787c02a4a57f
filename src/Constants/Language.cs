/*
 * Names the string sets for eight interface languages; each value is the language name followed by
 * Strings, one set per language.
 */
namespace FieldUpgrade.Constants {
    public class Language {
        public const string English = "EnglishStrings";
        public const string French = "FrenchStrings";
        public const string German = "GermanStrings";
        public const string Spanish = "SpanishStrings";
        public const string Portuguese = "PortugueseStrings";
        public const string Polish = "PolishStrings";
        public const string Dutch = "DutchStrings";
        public const string Italian = "ItalianStrings";
    }
}
