using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

// The framework's file: a binary file (or a memory one) read and written field by field, little endian,
// and the static helpers for files and paths.
// Paths: a relative name is in the game's data folder (GetBasePath()); an absolute one (the profile's
// files, from CGameSys.AddPathToProfile) is taken as it is. A file read by a relative name is first
// looked for in the mod folders (<data>/Mods/<Mod>/, in their names' order): a modded file wins over
// the base one. Names are matched case-insensitively when the exact name isn't there.
// Chunked files (the World Tour saves): each chunk is a ushort id, an int size, a byte version, then
// size bytes; GetChunkInfo reads a chunk's head.
internal class CTooFile
{
    internal Stream             m_Hd;
    private readonly byte[]     m_Buf = new byte[8];

    internal static bool        m_LastFileIsAnAsset;    // the last texture came from the game's assets (not a file)
    internal static bool        m_OpenFromOutside;      // the last file read came from a mod folder

    private static string       m_BaseKey, m_BasePath;
    private static string       m_ModBase;
    private static CChain       m_ModChain;
    private static AssetBundle  m_Bundle;
    private static bool         m_BundleDiskFirst;

    private static readonly UTF8Encoding m_Utf8 = new UTF8Encoding(false);
    private static readonly string[] m_ImageExt = { ".png", ".jpg" };

    internal CTooFile(Stream Hd) { m_Hd = Hd; }

    // Paths ---------------------------------------------------------------------------------------
    // The game's data folder, with its '/': TEM2_DATA, else the first "data" folder holding Tennis.Ini
    // found from the current folder up
    internal static string GetBasePath()
    {
        string Env = Environment.GetEnvironmentVariable("TEM2_DATA");
        string Cwd = Directory.GetCurrentDirectory();
        string Key = Env + "|" + Cwd;
        if (Key == m_BaseKey) return m_BasePath;
        string Base = null;
        if (!string.IsNullOrEmpty(Env)) Base = Path.GetFullPath(Env);
        for (DirectoryInfo d = new DirectoryInfo(Cwd); Base == null && d != null; d = d.Parent)
        {
            string Data = Path.Combine(d.FullName, "data");
            if (File.Exists(Path.Combine(Data, "Tennis.Ini"))) Base = Data;
        }
        if (Base == null) Base = Path.Combine(Cwd, "data");
        m_BasePath = Base.TrimEnd('/') + "/";
        m_BaseKey = Key;
        return m_BasePath;
    }

    // The mod folders, first one first
    internal static CChain m_ModPath
    {
        get
        {
            string Base = GetBasePath();
            if (m_ModBase != Base)
            {
                m_ModChain = new CChain();
                string ModDir = Base + "Mods/";
                if (Directory.Exists(ModDir))
                {
                    string[] Dirs = Directory.GetDirectories(ModDir);
                    Array.Sort(Dirs, StringComparer.OrdinalIgnoreCase);
                    for (int i = Dirs.Length - 1; i >= 0; i--) m_ModChain.AddFirst(new CModPath(Dirs[i] + "/"));
                }
                m_ModBase = Base;
            }
            return m_ModChain;
        }
    }

    // Where to write Name
    private static string GetFullPath(string Name)
    {
        if (Path.IsPathRooted(Name)) return MatchCase(Name) ?? Name;
        string Full = GetBasePath() + Name;
        return MatchCase(Full) ?? Full;
    }

    // The file or folder of that name, in the case it has on the disk (null when there is none)
    private static string MatchCase(string Full)
    {
        if (File.Exists(Full) || Directory.Exists(Full)) return Full;
        string Root = Path.GetPathRoot(Full);
        string Cur = string.IsNullOrEmpty(Root) ? "." : Root;
        foreach (string Part in Full.Substring(Root.Length).Split('/', '\\'))
        {
            if (Part.Length == 0 || Part == ".") continue;
            string Next = Path.Combine(Cur, Part);
            if (!File.Exists(Next) && !Directory.Exists(Next))
            {
                if (!Directory.Exists(Cur)) return null;
                Next = null;
                foreach (string Entry in Directory.EnumerateFileSystemEntries(Cur))
                {
                    if (string.Equals(Path.GetFileName(Entry), Part, StringComparison.OrdinalIgnoreCase)) { Next = Entry; break; }
                }
                if (Next == null) return null;
            }
            Cur = Next;
        }
        return Cur;
    }

    // The file to read for Name: a modded one, else the base one (null when there is none)
    private static string FindFile(string Name, bool CaseSensitive = false)
    {
        m_OpenFromOutside = false;
        if (string.IsNullOrEmpty(Name)) return null;
        if (Path.IsPathRooted(Name)) return File.Exists(Name) ? Name : (CaseSensitive ? null : MatchFile(Name));
        string Modded = FindModdedFile(Name, CaseSensitive);
        if (Modded != null)
        {
            m_OpenFromOutside = true;
            CGameSys.m_Modded = true;                   // the game runs with a mod's files
            return Modded;
        }
        string Full = GetBasePath() + Name;
        return File.Exists(Full) ? Full : (CaseSensitive ? null : MatchFile(Full));
    }

    private static string MatchFile(string Full)
    {
        string p = MatchCase(Full);
        return p != null && File.Exists(p) ? p : null;
    }

    private static string FindModdedFile(string Name, bool CaseSensitive)
    {
        if (Path.IsPathRooted(Name)) return null;
        for (CModPath Mod = m_ModPath.m_First as CModPath; Mod != null; Mod = Mod.m_Next as CModPath)
        {
            string Full = Mod.m_Path + Name;
            if (File.Exists(Full)) return Full;
            if (!CaseSensitive && (Full = MatchFile(Full)) != null) return Full;
        }
        return null;
    }

    // The file of a mod folder that replaces (or adds) Name; null when no mod has it
    internal static string FindModdedFile(string Name) { return FindModdedFile(Name, false); }

    // CaseSensitive: the name must have the file's exact case (as on case-sensitive systems)
    internal static bool Exist(string Name, bool CaseSensitive = false) { return FindFile(Name, CaseSensitive) != null; }

    internal static string GetName(string Name)
    {
        int i = Name.LastIndexOfAny(new[] { '/', '\\' });
        return i >= 0 ? Name.Substring(i + 1) : Name;
    }

    // NewName in Name's folder
    internal static string PutName(string Name, string NewName)
    {
        int i = Name.LastIndexOfAny(new[] { '/', '\\' });
        return (i >= 0 ? Name.Substring(0, i + 1) : string.Empty) + NewName;
    }

    // Ext (with its '.', or empty) in place of Name's extension
    internal static string PutExt(string Name, string Ext)
    {
        int Slash = Name.LastIndexOfAny(new[] { '/', '\\' });
        int Dot = Name.LastIndexOf('.');
        return (Dot > Slash ? Name.Substring(0, Dot) : Name) + Ext;
    }

    // A name that can be a file's: the characters a file name can't hold become '_'
    internal static string CleanFilename(string Name)
    {
        StringBuilder s = new StringBuilder(Name);
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] < ' ' || "/\\:*?\"<>|".IndexOf(s[i]) >= 0) s[i] = '_';
        }
        return s.ToString();
    }

    // Name numbered (Name0001.ext...) so that no file has it yet; a relative name is in the profile folder
    internal static string GetNumeratedName(string Name, int Max)
    {
        if (!Path.IsPathRooted(Name)) Name = CGameSys.m_DataFolder + Name;   // a file the game writes: in the profile folder
        string Ext = Name.Substring(PutExt(Name, string.Empty).Length);
        string Format = "D" + Max.ToString().Length;
        string NewName = Name;
        for (int n = 1; n <= Max; n++)
        {
            NewName = PutExt(Name, string.Empty) + n.ToString(Format) + Ext;
            if (!File.Exists(NewName)) break;
        }
        return NewName;
    }

    // Files and folders ---------------------------------------------------------------------------
    // EmptyIfMissing: "" instead of null when the file can't be read
    internal static string ReadAllFile(string Name, bool EmptyIfMissing = false)
    {
        string Full = FindFile(Name);
        if (Full == null) return EmptyIfMissing ? string.Empty : null;
        return File.ReadAllText(Full, m_Utf8);
    }

    // The game's own file, never a modded one (null when missing)
    internal static string GetContent(string Name)
    {
        string Full = Path.IsPathRooted(Name) ? Name : MatchFile(GetBasePath() + Name);
        return Full != null && File.Exists(Full) ? File.ReadAllText(Full, m_Utf8) : null;
    }

    internal static void CreateDir(string Name) { Directory.CreateDirectory(GetFullPath(Name)); }

    internal static void Delete(string Name)
    {
        string Full = GetFullPath(Name);
        if (File.Exists(Full)) File.Delete(Full);
    }

    internal static void Rename(string Name, string NewName) { File.Move(GetFullPath(Name), GetFullPath(NewName), true); }

    // Keeps a copy of the file (Name.bak) before it is written again
    internal static void Backup(string Name)
    {
        string Full = FindFile(Name);
        if (Full != null) File.Copy(Full, GetFullPath(Name) + ".bak", true);
    }

    // The files (or folders: Dirs) matching Pattern, in name order; FullPath: with their path
    internal static string[] FindFilesDirect(string Folder, string Pattern, bool FullPath = false, bool Recursive = false, bool Dirs = false)
    {
        string Full = GetFullPath(Folder);
        if (!Directory.Exists(Full)) return new string[0];
        EnumerationOptions Options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive, RecurseSubdirectories = Recursive };
        List<string> Found = new List<string>(Dirs ? Directory.EnumerateDirectories(Full, Pattern, Options) : Directory.EnumerateFiles(Full, Pattern, Options));
        Found.Sort(StringComparer.Ordinal);
        for (int i = 0; i < Found.Count; i++) Found[i] = FullPath ? Found[i] : Path.GetRelativePath(Full, Found[i]);
        return Found.ToArray();
    }

    // The file gzipped, for the crash report; Shared: the file may be open for writing
    internal static byte[] CompressFileToMemory(string Name, bool Shared)
    {
        string Full = FindFile(Name);
        if (Full == null) return null;
        using (FileStream f = new FileStream(Full, FileMode.Open, FileAccess.Read, Shared ? FileShare.ReadWrite : FileShare.Read))
        {
            MemoryStream Out = new MemoryStream();
            using (GZipStream z = new GZipStream(Out, CompressionLevel.Optimal, true)) f.CopyTo(z);
            return Out.ToArray();
        }
    }

    internal static byte[] CompressData(byte[] Data)
    {
        MemoryStream Out = new MemoryStream();
        using (GZipStream z = new GZipStream(Out, CompressionLevel.Optimal, true)) z.Write(Data, 0, Data.Length);
        return Out.ToArray();
    }

    // Opening and creating ------------------------------------------------------------------------
    // Silent: no warning when the file can't be opened (null is returned)
    internal static CTooFile Open(string Name, FileAccess Access, bool Silent)
    {
        return Open(Name, false, Access, Silent, Access == FileAccess.Read ? FileShare.Read : FileShare.None);
    }

    internal static CTooFile Open(string Name, bool Text, FileAccess Access, bool Silent, FileShare Share)
    {
        string Full = FindFile(Name);
        FileStream Hd = null;
        try
        {
            if (Full != null) Hd = new FileStream(Full, FileMode.Open, Access, Share);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        if (Hd == null)
        {
            if (!Silent) Debug.LogWarningFormat("Warning: can't open file '{0}'\n", Name);
            return null;
        }
        return Text ? new CTooTextFile(Hd) : new CTooFile(Hd);
    }

    internal static CTooTextFile OpenText(string Name, FileAccess Access)
    {
        return Open(Name, true, Access, true, FileShare.Read) as CTooTextFile;
    }

    // MemorySize > 0: a file in memory of that first size (Name only names it); BufferSize: the disk
    // file's buffer (-1: the default one)
    internal static CTooFile Create(string Name, bool Text = false, FileAccess Access = FileAccess.Write, int MemorySize = 0, int BufferSize = -1)
    {
        Stream Hd;
        if (MemorySize > 0)
        {
            Hd = new MemoryStream(MemorySize);
        }
        else
        {
            try
            {
                Hd = new FileStream(GetFullPath(Name), FileMode.Create, Access, FileShare.Read, BufferSize > 0 ? BufferSize : 4096);
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }
        return Text ? new CTooTextFile(Hd) : new CTooFile(Hd);
    }

    // CreateDir: makes the file's folder when it's missing
    internal static CTooTextFile CreateText(string Name, bool CreateDir = false)
    {
        if (CreateDir) Directory.CreateDirectory(Path.GetDirectoryName(GetFullPath(Name)));
        return Create(Name, true, FileAccess.ReadWrite) as CTooTextFile;
    }

    internal void Close()
    {
        if (m_Hd != null) m_Hd.Dispose();
        m_Hd = null;
    }

    internal static void Close(ref CTooFile File)
    {
        if (File != null) File.Close();
        File = null;
    }

    internal void Flush()                       { m_Hd.Flush(); }
    internal long GetPosition()                 { return m_Hd.Position; }
    internal void SetPosition(long Position)    { m_Hd.Position = Position; }
    internal long GetSize()                     { return m_Hd.Length; }
    internal void Seek(long Offset, SeekOrigin Origin) { m_Hd.Seek(Offset, Origin); }

    // Chunks --------------------------------------------------------------------------------------
    // Reads the next chunk's head; false at the end of the file
    internal bool GetChunkInfo(out ushort Id, out int Size, out int Version)
    {
        Id = 0; Size = 0; Version = 0;
        if (m_Hd.Position >= m_Hd.Length) return false;
        Id = ReadUShort();
        Size = ReadInt();
        Version = ReadByte();
        return true;
    }

    // Reading (past the end: EndOfStreamException) ------------------------------------------------
    private byte[] ReadBytes(int n) { return ReadBytes(m_Buf, n); }

    private byte[] ReadBytes(byte[] Buf, int n)
    {
        int Done = 0;
        while (Done < n)
        {
            int r = m_Hd.Read(Buf, Done, n - Done);
            if (r <= 0) throw new EndOfStreamException();
            Done += r;
        }
        return Buf;
    }

    internal byte   ReadByte()      { return ReadBytes(1)[0]; }
    internal sbyte  ReadSByte()     { return (sbyte)ReadBytes(1)[0]; }
    internal bool   ReadBool()      { return ReadBytes(1)[0] != 0; }
    internal short  ReadShort()     { return BinaryPrimitives.ReadInt16LittleEndian(ReadBytes(2)); }
    internal ushort ReadUShort()    { return BinaryPrimitives.ReadUInt16LittleEndian(ReadBytes(2)); }
    internal int    ReadInt()       { return BinaryPrimitives.ReadInt32LittleEndian(ReadBytes(4)); }
    internal uint   ReadUInt()      { return BinaryPrimitives.ReadUInt32LittleEndian(ReadBytes(4)); }
    internal long   ReadLong()      { return BinaryPrimitives.ReadInt64LittleEndian(ReadBytes(8)); }
    internal ulong  ReadULong()     { return BinaryPrimitives.ReadUInt64LittleEndian(ReadBytes(8)); }
    internal float  ReadFloat()     { return BinaryPrimitives.ReadSingleLittleEndian(ReadBytes(4)); }
    internal CTooFloat ReadTF()     { return CTooFloat.Raw(ReadLong()); }

    // A string: its UTF-8 length (7 bits a byte), then its UTF-8 bytes
    internal string ReadString()
    {
        int Length = 0, Shift = 0;
        byte b;
        do
        {
            b = ReadByte();
            Length |= (b & 0x7F) << Shift;
            Shift += 7;
        } while ((b & 0x80) != 0);
        return m_Utf8.GetString(ReadBytes(new byte[Length], Length));
    }

    internal void Read(int[] Array)
    {
        for (int i = 0; i < Array.Length; i++) Array[i] = ReadInt();
    }

    internal void Read(int[][] Array)
    {
        for (int i = 0; i < Array.Length; i++) Read(Array[i]);
    }

    // Writing -------------------------------------------------------------------------------------
    private void WriteBuf(int n) { m_Hd.Write(m_Buf, 0, n); }

    internal void WriteByte(byte v)     { m_Buf[0] = v; WriteBuf(1); }
    internal void WriteSByte(sbyte v)   { m_Buf[0] = (byte)v; WriteBuf(1); }
    internal void WriteBool(bool v)     { m_Buf[0] = (byte)(v ? 1 : 0); WriteBuf(1); }
    internal void WriteShort(short v)   { BinaryPrimitives.WriteInt16LittleEndian(m_Buf, v); WriteBuf(2); }
    internal void WriteUShort(ushort v) { BinaryPrimitives.WriteUInt16LittleEndian(m_Buf, v); WriteBuf(2); }
    internal void WriteInt(int v)       { BinaryPrimitives.WriteInt32LittleEndian(m_Buf, v); WriteBuf(4); }
    internal void WriteUInt(uint v)     { BinaryPrimitives.WriteUInt32LittleEndian(m_Buf, v); WriteBuf(4); }
    internal void WriteLong(long v)     { BinaryPrimitives.WriteInt64LittleEndian(m_Buf, v); WriteBuf(8); }
    internal void WriteULong(ulong v)   { BinaryPrimitives.WriteUInt64LittleEndian(m_Buf, v); WriteBuf(8); }
    internal void WriteFloat(float v)   { BinaryPrimitives.WriteSingleLittleEndian(m_Buf, v); WriteBuf(4); }
    internal void WriteTF(CTooFloat v)  { WriteLong(v.m_f); }
    internal void Write(byte[] Data)    { WriteInt(Data.Length); m_Hd.Write(Data, 0, Data.Length); }   // its size, then its bytes

    internal virtual void WriteString(string s)
    {
        byte[] Data = m_Utf8.GetBytes(s ?? string.Empty);
        uint Length = (uint)Data.Length;
        while (Length >= 0x80)
        {
            WriteByte((byte)(Length | 0x80));
            Length >>= 7;
        }
        WriteByte((byte)Length);
        m_Hd.Write(Data, 0, Data.Length);
    }

    // Textures and asset bundles (Unity) ----------------------------------------------------------
    // Loads an image file (Name with or without its .png/.jpg), or else the texture of the asset bundle
    // set by SetBundle, or else the game's asset of that name. Warn: a warning when there is none.
    internal static Texture2D LoadTexture(string Name, bool Warn = true, bool Mipmap = true, bool NoLongerReadable = false, bool Linear = false)
    {
        bool IsAsset = false;
        return LoadTexture(Name, ref IsAsset, Warn, Mipmap, NoLongerReadable, Linear);
    }

    internal static Texture2D LoadTexture(string Name, ref bool IsAsset, bool Warn = true, bool Mipmap = true, bool NoLongerReadable = false)
    {
        return LoadTexture(Name, ref IsAsset, Warn, Mipmap, NoLongerReadable, false);
    }

    private static Texture2D LoadTexture(string Name, ref bool IsAsset, bool Warn, bool Mipmap, bool NoLongerReadable, bool Linear)
    {
        Texture2D Tex = null;
        bool FromDisk = false;
        if (m_Bundle != null && !m_BundleDiskFirst) Tex = m_Bundle.LoadAsset<Texture2D>(GetName(Name));
        if (Tex == null)
        {
            string Full = FindFile(Name);
            for (int i = 0; Full == null && i < m_ImageExt.Length; i++) Full = FindFile(Name + m_ImageExt[i]);
            if (Full != null)
            {
                Tex = new Texture2D(2, 2, TextureFormat.RGBA32, Mipmap, Linear);
                if (Tex.LoadImage(File.ReadAllBytes(Full), NoLongerReadable)) Tex.name = GetName(Name);
                else Destroy(ref Tex);
                FromDisk = Tex != null;
            }
        }
        if (Tex == null && m_Bundle != null && m_BundleDiskFirst) Tex = m_Bundle.LoadAsset<Texture2D>(GetName(Name));
        if (Tex == null) Tex = Resources.Load<Texture2D>(Name);
        if (Tex == null && Warn) Debug.LogWarningFormat("Warning: can't load texture '{0}'\n", Name);
        IsAsset = Tex != null && !FromDisk;
        m_LastFileIsAnAsset = IsAsset;
        return Tex;
    }

    // The asset bundle file Name (in the data's Bundles folder, or a mod's); Warn: a warning when missing
    internal static AssetBundle LoadBundle(string Name, bool Warn)
    {
        string Full = FindFile("Bundles/" + Name);
        if (Full == null)
        {
            if (Warn) Debug.LogWarningFormat("Warning: can't find asset bundle '{0}'\n", Name);
            return null;
        }
        return AssetBundle.LoadFromFile(Full);
    }

    // Textures are then looked for in Bundle too (DiskFirst: after the image files)
    internal static void SetBundle(AssetBundle Bundle, bool DiskFirst)
    {
        m_Bundle = Bundle;
        m_BundleDiskFirst = DiskFirst;
    }

    internal static void ClearBundle() { m_Bundle = null; }

    private static void Destroy(ref Texture2D Tex)
    {
        UnityEngine.Object.Destroy(Tex);
        Tex = null;
    }
}
