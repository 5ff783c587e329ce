using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// The framework's ini file: "[Section]" headers and "Key=Value" lines; a line starting with ';' or "//"
// is a comment. Names are case-insensitive. The file keeps its lines in order, with its comments,
// and is written back the same way (new sections and entries are added at their section's end).
// Sections are chained newest first (CChain): GetLastSection() is the first one of the file and m_Prev
// walks on in the file's order; entries likewise (m_Entry is the newest, GetLastEntry() the first).
internal class CTooIni
{
    internal string         m_FileName;
    internal CChain         m_Section           = new CChain();

    private readonly Dictionary<string, CSection> m_SectionDic = new Dictionary<string, CSection>(StringComparer.OrdinalIgnoreCase);
    private readonly List<string> m_Head        = new List<string>();  // lines before the first section
    private readonly bool   m_Duplicates;
    private bool            m_Found;
    private string          m_NewLine           = "\r\n";

    // ---------------------------------------------------------------------------------------------
    // An entry: its text value, as read or set
    internal class CEntry : CChainElement
    {
        internal string     m_Name;
        internal string     m_Value;
        internal CSection   m_Section;
        internal string     m_Line;         // the file's line, while the value is the one read

        internal CEntry(CSection Section, string Name, string Value, string Line)
        {
            m_Section = Section; m_Name = Name; m_Value = Value; m_Line = Line;
        }

        // Warn: a warning when the value isn't a number
        internal double GetValue(bool Warn = false)
        {
            double v;
            if (ParseNumber(m_Value, out v)) return v;
            if (Warn) Debug.LogWarningFormat("Warning: '{0}={1}' in [{2}] is not a number\n", m_Name, m_Value, m_Section.m_Name);
            return 0;
        }

        internal int GetInt(bool Warn = false) { return ToInt(GetValue(Warn)); }

        // Warn: a warning when the value is empty
        internal string GetString(string Default = null, bool Warn = false)
        {
            if (!string.IsNullOrEmpty(m_Value)) return m_Value;
            if (Warn) Debug.LogWarningFormat("Warning: '{0}' in [{1}] has no value\n", m_Name, m_Section.m_Name);
            return Default;
        }

        internal void SetValue(string Value)
        {
            if (Value == m_Value) return;
            m_Value = Value;
            m_Line = null;
        }

        internal void SetValue(double Value)    { SetValue(FormatNumber(Value)); }
    }

    // ---------------------------------------------------------------------------------------------
    // A section: its entries, chained and by name, and its lines (entries, comments, blank lines)
    internal class CSection : CChainElement
    {
        internal string     m_Name;
        internal CEntry     m_Entry;
        internal Dictionary<string, CEntry> m_EntryDic = new Dictionary<string, CEntry>(StringComparer.OrdinalIgnoreCase);
        internal bool       m_DoNotSave;
        internal string     m_Header;       // the file's header line
        internal readonly List<object> m_Lines = new List<object>();   // CEntry, or the text of another line

        internal CSection(string Name, string Header) { m_Name = Name; m_Header = Header; }

        internal CEntry FindEntry(string Name)
        {
            CEntry e;
            return m_EntryDic.TryGetValue(Name, out e) ? e : null;
        }

        internal CEntry GetLastEntry()
        {
            CEntry e = m_Entry;
            while (e != null && e.m_Next != null) e = e.m_Next as CEntry;
            return e;
        }

        internal CEntry AddEntry(string Name, string Value, string Line)
        {
            CEntry e = new CEntry(this, Name, Value, Line);
            e.m_Next = m_Entry;
            if (m_Entry != null) m_Entry.m_Prev = e;
            m_Entry = e;
            m_EntryDic[Name] = e;
            if (Line != null)
            {
                m_Lines.Add(e);
            }
            else
            {   // after the section's last line that isn't blank
                int i = m_Lines.Count;
                while (i > 0 && m_Lines[i - 1] is string && ((string)m_Lines[i - 1]).Trim().Length == 0) i--;
                m_Lines.Insert(i, e);
            }
            return e;
        }

        // The entry, created with its default when Create asks for it (null otherwise)
        private CEntry Get(string Key, bool Create, string Default)
        {
            CEntry e = FindEntry(Key);
            if (e == null && Create && Default != null) e = AddEntry(Key, Default, null);
            return e;
        }

        internal int GetInt(string Key, int Default = 0, bool Create = false)
        {
            CEntry e = Get(Key, Create, Default.ToString(CultureInfo.InvariantCulture));
            double v;
            return e != null && ParseNumber(e.m_Value, out v) ? ToInt(v) : Default;
        }

        internal long GetLong(string Key, long Default = 0, bool Create = false)
        {
            CEntry e = Get(Key, Create, Default.ToString(CultureInfo.InvariantCulture));
            double v;
            return e != null && ParseNumber(e.m_Value, out v) ? (long)v : Default;
        }

        internal double GetDouble(string Key, double Default = 0, bool Create = false)
        {
            CEntry e = Get(Key, Create, FormatNumber(Default));
            double v;
            return e != null && ParseNumber(e.m_Value, out v) ? v : Default;
        }

        internal float GetFloat(string Key, float Default = 0, bool Create = false)
        {
            return (float)GetDouble(Key, Default, Create);
        }

        internal bool GetBool(string Key, bool Default = false, bool Create = false)
        {
            CEntry e = Get(Key, Create, Default ? "1" : "0");
            if (e == null) return Default;
            double v;
            if (ParseNumber(e.m_Value, out v)) return v != 0;
            if (string.Equals(e.m_Value, "true", StringComparison.OrdinalIgnoreCase)) return true;
            if (string.Equals(e.m_Value, "false", StringComparison.OrdinalIgnoreCase)) return false;
            return Default;
        }

        internal string GetString(string Key, string Default = null, bool Create = false)
        {
            CEntry e = Get(Key, Create, Default);
            return e != null ? e.m_Value : Default;
        }

        // Ini: the ini holding the section, as the callers give it (the entry lives in the section)
        internal void SetValue(string Key, string Value, CTooIni Ini = null)
        {
            CEntry e = FindEntry(Key);
            if (e == null) AddEntry(Key, Value, null);
            else e.SetValue(Value);
        }

        internal void SetValue(string Key, double Value, CTooIni Ini = null)   { SetValue(Key, FormatNumber(Value), Ini); }
        internal void SetValue(string Key, bool Value, CTooIni Ini = null)     { SetValue(Key, Value ? "1" : "0", Ini); }
    }

    // ---------------------------------------------------------------------------------------------
    // Warn: a warning when the file can't be found. Duplicates: a section named again is a section of
    // its own (banks: one record per section); otherwise its entries join the first one.
    internal CTooIni(string FileName, bool Warn = true, bool Duplicates = true)
    {
        m_FileName = FileName;
        m_Duplicates = Duplicates;
        string Text = CTooFile.ReadAllFile(FileName);
        m_Found = Text != null;
        if (Text == null)
        {
            if (Warn) Debug.LogWarningFormat("Warning: can't find ini file '{0}'\n", FileName);
            return;
        }
        Parse(Text);
    }

    private void Parse(string Text)
    {
        if (Text.IndexOf("\r\n", StringComparison.Ordinal) < 0 && Text.IndexOf('\n') >= 0) m_NewLine = "\n";
        string[] Lines = Text.Replace("\r\n", "\n").Split('\n');
        int NbLine = Lines.Length;
        if (NbLine > 0 && Lines[NbLine - 1].Length == 0) NbLine--;     // the file's last line break
        CSection Section = null;
        for (int i = 0; i < NbLine; i++)
        {
            string Line = Lines[i];
            string t = Line.Trim();
            int End = t.IndexOf(']');
            if (t.StartsWith("[", StringComparison.Ordinal) && End > 0)
            {
                string Name = t.Substring(1, End - 1).Trim();
                Section = m_Duplicates ? null : FindSection(Name);
                if (Section == null) Section = AddSection(Name, Line);
                continue;
            }
            int Equal = t.IndexOf('=');
            if (Section == null || Equal <= 0 || t[0] == ';' || t.StartsWith("//", StringComparison.Ordinal))
            {
                if (Section == null) m_Head.Add(Line);
                else Section.m_Lines.Add(Line);
                continue;
            }
            string Key = t.Substring(0, Equal).Trim();
            string Value = t.Substring(Equal + 1).Trim();
            CEntry e = Section.FindEntry(Key);
            if (e != null) e.SetValue(Value);      // named twice: the last value is the one
            else Section.AddEntry(Key, Value, Line);
        }
    }

    private CSection AddSection(string Name, string Header)
    {
        CSection s = new CSection(Name, Header);
        m_Section.AddFirst(s);
        if (!m_SectionDic.ContainsKey(Name)) m_SectionDic[Name] = s;
        return s;
    }

    // ---------------------------------------------------------------------------------------------
    internal bool Found() { return m_Found; }

    internal CSection Get1stSection()   { return m_Section.m_First as CSection; }
    internal CSection GetLastSection()  { return m_Section.GetLast() as CSection; }

    // Create: a missing section is added. DoNotSave: the section isn't written by Save (it holds what
    // the game shows, not settings)
    internal CSection FindSection(string Name, bool Create = false, bool DoNotSave = false)
    {
        CSection s;
        if (Name == null) return null;
        if (!m_SectionDic.TryGetValue(Name, out s))
        {
            if (!Create) return null;
            s = AddSection(Name, null);
        }
        if (DoNotSave) s.m_DoNotSave = true;
        return s;
    }

    internal CSection SetSectionDoNotSave(string Name, bool DoNotSave = true, bool Create = true)
    {
        CSection s = FindSection(Name, Create);
        if (s != null) s.m_DoNotSave = DoNotSave;
        return s;
    }

    // ---------------------------------------------------------------------------------------------
    // Create: a missing key (and its section) is added with the default
    internal int GetInt(string Section, string Key, int Default = 0, bool Create = false)
    {
        CSection s = FindSection(Section, Create);
        return s != null ? s.GetInt(Key, Default, Create) : Default;
    }

    internal float GetFloat(string Section, string Key, float Default = 0, bool Create = false)
    {
        CSection s = FindSection(Section, Create);
        return s != null ? s.GetFloat(Key, Default, Create) : Default;
    }

    internal double GetDouble(string Section, string Key, double Default = 0, bool Create = false)
    {
        CSection s = FindSection(Section, Create);
        return s != null ? s.GetDouble(Key, Default, Create) : Default;
    }

    internal bool GetBool(string Section, string Key, bool Default = false, bool Create = false)
    {
        CSection s = FindSection(Section, Create);
        return s != null ? s.GetBool(Key, Default, Create) : Default;
    }

    internal string GetString(string Section, string Key, string Default = null, bool Create = false)
    {
        CSection s = FindSection(Section, Create);
        return s != null ? s.GetString(Key, Default, Create) : Default;
    }

    internal void SetValue(string Section, string Key, string Value)    { FindSection(Section, true).SetValue(Key, Value, this); }
    internal void SetValue(string Section, string Key, double Value)    { FindSection(Section, true).SetValue(Key, Value, this); }
    internal void SetValue(string Section, string Key, bool Value)      { FindSection(Section, true).SetValue(Key, Value, this); }

    // ---------------------------------------------------------------------------------------------
    // Writes the ini back to its file: its lines in their order, comments included
    internal void Save()
    {
        StringBuilder Out = new StringBuilder();
        foreach (string Line in m_Head) Out.Append(Line).Append(m_NewLine);
        for (CSection s = GetLastSection(); s != null; s = s.m_Prev as CSection)
        {
            if (s.m_DoNotSave) continue;
            if (s.m_Header == null && Out.Length > 0 && !EndsWithBlankLine(Out)) Out.Append(m_NewLine);
            Out.Append(s.m_Header ?? "[" + s.m_Name + "]").Append(m_NewLine);
            foreach (object Line in s.m_Lines)
            {
                CEntry e = Line as CEntry;
                Out.Append(e == null ? (string)Line : (e.m_Line ?? e.m_Name + "=" + e.m_Value)).Append(m_NewLine);
            }
        }
        CTooTextFile File = CTooFile.CreateText(m_FileName, true);
        if (File == null)
        {
            Debug.LogWarningFormat("Warning: can't save ini file '{0}'\n", m_FileName);
            return;
        }
        File.WriteString(Out.ToString());
        File.Close();
    }

    private bool EndsWithBlankLine(StringBuilder Out)
    {
        string s = Out.ToString();
        return s.EndsWith(m_NewLine + m_NewLine, StringComparison.Ordinal);
    }

    // ---------------------------------------------------------------------------------------------
    // Numbers: decimal (invariant culture) or hexadecimal with "0x"
    internal static bool ParseNumber(string Text, out double Value)
    {
        Value = 0;
        if (Text == null) return false;
        string t = Text.Trim();
        if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            ulong h;
            if (!ulong.TryParse(t.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h)) return false;
            Value = h;
            return true;
        }
        return double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out Value);
    }

    private static int ToInt(double Value) { return unchecked((int)(long)Value); }

    // Whole numbers without decimals; others as the float or double they are, in their shortest form
    internal static string FormatNumber(double Value)
    {
        if (Value == Math.Floor(Value) && Math.Abs(Value) < 1e15) return ((long)Value).ToString(CultureInfo.InvariantCulture);
        if ((float)Value == Value) return ((float)Value).ToString(CultureInfo.InvariantCulture);
        return Value.ToString(CultureInfo.InvariantCulture);
    }
}
