/*
 * Tests the file layer against real files. Each test gets its own temporary profile folder, and
 * the constructor points TEM2_DATA at the FilesData folder beside the build. The tests cover the
 * ini reader and writer, the chunked binary writer and reader, the lookup of a file in the mod
 * folders before the base data, and the text parsing helpers. Dispose puts both environment
 * variables back and deletes the folder.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// Every test sets the process-wide TEM2_DATA and TEM2_PROFILE, so tests in this collection must
/// run one at a time or they would see each other's paths.
/// </summary>
[CollectionDefinition("Files", DisableParallelization = true)]
public class FilesCollection { }

// The framework's files and settings: the ini, the chunked binary file, the mod folders, the parsing.
[Collection("Files")]
public class FilesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder.
    /// </summary>
    private readonly string m_Temp = Path.Combine(Path.GetTempPath(), "tem2-files-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Kept so that Dispose can restore whatever the process had before, including null.
    /// </summary>
    private readonly string m_OldData = Environment.GetEnvironmentVariable("TEM2_DATA");
    private readonly string m_OldProfile = Environment.GetEnvironmentVariable("TEM2_PROFILE");

    public FilesTests()
    {
        Directory.CreateDirectory(m_Temp);
        Environment.SetEnvironmentVariable("TEM2_DATA", TestData());
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_Temp);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("TEM2_DATA", m_OldData);
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_OldProfile);
        Directory.Delete(m_Temp, true);
    }

    /// <summary>
    /// Walks up from the output folder until one of its ancestors holds FilesData.
    /// </summary>
    private static string TestData()
    {
        DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(d.FullName, "FilesData"))) d = d.Parent;
        return Path.Combine(d.FullName, "FilesData");
    }

    [Fact]
    public void IniReadsWithDefaultsAndSavesBackInOrderWithItsComments()
    {
        string Name = Path.Combine(m_Temp, "Test.Ini");
        // Holds a ';' comment line, a '//' comment line, spaces around '=', a hex value and a
        // blank line between sections, all of which the save below has to keep or normalise.
        File.WriteAllText(Name, "; settings\r\n[Game]\r\nLOD = 2\r\n// the sound\r\nVolume=0.5\r\nFast=true\r\n\r\n[Camera]\r\nMode=1\r\nColor=0xFF\r\n");
        CTooIni Ini = new CTooIni(Name);

        Assert.Equal(2, Ini.GetInt("game", "lod"));                        // names aren't case-sensitive
        Assert.Equal(0.5f, Ini.GetFloat("Game", "Volume", 1f));
        Assert.True(Ini.GetBool("Game", "Fast"));
        Assert.Equal(255L, Ini.FindSection("Camera").GetLong("Color", 0));
        Assert.Equal(7, Ini.GetInt("Game", "Missing", 7));                 // default, not added
        Assert.Null(Ini.FindSection("Game").FindEntry("Missing"));
        // The trailing true writes the default into the section, and the save below shows it.
        Assert.Equal(3, Ini.GetInt("Game", "Autosave", 3, true));          // default, added
        Assert.Equal("3", Ini.FindSection("Game").FindEntry("Autosave").m_Value);
        Assert.Equal(-1, Ini.GetInt("NoSection", "Key", -1));              // missing section
        Assert.Null(Ini.FindSection("NoSection"));

        Ini.SetValue("Game", "LOD", 1);
        Ini.SetValue("Player", "Name", "Ann");
        // A section made this way can be read and set, but Save leaves it out of the file.
        Ini.SetSectionDoNotSave("Intern").SetValue("Info", 12.25);
        Ini.Save();

        string Text = File.ReadAllText(Name);
        // The changed LOD keeps its place and loses its spaces. The comments stay. The new
        // Autosave goes at the end of Game, before the blank line.
        Assert.StartsWith("; settings\r\n[Game]\r\nLOD=1\r\n// the sound\r\nVolume=0.5\r\nFast=true\r\nAutosave=3\r\n\r\n[Camera]\r\n", Text);
        Assert.EndsWith("[Player]\r\nName=Ann\r\n", Text);
        Assert.DoesNotContain("Intern", Text);

        CTooIni Back = new CTooIni(Name);
        Assert.Equal(1, Back.GetInt("Game", "LOD"));
        Assert.Equal("Ann", Back.GetString("Player", "Name"));
        Assert.Equal(1, Back.GetInt("Camera", "Mode"));
        // GetLastSection gives the section read first, and m_Prev walks on in file order: Game,
        // Camera, then Player.
        CTooIni.CSection First = Back.GetLastSection();                     // the file's order
        Assert.Equal(new[] { "Game", "Camera", "Player" }, new[] { First.m_Name, ((CTooIni.CSection)First.m_Prev).m_Name, ((CTooIni.CSection)First.m_Prev.m_Prev).m_Name });
    }

    [Fact]
    public void ChunkedFileReadsBackWhatWasWrittenAndFailsWhenCutShort()
    {
        string Name = Path.Combine(m_Temp, "Test.Sav");
        CRandom Random = new CRandom();
        // A fixed seed makes the next GetInt32 predictable, so it can be compared after the
        // reload.
        Random.SetSeed(1234567u, 89u, 4321u);
        SPointTF Pos = new SPointTF(CTooFloat.Pc(150), -CTooFloat.Pm(1), 3);

        CTooFile Fp = CTooFile.Create(Name);
        WriteChunk(Fp, 18688, f => { f.WriteString("TEM2SAV2b"); f.WriteULong(0xff30d10bca4c6301); f.WriteFloat(-2.5f); return 2; });
        WriteChunk(Fp, 18700, f => { Pos.Save(f); return Random.Save(f); });
        Fp.Close();

        byte[] Bytes = System.IO.File.ReadAllBytes(Name);                   // little endian: id, size, version
        // A 7-byte header: id 18688 as 0x00 0x49, size 22 as four bytes, then version 2. The body
        // starts at the 9.
        Assert.Equal(new byte[] { 0x00, 0x49, 22, 0, 0, 0, 2, 9 }, Bytes[0..8]);

        ushort Id; int Size, Version;
        CTooFile File = CTooFile.Open(Name, FileAccess.Read, true);
        Assert.True(File.GetChunkInfo(out Id, out Size, out Version));
        Assert.Equal(18688, Id);
        Assert.Equal(2, Version);
        // The 9-character string takes 10 bytes, then 8 for the ulong and 4 for the float.
        Assert.Equal(10 + 8 + 4, Size);
        Assert.Equal("TEM2SAV2b", File.ReadString());
        Assert.Equal(0xff30d10bca4c6301, File.ReadULong());
        Assert.Equal(-2.5f, File.ReadFloat());
        Assert.True(File.GetChunkInfo(out Id, out Size, out Version));
        Assert.Equal(18700, Id);
        SPointTF PosBack = new SPointTF();
        PosBack.Load(File);
        CRandom RandomBack = new CRandom();
        // Version is the byte that Random.Save returned when the chunk was written.
        RandomBack.Load(File, Version);
        Assert.Equal(Pos, PosBack);
        Assert.Equal(Random.GetInt32(), RandomBack.GetInt32());
        Assert.False(File.GetChunkInfo(out Id, out Size, out Version));   // the end
        File.Close();

        // Cutting 5 bytes takes only the tail of the second chunk. Pos was saved first, so it
        // still loads whole.
        using (FileStream f = new FileStream(Name, FileMode.Open)) f.SetLength(f.Length - 5);
        File = CTooFile.Open(Name, FileAccess.Read, true);
        File.GetChunkInfo(out Id, out Size, out Version);
        // The size in the header lets a reader skip a whole chunk body without reading it.
        File.Seek(Size, SeekOrigin.Current);
        Assert.True(File.GetChunkInfo(out Id, out Size, out Version));
        PosBack.Load(File);
        Assert.Throws<EndOfStreamException>(() => RandomBack.Load(File, Version));
        File.Close();
    }

    // A chunk as CWorldTour.WriteChunk writes it: its id, size and version, then what Save writes
    private static void WriteChunk(CTooFile Fp, ushort Id, Func<CTooFile, int> Save)
    {
        Fp.WriteUShort(Id);
        // Start points at the size field. The int and the byte written next hold its place until
        // the body's length is known.
        long Start = Fp.GetPosition();
        Fp.WriteInt(0);
        Fp.WriteByte(0);
        int Version = Save(Fp);
        long End = Fp.GetPosition();
        Fp.SetPosition(Start);
        // The size counts the body only. For the first chunk, Start is 2 and End is 2 + 5 + 22 =
        // 29, which gives 22. The cast keeps only the low byte of the version.
        Fp.WriteInt((int)(End - Start - 5));
        Fp.WriteByte((byte)Version);
        // Returning to End lets the next chunk follow this one.
        Fp.SetPosition(End);
    }

    [Fact]
    public void ModdedFileWinsOverTheBaseOne()
    {
        // GetBasePath reports forward slashes and a trailing slash.
        string Data = TestData().Replace('\\', '/') + "/";
        Assert.Equal(Data, CTooFile.GetBasePath());
        // The name is matched in any case, and the mod's own spelling is returned.
        Assert.Equal(Data + "Mods/A_Mod/Ini/money.ini", CTooFile.FindModdedFile("Ini/Money.Ini"));   // first mod, any case
        Assert.Equal(Data + "Mods/B_Mod/Ini/Team.Ini", CTooFile.FindModdedFile("Ini/Team.Ini"));
        Assert.Null(CTooFile.FindModdedFile("Ini/Sponsor.Ini"));

        Assert.Equal(9999, new CTooIni("Ini/Money.Ini").GetInt("Money", "StartCash"));
        // The flag is true after reading the modded file and false after reading the base one.
        Assert.True(CTooFile.m_OpenFromOutside);
        Assert.Equal("Base", new CTooIni("ini/sponsor.ini").GetString("Sponsor1", "Name"));
        Assert.False(CTooFile.m_OpenFromOutside);
        Assert.Null(CTooFile.ReadAllFile("Ini/Injury.Ini"));
        // A missing file gives null, or an empty string when the second argument is true.
        Assert.Equal(string.Empty, CTooFile.ReadAllFile("Ini/Injury.Ini", true));
    }

    [Fact]
    public void ParseHelpersReadGoodInputAndSurviveBadInput()
    {
        // The number ends at the first character that is not a digit. Leading spaces are skipped.
        Assert.Equal(12, CToo.ParseInt("12>Federer"));
        Assert.Equal(-1, CToo.ParseInt(" -1"));
        // The second argument is the start index, so "07" is read from index 3.
        Assert.Equal(7, CToo.ParseInt("12/07/1985", 3));
        Assert.Equal(0, CToo.ParseInt("abc"));
        Assert.Equal(0, CToo.ParseInt(string.Empty, 5));
        Assert.Equal(2.5f, CToo.ParseFloat("2.5"));
        // A comma is not a decimal point, and the whole parse gives 0.
        Assert.Equal(0f, CToo.ParseFloat("2,5x"));
        Assert.Equal(new SPointTF(-10, 4, CTooFloat.Pc(50)), CToo.ParseSPointTF("-10 4 0.5"));
        long Hex = 3;
        Assert.True(CToo.TryParseHex("0x1F", ref Hex) && Hex == 31);
        Assert.False(CToo.TryParseHex("G1", ref Hex));
        // A failed parse leaves the ref value as it was.
        Assert.Equal(31, Hex);

        Assert.Equal(new[] { "France", "FR", "FRA", "1" }, CToo.GetToken("France; FR ;FRA;1", ';'));
        // With a space separator, runs of spaces give no empty tokens. With a comma, a blank field
        // gives an empty token, as the next line shows.
        Assert.Equal(new[] { "Forehand", "10" }, CToo.GetToken("  Forehand   10 ", ' '));
        Assert.Equal(new[] { "1", "", "0.5" }, CToo.GetToken("1, ,0.5", ','));
        Assert.Empty(CToo.GetToken(" ", ','));

        string Text = "anim: Forehand \"Slow one\"\r\n  speed: 1.5\n";
        int Offset = 0;
        Assert.Equal("anim:", CToo.GetString(Text, ref Offset));
        Assert.Equal("Forehand", CToo.GetString(Text, ref Offset));
        // A quoted word is returned without its quotes.
        Assert.Equal("Slow one", CToo.GetString(Text, ref Offset));
        Assert.Equal(string.Empty, CToo.GetString(Text, ref Offset));     // the line's end
        // The result is the index after "\r\n", at the next line's leading space.
        int Next = CToo.GoToNextLine(Text, 0);
        Assert.Equal(' ', Text[Next]);
        Assert.Equal('s', Text[CToo.GoTo1stChar(Text, Next)]);
        Assert.Equal(-1, CToo.GoToNextLine(Text, Next));                   // no line after the last
        Assert.Equal(-1, CToo.GoTo1stChar("  ", 0));
        Offset = Next;
        Assert.Equal("speed: 1.5", CToo.GetLine(Text, ref Offset));
        // The '//' comment goes but its newline stays. The block comment goes with its newline.
        // With the last flag false, the ';' line stays, and the next call drops it.
        Assert.Equal("a \n;c\n", CToo.RemoveComment("a // b\n/* x\n */\n;c\n", true, true, true, false));
        Assert.Equal("a \n", CToo.RemoveComment("a // b\n;c\n", true, true, true, true));
        Assert.Equal(202106290u, uint.Parse(CToo.RemoveChars("2021-06-29.0", '-', '.')));
    }
}
