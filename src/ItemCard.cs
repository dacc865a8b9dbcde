/*
 * Provides a weight for weighted card draws and three helpers that read a single field from a
 * pipe-separated definition string. Each helper runs a regex, splits the whole match on colons and
 * parses the second piece. A missing field or a value that fails to parse gives 0 or an empty
 * string.
 */
using System.Globalization;
using System.Text.RegularExpressions;
public class ItemCard
{
    public float frequency;
    protected float ExtractFloat(string src, string rx)
    {
        Match m = Regex.Match(src, rx);
        float ret = 0;
        if (!m.Success)
        {
            return ret;
        }
        // Splits the whole match, not the captured group, so only the text between the first and
        // second colon is used.
        string[] half = m.Value.Split(':');
        if (half.Length < 2)
        {
            return ret;
        }
        // Parses with the invariant culture and allows thousands separators, so |VAL:1,250.5 gives
        // 1250.5. A failed parse leaves 0.
        float.TryParse(half[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret);
        return ret;
    }
    protected int ExtractInt(string src, string rx)
    {
        Match m = Regex.Match(src, rx);
        int ret = 0;
        if (!m.Success)
        {
            return ret;
        }
        string[] half = m.Value.Split(':');
        if (half.Length < 2)
        {
            return ret;
        }
        // Uses the current culture. Text such as 0.5 does not parse as an int, so the result is 0.
        int.TryParse(half[1], out ret);
        return ret;
    }
    protected string ExtractString(string src, string rx)
    {
        Match m = Regex.Match(src, rx);
        if (!m.Success)
        {
            return string.Empty;
        }
        // A value containing a further colon is cut there, so |EQP:a:b gives a.
        string[] half = m.Value.Split(':');
        if (half.Length < 2)
        {
            return string.Empty;
        }
        return half[1];
    }
}
