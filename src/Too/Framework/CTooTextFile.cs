using System.IO;
using System.Text;

// The framework's text file (UTF-8): strings are written as they are, without the binary file's length.
internal class CTooTextFile : CTooFile
{
    internal CTooTextFile(Stream Hd) : base(Hd) { }

    internal override void WriteString(string s)
    {
        byte[] Data = Encoding.UTF8.GetBytes(s ?? string.Empty);
        m_Hd.Write(Data, 0, Data.Length);
    }

    internal void Write(string s) { WriteString(s); }

    // The text from the current position to the end
    internal string ReadAll()
    {
        MemoryStream Data = new MemoryStream();
        m_Hd.CopyTo(Data);
        return new UTF8Encoding(false).GetString(Data.ToArray());
    }
}
