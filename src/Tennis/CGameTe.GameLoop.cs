/*
 * Runs the tennis match's fixed-step simulation, plus a few rendering tools and the immediate-mode
 * GUI. GameLoop wraps GameLoopSub in crash logging. GameLoopSub advances the court (or a replay)
 * one or more steps per call, depending on demo skipping, the waiting-time skip and tour
 * processing; it also feeds human input, drives network sync and ends a skip when its target is
 * reached. UpdateCamera then aims the 3D camera. BenchMarkGPU uses SpawnMany to time off-screen
 * renders, Save2dCourt is a coroutine that writes a large court capture, and OnGUI steps the
 * loading screen through initialization before drawing menus and dev info. Most methods share
 * m_SkippingTo, m_RunGame and the CGameSys clocks m_ProcessTime and m_FixedTime.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.PostProcessing;

internal partial class CGameTe : CGame
{
    /// <summary>
    /// CLoop.Exit is reached only when GameLoopSub returns normally. On an exception the error is
    /// logged with the current menu and tour info, and CLoop.Check handles it instead.
    /// </summary>
    void GameLoop()
    {
        CLoop.Enter(ELoop.e_GameLoop);
        try
        {
            GameLoopSub();
            CLoop.Exit(ELoop.e_GameLoop);
        }
        catch (Exception e)
        {
            CLoop.Log("Crashed in FixedUpdate()", e, CMenuItem.GetCurrentInfo() + m_Tour.GetInfo());
            CLoop.Check(ELoop.e_GameLoop, e);
        }
    }

    void GameLoopSub()
    {
        // With no active game and no network match in progress, nothing runs, and the camera is
        // not updated either.
        if (!CGameSys.m_Active && CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
            return;

        CGameSys.m_LastFixedTime = Time.time;

        if (!CGameSys.m_Pause && m_RunGame)
        {
            int i;
            // everSecond starts at one fixed step. The third and each later step in the same call
            // subtracts m_TimeByFrame from it, because those steps already animate the NPCs
            // themselves. Whatever remains is given to AnimateAllNPC after the loop. With five
            // steps, the subtraction happens three times (loopCount 3, 4 and 5).
            float everSecond = Time.fixedDeltaTime;
            int loopMax = 0;
            int loopCount = 0;

            // While skipping, the steps per call follow the frame rate. The target is the current
            // count scaled by fps/15, then smoothed with a 0.66 lerp and clamped to 3..12000.
            // Example: a count of 100 at 30 fps gives a target of 200, and 100 + 0.66*100 = 166.
            // Below 15 fps the count shrinks.
            if (m_SkippingTo != ESkippingDemoPlay.e_SDP_None && CGameSys.m_Fps.Updated())
            {
                float CurrentFps = CGameSys.m_Fps.Get();
                float NbLoopWhenSkipping = m_NbLoopWhenSkipping * CurrentFps / 15.0f;
                m_NbLoopWhenSkipping = Mathf.Clamp(Mathf.Lerp(m_NbLoopWhenSkipping, NbLoopWhenSkipping, 0.66f), 3, 12000);
                // m_MaxLoopWhenSkipping keeps the highest count reached so far.
                if (m_NbLoopWhenSkipping >= m_MaxLoopWhenSkipping)
                {
                    m_MaxLoopWhenSkipping = m_NbLoopWhenSkipping;
                }
            }

            CGameSys.m_ProcessTime += everSecond;
            do
            {
                // Skipping runs at full speed only when no top menu blocks the 3D view. While the
                // court frame is still 0, only one step is taken.
                if (m_SkippingTo != ESkippingDemoPlay.e_SDP_None && (CGameSys.m_Menu <= EMenuState.e_Out || CMenuManagerSys.m_pTopMenu == null || ((CMenuManagerSys.m_pTopMenu.m_Flag & CMenu.EFlag.e_AfterSimulate3DDisplay) != 0)))
                {
                    loopMax = (m_Court.m_Frame > 0) ? (int)m_NbLoopWhenSkipping : 1;
                }
                else if (m_SkipWaitingTime && !m_Replay.m_Playing && ((m_Court.m_GameState >= EGameState.e_GS_Rally && (m_Court.m_Ball.m_NbRebound >= (m_Court.m_Ball.m_Fault != 0 ? 2 : 3) || m_Court.m_Ball.m_Hidden)) || m_Court.m_ServicePhase < EServicePhase.e_1stReady))
                {
                    // The waiting-time skip covers a dead rally and the time before the first
                    // serve is ready. The ball counts as dead after two bounces on a fault, after
                    // three otherwise, or when hidden. Up to 1000 steps can then run in one call.
                    loopMax = 1000;
                }
                else
                {
                    loopMax = 1;
                }

                if (CGame.m_ProcessTour == true)
                {
                    // Tour processing always forces a single step, overriding both skip modes.
                    loopMax = 1;
                }

                // loopMax is re-evaluated on every pass. When a skip condition ends mid-call,
                // loopMax drops to 1 and the loop stops here. Snapping m_ProcessTime to
                // m_FixedTime discards any time left over from the accumulation.
                if (loopCount >= loopMax)
                {
                    CGameSys.m_ProcessTime = CGameSys.m_FixedTime;
                    break;
                }

                // Extra steps in the same call are advanced by hand. While not skipping, the
                // animator of each occupied slot moves forward one fixed step, and so does the
                // skin layer's animator when its phase is non-zero. MyLateFixedUpdate then
                // receives whether skipping is active.
                if (loopCount > 0)
                {
                    if (m_SkippingTo == ESkippingDemoPlay.e_SDP_None)
                    {
                        for (i = 0; i < 4; i++)
                        {
                            CPlayer pPlayer = m_Court.m_Player[i];
                            if (pPlayer.m_Info.Soul != ESoul.e_NoType)
                            {
                                pPlayer.m_Animator.Update(Time.fixedDeltaTime);
                                if (pPlayer.m_SkinMeshLayer.m_Phase != 0)
                                {
                                    pPlayer.m_SkinMeshLayer.m_Animator.Update(Time.fixedDeltaTime);
                                }
                            }
                        }
                    }
                    MyLateFixedUpdate(!(m_SkippingTo == ESkippingDemoPlay.e_SDP_None));
                }

                // The quick-chat key list is rebuilt only when the input modifier changes during a
                // network match. It is stored in the ini under NW_Intern/QuickChatKeys, with -1
                // written when no key uses the current modifier.
                if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && CInput.m_ModifierFlag != m_PreviousInputModifier)
                {
                    string Bindings = string.Empty;
                    if (CInput.m_ModifierFlag != 0)
                    {
                        for (EKey Key = EKey._CHAT_TRIGGER; Key <= EKey._CHAT_TRIGGER_MAX; ++Key)
                        {
                            if (CInput.m_KeyCode[(int)Key].m_Modifier == CInput.m_ModifierFlag)
                            {
                                if (Bindings.Length > 0)
                                {
                                    Bindings += '\n';
                                }
                                // The first key's label depends on whether chat is currently
                                // blocked. The others use "PresetChat" plus a two-digit index, so
                                // _CHAT_TRIGGER_01 gives PresetChat01.
                                string Key_String = (Key == EKey._CHAT_TRIGGER ? (CNetworkSys.m_ChatBlocked ? "ChatUnblock" : "ChatBlock") : "PresetChat" + (1 + (int)(Key - EKey._CHAT_TRIGGER_01)).ToString("D2"));
                                // Each matching key adds one line in the form "key ⇨ label", and
                                // lines are separated by '\n'.
                                Bindings += CInput.m_KeyCode[(int)Key].m_KeyCode + " ⇨ " + CMenuManagerSys.GetTextDirect(Key_String);
                            }
                        }
                    }
                    if (Bindings.Length == 0)
                    {
                        CToo.m_Ini.SetValue("NW_Intern", "QuickChatKeys", -1d);
                    }
                    else
                    {
                        CToo.m_Ini.SetValue("NW_Intern", "QuickChatKeys", Bindings);
                    }
                    m_PreviousInputModifier = CInput.m_ModifierFlag;
                }

                // UPDATE INTERFACE
                for (i = 0; i < 4; i++)
                {
                    // Only human slots read input. With a swap table, slot i reads input device
                    // m_pSwappedInput[i], and -1 leaves that slot without an interface update.
                    CPlayer pPlayer = m_Court.m_Player[i];

                    if (pPlayer.m_Info.Soul != ESoul.e_Human)
                    {
                        continue;
                    }

                    if (m_pSwappedInput != null)
                    {
                        if (m_pSwappedInput[i] != -1)
                        {
                            pPlayer.UpdateInterface(CGameSys.m_pInput[m_pSwappedInput[i]]);
                        }
                    }
                    else
                    {
                        pPlayer.UpdateInterface(CGameSys.m_pInput[i]);
                    }
                }

                if (!m_Replay.m_Playing && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && m_Court.m_GameState != EGameState.e_GS_MatchEnd && m_Court.m_GameState != EGameState.e_GS_MatchEnded)
                {
                    // The network layer decides whether this step may run, and it is told whether
                    // this is an extra step. A false result also ends the do-while, because the
                    // loop condition is m_RunGame.
                    m_RunGame = m_Network.InterfaceUpdated(loopCount > 0);
                    if (m_RunGame)
                    {
                        // The trial time counts down by m_SecondByFrame per step. On reaching zero
                        // it is clamped to 0, the match goes to the other peer (2 when hosting, 1
                        // otherwise), and the give-up state is set locally and sent.
                        if (m_NwTrialTime > 0)
                        {
                            m_NwTrialTime -= CGameSys.m_SecondByFrame;
                            if (m_NwTrialTime <= 0)
                            {
                                m_NwTrialTime = 0;
                                m_WinMatch = CNetworkSys.m_Hosting ? 2 : 1; // Other Peer Wins
                                SetMyBadWhenGaveUp();
                                CNetwork.SetOtherPeerState(CNetworkSys.EMisc.e_GiveUp);
                                CNetwork.SendMiscState(CNetworkSys.EMisc.e_GiveUp);
                            }

                            // Inside this block the local int Time hides UnityEngine.Time. It is
                            // formatted as minutes'seconds, so 125 seconds becomes "02'05".
                            int Time = (int)m_NwTrialTime;
                            string TimeS = (Time / 60).ToString("D2") + '\'' + (Time % 60).ToString("D2");
                            CToo.m_Ini.SetValue("NW_Intern", "TrialTime", TimeS);
                        }

                        // The other peer's extra-time state is cleared once the current point has
                        // lasted more than 20.
                        if (m_Court.m_PointTime > 20 && CNetworkSys.m_OtherPeerState == CNetworkSys.EMisc.e_ExtraTime)
                        {
                            CNetwork.SetOtherPeerState(CNetworkSys.EMisc.e_None);
                        }
                    }
                    else
                    {
                        for (i = 0; i < 4; i++)
                        {
                            // When the network holds the game, the predicted court's four players
                            // save their previous animation state.
                            m_pPredCourt.m_Player[i].SavePreviousAnimState(false);
                        }
                    }
                }

                if (m_RunGame)
                {
                    if (m_Replay.m_Playing)
                    {
                        m_Replay.Process();
                    }
                    else
                    {
                        // Game time advances only when Process returns true. During a rally, a
                        // wait before restart, a match end, or a service fault once the serve is
                        // ready, a replay snapshot is requested. In other states the replay's
                        // pending sound count is reset.
                        if (m_Court.Process())
                        {
                            m_CurrentTime += m_TimeByFrame;
                            if (m_Court.m_GameState == EGameState.e_GS_Rally ||
                                m_Court.m_GameState == EGameState.e_GS_WaitRestart ||
                                m_Court.m_GameState == EGameState.e_GS_MatchEnd ||
                               (m_Court.m_GameState == EGameState.e_GS_ServiceFault && m_Court.m_ServicePhase >= EServicePhase.e_1stReady))
                            {
                                m_SaveReplaySnapShot = true;
                            }
                            else
                            {
                                m_Replay.m_SoundInStack = 0;
                            }
                        }
                    }
                }

                ++loopCount;

                if (loopCount > 2)
                {
                    everSecond -= CGameSys.m_TimeByFrame;

                    if (m_RunGame)
                    {
                        m_Court.AnimateAllNPC(CGameSys.m_TimeByFrame);
                    }
                }

                // While skipping, m_ProcessTime is nudged forward one step whenever it falls
                // behind m_FixedTime, so the two clocks stay close during long bursts.
                if ((CGameSys.m_ProcessTime - CGameSys.m_FixedTime) < 0 && m_SkippingTo != ESkippingDemoPlay.e_SDP_None)
                {
                    CGameSys.m_ProcessTime += CGameSys.m_TimeByFrame;
                }
                // m_FixedTime advances by exactly one step per simulated iteration.
                CGameSys.m_FixedTime += CGameSys.m_TimeByFrame;

                // Stop watching current rally:
                if (m_SkippingTo != ESkippingDemoPlay.e_SDP_None)
                {
                    // When m_Match is 0, nothing ends the skip here.
                    if (m_Court.m_Match == 0)
                    {
                    }
                    else if (m_Court.m_GameState == EGameState.e_GS_MatchEnd || m_Court.m_GameState == EGameState.e_GS_MatchEnded)
                    {
                        // Reaching the end of the match always stops any skip.
                        SetSkipping(ESkippingDemoPlay.e_SDP_None);
                    }
                    else
                    {
                        switch (m_SkippingTo)
                        {
                            case ESkippingDemoPlay.e_SDP_Set:
                                // A set skip ends as soon as the set number differs from the one
                                // recorded in m_SkippingFrom.
                                if (m_Court.m_SetNum != m_SkippingFrom)
                                {
                                    SetSkipping(ESkippingDemoPlay.e_SDP_None);
                                }
                                break;
                            case ESkippingDemoPlay.e_SDP_Game:
                                // A game skip compares total games in the current set. At 3-2 the
                                // total is 5, so the skip ends when it becomes 6.
                                if (m_Court.m_Score[m_Court.m_SetNum][0] + m_Court.m_Score[m_Court.m_SetNum][1] != m_SkippingFrom)
                                {
                                    SetSkipping(ESkippingDemoPlay.e_SDP_None);
                                }
                                break;
                            case ESkippingDemoPlay.e_SDP_ImportantPoint:
                                // A recorded important point is acted on at frame 0 of the next
                                // point. If the game total has changed since it was recorded,
                                // skipping stops, a replay starts and the target is kept for
                                // auto-skip. The marker is reset to -1 either way.
                                if (m_ImportantPoint_Replay && m_OnImportantPoint >= 0 && m_Court.m_Frame == 0)
                                {
                                    if (m_OnImportantPoint != m_Court.m_Score[m_Court.m_SetNum][0] + m_Court.m_Score[m_Court.m_SetNum][1])
                                    {
                                        if (m_ImportantPoint_AutoSkip)
                                        {
                                            m_AutoSkippingTo = m_SkippingTo;
                                        }
                                        SetSkipping(ESkippingDemoPlay.e_SDP_None);
                                        StartReplay();
                                    }
                                    m_OnImportantPoint = -1;
                                }

                                // When replays are enabled and this is not a tie-break start, the
                                // game total is only remembered so the replay can follow later.
                                // Otherwise the skip stops on this point.
                                if (m_Court.IsImportantPoint())
                                {
                                    if (m_ImportantPoint_Replay && !m_Court.IsTieBreakStart())
                                    {
                                        m_OnImportantPoint = m_Court.m_Score[m_Court.m_SetNum][0] + m_Court.m_Score[m_Court.m_SetNum][1];
                                    }
                                    else
                                    {
                                        if (m_ImportantPoint_AutoSkip)
                                        {
                                            m_AutoSkippingTo = m_SkippingTo;
                                        }
                                        SetSkipping(ESkippingDemoPlay.e_SDP_None);
                                    }
                                }
                                break;
                            case ESkippingDemoPlay.e_SDP_End:
                                break;
                            // Point skips and any unlisted mode end when the total points played
                            // differ from m_SkippingFrom.
                            case ESkippingDemoPlay.e_SDP_Point:
                            default:
                                if (m_Court.m_Points[0] + m_Court.m_Points[1] != m_SkippingFrom)
                                {
                                    SetSkipping(ESkippingDemoPlay.e_SDP_None);
                                }
                                break;
                        }
                    }
                }

                // Without skipping, and with loopMax at most 100, the loop runs exactly once. The
                // 1000-step waiting skip and active skipping keep looping until loopMax is hit or
                // m_RunGame turns false.
                if (m_SkippingTo == ESkippingDemoPlay.e_SDP_None && loopMax <= 100)
                {
                    break;
                }
            }
            while (m_RunGame);

            // The NPCs get the time left in everSecond. m_DoAfterAnim marks that post-animation
            // work is pending; OnGUI clears it on repaint.
            if (m_RunGame)
            {
                m_Court.AnimateAllNPC(everSecond);
                m_DoAfterAnim = true;
                BeforeAnim();
            }
        }

        // The camera is updated even when paused or halted, as long as the early return above was
        // not taken.
        UpdateCamera();
    }

    /// <summary>
    /// The camera is only driven when not skipping, not initializing, and either no menu is open or
    /// the background game is visible. With prediction on and no replay, the predicted court
    /// computes the camera. It first copies the real court's cameras when the game is halted.
    /// CPlayer.m_pCourt points at the predicted court only for that call, and the results are
    /// copied back to the real court.
    /// </summary>
    void UpdateCamera()
    {
        if (m_SkippingTo == ESkippingDemoPlay.e_SDP_None && CGameSys.m_Initializing == CGameSys.EInitializing.e_None)
        {
            if (CGameSys.m_Menu <= EMenuState.e_Out || !CMenuManagerSys.m_FullScreen && CMenuManagerSys.m_BgGameAvailable)
            {
                if (m_pPredCourt.m_Prediction && !m_Replay.m_Playing)
                {
                    if (!m_RunGame)
                    {
                        m_pPredCourt.m_DefaultCam.CopyFrom(m_Court.m_DefaultCam);
                        m_pPredCourt.m_Cam.CopyFrom(m_Court.m_Cam);
                    }

                    CPlayer.m_pCourt = m_pPredCourt;
                    m_pPredCourt.ComputeZoomedScrolling(m_Cam3D);
                    CPlayer.m_pCourt = m_Court;

                    m_Court.m_DefaultCam.CopyFrom(m_pPredCourt.m_DefaultCam);
                    m_Court.m_Cam.CopyFrom(m_pPredCourt.m_Cam);
                }
                else
                {
                    m_Court.ComputeZoomedScrolling(m_Cam3D);
                }
            }
        }
    }

    /// <summary>
    /// Places NbSpawn copies in rows in front of the camera. Each row holds one more object than
    /// the previous one, sits SideDist farther away, rises 0.2*SideDist, and is centred
    /// horizontally: row 2 starts half a SideDist to the left. Only spots whose viewport x lies in
    /// 0..1 get an object, and Done counts only spawned ones, so every array slot is filled on
    /// return. The vertical viewport position is not checked.
    /// </summary>
    internal static GameObject[] SpawnMany(Camera From, GameObject ObjectToSpawn, int NbSpawn, float DistFrom = 3.0f, float SideDist = 1.0f)
    {
        int xLine = 1;
        GameObject[] pResult = new GameObject[NbSpawn];
        int Done = 0;
        int yLine = 0;
        while (Done < NbSpawn)
        {
            Vector3 CurPos = From.transform.position + From.transform.forward * DistFrom - From.transform.right * SideDist * (xLine - 1) * 0.5f + From.transform.up * SideDist * 0.2f * (yLine - 3);

            for (int x = 0; (x < xLine) && (Done < NbSpawn); ++x)
            {
                Vector3 APos = From.WorldToViewportPoint(CurPos);
                if (APos.x >= 0 && APos.x <= 1)
                {
                    pResult[Done++] = GameObject.Instantiate(ObjectToSpawn, CurPos, Quaternion.identity);
                }

                CurPos += From.transform.right * SideDist;
            }

            DistFrom += SideDist;
            ++xLine;
            ++yLine;
        }
        return pResult;
    }

    /// <summary>
    /// Times off-screen renders of growing numbers of "BenchmarkGPU" objects through the menu
    /// camera. The camera and render-target state is saved first and restored at the end. Polys
    /// divided by milliseconds gives thousands of polygons per second. The best such rate, doubled,
    /// is returned. BestRateFps receives round(1000 / frame ms) for the pass that set the best
    /// rate.
    /// </summary>
    internal static float BenchMarkGPU(out int BestRateFps)
    {
        Camera cam = GetCurrent().m_CameraMenu3D;
        RenderTexture CurrentRt = RenderTexture.active;
        RenderTexture CamRt = cam.targetTexture;

        RenderTexture GpuTestRt = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGB32);

        bool StartedWatchIfNeeded = CToo.m_StopWatch.StartIfNeeded();

        GameObject ObjectToRender = GetPrefab("BenchmarkGPU");
        MeshFilter AMeshFilter = ObjectToRender.GetComponent<MeshFilter>();
        // The triangle count per object falls back to 12 when the prefab has no MeshFilter.
        int NbPolysPer = (AMeshFilter != null) ? AMeshFilter.sharedMesh.triangles.Length / 3 : 12;
        float BestPolyRate = 0;
        float PreviousPolyRate = 0;
        float PreviousBestSpeed = 0;

        Texture2D Image = new Texture2D(GpuTestRt.width, GpuTestRt.height);
        Debug.LogFormat("============ BenchmarkGPU with Prefab '{0}' made of {1} triangles", ObjectToRender.name, NbPolysPer);

        Rect CurCamRect = cam.rect;
        cam.rect = new Rect(0, 0, 1, 1);
        float FarClipPlane = cam.farClipPlane;
        cam.farClipPlane = 1000;
        PostProcessingBehaviour APostProcess = cam.GetComponent<PostProcessingBehaviour>();
        if (APostProcess != null)
        {
            APostProcess.enabled = false;
        }
        CameraClearFlags CurClearFlags = cam.clearFlags;
        cam.clearFlags = CameraClearFlags.Color;

        double TimeBegin = CToo.m_StopWatch.GetElapsedMs();
        int FailedCount = 0;
        BestRateFps = 0;

        {
            int Polys = 0;
            // There are up to five passes. The polygon budget MaxLoop starts at 1000 and is
            // multiplied by 10 after each pass. The object count is MaxLoop / NbPolysPer, and
            // Polys is rounded down to whole objects: with 12 triangles, 1000 gives 83 objects and
            // 996 polys.
            for (int Loop = 0, MaxLoop = 1000; Loop < 0 + 5; ++Loop)
            {
                if (Loop == 4 && PreviousBestSpeed < 17 && PreviousBestSpeed > 5)
                { // Try to be more precise in near 60 fps
                    // On the fifth pass MaxLoop is 10,000,000. When the previous pass's shortest
                    // frame was between 5 and 17 ms, the budget is divided by a factor lerped from
                    // 1 to 6. At 11 ms the factor is 3.5, giving 2,857,142.
                    MaxLoop = (int)(MaxLoop / Mathf.Lerp(1, 6, (PreviousBestSpeed - 5) / (17 - 5)));
                }
                Polys = MaxLoop / NbPolysPer * NbPolysPer;
                GameObject[] Spawned = SpawnMany(cam, ObjectToRender, MaxLoop / NbPolysPer, 4.5f);

                double TimeBench;
                float CurrentPolyRate = 0;
                float CurrentPolyRate2 = 1000;

                // Each pass renders three times. The logged timings are cumulative: render, then
                // render plus readback, then the total including Apply.
                for (int LoopThree = 0; LoopThree < 0 + 3; ++LoopThree)
                {
                    double TimeBegin2 = CToo.m_StopWatch.GetElapsedMs();

                    RenderTexture.active = cam.targetTexture;
                    cam.targetTexture = GpuTestRt;
                    cam.Render();

                    double TimeRender = CToo.m_StopWatch.GetElapsedMs() - TimeBegin2;
                    RenderTexture.active = GpuTestRt;
                    Image.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0, false);

                    double TimeRead = CToo.m_StopWatch.GetElapsedMs() - TimeBegin2;
                    Image.Apply(false, false);

                    TimeBench = CToo.m_StopWatch.GetElapsedMs() - TimeBegin2;
                    CurrentPolyRate = Polys / (float)TimeBench;

                    Debug.LogFormat("\tBenchMarkGPU - Loop #{0}.{7} : PolyRate = {1:0.0}k/s with {2}k polys in the scene from {3} objects in {4:0.0}ms (<-{5:0.0}ms <-{6:0.0}ms)",
                                    Loop, CurrentPolyRate, (Polys + 500) / 1000, MaxLoop / NbPolysPer, TimeBench, TimeRead, TimeRender, (char)('a' + LoopThree));

                    // The first two passes always count. Later passes only count frames under 17.5
                    // ms, and the best rate and its fps are kept.
                    if (Loop <= 1 || TimeBench < (17.5f))
                    {
                        if (CurrentPolyRate > BestPolyRate)
                        {
                            BestPolyRate = CurrentPolyRate;
                            BestRateFps = (int)(1000 / TimeBench + 0.5);
                        }
                    }
                    // CurrentPolyRate2 holds the shortest frame time of the pass in ms. It becomes
                    // PreviousBestSpeed for the fifth-pass budget.
                    CurrentPolyRate2 = Mathf.Min(CurrentPolyRate2, (float)TimeBench);
                }

                foreach (GameObject go in Spawned)
                {
                    GameObject.DestroyImmediate(go);
                }
                // Early stop applies only to passes 1 to 3. The benchmark stops when more than a
                // second has passed overall, or on the second pass whose rate fails to beat the
                // previous one by 10%. FailedCount is never reset.
                if ((Loop > 0) && (Loop < 4))
                {
                    if (CToo.m_StopWatch.GetElapsedMs() - TimeBegin > 1000)
                    {
                        Debug.Log("\tBenchmark took too long time, stopping now before its normal end");
                        break;
                    }
                    else if (CurrentPolyRate < PreviousPolyRate * 1.1f)
                    {
                        ++FailedCount;
                        if (FailedCount >= 2)
                        {
                            Debug.LogFormat("\tBenchmark didn't improve in the last {0} tries, so stopping now before its normal end", FailedCount);
                            break;
                        }
                    }
                }
                // The comparison uses the last of the three renders, not the best one.
                PreviousPolyRate = CurrentPolyRate;
                PreviousBestSpeed = CurrentPolyRate2;
                MaxLoop *= 10;
            }
        }
        Debug.LogFormat("============ BenchmarkGPU result: {0:0.#}k polys/s (All tests done in {1:0.0}ms)", BestPolyRate, CToo.m_StopWatch.GetElapsedMs() - TimeBegin);
        // The stopwatch is stopped only if this call started it.
        if (StartedWatchIfNeeded) CToo.m_StopWatch.Stop();

        RenderTexture.active = CurrentRt;
        UnityEngine.Object.Destroy(Image);
        cam.targetTexture = CamRt;
        cam.rect = CurCamRect;
        cam.farClipPlane = FarClipPlane;
        cam.clearFlags = CurClearFlags;
        if (APostProcess != null)
        {
            APostProcess.enabled = true;
        }

        return (BestPolyRate * 2);
    }

    /// <summary>
    /// Captures the court without GUI or dynamic objects into a render texture whose size comes
    /// from the ini (default 8192x4096). Detail is raised, SSAO is forced on, FSAA off, and the
    /// game is paused. The coroutine waits a frame and then end of frame before reading pixels. It
    /// writes a scaled PNG and a JPG (quality 97) under the same generated name, restores the
    /// camera, detail and pause state, and logs an ini block describing the stadium and camera.
    /// </summary>
    IEnumerator Save2dCourt()
    {
        // A court with no objects yields nothing and changes no state.
        if (m_Court.m_AllObject == null)
        {
            yield break;
        }

        m_Court.UpdateLod(100);
        m_Court.ShowDynamicStuff(false);
        m_Cam3D.SetSsao(CCamTe.ESsao.e_On);
        m_Cam3D.SetFSAA(CCamTe.EFsaa.e_Off);

        // The previous pause flag is kept so the capture restores it rather than forcing unpause.
        bool PauseBak = CGameSys.m_Pause;
        CGameSys.m_Pause = true;

        float AspectRatio = m_Cam3D.m_AspectRatio;
        m_GuiLessScreenshot = true;
        // Render to Texture

        RenderTexture CurrentRenderTexture = RenderTexture.active;
        RenderTexture RenderTex = new RenderTexture(CToo.m_Ini.GetInt("3dEngine", "RenderTexW", 8192), CToo.m_Ini.GetInt("3dEngine", "RenderTexH", 4096), 24, RenderTextureFormat.ARGB32);

        m_Cam3D.m_UnityCam.targetTexture = RenderTex;
        RenderTexture.active = RenderTex;

        m_Cam3D.m_UnityCam.aspect = AspectRatio;

        yield return null;
        yield return new WaitForEndOfFrame();

        Texture2D Image = new Texture2D(RenderTex.width, RenderTex.height, TextureFormat.RGBA32, false);

        RenderTexture.active = RenderTex;
        Image.ReadPixels(new Rect(0, 0, RenderTex.width, RenderTex.height), 0, 0);
        Image.Apply();

        string FileName = CTooFile.GetNumeratedName("TEM2_2dCourt.png", 9999);

        // The scale coefficient comes from the ini (default 0.5). The same scaled image feeds both
        // the PNG and the JPG encodings.
        Texture2D ScaledImage = CSystemImage.Scale(Image, CToo.m_Ini.GetFloat("3dEngine", "RenderTexCoeff", 0.5f), false, 1.75f);
        File.WriteAllBytes(FileName, ScaledImage.EncodeToPNG());
        File.WriteAllBytes(CTooFile.PutExt(FileName, ".jpg"), ScaledImage.EncodeToJPG(97));

        Destroy(Image);
        Destroy(ScaledImage); ScaledImage = Image = null;

        m_Cam3D.UpdateDisplay();

        RenderTexture.active = CurrentRenderTexture;
        m_Cam3D.m_UnityCam.targetTexture = null;
        m_Cam3D.m_UnityCam.ResetAspect();
        Destroy(RenderTex);

        m_Court.UpdateLod(-111);
        m_Court.ShowDynamicStuff(true);
        CGameSys.m_Pause = PauseBak;
        m_GuiLessScreenshot = false;

        // Now Some Info Output on Debug Log
        string Info = string.Format("[Data]\n{0}", CToo.GetPadded("Boards", m_Court.m_Stadium.m_Name));
        Light Sun = m_Court.m_Stadium.GetSun();
        if (Sun != null)
        {
            Info += string.Format("{0}{1}", CToo.GetPadded("LightRotX", Sun.transform.localEulerAngles.x), CToo.GetPadded("LightRotY", Sun.transform.localEulerAngles.y));
        }
        Info += string.Format("{0}{1}", CToo.GetPadded("LineJudgeX", m_Court.m_Stadium.GetLineJudgeWidth()), CToo.GetPadded("LineJudgeY", m_Court.m_Stadium.GetLineJudgeDepth(false)));
        // Focal is 1 / (2 tan(fov/2)). A 60° field of view gives about 0.866.
        Info += string.Format("\n\n[Camera]\n{0}{1}{2}{3}{4}",
                               CToo.GetPadded("AspectRatio", m_Cam3D.m_AspectRatio),
                               CToo.GetPadded("Focal", (1.0f / (2.0f * Mathf.Tan(m_Cam3D.m_UnityCam.fieldOfView * 0.5f * Mathf.Deg2Rad)))),
                               CToo.GetPadded("Angle", m_Cam3D.m_Ang.x * Mathf.Rad2Deg),
                               CToo.GetPadded("Dist", Mathf.Abs(m_Cam3D.m_Pos.z)),
                               CToo.GetPadded("Height", m_Cam3D.m_Pos.y));
        Debug.Log("Put this in your Court.ini:\n" + Info);
    }

    /// <summary>
    /// While initializing, only repaint events do anything. Each repaint draws the loading screen
    /// at a fixed 1280x720 and advances m_Initializing by one step until it reaches e_InitSimulate.
    /// Outside initialization it draws the 2D game layer, chat, menus, the network menu timer and,
    /// in dev mode, a debug overlay.
    /// </summary>
    void OnGUI()
    {
        bool IsRepaintEvent = Event.current.type == EventType.Repaint;

        // Managed Loading Screen
        if (CGameSys.m_Initializing != CGameSys.EInitializing.e_None)
        {
            if (!IsRepaintEvent)
            {
                return;
            }

            CImage pImage;

            // A menu load into a scene other than the current tour uses a per-scene image. Every
            // other load uses the intro image. Both are loaded once and cached in their fields.
            if (CGameSys.m_Initializing == CGameSys.EInitializing.e_InitMenu && m_LoadingScene != m_Tour.m_CurrentTourName)
            {
                if (m_LoadingSceneImage == null)
                {
                    m_LoadingSceneImage = CImage.Get("Menu/Loading" + m_LoadingScene);
                }
                pImage = m_LoadingSceneImage;
            }
            else
            {
                if (m_LoadingImage == null)
                {
                    m_LoadingImage = CImage.Get("Menu/Intro");
                }
                pImage = m_LoadingImage;
            }
            CGui.ResetMatrix(EScreenMode.e_Fix1280x720);
            CGui.Clear(false);
            pImage.Draw(new Rect(0, 0, 1280, 720));
            CGameSys.m_DefaultFont.CopyFrom(CGameSys.m_DefaultFontParam);
            CGameSys.m_DefaultFont.m_BackgroundColor.a = 0;
            CGameSys.m_DefaultFont.m_Width = 18.0f;
            CGameSys.m_DefaultFont.m_Height = 24.0f;

            // The menu load draws centred white text over a dark band. Other loads take color and
            // alignment from the ini Menu section.
            if (CGameSys.m_Initializing == CGameSys.EInitializing.e_InitMenu)
            {
                CGameSys.m_DefaultFont.m_JustifyH = CGameSys.m_DefaultFont.m_JustifyV = CGui.EAlign.e_Centered;
                GUI.color = new Color(0, 0, 0, 0.8f);
                CGui.DrawTexture(new Rect(0, 335, 1280, 50), Texture2D.whiteTexture);
                GUI.color = Color.white;
                CGameSys.m_DefaultFont.m_Color = Color.white;
            }
            else
            {
                CGameSys.m_DefaultFont.m_Color = CMenuTe.GetColorFromHex(CToo.m_Ini.GetString("Menu", "LoadColor", "0xFFFFFFFF"));
                CGameSys.m_DefaultFont.m_JustifyH = (CGui.EAlign)CToo.m_Ini.GetInt("Menu", "LoadJustH", (int)CGui.EAlign.e_OnLeft);
                CGameSys.m_DefaultFont.m_JustifyV = (CGui.EAlign)CToo.m_Ini.GetInt("Menu", "LoadJustV", (int)CGui.EAlign.e_OnUp);
            }

            CGui.SetFont(CGameSys.m_DefaultFont);
            string TxtLoading = CMenuTe.GetTextDirect(CGameSys.m_Initializing == CGameSys.EInitializing.e_InitMenu ? "Loading" + m_LoadingScene : "loading");
            Vector2 Surf1 = new Vector2();
            CGui.StrSurf(ref Surf1, TxtLoading);

            Vector2 Pos1 = new Vector2();
            // Text is placed with a 20-pixel margin on the 1280x720 canvas. Right-justified text
            // 200 wide starts at x = 1060, and centred text starts at (1280 - width)/2.
            switch (CGameSys.m_DefaultFont.m_JustifyH)
            {
                case CGui.EAlign.e_OnRight:
                    Pos1.x = 1280 - 20 - Surf1.x;
                    break;
                case CGui.EAlign.e_Centered:
                    Pos1.x = (1280 - Surf1.x) / 2;
                    break;
                default:
                    Pos1.x = 20;
                    break;
            }
            switch (CGameSys.m_DefaultFont.m_JustifyV)
            {
                case CGui.EAlign.e_OnBottom:
                    Pos1.y = 720 - 20 - Surf1.y;
                    break;
                case CGui.EAlign.e_Centered:
                    Pos1.y = (720 - Surf1.y) / 2;
                    break;
                default:
                    Pos1.y = 20;
                    break;
            }
            CGui.SetTextPos(Pos1);
            CGui.Printf(TxtLoading);

            // End of managed loading screen
            if (CGameSys.m_Initializing >= CGameSys.EInitializing.e_InitSimulate)
            {
                return;
            }

            CGameSys.m_Initializing++;

            // From e_InitNext on, StaticInit runs inside crash logging. If StaticInit moved the
            // state to e_InitSimulate it stays there. Otherwise the state must still be
            // e_InitNext, is reset to e_None, and the intro image is released.
            if (CGameSys.m_Initializing >= CGameSys.EInitializing.e_InitNext)
            {
                CLoop.Enter(ELoop.e_Init);
                try
                {
                    StaticInit(m_Name);
                    CLoop.Exit(ELoop.e_Init);

                }
                catch (Exception e)
                {
                    CLoop.Log("Crashed in Init", e, CMenuItem.GetCurrentInfo() + ((CGame.m_Tour != null) ? CGame.m_Tour.GetInfo() : "<Tour Still Not Loaded>"));
                    CLoop.Check(ELoop.e_Init, e);
                }

                if (CGameSys.m_Initializing != CGameSys.EInitializing.e_InitSimulate /*Stay on pre init for asynchronous initialization */)
                {
                    CAssert.Check(CGameSys.m_Initializing == CGameSys.EInitializing.e_InitNext);
                    CGameSys.m_Initializing = CGameSys.EInitializing.e_None;
                }

                if (m_LoadingImage != null)
                {
                    m_LoadingImage.Release();
                    m_LoadingImage = null;
                }
            }
        }

        // The pending post-animation flag is cleared on repaint when LateFixedUpdateIsAfterUpdate
        // reports true.
        if (IsRepaintEvent && LateFixedUpdateIsAfterUpdate())
        {
            m_DoAfterAnim = false;
        }

        // All of this is hidden during a GUI-less capture or when m_HideGui is set. The draw order
        // is 2D objects, chat input, base menus, then the menu timer on top.
        if (!m_GuiLessScreenshot && !m_HideGui)
        {
            if (IsRepaintEvent) RenderMyObject2D();
            if (GettingChatInput()) CMenuTe.GuiTextInput();
            if (IsRepaintEvent)
            {
                CNetworkSys.ChatInput(GettingChatInput(), false);
            }
            /* Base Menu rendering */
            base.OnGUI();

            if (IsRepaintEvent)
            {
                // During a network match with a menu open, the remaining menu time is shown
                // rounded, with its parameter set created on demand. Otherwise the parameter set
                // is freed.
                if (CGameSys.m_Menu > EMenuState.e_Out && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && m_Court.m_GameState != EGameState.e_GS_MatchEnded && m_pMenuTimeOff != null)
                {
                    if (m_pMenuTimeOff.m_ParamSet == null)
                    {
                        m_pMenuTimeOff.SetParamSet();
                    }
                    m_pMenuTimeOff.m_ParamSet.SetValue(0, Mathf.Round(m_MaxMenuTime));
                    m_pMenuTimeOff.Render(Vector2.zero, false, true, false);
                }
                else if (m_pMenuTimeOff != null && m_pMenuTimeOff.m_ParamSet != null)
                {
                    m_pMenuTimeOff.FreeParamSet();
                }
            }
        }

        // Dev Mode:
        if (CGameSys.m_pDevMode.GetBool() == true && IsRepaintEvent)
        {
            CPlayer Player0 = m_Court.m_Player[0];
            CPlayer Player1 = m_Court.m_Player[1];
            // Inertia magnitude times 3.6 turns metres per second into km/h.
            float KilomatersPerHour0 = Player0.m_Inertia.Norme().GetFloatChecked() * 3.6f;
            float KilomatersPerHour1 = Player1.m_Inertia.Norme().GetFloatChecked() * 3.6f;

            CGameSys.m_DefaultFont.CopyFrom(CGameSys.m_DefaultFontParam);
            CGui.SetFont(CGameSys.m_DefaultFont);
            CGui.SetTextPos(CGui.GetVirtualPos(Vector2.zero));
            CGui.m_ShrinkLx = CGui.m_ShrinkRx = 0;

            // The debug text is rebuilt only when the fps counter updates; in between, the cached
            // string is reprinted. Each player's stick is shown as u/d/c for vertical and R/L/m
            // for horizontal.
            if (CGameSys.m_Fps.Updated())
                m_DevInfo = string.Format("Fps: {0,2:f1}; TimeS: {1,2:f2}\nSpin: {2:f}; Preci: {3:f2}; BallDif: {4:f2}; Sweet: {5:f2}\nSpeedIn: {6:f}; OoC: {7:f1}; Serve: {8:g}\nSsId: {9:g}-{10} ; Speed: {11,2:f0} / {12,2:f0} ; Wz: {13:f}\nWanted: {14:f}; Got: {15:f}; Extra: {16:f1} / {17:f1} ; B{18:D}{19}-{20} / B{21:D}{22}-{23}",
                  CGameSys.m_Fps.Get(), Time.timeScale, CPlayer.m_Dg_LastSpin, CPlayer.m_Dg_LastNbPrecisionFrame, CPlayer.m_Dg_BallDifficulty, CPlayer.m_Dg_SweetSpotCoeff, CPlayer.m_Dg_SpeedIn, CPlayer.m_Dg_OutofControl, CPlayer.m_Dg_LastService,
                  CPlayer.m_Dg_StrikeControlId, CPlayer.m_Dg_StrikeName[(int)CPlayer.m_Dg_StrikeControl], KilomatersPerHour0, KilomatersPerHour1, Player0.m_Wjz.GetFloatChecked(),
                  CPlayer.m_Dg_WantedSpeed, m_Court.m_LastSpeed.GetFloatChecked(), CPlayer.m_Dg_ExtraInfo, CPlayer.m_Dg_ExtraInfo2,
                  Player0.m_Fire, (Player0.m_Jy > 0) ? 'u' : (Player0.m_Jy < 0) ? 'd' : 'c', (Player0.m_Jx > 0) ? 'R' : (Player0.m_Jx < 0) ? 'L' : 'm',
                  Player1.m_Fire, (Player1.m_Jy > 0) ? 'u' : (Player1.m_Jy < 0) ? 'd' : 'c', (Player1.m_Jx > 0) ? 'R' : (Player1.m_Jx < 0) ? 'L' : 'm');
            CGui.Printf(m_DevInfo);
        }
    }
}
