using System;
using UnityEngine;

// The framework's guard around the main loops: each loop is entered and left; a loop still entered
// when it is checked has crashed, which is recorded and asks for a crash report on the next frame.
internal static class CLoop
{
    internal enum EReport
    {
        e_Report_None,
        e_Report_Crash,
        e_Report_UserReport,
        e_Report_RAMError
    }

    internal static EReport         m_NeedToSendReport  = EReport.e_Report_None;
    internal static ELoop           m_CrashInLoop       = ELoop.e_NoLoop;
    private static readonly bool[]  m_InLoop            = new bool[(int)ELoop.e_Nb];

    // ---------------------------------------------------------------------------------------------
    internal static void Enter(ELoop Loop)  { m_InLoop[(int)Loop] = true; }
    internal static void Exit(ELoop Loop)   { m_InLoop[(int)Loop] = false; }

    // After a loop: if it wasn't left (it crashed, with or without the exception at hand), the crash is recorded
    internal static void Check(ELoop Loop, Exception e)
    {
        if (!m_InLoop[(int)Loop]) return;
        m_InLoop[(int)Loop] = false;
        m_CrashInLoop = Loop;
        Debug.LogErrorFormat("Crash in loop {0}{1}", Loop, e != null ? ": " + e : string.Empty);
        if (CGameSys.m_pCurrent != null) CGameSys.m_pCurrent.Crashed();
        NeedToSendReport(EReport.e_Report_Crash);
    }

    internal static void Log(string Message, Exception e, string Info)
    {
        Debug.LogErrorFormat("{0}: {1}\n{2}", Message, e, Info);
    }

    // The report is sent from the next frames: the screenshot that goes with it is taken, then CGameTe.Update opens the crash log menu
    internal static void NeedToSendReport(EReport Report)
    {
        m_NeedToSendReport = Report;
        if (Report != EReport.e_Report_RAMError && CGameSys.m_pCurrent != null) CGameSys.m_pCurrent.SaveScreenshotJpg(null, true);
    }
}
