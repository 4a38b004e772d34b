using System.Collections.Generic;
using System.Text;

/// <summary>
/// UI Text lays its characters out left to right, so Hebrew is stored reversed for display. A
/// left-to-right run starts and ends with a Latin letter or digit and takes in the spaces and
/// punctuation between them; a Hebrew letter or a line break ends it.
/// </summary>
public static class ReverseStr
{
    /// <summary>
    /// Reverses the characters.
    /// </summary>
    public static string Reverse(string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        char[] chars = s.ToCharArray();
        System.Array.Reverse(chars);
        return new string(chars);
    }

    /// <summary>
    /// Reverses the text but keeps each left-to-right run in reading order. The runs are found the
    /// same way in the result, so a second call gives the text back.
    /// </summary>
    public static string CompleteReverse(this string s)
    {
        if (string.IsNullOrEmpty(s))
            return s;
        List<string> tokens = new List<string>();
        int i = 0;
        while (i < s.Length)
        {
            int len = 1;
            if (IsLtr(s[i]))
            {
                // The run ends at its last Latin letter or digit before a Hebrew letter or line
                // break, so trailing spaces and punctuation stay outside it.
                for (int j = i + 1; j < s.Length && !IsBreak(s[j]); j++)
                {
                    if (IsLtr(s[j]))
                        len = j - i + 1;
                }
            }
            tokens.Add(s.Substring(i, len));
            i += len;
        }
        tokens.Reverse();
        return string.Concat(tokens);
    }

    /// <summary>
    /// Word-wraps s at spaces into lines of at most width characters (a longer word gets a line of
    /// its own), reverses each line and joins them top to bottom. Line breaks in s are kept.
    /// </summary>
    public static string CompleteReverse(string s, int width)
    {
        if (s == null)
            return null;
        List<string> lines = new List<string>();
        foreach (string paragraph in s.Replace("\r", string.Empty).Split('\n'))
        {
            string line = null;
            foreach (string word in paragraph.Split(' '))
            {
                if (line == null)
                {
                    line = word;
                }
                else if (line.Length + 1 + word.Length <= width)
                {
                    line += " " + word;
                }
                else
                {
                    lines.Add(line);
                    line = word;
                }
            }
            lines.Add(line);
        }
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i] = CompleteReverse(lines[i]);
        }
        return string.Join("\n", lines);
    }

    /// <summary>
    /// For TextMeshPro texts with isRightToLeftText, which turn the whole text around: each
    /// left-to-right run is reversed so that it reads correctly after the turn, and Hebrew is left
    /// as it is.
    /// </summary>
    public static string RTL(this string s)
    {
        return Reverse(CompleteReverse(s));
    }

    /// <summary>
    /// link gets the text from "www" up to the next white space, or is empty when there is none.
    /// </summary>
    public static string SplitLinkAndReverse(string text, int width, out string link)
    {
        link = string.Empty;
        int idx = text == null ? -1 : text.IndexOf("www");
        if (idx >= 0)
        {
            int end = idx;
            while (end < text.Length && !char.IsWhiteSpace(text[end]))
                end++;
            link = text.Substring(idx, end - idx);
        }
        return CompleteReverse(text, width);
    }

    static bool IsLtr(char c)
    {
        return char.IsLetterOrDigit(c) && !IsRtlBlock(c);
    }

    static bool IsBreak(char c)
    {
        return c == '\n' || c == '\r' || (char.IsLetter(c) && IsRtlBlock(c));
    }

    // Hebrew, Arabic and their presentation forms.
    static bool IsRtlBlock(char c)
    {
        return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
    }
}
