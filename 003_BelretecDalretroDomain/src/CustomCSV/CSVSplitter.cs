/*
 * Splits one line of delimited text into fields, leaving delimiters that sit inside
 * qualifier-enclosed text intact. The string overload checks its arguments and reduces each to a
 * single character. It then hands off to the char overload, which does the regex split, the
 * optional qualifier stripping and the all-blank check.
 */
using System.Text.RegularExpressions;

namespace Belretec.Dalretro.Domain.CustomCSV;

public static class CSVSplitter
{
    /// <summary>
    /// Only the first character of delimiter and qualifier is used, so "||" behaves like "|". A
    /// blank qualifier means no quoting at all.
    /// </summary>
    public static List<string> SplitText(this string text, string delimiter, string qualifier, bool stripQualifierFromResult, bool ignoreEmpty)
    {
        // A null, empty or whitespace delimiter yields null. The one exception is a tab, which
        // IsNullOrWhiteSpace would otherwise reject, so a single space is not accepted as a
        // delimiter.
        if (string.IsNullOrWhiteSpace(delimiter) && delimiter != "\t")
            return null;

        if (string.IsNullOrWhiteSpace(qualifier))
            return SplitText(text, delimiter[0], null, stripQualifierFromResult, ignoreEmpty);

        return SplitText(text, delimiter[0], qualifier[0], stripQualifierFromResult, ignoreEmpty);
    }

    public static List<string> SplitText(this string text, char delimiter, char? qualifier, bool stripQualifierFromResult, bool ignoreEmpty)
    {
        char quote = qualifier ?? '\0';
        // The delimiter only matches when the rest of the line holds an even number of qualifiers,
        // that is, when it lies outside quotes. With a comma and a double quote, a,"b,c",d splits
        // into a, "b,c" and d. With no qualifier, the NUL character is used as the quote
        // character, so in ordinary text every delimiter splits.
        string regexSplitString = $"{Regex.Escape(delimiter.ToString())}(?=(?:[^{Regex.Escape(quote.ToString())}]*{Regex.Escape(quote.ToString())}[^{Regex.Escape(quote.ToString())}]*{Regex.Escape(quote.ToString())})*(?![^{Regex.Escape(quote.ToString())}]*{Regex.Escape(quote.ToString())}))";
        var result = Regex.Split(text, regexSplitString);

        if (stripQualifierFromResult)
            result = result.Select(s => s.Trim().Trim(quote)).ToArray();

        // A result in which every part is blank, such as an empty line or a line of bare
        // delimiters, becomes null instead of a list.
        if (ignoreEmpty)
        {
            if (result.Length == 1 && string.IsNullOrWhiteSpace(result[0]))
                return null;
            else if (result.Where(o => !string.IsNullOrWhiteSpace(o)).Count() == 0)
                return null;
        }

        return result.ToList();
    }
}
