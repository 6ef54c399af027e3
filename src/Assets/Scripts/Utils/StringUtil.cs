using System.Text;

// Global namespace, as its callers name it (no own namespace is seen by all of them).
public static class StringUtil
{
    // "SwapAbilities" with " " gives "Swap Abilities": the separator goes before every capital letter but the first.
    public static string InsertCharacterBeforeCaps(string text, string separator)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        var builder = new StringBuilder(text.Length * 2);
        for (int i = 0; i < text.Length; i++)
        {
            if (i > 0 && char.IsUpper(text[i]))
            {
                builder.Append(separator);
            }

            builder.Append(text[i]);
        }

        return builder.ToString();
    }
}
