using System.Linq;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The four ways the password generator builds a password.
    /// </summary>
    public enum PasswordGeneratorMode
    {
        Default,
        Pattern,
        Pronounceable,
        Readable
    }

    /// <summary>
    /// Letter case applied to a pronounceable password.
    /// </summary>
    public enum PronounceableCaseMode
    {
        Lowercase,
        Uppercase,
        FirstLetterUppercase,
        RandomCase
    }

    /// <summary>
    /// Minimum counts a password must meet: its length and the number of characters of each class.
    /// </summary>
    public class PasswordComplexity
    {
        public int MinimumLengthCount { get; set; } = 12;

        public int MinimumLowerCaseCount { get; set; } = 1;

        public int MinimumUpperCaseCount { get; set; } = 1;

        public int MinimumNumericCount { get; set; } = 1;

        public int MinimumSymbolCount { get; set; } = 1;
    }

    /// <summary>
    /// Settings of the password generator for every mode; Mode chooses which of them apply (see
    /// PasswordGeneratorManager.Generate). Some fields are shared between modes: Length by Default and
    /// Pronounceable, IncludeDigits by Default (derived from DigitsMin) and Pronounceable.
    /// </summary>
    public class PasswordConfiguration
    {
        public PasswordGeneratorMode Mode { get; set; } = PasswordGeneratorMode.Default;

        /// <summary>
        /// Password length for the Default and Pronounceable modes.
        /// </summary>
        public int Length { get; set; } = 12;

        /// <summary>
        /// The Default mode's minimums as a complexity object; the Default view keeps it equal to the
        /// flat fields below.
        /// </summary>
        public PasswordComplexity Complexity { get; set; } = new PasswordComplexity();

        public bool IncludeLowerCase { get; set; } = true;

        public bool IncludeUpperCase { get; set; } = true;

        public bool IncludeDigits { get; set; } = true;

        public bool IncludeSpecialChar { get; set; } = true;

        public int LowerCaseMin { get; set; } = 1;

        public int UpperCaseMin { get; set; } = 1;

        public int DigitsMin { get; set; } = 1;

        public int SpecialCharMin { get; set; } = 1;

        /// <summary>
        /// Pattern mode: the pattern (syntax in PasswordGeneratorManager) and whether the generated
        /// characters are shuffled afterwards.
        /// </summary>
        public string Pattern { get; set; } = "Aaaa-nnnn-ss";

        public bool PatternShuffleCharacters { get; set; }

        /// <summary>
        /// Pronounceable mode: case, a stricter consonant/vowel alternation, and extra characters that
        /// are each placed once in the password.
        /// </summary>
        public PronounceableCaseMode PronounceableCaseMode { get; set; } = PronounceableCaseMode.Lowercase;

        public bool MorePronounceable { get; set; }

        public string CustomCharacters { get; set; } = string.Empty;

        /// <summary>
        /// Readable mode: number of syllables, then of digits and of symbols that follow them.
        /// </summary>
        public int Syllables { get; set; } = 4;

        public int Numerics { get; set; } = 2;

        public int Symbols { get; set; } = 1;

        /// <summary>
        /// A copy that shares nothing with this configuration.
        /// </summary>
        public PasswordConfiguration Clone()
        {
            var clone = (PasswordConfiguration)MemberwiseClone();
            if (Complexity != null)
            {
                clone.Complexity = new PasswordComplexity
                {
                    MinimumLengthCount = Complexity.MinimumLengthCount,
                    MinimumLowerCaseCount = Complexity.MinimumLowerCaseCount,
                    MinimumUpperCaseCount = Complexity.MinimumUpperCaseCount,
                    MinimumNumericCount = Complexity.MinimumNumericCount,
                    MinimumSymbolCount = Complexity.MinimumSymbolCount
                };
            }

            return clone;
        }
    }

    /// <summary>
    /// The password generator's saved options: the last used settings and the recently used patterns.
    /// </summary>
    public class PasswordGeneratorOptions
    {
        public const int MaxMRUPatterns = 10;

        public PasswordConfiguration Configuration { get; set; } = new PasswordConfiguration();

        /// <summary>
        /// Recently used patterns, most recent first, at most MaxMRUPatterns.
        /// </summary>
        [XmlArrayItem("Pattern")]
        public string[] MRUPatternArray { get; set; } = new string[0];

        /// <summary>
        /// Puts the pattern first in MRUPatternArray, removing an earlier copy and the oldest entries
        /// beyond the cap; an empty pattern is ignored.
        /// </summary>
        public void RememberPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return;
            }

            MRUPatternArray = new[] { pattern }
                .Concat((MRUPatternArray ?? new string[0]).Where(p => p != pattern))
                .Take(MaxMRUPatterns)
                .ToArray();
        }
    }
}
