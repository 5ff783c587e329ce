using System;
using System.IO;

// Stream helpers for CTooFile.
internal static class CTooFileHelper
{
    // Copies Size bytes from From's position to To's
    internal static void MyCopyTo(Stream From, Stream To, int Size)
    {
        byte[] Buf = new byte[Math.Min(Size, 81920)];
        while (Size > 0)
        {
            int n = From.Read(Buf, 0, Math.Min(Size, Buf.Length));
            if (n <= 0) throw new EndOfStreamException();
            To.Write(Buf, 0, n);
            Size -= n;
        }
    }
}
