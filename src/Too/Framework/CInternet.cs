using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

// The framework's web calls (game server, ELO ping, crash report), through UnityWebRequest.
// Every address the game gives is sent to the game's web server on this machine instead of the host written in the
// code: the host and port come from the environment variable TEM2_SERVER (es_DefaultServer when it is not set).
internal static class CInternet
{
    internal const string es_ServerVariable = "TEM2_SERVER";
    internal const string es_DefaultServer = "127.0.0.1:8077";
    internal const int es_TimeOutMs = 10000;

    private static readonly List<UnityWebRequest> m_pPending = new List<UnityWebRequest>();

    // ---------------------------------------------------------------------------------------------
    // The address actually called: same path and query, on the local web server
    internal static string GetUrl(string Url)
    {
        string Server = Environment.GetEnvironmentVariable(es_ServerVariable);
        if (string.IsNullOrEmpty(Server))
            Server = es_DefaultServer;
        int Start = Url.IndexOf("://", StringComparison.Ordinal);
        Start = Start < 0 ? 0 : Start + 3;
        int Path = Url.IndexOf('/', Start);
        return "http://" + Server + (Path < 0 ? "/" : Url.Substring(Path));
    }

    // ---------------------------------------------------------------------------------------------
    // Sends the request; a coroutine can yield on it until the answer is in
    internal static IEnumerator SendRequest(UnityWebRequest Request)
    {
        Request.url = GetUrl(Request.url);
        UnityWebRequestAsyncOperation Operation = Request.SendWebRequest();
        while (!Operation.isDone)
            yield return null;
    }

    internal static bool GotError(UnityWebRequest Request)
    {
        return !string.IsNullOrEmpty(Request.error);
    }

    // ---------------------------------------------------------------------------------------------
    // Calls the address without waiting; the answer is only checked for an error, on a later call
    internal static void LoadUrlAsync(string Url)
    {
        CheckPending();
        UnityWebRequest Request = UnityWebRequest.Get(GetUrl(Url));
        Request.SendWebRequest();
        lock (m_pPending)
            m_pPending.Add(Request);
    }

    // Starts a call whose answer the caller reads later (Request.isDone, then GetAnswer)
    internal static UnityWebRequest StartLoadUrl(string Url)
    {
        UnityWebRequest Request = UnityWebRequest.Get(GetUrl(Url));
        Request.SendWebRequest();
        return Request;
    }

    // Calls the address and waits for the answer; null when it failed
    internal static string LoadUrl(string Url)
    {
        UnityWebRequest Request = StartLoadUrl(Url);
        for (int Waited = 0; !Request.isDone && Waited < es_TimeOutMs; Waited += 2)
            Thread.Sleep(2);
        return GetAnswer(Request);
    }

    // The text answered by the server, or null (and the error logged) when the call failed
    internal static string GetAnswer(UnityWebRequest Request)
    {
        if (!Request.isDone)
        {
            Debug.LogWarningFormat("Web call {0}: no answer", Request.url);
            return null;
        }
        if (GotError(Request))
        {
            Debug.LogWarningFormat("Web call {0}: {1}", Request.url, Request.error);
            return null;
        }
        return Request.downloadHandler.text;
    }

    private static void CheckPending()
    {
        lock (m_pPending)
            for (int i = m_pPending.Count - 1; i >= 0; i--)
                if (m_pPending[i].isDone)
                {
                    GetAnswer(m_pPending[i]);
                    m_pPending.RemoveAt(i);
                }
    }
}
