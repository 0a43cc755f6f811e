/*
 * Turns a PasswordConfiguration into a password with one of four builders chosen in Generate. All
 * of them draw characters through Pick and Next from one shared RandomNumberGenerator. Next maps
 * random 32-bit values onto a range by rejection, Pick uses it to index a character set, and
 * Shuffle uses it for a Fisher-Yates shuffle. Default and Pattern build a list of characters and
 * may shuffle it at the end. Pronounceable and Readable lay letters out first and add digits or
 * symbols after them.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Generates passwords from a PasswordConfiguration with a cryptographic random source.
    /// <para>Default: Length characters (raised to the sum of the minimums when that is larger) drawn
    /// from the included classes, with at least LowerCaseMin/UpperCaseMin/DigitsMin/SpecialCharMin of
    /// each included class.</para>
    /// <para>Pattern: one character per pattern element, see PatternSyntax; shuffled when
    /// PatternShuffleCharacters is set.</para>
    /// <para>Pronounceable: Length characters of alternating consonants and vowels in the case mode,
    /// each of CustomCharacters once at a random place, and 1 or 2 trailing digits when IncludeDigits.</para>
    /// <para>Readable: Syllables capitalised syllables, then Numerics digits, then Symbols symbols, with
    /// look-alike characters (0 O 1 l I) left out.</para>
    /// </summary>
    public static class PasswordGeneratorManager
    {
        /// <summary>
        /// These four sets feed the default mode, the pattern elements and the help text, so a
        /// change here changes all three.
        /// </summary>
        public const string LowerCaseCharacters = "abcdefghijklmnopqrstuvwxyz";
        public const string UpperCaseCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public const string DigitCharacters = "0123456789";
        public const string SymbolCharacters = "!@#$%^&*()-_=+[]{};:,.<>?/~";

        /// <summary>
        /// The pattern syntax, one element per line, as shown by the pattern help window.
        /// </summary>
        public const string PatternSyntax =
            "a\tlowercase letter (a-z)\n" +
            "A\tuppercase letter (A-Z)\n" +
            "l\tletter of either case\n" +
            "n\tdigit (0-9)\n" +
            "h\tlowercase hexadecimal digit (0-9, a-f)\n" +
            "H\tuppercase hexadecimal digit (0-9, A-F)\n" +
            "s\tsymbol (" + SymbolCharacters + ")\n" +
            "x\tany letter, digit or symbol\n" +
            "\\c\tthe character c itself, e.g. \\a or \\\\\n" +
            "{N}\trepeats the element before it N times in all, e.g. n{4}\n" +
            "other\tany other character is copied as is, e.g. - or _";

        /// <summary>
        /// These sets are narrower than the general ones; for example, ReadableDigits lacks 0 and
        /// 1.
        /// </summary>
        private const string Vowels = "aeiou";
        private const string Consonants = "bcdfghjklmnpqrstvwxyz";
        private const string SimpleConsonants = "bdfghkmnprstvz";
        private const string ReadableDigits = "23456789";
        private const string ReadableSymbols = "!#$%&*+-=?@";
        /// <summary>
        /// Each two-letter cluster counts as one consonant step in pronounceable mode.
        /// </summary>
        private static readonly string[] ConsonantClusters = { "bl", "br", "ch", "cl", "cr", "dr", "fl", "fr", "gl", "gr", "pl", "pr", "sh", "sk", "sl", "sp", "st", "th", "tr" };

        /// <summary>
        /// One generator for the whole program, shared by every call.
        /// </summary>
        private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

        public static string Generate(PasswordConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Any mode other than the three named here goes to GenerateDefault.
            switch (configuration.Mode)
            {
                case PasswordGeneratorMode.Pattern:
                    return GeneratePattern(configuration.Pattern, configuration.PatternShuffleCharacters);
                case PasswordGeneratorMode.Pronounceable:
                    return GeneratePronounceable(configuration);
                case PasswordGeneratorMode.Readable:
                    return GenerateReadable(configuration);
                default:
                    return GenerateDefault(configuration);
            }
        }

        private static string GenerateDefault(PasswordConfiguration configuration)
        {
            // Each included class adds its characters to the shared pool and its minimum to the
            // fixed characters.
            var classes = new List<KeyValuePair<string, int>>();
            if (configuration.IncludeLowerCase)
            {
                classes.Add(new KeyValuePair<string, int>(LowerCaseCharacters, configuration.LowerCaseMin));
            }
            if (configuration.IncludeUpperCase)
            {
                classes.Add(new KeyValuePair<string, int>(UpperCaseCharacters, configuration.UpperCaseMin));
            }
            if (configuration.IncludeDigits)
            {
                classes.Add(new KeyValuePair<string, int>(DigitCharacters, configuration.DigitsMin));
            }
            if (configuration.IncludeSpecialChar)
            {
                classes.Add(new KeyValuePair<string, int>(SymbolCharacters, configuration.SpecialCharMin));
            }

            // With every class excluded, letters and digits are used rather than nothing.
            if (classes.Count == 0)
            {
                // The minimum here is 0, so this fallback only fills the pool.
                classes.Add(new KeyValuePair<string, int>(LowerCaseCharacters + UpperCaseCharacters + DigitCharacters, 0));
            }

            var result = new List<char>();
            var pool = new StringBuilder();
            foreach (var characterClass in classes)
            {
                // A zero or negative minimum adds nothing for that class.
                for (int i = 0; i < characterClass.Value; i++)
                {
                    result.Add(Pick(characterClass.Key));
                }
                pool.Append(characterClass.Key);
            }

            string allCharacters = pool.ToString();
            // Example: Length 8 with a lowercase minimum of 2 and a digit minimum of 3 gives five
            // fixed characters, then three more drawn from lowercase and digits together.
            while (result.Count < configuration.Length)
            {
                result.Add(Pick(allCharacters));
            }

            // Without the shuffle, the required characters would sit first, grouped by class, in a
            // predictable order.
            Shuffle(result);
            return new string(result.ToArray());
        }

        private static string GeneratePattern(string pattern, bool shuffle)
        {
            var result = new List<char>();
            // The character set of the last element, or null when nothing can be repeated: at the
            // very start and right after a count.
            string previous = null;
            pattern = pattern ?? string.Empty;

            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                string set;

                // A brace with no element before it, or one that does not form a valid count,
                // falls through and is copied as a literal "{".
                if (c == '{' && previous != null && TryReadCount(pattern, i, out int count, out int end))
                {
                    // The element itself was produced once already; {0} takes it back.
                    if (count == 0)
                    {
                        result.RemoveAt(result.Count - 1);
                    }
                    // Example: "n{4}" gives one digit from the element itself and three from this
                    // loop; "n{1}" adds nothing more.
                    for (int n = 1; n < count; n++)
                    {
                        result.Add(Pick(previous));
                    }
                    // Jumping to the closing brace makes the loop's increment continue after it.
                    i = end;
                    // Clearing previous means that in "n{2}{3}" the second brace group is copied
                    // literally rather than repeating again.
                    previous = null;
                    continue;
                }

                // A backslash makes the next character a one-character set, so that character is
                // copied as is. A backslash at the very end has nothing after it and is copied
                // itself.
                if (c == '\\' && i + 1 < pattern.Length)
                {
                    set = pattern[++i].ToString();
                }
                else
                {
                    // Any character that is not an element letter becomes its own one-character
                    // set, so Pick returns it unchanged.
                    set = GetPatternSet(c) ?? c.ToString();
                }

                result.Add(Pick(set));
                previous = set;
            }

            if (shuffle)
            {
                // The shuffle mixes the literal characters in too, so separators such as "-" lose
                // their places.
                Shuffle(result);
            }

            return new string(result.ToArray());
        }

        private static string GetPatternSet(char c)
        {
            switch (c)
            {
                case 'a': return LowerCaseCharacters;
                case 'A': return UpperCaseCharacters;
                case 'l': return LowerCaseCharacters + UpperCaseCharacters;
                case 'n': return DigitCharacters;
                case 'h': return "0123456789abcdef";
                case 'H': return "0123456789ABCDEF";
                case 's': return SymbolCharacters;
                case 'x': return LowerCaseCharacters + UpperCaseCharacters + DigitCharacters + SymbolCharacters;
                default: return null;
            }
        }

        /// <summary>
        /// Reads "{N}" starting at start; end is the index of the closing brace.
        /// </summary>
        private static bool TryReadCount(string pattern, int start, out int count, out int end)
        {
            count = 0;
            end = pattern.IndexOf('}', start);
            // The braces must enclose at least one character and parse as an integer from 0 to
            // 1000. A missing closing brace makes IndexOf return -1, and the check fails. Example:
            // "{12}" starting at index 3 has end 6, and "12" is parsed.
            return end > start + 1 && int.TryParse(pattern.Substring(start + 1, end - start - 1), out count) && count >= 0 && count <= 1000;
        }

        private static string GeneratePronounceable(PasswordConfiguration configuration)
        {
            // A negative Length is treated as 0 and gives an empty password.
            int length = Math.Max(configuration.Length, 0);
            // Digits take 2 places from Length 6 up and 1 below that, but never more than the
            // length. Example: Length 8 with digits and CustomCharacters "!" gives 2 digits, 1
            // custom character and 5 letters.
            int digitCount = configuration.IncludeDigits ? Math.Min(length, length >= 6 ? 2 : 1) : 0;
            string custom = configuration.CustomCharacters ?? string.Empty;
            // Custom characters beyond the room left after the digits are dropped; they are taken
            // from the front of the string.
            int customCount = Math.Min(custom.Length, length - digitCount);
            int letterCount = length - digitCount - customCount;

            var letters = new StringBuilder();
            // MorePronounceable always starts on a consonant; otherwise the first letter is a
            // consonant or a vowel at random.
            bool consonant = configuration.MorePronounceable || Next(2) == 0;
            while (letters.Length < letterCount)
            {
                if (!consonant)
                {
                    letters.Append(Pick(Vowels));
                }
                else if (configuration.MorePronounceable)
                {
                    letters.Append(Pick(SimpleConsonants));
                }
                else if (Next(4) == 0 && letterCount - letters.Length >= 3)
                {
                    // A cluster is chosen only while at least three letters remain, so it never
                    // overruns the count and a vowel can still follow it.
                    letters.Append(ConsonantClusters[Next(ConsonantClusters.Length)]);
                }
                else
                {
                    letters.Append(Pick(Consonants));
                }
                consonant = !consonant;
            }
            // Keeps the letter run at exactly letterCount characters.
            letters.Length = letterCount;

            // Case is applied to the letters only, before the custom characters and digits are
            // added, so those are never changed.
            var result = new List<char>(ApplyCase(letters.ToString(), configuration.PronounceableCaseMode));
            for (int i = 0; i < customCount; i++)
            {
                // The insert index ranges from 0 to Count inclusive, so a custom character can
                // land first or last.
                result.Insert(Next(result.Count + 1), custom[i]);
            }
            for (int i = 0; i < digitCount; i++)
            {
                // Digits are appended after the inserts, so they always stay at the end.
                result.Add(Pick(DigitCharacters));
            }

            return new string(result.ToArray());
        }

        private static string ApplyCase(string letters, PronounceableCaseMode caseMode)
        {
            switch (caseMode)
            {
                case PronounceableCaseMode.Uppercase:
                    return letters.ToUpperInvariant();
                case PronounceableCaseMode.FirstLetterUppercase:
                    // Only the first character is raised to uppercase; the rest stay lowercase.
                    return letters.Length == 0 ? letters : char.ToUpperInvariant(letters[0]) + letters.Substring(1);
                case PronounceableCaseMode.RandomCase:
                    var chars = letters.ToCharArray();
                    for (int i = 0; i < chars.Length; i++)
                    {
                        // Each letter is raised with even odds, on its own draw.
                        if (Next(2) == 0)
                        {
                            chars[i] = char.ToUpperInvariant(chars[i]);
                        }
                    }
                    return new string(chars);
                default:
                    return letters;
            }
        }

        private static string GenerateReadable(PasswordConfiguration configuration)
        {
            var result = new StringBuilder();
            // Example: Syllables 3, Numerics 2 and Symbols 1 give six letters alternating
            // consonant and vowel with the first capitalised, then two digits and one symbol, 9
            // characters in all. Zero syllables skip the capital.
            for (int i = 0; i < configuration.Syllables; i++)
            {
                result.Append(Pick(SimpleConsonants)).Append(Pick(Vowels));
            }
            if (result.Length > 0)
            {
                result[0] = char.ToUpperInvariant(result[0]);
            }
            for (int i = 0; i < configuration.Numerics; i++)
            {
                result.Append(Pick(ReadableDigits));
            }
            for (int i = 0; i < configuration.Symbols; i++)
            {
                result.Append(Pick(ReadableSymbols));
            }

            return result.ToString();
        }

        private static char Pick(string characters)
        {
            // Every set passed in here has at least one character: pattern sets, escapes, literals
            // and the default pool with its fallback.
            return characters[Next(characters.Length)];
        }

        private static void Shuffle(List<char> characters)
        {
            // Works from the end of the list: position i swaps with a random index from 0 to i,
            // which gives every order the same chance.
            for (int i = characters.Count - 1; i > 0; i--)
            {
                int j = Next(i + 1);
                char swap = characters[i];
                characters[i] = characters[j];
                characters[j] = swap;
            }
        }

        /// <summary>
        /// A uniform random integer in [0, max), by rejection so no value is favoured.
        /// </summary>
        private static int Next(int max)
        {
            // With 0 or 1 possible values the answer is 0, and no bytes are drawn.
            if (max <= 1)
            {
                return 0;
            }

            // The values below limit number an exact multiple of max; values at or above it are
            // drawn again, so every remainder has the same number of sources. Example: max 10
            // gives limit 4294967290, which rejects the top six values.
            uint limit = uint.MaxValue - uint.MaxValue % (uint)max;
            var bytes = new byte[4];
            uint value;
            do
            {
                random.GetBytes(bytes);
                // Four random bytes read as one unsigned 32-bit value.
                value = BitConverter.ToUInt32(bytes, 0);
            }
            while (value >= limit);

            return (int)(value % (uint)max);
        }
    }
}
