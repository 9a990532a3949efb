using System;

namespace MireVio.DownloadableUpdates {
    /// <summary>
    /// A version of the form major.minor.patch with an optional -suffix (a pre-release or dev build).
    /// </summary>
    [Serializable]
    public struct SemanticVersion {
        public int major;
        public int minor;
        public int patch;
        public string suffix;

        public string Value {
            get { return ToString(); }
        }

        public static explicit operator SemanticVersion(string value) {
            if (string.IsNullOrWhiteSpace(value))
                throw new FormatException("Empty version string.");

            SemanticVersion result = default;
            // Splits only at the first '-', so "1.0.0-rc-2" keeps "rc-2" as its suffix.
            string[] parts = value.Trim().Split(new[] { '-' }, 2);
            string[] numbers = parts[0].Split('.');
            if (numbers.Length > 3)
                throw new FormatException("Not a semantic version: " + value);

            // Missing parts default to 0 and a part that is not a number throws FormatException:
            // "2.1-rc1" gives 2, 1, 0 and "rc1", and ToString gives "2.1.0-rc1".
            result.major = int.Parse(numbers[0]);
            result.minor = numbers.Length > 1 ? int.Parse(numbers[1]) : 0;
            result.patch = numbers.Length > 2 ? int.Parse(numbers[2]) : 0;
            result.suffix = parts.Length > 1 ? parts[1] : null;
            return result;
        }

        public override string ToString() {
            string text = major + "." + minor + "." + patch;
            // A null or empty suffix prints no dash.
            return string.IsNullOrEmpty(suffix) ? text : text + "-" + suffix;
        }
    }
}
