// Stand-in for the CMS framework (Elvavex): string helpers (also as string extensions).
using System.Collections;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Elvavex.Helpers;

public static class StringHelper
{
    /// <summary>Lower-case ASCII key: diacritics removed, other characters turned into '-' ("Černá Barva" → "cerna-barva").</summary>
    public static string FormatAsClassname(this string? value)
    {
        var sb = new StringBuilder();
        foreach (var ch in (value ?? "").Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) == UnicodeCategory.NonSpacingMark) continue;
            sb.Append(char.IsAsciiLetterOrDigit(ch) || ch == '_' ? char.ToLowerInvariant(ch) : '-');
        }
        return Regex.Replace(sb.ToString(), "-+", "-").Trim('-');
    }

    public static bool IsNullOrEmpty(this string? value, bool whitespace = false)
        => whitespace ? string.IsNullOrWhiteSpace(value) : string.IsNullOrEmpty(value);

    /// <summary>The value, or <paramref name="defaultValue"/> when it is null or empty (or white space).</summary>
    public static string? NullOrEmpty(this string? value, string? defaultValue, bool whitespace = false)
        => value.IsNullOrEmpty(whitespace) ? defaultValue : value;

    private static readonly Regex placeholder = new(@"\{([A-Za-z_][\w\.]*)(?::([^{}]*))?\}");

    /// <summary>
    /// Fills {Property}, {Nested.Property} and {Property:format} from the model; unknown names stay as written.
    /// <paramref name="encode"/> (e.g. HTML encoding) is applied to each filled placeholder.
    /// </summary>
    public static string FillPlaceholders(this string? format, object? model, Func<string, string>? encode = null)
        => placeholder.Replace(format ?? "", m => encode == null ? fill(m, model) : encode(fill(m, model)));

    private static string fill(Match m, object? model)
    {
        object? value = model;
        foreach (var name in m.Groups[1].Value.Split('.'))
        {
            if (value == null) break;
            if (value is IDictionary d) { value = d.Contains(name) ? d[name] : null; continue; }
            var p = value.GetType().GetProperty(name);
            if (p == null) return m.Value;
            value = p.GetValue(value);
        }
        return value is IFormattable f && m.Groups[2].Success ? f.ToString(m.Groups[2].Value, CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture) ?? "";
    }
}
