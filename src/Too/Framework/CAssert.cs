using UnityEngine;

// The framework's assertion: logs the failed check as an error (the game goes on, as in a release build).
internal static class CAssert
{
    internal static int m_NbFailed;

    internal static void Check(bool Condition, string Message = null)
    {
        if (Condition) return;
        m_NbFailed++;
        Debug.LogError("Assert failed" + (string.IsNullOrEmpty(Message) ? "" : ": " + Message) + "\n" + System.Environment.StackTrace);
    }
}
