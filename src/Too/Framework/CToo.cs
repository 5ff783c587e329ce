using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// The framework's shared state (the game's ini, clocks, a random generator) and its helpers: text
// parsing (tokens, lines, numbers), small utilities, and the few calls that reach Unity.
internal static class CToo
{
    internal static CTooIni     m_Ini;                              // the game's settings (Tennis.Ini), loaded by CGameSys
    internal static CStopwatch  m_StopWatch     = new CStopwatch(); // to time loadings and processings
    internal static int         m_RandSeed      = Environment.TickCount;

    private static readonly System.Diagnostics.Stopwatch m_Clock = System.Diagnostics.Stopwatch.StartNew();
    private static readonly CRandom m_Random    = NewRandom();
    private static MonoBehaviour m_CoroutineOwner;

    // Real time since the start, in seconds
    internal static double m_SystemTime { get { return m_Clock.Elapsed.TotalSeconds; } }

    // Game time (Unity's), in seconds
    internal static float m_Time { get { return Time.time; } }

    internal static bool m_InBrowser { get { return Application.platform == RuntimePlatform.WebGLPlayer; } }

    private static CRandom NewRandom()
    {
        CRandom r = new CRandom();
        r.SetSeed((uint)m_RandSeed);
        return r;
    }

    // ---------------------------------------------------------------------------------------------
    internal static int Index(bool b)       { return b ? 1 : 0; }
    internal static int OppIndex(bool b)    { return b ? 0 : 1; }

    internal static void Swap<T>(ref T a, ref T b)
    {
        T t = a; a = b; b = t;
    }

    internal static double AsDouble(this short Value) { return Value; }
    internal static int AsInt(this byte Value) { return Value; }
    internal static sbyte AsSByte<T>(this T Value) where T : Enum { return Convert.ToSByte(Value); }

    internal static uint GetMilliseconds() { return unchecked((uint)Environment.TickCount); }

    // Random numbers (not the game's deterministic one, CGameSys.m_Random) --------------------------
    // In [0, 1[
    internal static float Random() { return m_Random.Get(); }

    // In [0, Max[
    internal static int GetRand(int Max) { return (int)(m_Random.Get() * Max); }

    // Mean plus a deviation of at most MaxDelta, half of the draws within AvrDelta (MaxDelta / 2 by
    // default: the deviation is then uniform)
    internal static float GetGaussianNum(float Mean, float MaxDelta, float AvrDelta = -1f)
    {
        if (AvrDelta < 0) AvrDelta = MaxDelta * 0.5f;
        float s = (m_Random.Get() - 0.5f) * 2f;
        if (MaxDelta <= 0 || AvrDelta <= 0) return Mean;
        float Delta = MaxDelta * Mathf.Pow(Mathf.Abs(s), Mathf.Log(AvrDelta / MaxDelta) / Mathf.Log(0.5f));
        return s >= 0 ? Mean + Delta : Mean - Delta;
    }

    // In [0, 1[, always the same for the same Id
    internal static float FastRand(int Id)
    {
        uint x = unchecked((uint)Id * 2654435761u);
        x ^= x >> 15; x = unchecked(x * 2246822519u); x ^= x >> 13;
        return (x >> 8) * (1f / (1 << 24));
    }

    // Text --------------------------------------------------------------------------------------------
    internal static char GetChar(string s, int Index) { return s != null && Index >= 0 && Index < s.Length ? s[Index] : '\0'; }

    internal static char ToLower(char c) { return char.ToLowerInvariant(c); }
    internal static char ToUpper(char c) { return char.ToUpperInvariant(c); }

    private static bool IsBlank(char c)     { return c == ' ' || c == '\t'; }
    private static bool IsEndOfLine(char c) { return c == '\n' || c == '\r'; }

    // Not case-sensitive
    internal static bool StartsWith(string s, string Start, int Offset = 0)
    {
        return s != null && Offset >= 0 && Offset + Start.Length <= s.Length && string.Compare(s, Offset, Start, 0, Start.Length, StringComparison.OrdinalIgnoreCase) == 0;
    }

    internal static bool StartsWithCase(string s, string Start)
    {
        return s != null && s.StartsWith(Start, StringComparison.Ordinal);
    }

    // Offset of the first character that isn't a space or a tab, from Offset (-1 at the text's end)
    internal static int GoTo1stChar(string s, int Offset)
    {
        if (Offset < 0) return -1;
        while (Offset < s.Length && IsBlank(s[Offset])) Offset++;
        return Offset < s.Length ? Offset : -1;
    }

    // Offset of the next line's start (-1 when there is no next line)
    internal static int GoToNextLine(string s, int Offset)
    {
        if (Offset < 0) return -1;
        int i = s.IndexOf('\n', Offset);
        return i >= 0 && i + 1 < s.Length ? i + 1 : -1;
    }

    // The next token from Offset: spaces and tabs separate tokens; "quoted text" is one token when
    // Quotes is set. SameLine: the token must be on the current line (at its end the result is empty).
    // Offset goes past the token; an empty string means there is no more.
    internal static string GetString(string s, ref int Offset, bool SameLine = true, bool Quotes = true)
    {
        if (s == null || Offset < 0) return string.Empty;
        int i = Offset;
        while (i < s.Length && (IsBlank(s[i]) || (!SameLine && IsEndOfLine(s[i])))) i++;
        if (i >= s.Length || IsEndOfLine(s[i]))
        {
            Offset = i;
            return string.Empty;
        }
        int Start = i;
        string Token;
        if (Quotes && s[i] == '"')
        {
            int End = s.IndexOf('"', i + 1);
            if (End < 0) End = s.Length;
            Token = s.Substring(i + 1, End - i - 1);
            i = Math.Min(s.Length, End + 1);
        }
        else
        {
            while (i < s.Length && !IsBlank(s[i]) && !IsEndOfLine(s[i])) i++;
            Token = s.Substring(Start, i - Start);
        }
        Offset = i;
        return Token;
    }

    // The rest of the line from Offset, up to Stop ('\uffff': none), trimmed when Trim is set; Offset
    // goes to the next line's start (or the text's end)
    internal static string GetLine(string s, ref int Offset, bool Trim = true, char Stop = '\uffff')
    {
        if (s == null || Offset < 0 || Offset >= s.Length) return string.Empty;
        int End = Offset;
        while (End < s.Length && !IsEndOfLine(s[End]) && s[End] != Stop) End++;
        string Line = s.Substring(Offset, End - Offset);
        int Next = s.IndexOf('\n', End);
        Offset = Next >= 0 ? Next + 1 : s.Length;
        return Trim ? Line.Trim() : Line;
    }

    internal static string[] GetAllLine(string s)
    {
        string[] Lines = s.Replace("\r", string.Empty).Split('\n');
        if (Lines.Length > 1 && Lines[Lines.Length - 1].Length == 0) Array.Resize(ref Lines, Lines.Length - 1);
        return Lines;
    }

    // The tokens between the separators, trimmed; with a space or a tab for separator, several in a row
    // count as one. No token in an empty text
    internal static string[] GetToken(string s, char Separator)
    {
        if (s == null || s.Trim().Length == 0) return new string[0];
        string[] Tokens = s.Trim().Split(Separator);
        List<string> List = new List<string>(Tokens.Length);
        foreach (string t in Tokens)
        {
            string Token = t.Trim();
            if (Token.Length > 0 || !IsBlank(Separator)) List.Add(Token);
        }
        return List.ToArray();
    }

    // How many c in [From, To[
    internal static int CountChar(string s, char c, int From, int To)
    {
        int n = 0;
        for (int i = Math.Max(0, From); i < Math.Min(To, s.Length); i++) if (s[i] == c) n++;
        return n;
    }

    internal static string RemoveChar(string s, char c) { return s.Replace(c.ToString(), string.Empty); }

    internal static string RemoveChars(string s, params char[] Chars)
    {
        foreach (char c in Chars) s = RemoveChar(s, c);
        return s;
    }

    // Removes the comments: "//" to the line's end (LineComment), "/* */" (BlockComment), ';' to the
    // line's end (SemiColon); EmptyLines also removes the lines left empty
    internal static string RemoveComment(string s, bool LineComment = true, bool BlockComment = true, bool EmptyLines = false, bool SemiColon = false)
    {
        StringBuilder Out = new StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (BlockComment && c == '/' && GetChar(s, i + 1) == '*')
            {
                int End = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                i = End < 0 ? s.Length : End + 1;
                continue;
            }
            if ((LineComment && c == '/' && GetChar(s, i + 1) == '/') || (SemiColon && c == ';'))
            {
                while (i + 1 < s.Length && !IsEndOfLine(s[i + 1])) i++;
                continue;
            }
            Out.Append(c);
        }
        if (!EmptyLines) return Out.ToString();
        StringBuilder Kept = new StringBuilder(Out.Length);
        foreach (string Line in Out.ToString().Replace("\r", string.Empty).Split('\n'))
        {
            if (Line.Trim().Length > 0) Kept.Append(Line).Append('\n');
        }
        return Kept.ToString();
    }

    // Numbers ---------------------------------------------------------------------------------------
    // The integer at Offset (after spaces or tabs), 0 when there is none
    internal static int ParseInt(string s, int Offset = 0)
    {
        if (s == null || Offset < 0) return 0;
        int i = Offset;
        while (i < s.Length && IsBlank(s[i])) i++;
        bool Negative = i < s.Length && s[i] == '-';
        if (i < s.Length && (s[i] == '-' || s[i] == '+')) i++;
        long Value = 0;
        while (i < s.Length && s[i] >= '0' && s[i] <= '9' && Value <= int.MaxValue) Value = Value * 10 + (s[i++] - '0');
        return (int)Math.Min(int.MaxValue, Negative ? -Value : Value);
    }

    // 0 when the text isn't a number
    internal static float ParseFloat(string s)
    {
        float f = 0;
        CMath.ParseFloat(s, ref f);
        return f;
    }

    // "x y z", each as CTooFloat parses it
    internal static SPointTF ParseSPointTF(string s)
    {
        string[] t = GetToken(s, ' ');
        SPointTF p = new SPointTF();
        for (int i = 0; i < 3 && i < t.Length; i++) p[i] = CTooFloat.Parse(t[i]);
        return p;
    }

    // Hexadecimal, with or without "0x"; Value is left as it is when the text isn't one
    internal static bool TryParseHex(string s, ref long Value)
    {
        if (s == null) return false;
        string t = s.Trim();
        if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) t = t.Substring(2);
        ulong v;
        if (!ulong.TryParse(t, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) return false;
        Value = unchecked((long)v);
        return true;
    }

    // 1234567 => "1,234,567" (+ Suffix)
    internal static string FormatNumber(long Value, string Suffix = null)
    {
        return Value.ToString("#,0", CultureInfo.InvariantCulture) + Suffix;
    }

    // An ini key padded for the "Key =\tValue" lines the game writes
    internal static string GetPadded(string Name) { return Name.PadRight(16); }

    // A whole "Key =\tValue" line
    internal static string GetPadded(string Name, object Value)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0}=\t{1}\r\n", GetPadded(Name), Value);
    }

    // Unity -----------------------------------------------------------------------------------------
    internal static string GetLogFilename() { return Application.consoleLogPath; }

    // Opens a folder or a file (Local) or an address with what the system uses for it
    internal static void ShellOpen(string Path, bool Local = false)
    {
        Application.OpenURL(Local ? "file://" + Path : Path);
    }

    internal static void SetLayerRecursively(this Transform t, int Layer)
    {
        t.gameObject.layer = Layer;
        for (int i = 0; i < t.childCount; i++) SetLayerRecursively(t.GetChild(i), Layer);
    }

    // Runs a coroutine for an object that isn't a MonoBehaviour, on the game's one
    internal static void StartCoroutine(IEnumerator Routine)
    {
        if (m_CoroutineOwner == null) m_CoroutineOwner = CGameSys.m_pCurrent;
        m_CoroutineOwner.StartCoroutine(Routine);
    }

    internal static void Destroy<T>(ref T Obj) where T : UnityEngine.Object
    {
        if (Obj != null) UnityEngine.Object.Destroy(Obj);
        Obj = null;
    }

    // Frees a texture (or any object): an asset is unloaded, an object made by the game destroyed
    internal static void Free<T>(ref T Obj, bool IsAsset) where T : UnityEngine.Object
    {
        if (Obj != null)
        {
            if (IsAsset) Resources.UnloadAsset(Obj);
            else UnityEngine.Object.Destroy(Obj);
        }
        Obj = null;
    }

    // Pixels of a texture's pixel array (GetPixels32), x and y from its bottom left
    internal static Color GetPixel(Texture2D Tex, Color32[] Data, int x, int y)     { return Data[y * Tex.width + x]; }
    internal static Color32 GetPixel32(Texture2D Tex, Color32[] Data, int x, int y) { return Data[y * Tex.width + x]; }
    internal static void SetPixel(Texture2D Tex, Color32[] Data, int x, int y, Color32 c) { Data[y * Tex.width + x] = c; }
}
