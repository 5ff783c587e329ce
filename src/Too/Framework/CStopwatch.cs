// The framework's stopwatch, on System.Diagnostics.Stopwatch.
internal class CStopwatch
{
    private readonly System.Diagnostics.Stopwatch m_Watch = new System.Diagnostics.Stopwatch();

    internal void   Start()         { m_Watch.Start(); }
    internal void   Start(bool Restart) { if (Restart) m_Watch.Restart(); else m_Watch.Start(); }
    internal void   Stop()          { m_Watch.Stop(); }
    internal void   Reset()         { m_Watch.Reset(); }
    internal bool   IsRunning()     { return m_Watch.IsRunning; }
    internal double GetElapsedMs()  { return m_Watch.Elapsed.TotalMilliseconds; }

    // Starts it if it isn't running; true when it was started here
    internal bool   StartIfNeeded()
    {
        if (m_Watch.IsRunning) return false;
        m_Watch.Start();
        return true;
    }
}
