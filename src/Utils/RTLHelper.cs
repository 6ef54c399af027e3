using System.Linq;

/// <summary>
/// Utility class for handling RTL language support
/// </summary>
public static class RTLHelper
{
    // Unicode value of the first character that is considered RTL
    private const int FIRST_RTL_CHARACTER_NUMBER = 1488;

    // Unicode value of the last character that is considered RTL
    private const int LAST_RTL_CHARACTER_NUMBER = 1791;

    /// <summary>
    /// Returns whether the provided char is considered an RTL character or not
    /// </summary>
    /// <param name="c">The char that needs to be checked</param>
    /// <returns>Boolean describing if the given char is RTL or not</returns>
    public static bool IsRTLChar(char c)
    {
        // Both bounds are inclusive.
        return c >= FIRST_RTL_CHARACTER_NUMBER && c <= LAST_RTL_CHARACTER_NUMBER;
    }

    /// <summary>
    /// Reverses the provided string if it starts with an RTL word
    /// </summary>
    /// <param name="input">The string that needs to be checked</param>
    /// <returns>The given string reversed if it is an RTL string otherwise the given string</returns>
    public static string ReverseIfRTL(string input)
    {
        // Only the first character decides. A string that starts RTL is reversed whole, including
        // any LTR words or digits inside it. Null and empty strings come back unchanged.
        if (string.IsNullOrEmpty(input) || !IsRTLChar(input[0]))
        {
            return input;
        }

        return new string(input.Reverse().ToArray());
    }
}
