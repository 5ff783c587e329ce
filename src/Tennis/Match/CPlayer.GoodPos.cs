/*
 * Works out where an AI tennis player should stand to strike the incoming ball, which predicted
 * ball step to hit and which stroke animation to use. It reads the ball's precomputed trajectory
 * through Ball.GetStep and stores the result in m_Good, m_FutureAnim, m_NbFrameToStrike and
 * m_GoodStrikeTime. ComputeGoodPos runs a chain of searches: a hand-bounce pass for doubles after
 * certain last-shot codes, then a deep-court pass that blends top and rebound steps and scans
 * forward and then backward. Last comes a general forward scan that keeps the best fallback when
 * no step is reachable in time. In doubles it then settles with the partner through m_KnowGoodPos
 * flags, and with enough frames left it calls EarlySelectStrike, which needs m_pBallGoodStep to
 * have just been set.
 */
using UnityEngine;
using TMPro;

partial class CPlayer : CSkinEntity
{
    /// <summary>
    /// Tries to commit to a stroke ahead of time and returns true when EarlySelectStrikeSub picked
    /// an animation. The success path reads m_pBallGoodStep, so it must point at the chosen ball
    /// step. With OnComputeGoodPos true, a failed attempt leaves m_pBallGoodStep set.
    /// </summary>
    internal bool EarlySelectStrike(bool OnComputeGoodPos = false)
    {
        var Anim = EarlySelectStrikeSub(OnComputeGoodPos);
        if (Anim != EAnimation.es_None)
        {
            // Removes the sweet-spot offset of the previously planned animation and applies the
            // new one, so the ball still meets the new stroke's sweet spot; e.g. an old offset of
            // 20, a new one of 35 and m_Side 1 move m_Good.x by -15.
            m_Good.x += StrikeSweetSpot(m_FutureAnim).x * m_Side;
            m_Good.x -= StrikeSweetSpot(Anim).x * m_Side;
            // Places the racket for the new stroke at the chosen ball step; m_Good is passed by
            // ref, so SetRacket may adjust it.
            SetRacket(Anim, m_pBallGoodStep.Pos, ref m_Good);

            m_FutureAnim = Anim;

            // Once the stroke is fixed, the ball step is released and a pending e_Before strike
            // phase is reset to e_None.
            m_pBallGoodStep = null;
            if (m_Striking == EStrikePhase.e_Before)
            {
                m_Striking = EStrikePhase.e_None;
            }
            return true;
        }
        // Outside ComputeGoodPos, a failed attempt also drops the stored step.
        if (!OnComputeGoodPos)
        {
            m_pBallGoodStep = null;
        }
        return false;
    }

    /// <summary>
    /// Gives how far the player may step into the hit zone: a quarter of the ball's y travel since
    /// the previous step, clamped between CTF.m_1 and 5. Step 0 has no previous step and gets 5. A
    /// y change of 12 gives 3 (if CTF.m_1 is no larger); a change of 40 gives 10, which is clamped
    /// to 5. Callers subtract it from a scaled 40-unit standing offset.
    /// </summary>
    internal CTooFloat AdvanceInsideHitZone(int Step, ref SPointTF Pos) => (Step > 0) ?
        CMath.Clamp(CMath.Abs(Pos.y - m_pCourt.m_Ball.GetStep(Step - 1, false).Pos.y) / 4, CTF.m_1, 5) :
        5;

    /// <summary>
    /// Returns true when a position was decided, including the decisions to stay put or to cancel
    /// in favour of the partner. Returns false when a search finds the ball cannot be played.
    /// </summary>
    internal bool ComputeGoodPos()
    {
        var Ball = m_pCourt.m_Ball;
        if (Ball.m_NbStepAhead == 0) // Out of court ball
        {
            return false;
        }

        // The ball has not bounced yet, and its first rebound is predicted where y times m_Side is
        // negative. The player keeps its current x and y, and the strike frame count is marked
        // unknown.
        if (Ball.m_NbRebound == 0 && Ball.m_ReboundStep[0] != -1 && Ball.m_ReboundPos.y * m_Side < 0)
        {
            m_Good.x = x;
            m_Good.y = y;
            m_Good.z = 0;

            m_NbFrameToStrike = es_FTS_Unknown;
            return true;
        }

        // Partner index: m_Num ^ 2 pairs players 0 with 2 and 1 with 3, and m_Num & 1 selects
        // their entry in m_DoubleTeam; e.g. player 1 has partner 3 and team 1.
        var OtherPlayer = m_pCourt.m_Player[m_Num ^ 2];
        // In a handled doubles rally whose partner is not human, the routine gives up at once and
        // returns false.
        if (m_pCourt.m_DoubleTeam[m_Num & 1] && m_pCourt.m_HandleDouble && OtherPlayer.m_Info.Soul != ESoul.e_Human
                        && m_pCourt.m_GameState == EGameState.e_GS_Rally)
        {
            return false;
        }

        // Cleared on each run; only the general scan's case of a ball already past the player sets
        // it again.
        m_DoNoStrikeBeforeFrame = 0;

        // Distance subtracted from the player's own depth to form the general scan's acceptance
        // line, MyTargetY1. The hand-bounce and deep-court passes may overwrite it.
        CTooFloat TargetPenality = 100;

        var RefSpeed = m_Inertia;

        // GoingY is compared with ball arrival times below, so it is on the same time scale.
        // InertiaPos is where GetInertiaPos says the current motion leads.
        CTooFloat GoingY = GetInertiaPos(out SPointTF InertiaPos, false);

        SPointTF GoodPos = new();

        EAnimation pAnim = m_FutureAnim;

        // Index of the ball step that matches the current ball time; e.g. with m_ProcessFps at 60,
        // a ball time of 0.5 gives step 30.
        int CurrentStep = (Ball.m_Time * CGameTe.m_ProcessFps).GetInt();

        int BestStep = -1;

        // Selects entry 1 of the rebound and top-step arrays while the ball has not bounced yet,
        // and entry 0 once it has. Later searches stop at m_ReboundStep[baIdx].
        int baIdx = Ball.m_NbRebound != 0 ? 0 : 1;

        CTooFloat TimeLeft;

        CTooFloat TimeLeftAfterReachBall = new();
        CTooFloat SpeedWhenReachingBall = new();

        // The best fallback candidate is kept across the scan loops: its spare time, its speed,
        // the standing spot, the ball position and the inertia target.
        CTooFloat pBestTimeLeft = new();
        CTooFloat pBestSpeed = new();

        SPointTF pBestGoodPos = new();
        SPointTF pTargetPos = new(), pBestPos = new();
        SPointTF pBestGoodPos2 = new();

        // RefSpeed is used only as a direction for pulling the target back from InertiaPos.
        RefSpeed.Normalize();

        GoodPos.z = 0;


        EAnimation pBestAnim = EAnimation.es_None;
        // Step found by the hand-bounce pass, or -1; when it is set, the deep-court pass is
        // skipped.
        int ONOF = -1;

        // True when m_Last[3] holds either of two codes. It enables the hand-bounce pass and
        // changes which steps the deep-court pass accepts.
        bool IsLastServe = m_pCourt.m_Last[3] == 8 || m_pCourt.m_Last[3] == 5;

        if (m_pCourt.m_DoubleTeam[m_Num & 1] && IsLastServe && Ball.m_NbRebound == 0 && Ball.m_TopStep[0] != -1 && Ball.m_ReboundStep[0] != -1)
        {
            // Good for Hand Bounce Throw

            m_FutureAnim = EAnimation.es_None; // Just to allow SetRallyAnim

            // Scans from the later of the current step and the first top step, up to the first
            // rebound.
            int xxC = Mathf.Max(CurrentStep, Ball.m_TopStep[0]);
            for (int i = xxC; i < Ball.m_ReboundStep[0]; i++)
            {
                GoodPos = Ball.GetStep(i, false).Pos;

                // Steps still at or above m_MaxHeight are skipped, and the scan ends once the ball
                // drops below a fraction of the overhead height, so only a band of heights is
                // tried.
                if (GoodPos.z >= m_MaxHeight)
                {
                    continue;
                }
                if (GoodPos.z < m_OverHeadHeight * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent))
                {
                    break;
                }
                GoodPos.z = 0;

                // Time until the ball reaches step i: i times the seconds per frame, minus the
                // ball's elapsed time.
                TimeLeft = i * CGameTe.m_SecondByFrame - Ball.m_Time;
                // The first step reachable with at least the required spare time wins.
                // TargetPenality becomes the distance to it along m_Side, which moves the general
                // scan's acceptance line onto that spot.
                if ((TimeLeftAfterReachBall = TimeLeftToGoThere(ref GoodPos, TimeLeft, ref InertiaPos, out SpeedWhenReachingBall,
                    ETimeLeftMode.e_TLM_Normal)) >= CTF.Pc(es_AimRunGoodDist))
                {
                    ONOF = i;
                    TargetPenality = (y - GoodPos.y) * m_Side;
                    break;
                }
            }
        }

        // Deep-court pass, entered when |y| exceeds 1000, or exceeds 800 while m_Inertia.y *
        // m_Side stays above CTF.Pc(-50).
        if (CMath.Abs(y) > 1000 || (CMath.Abs(y) > 800 && m_Inertia.y * m_Side > CTF.Pc(-50)))
        {
            // Skipped when the hand-bounce pass found a step or when the ball's initial vertical
            // speed reaches 1200.
            if (m_pCourt.m_Ball.m_Speed0.z < 1200 && ONOF == -1)
            {
                int Step = -1;
                // On a return of serve, looks for the first step where the ball passes the
                // player's depth. The scan starts at the first rebound if that is still ahead, and
                // stops at the second rebound when one is predicted.
                if(Ball.OnReturnOfServe()){
                    int StepTimeLeft;
                    int NbStepAhead = Ball.m_NbStepAhead;
                    if (Ball.m_NbRebound == 0 && Ball.m_ReboundStep[0] != -1)
                    {
                        StepTimeLeft = Ball.m_ReboundStep[0];
                        if (Ball.m_ReboundStep[1] != -1)
                        {
                            NbStepAhead = Ball.m_ReboundStep[1];
                        }
                    }
                    else
                    {
                        StepTimeLeft = CurrentStep;
                    }
                    for (int i = StepTimeLeft; i < NbStepAhead; i++)
                    {
                        SPointTF PosT = Ball.GetStep(i, false).Pos;
                        // The ball's y along m_Side has gone beyond the player's own.
                        if ((PosT.y * m_Side) > (y * m_Side))
                        {
                            // Found Good Step

                            if (PosT.z < GetMinSafeHeight())
                            {
                                Step = GetSafeHeight1stStep(true, -1);
                            }
                            else if (PosT.z < m_OverHeadHeight * CTF.Pc(90))
                            {
                                Step = i;
                            }
                            else
                            {
                                Step = GetSafeHeight1stStep(true, i);
                            }
                            break;
                        }
                    }
                    // When no crossing is found, falls back to the first safe-height step if the
                    // ball's y speed is under 4000, or if its next rebound lands more than 100
                    // inside the player's |y|.
                    if (Step == -1)
                    {
                        if (CMath.Abs(Ball.m_Speed0.y) < 4000
                            || (Ball.m_ReboundStep[baIdx] != -1
                                && CMath.Abs(Ball.GetStep(Ball.m_ReboundStep[baIdx], false).Pos.y) < CMath.Abs(y) - 100))
                        {
                            Step = GetSafeHeight1stStep(true, -1);
                        }
                    }
                }
                else
                {
                    Step = GetSafeHeight1stStep(true, -1);
                }

                // With no usable step, this pass reports the ball as not playable.
                if (Step == -1)
                {
                    return false;
                }

                // Step Good Height AND Pos
                int TopStep = Step;
                // If the first rebound is still ahead and lands at |y| 1239 or beyond, the step
                // moves past the rebound by a time offset converted to steps with m_ProcessFps. If
                // that lands beyond the prediction, the method returns false.
                if (Ball.m_NbRebound == 0 && Ball.m_ReboundStep[0] != -1
                             && CMath.Abs(Ball.GetStep(Ball.m_ReboundStep[0], false).Pos.y) >= 1239)
                {
                    Step = (Ball.m_ReboundStep[0] + CTF.Pc(es_CV_MaxMalus) * CGameTe.m_ProcessFps + CTF.Pc(es_BodyRotationSpeed)).GetInt();

                    if (Step >= Ball.m_NbStepAhead)
                    {
                        return false;
                    }
                }

                // KehoG is a blend weight between the top step and the first rebound step; a value
                // of 1 keeps Step as chosen above.
                CTooFloat KehoG = 1f;
                if (CMath.Abs(Ball.GetStep(Step, false).Pos.y) >= 1800)
                {
                    KehoG = CTF.Pc(es_BodyRotationSpeed);
                }
                else
                {
                    if (Is(EPlayStyle.e_Powerful))
                    {
                        KehoG = CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
                    }
                    var BallPos = Ball.GetStep(Ball.m_TopStep[baIdx], false).Pos;
                    if (BallPos.z <= GetMaxSafeHeight() * CTF.Pc(115))
                    {
                        KehoG = 1 - m_Talent[(int)ETalent.e_HighBounceLove] * CTF.Pm(1);
                    }
                }

                bool LastIsSmash = false;
                var Player = m_pCourt.m_Player[m_pCourt.m_Last[0]];
                if (IsLastServe)
                {
                    // After a serve-type last shot, a smash is used when the ball's top is at
                    // least overhead height and the smash skill is within 65 of m_Skill[0]; weight
                    // 0 then aims at the rebound step. Otherwise the serve treatment is dropped
                    // for the rest of the pass.
                    if (m_Skill[(int)ESkill.e_Smash] >= m_Skill[0] - 65
                        && Ball.m_TopStep[baIdx] != -1
                        && Ball.GetStep(Ball.m_TopStep[baIdx], false).Pos.z >= m_OverHeadHeight)
                    {
                        LastIsSmash = true;
                        KehoG = 0;
                    }
                    else
                    {
                        IsLastServe = false;
                    }
                }
                else if (m_pCourt.m_Last[3] == 9 && Player.m_Inertia.y * Player.m_Side < 0)
                {
                    LastIsSmash = true;
                    KehoG = CMath.Min(KehoG, CTF.Pc(80));
                }

                // Blend: Step = TopStep*KehoG + ReboundStep*(1-KehoG), where the rebound part
                // applies only before the first bounce. E.g. top 40, rebound 20 and weight 0.8
                // give 32 + 4 = 36, and weight 0 gives the rebound step.
                if (KehoG != 1)
                {
                    // Variable animation
                    Step = (Ball.m_TopStep[baIdx] * KehoG).GetInt();
                    if (Ball.m_NbRebound == 0)
                    {
                        Step += (int)(Ball.m_ReboundStep[0] * (1 - KehoG));
                    }
                }

                // Never aims at a step that is already in the past.
                Step = Mathf.Max(CurrentStep, Step);

                // oltMode drives the candidate loop below: a randomized favourite step first when
                // one was found, then forward strides, then backward strides toward the rebound.
                EStepMode oltMode = EStepMode.e_SM_ToEnd;
                int StartStep = Step;

                // Depth limit for the favourite-step search: the fixed 1189 plus m_BaseRallyDist.
                CTooFloat MaxWidthLimit = 1000 + 189 + m_BaseRallyDist;
                CTooFloat oldY = CMath.Abs(Ball.GetStep(Step, false).Pos.y);
                // Depth to aim for: the ball's own depth for a smash, otherwise the player's
                // depth.
                CTooFloat MyTargetY = CMath.Abs(LastIsSmash ? Ball.GetStep(Step, false).Pos.y : y);

                CTooFloat htl = m_Skill[(int)ESkill.e_Precision] * CTF.m_1percent;

                int SearchStep = Step;
                // Spread and offset of the random pick; the precision skill, through htl, scales
                // both.
                var RandRange = CTF.Pc(80) - CTF.Pc(es_SafeStrikeHeight) * htl;
                var RandOfs = CTF.Pc(-10) + CTF.Pc(es_RacketExtraReachWhenRunningToTheSide) * htl;
                var MyTopHeight = GetMinSafeHeight();
                // With the ball inside the limit and the target deeper, walks forward until the
                // ball's depth reaches MyTargetY. It backs up one step and stops early if the ball
                // drops to MyTopHeight * CTF.Pc(85) or leaves the limit.
                if (oldY < MaxWidthLimit)
                {
                    if (MyTargetY > oldY)
                    {
                        for (; SearchStep < Ball.m_NbStepAhead; SearchStep++)
                        {
                            var Pos = Ball.GetStep(SearchStep, false).Pos;
                            CTooFloat yQ = CMath.Abs(Pos.y);
                            if (Pos.z <= MyTopHeight * CTF.Pc(85) || yQ > MaxWidthLimit)
                            {
                                SearchStep--;
                                break;
                            }
                            if (MyTargetY >= oldY && MyTargetY <= yQ)
                            {
                                break;
                            }
                            oldY = yQ;
                        }
                        // Picks a step between Step and SearchStep; e.g. Step 30, SearchStep 40
                        // and a factor of 0.3 give 40 - 3 = 37.
                        if (SearchStep > Step)
                        {
                            Step = (SearchStep - (SearchStep - Step) * (RandRange * CGameTe.RandomF() + RandOfs)).GetInt();
                            oltMode = EStepMode.e_SM_FavoriteStep;
                        }
                    }
                }
                else if (MyTargetY < oldY)
                {
                    int MinSteo = Ball.m_NbRebound != 0 ? 0 : Ball.m_ReboundStep[0];
                    int LowStep = (Step - (Step - MinSteo) * CTF.Pc(35)).GetInt();
                    for (; SearchStep >= LowStep; SearchStep--)
                    {
                        var Pos = Ball.GetStep(SearchStep, false).Pos;
                        var yQ = CMath.Abs(Pos.y);
                        if (Pos.z >= m_OverHeadHeight * CTF.Pc(90) || yQ < MaxWidthLimit)
                        {
                            SearchStep++;
                            break;
                        }
                        if (MyTargetY >= oldY && MyTargetY <= yQ)
                        {
                            break;
                        }
                        oldY = yQ;
                    }
                    if (SearchStep < Step)
                    {
                        Step = (SearchStep + (Step - SearchStep) * (RandRange * CGameTe.RandomF() + RandOfs)).GetInt();
                        oltMode = EStepMode.e_SM_FavoriteStep;
                    }
                }

                // Keeps the first candidate inside the predicted steps.
                Step = Mathf.Clamp(Step, 0, Ball.m_NbStepAhead - 1);
                while (true)
                {
                    SPointTF PosT = Ball.GetStep(Step, false).Pos;

                    // A candidate must have |y| under 1800. For a serve-type smash it must also be
                    // above overhead height or not before TopStep.
                    if (CMath.Abs(PosT.y) < 1800 && (!IsLastServe || PosT.z > m_OverHeadHeight || Step >= TopStep))
                    {
                        TimeLeft = Step * CGameTe.m_SecondByFrame - Ball.m_Time;
                        GoodPos.x = PosT.x;
                        GoodPos.y = PosT.y;

                        // A stroke is chosen here only when none is planned yet, aiming at where
                        // inertia leaves the player; otherwise pAnim keeps m_FutureAnim.
                        if (m_FutureAnim == EAnimation.es_None)
                        {
                            // If the ball arrives before GoingY, the target is pulled back from
                            // InertiaPos along RefSpeed by an amount that grows with the square of
                            // the time difference.
                            if (TimeLeft < GoingY)
                            {
                                pTargetPos = InertiaPos - RefSpeed * CTF.Pc(es_BodyRotationSpeed) * m_DecelerationHard.Acc * CMath.Squared((GoingY - TimeLeft));
                            }
                            else
                            {
                                pTargetPos = InertiaPos;
                            }

                            pTargetPos.y = PosT.y;
                            pAnim = SetRallyAnim(ref PosT, ref pTargetPos);
                        }

                        // Stands so that the ball meets the stroke's sweet spot in x.
                        GoodPos.x -= StrikeSweetSpot(pAnim).x * m_Side;

                        // Depth offset: the player stands BehindDistAmplitude further back when
                        // the ball is at or beyond the player's depth minus that amplitude.
                        // Otherwise the player shifts by FarOffset, but only if the ball is within
                        // FarOffset of the player's depth.
                        CTooFloat BehindDistAmplitude = es_BehindStrikeDist * m_ScaleFromBaseHeight;
                        CTooFloat MyDist = CMath.Abs(PosT.y);
                        CTooFloat OppDist = CMath.Abs(this.y);
                        if (MyDist >= OppDist - BehindDistAmplitude)
                        {
                            GoodPos.y += BehindDistAmplitude * m_Side;
                        }
                        else
                        {
                            CTooFloat FarOffset = 40 * m_ScaleFromBaseHeight - AdvanceInsideHitZone(Step, ref PosT);
                            if (MyDist <= OppDist + FarOffset)
                            {
                                GoodPos.y += FarOffset * m_Side;
                            }
                        }

                        // Required spare time: zero unless the spot, plus es_BodyRotationSpeed,
                        // stays within the player's current |y|; then CTF.Pc(es_AimRunGoodDist).
                        CTooFloat InertiaAddAngle = (CMath.Abs(GoodPos.y) + es_BodyRotationSpeed) > CMath.Abs(y) ? 0 : CTF.Pc(es_AimRunGoodDist);
                        // Reachable with that spare time: the candidate is accepted and the search
                        // stops.
                        if ((TimeLeftAfterReachBall = TimeLeftToGoThere(ref GoodPos, TimeLeft, ref InertiaPos, out SpeedWhenReachingBall,
                            ETimeLeftMode.e_TLM_Normal)) >= InertiaAddAngle)
                        {
                            m_Good.x = GoodPos.x;
                            m_Good.y = GoodPos.y;
                            m_Good.z = PosT.z;

                            m_FutureAnim = pAnim;
                            break;
                        }
                        else if (BestStep == -1 || TimeLeftAfterReachBall > pBestTimeLeft)
                        {
                            BestStep = Step;
                            pBestTimeLeft = TimeLeftAfterReachBall;
                            pBestSpeed = SpeedWhenReachingBall;
                            pBestGoodPos.x = GoodPos.x;
                            pBestGoodPos.y = GoodPos.y;
                            pBestGoodPos.z = PosT.z;
                            pBestPos = PosT;
                            pBestGoodPos2 = pTargetPos;
                        }
                    }

                    // The favourite step is tried only once; the loop then restarts at StartStep
                    // and strides forward. The backward mode strides toward the rebound instead.
                    switch (oltMode)
                    {
                        case EStepMode.e_SM_FavoriteStep:
                            oltMode = EStepMode.e_SM_ToEnd;
                            Step = StartStep;
                            break;

                        case EStepMode.e_SM_ToEnd:
                            Step += (int)(CTF.Pc(es_AimRunGoodDist) * CGameTe.m_ProcessFps + CTF.Pc(es_BodyRotationSpeed));
                            break;

                        case EStepMode.e_SM_ToRebound:
                            Step -= (int)(CTF.Pc(5) * CGameTe.m_ProcessFps + CTF.Pc(es_BodyRotationSpeed));
                            break;
                    }

                    bool Test1 = false;

                    // The backward search ends once it goes before the first rebound (step 0 after
                    // a bounce). The forward search ends at |y| 1800 or at the next rebound. It
                    // then becomes the backward search from StartStep - 2, or ends if StartStep is
                    // below 2.
                    if (oltMode == EStepMode.e_SM_ToRebound)
                    {
                        if (Step < (Ball.m_NbRebound != 0 ? 0 : Ball.m_ReboundStep[0]))
                        {
                            Test1 = true;
                        }
                    }
                    else if (CMath.Abs(PosT.y) >= 1800 || (Ball.m_ReboundStep[baIdx] != -1 && Step >= Ball.m_ReboundStep[baIdx]))
                    {
                        if (StartStep < 2)
                        {
                            Test1 = true;
                        }
                        else
                        {
                            oltMode = EStepMode.e_SM_ToRebound;
                            Step = StartStep - 2;
                        }
                    }

                    // At the end of the search, uses the best fallback and its stroke, or marks no
                    // step with -1.
                    if (Test1)
                    {
                        if (BestStep != -1)
                        {
                            Step = BestStep;
                            m_Good = pBestGoodPos;
                            TimeLeftAfterReachBall = pBestTimeLeft;
                            SpeedWhenReachingBall = pBestSpeed;
                            pAnim = m_FutureAnim;

                            if (m_FutureAnim == EAnimation.es_None)
                            {
                                m_FutureAnim = SetRallyAnim(ref pBestPos, ref pBestGoodPos2);
                            }
                        }
                        else
                        {
                            Step = -1;
                        }
                        break;
                    }

                    // A forward stride past the prediction reports the ball as not playable.
                    if (Step >= Ball.m_NbStepAhead)
                    {
                        return false;
                    }
                }

                // Picks the forehand or backhand height limit from the sign of the x offset times
                // m_Side times the overhead-power talent.
                CTooFloat TheHeight = (m_Good.x - x) * m_Side * m_Talent[(int)ETalent.e_OverheadPower] <= 0 ? m_MaxHeightFH : m_MaxHeightBH;
                // Not Too High for the player
                if (m_Good.z <= TheHeight * CTF.Pc(98) && Step != -1)
                {
                    bool bFHBH = false;
                    CTooFloat pAddNetTime;

                    // A non-zero coaching value asks for a forehand/backhand switch, and its sign
                    // chooses which. A magnitude below es_AimRunGoodDist enables the switch only
                    // when CGameTe.Random(es_AimRunGoodDist) draws below that magnitude.
                    int Coa_FHBH = GetCoaching(ECoachingValue.e_UseFhBh);
                    bFHBH = (Coa_FHBH != 0);
                    if (bFHBH && Mathf.Abs(Coa_FHBH) < es_AimRunGoodDist)
                    {
                        bFHBH = CGameTe.Random(es_AimRunGoodDist) < Mathf.Abs(Coa_FHBH);
                    }

                    // Late arrival adds time proportional to the shortfall, weighted by LeftMul =
                    // dy|dy| / (dx² + dy²), the signed share of the move made in depth. dx 0 and
                    // dy 30 give 1, dy -30 gives -1, and dx 30 with dy 30 gives 0.5. The stroke
                    // switch is then disabled.
                    if (TimeLeftAfterReachBall < 0)
                    {
                        CTooFloat dx = CMath.Abs(m_Good.x - x);
                        CTooFloat dy = (m_Good.y - y) * m_Side;
                        CTooFloat Norm2 = dx * dx + dy * dy;

                        // A zero-length move uses CTF.m_1 instead of dividing by zero.
                        CTooFloat LeftMul = Norm2 != 0 ? (dy * CMath.Abs(dy)) / Norm2 : CTF.m_1;
                        pAddNetTime = TimeLeftAfterReachBall * CTF.Pc(es_BodyRotationSpeed) * LeftMul;
                        bFHBH = false;
                    }
                    else
                    {
                        pAddNetTime = 0;
                    }

                    // The strike time is the delay to Step plus the late-arrival time. Frames
                    // count from Ball.m_CurrentStep inclusive; e.g. Step 50 and current step 42
                    // give 9 before the added terms.
                    TimeLeft = Step * Ball.m_StepTime - Ball.m_Time;
                    m_GoodStrikeTime = TimeLeft + pAddNetTime;
                    m_NbFrameToStrike = (Step - Ball.m_CurrentStep + 1 + pAddNetTime / Ball.m_StepTime + CTF.Pc(es_BodyRotationSpeed)).GetInt();

                    // Scaled by 1000 and offset by CGameTe.m_CurrentTime, turning the delay into a
                    // timestamp on that clock.
                    m_GoodStrikeTime = m_GoodStrikeTime * 1000 + CGameTe.m_CurrentTime;

                    // A negative frame count means the step is already gone, so the timing is
                    // cleared and marked unknown.
                    if (m_NbFrameToStrike < 0)
                    {
                        m_GoodStrikeTime = 0;
                        m_NbFrameToStrike = es_FTS_Unknown;
                    }
                    else
                    {
                        m_Striking = EStrikePhase.e_None;
                    }

                    m_TimeLeftAfterReachBall = TimeLeftAfterReachBall;
                    m_SpeedWhenReachingBall = SpeedWhenReachingBall;

                    // Stores the chosen ball step, which EarlySelectStrike below reads.
                    m_pBallGoodStep = Ball.GetStep(Step, false);
                    if (CGameSys.m_pCurrent.m_LogGameplay >= 20)
                    {
                        Debug.LogFormat("AI.{0} => Good({1}, {2}); NBFS = {3} ; Step {4} = ({5}, {6}) -> {7}", m_Num, m_Good.x.GetInt(), m_Good.y.GetInt(), m_NbFrameToStrike, Step,
                            m_pBallGoodStep.Pos.x.GetInt(),m_pBallGoodStep.Pos.y.GetInt(),Ball.m_CurrentStep + Ball.m_BaseStep + Step);
                    }

                    // With 40 or more frames ahead, tries to fix the stroke now. Success turns the
                    // stroke switch off and failure turns it on, replacing the earlier value.
                    if (m_NbFrameToStrike >= 40)
                    {
                        bFHBH = !EarlySelectStrike(true);
                    }

                    // Stroke switch: a planned forehand with negative coaching becomes a backhand,
                    // and a backhand with positive coaching becomes a forehand. This happens only
                    // if enough spare time remains after a margin based on tonicity.
                    if (bFHBH && TimeLeftAfterReachBall > CTF.Pc(5))
                    {
                        int ForeHand = 0, BackHand = 0;
                        switch (Anim2sk(m_FutureAnim))
                        {
                            case EBaseSkill.e_Forehand:
                                BackHand++;
                                break;
                            case EBaseSkill.e_Backhand:
                                ForeHand++;
                                break;
                        }
                        if (Coa_FHBH < 0 && BackHand != 0 || Coa_FHBH > 0 && ForeHand != 0)
                        {
                            CTooFloat AddT = TimeLeftAfterReachBall - CTF.Pc(5) - CTF.Pc(es_SafeStrikeHeight) * (1 - GetSkillRate(ESkill.e_Tonicity, true));
                            if (AddT > CTF.Pc(es_SafeStrikeHeight) * (1 - Mathf.Abs(Coa_FHBH) * CTF.m_1percent))
                            {
                                // The new animation's enum value comes from a talent, offset by 3
                                // for the backhand.
                                var pAnim1 = (EAnimation)(BackHand != 0
                                    ? 3 + m_Talent[(int)ETalent.e_TinyBackHand].GetInt()
                                    : m_Talent[(int)ETalent.e_TinyForeHand].GetInt());

                                var GoodPos1 = m_Good;

                                GoodPos1.x += StrikeSweetSpot(m_FutureAnim).x * m_Side;
                                GoodPos1.x -= StrikeSweetSpot(pAnim1).x * m_Side;

                                // The switch is kept only if the shifted spot is still reached
                                // with more than CTF.Pc(5) spare time; m_TurningAroundStrike
                                // records it.
                                if ((TimeLeftAfterReachBall = TimeLeftToGoThere(ref GoodPos1, TimeLeft, ref InertiaPos, out SpeedWhenReachingBall,
                                    ETimeLeftMode.e_TLM_Normal)) > CTF.Pc(5))
                                {
                                    m_TurningAroundStrike = true;
                                    m_Good = GoodPos1;
                                    m_FutureAnim = pAnim1;

                                    m_TimeLeftAfterReachBall = TimeLeftAfterReachBall;
                                    m_SpeedWhenReachingBall = SpeedWhenReachingBall;
                                }
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    // Too high or no step: falls through to the general scan, with TargetPenality
                    // 400 for a player beyond |y| 790 when a step was found, and 0 otherwise.
                    if (Step != -1 && CMath.Abs(y) > (1000 - 210))
                    {
                        TargetPenality = 400;
                    }
                    else
                    {
                        TargetPenality = 0;
                    }
                }
            }
        }

        // General scan acceptance line: a ball step qualifies once its y times m_Side reaches the
        // player's own minus TargetPenality; e.g. 1100 with the default 100 gives 1000.
        CTooFloat MyTargetY1 = y * m_Side - TargetPenality;

        int Step1 = Mathf.Max(CurrentStep, 0);

        CTooFloat MyTopHeight1 = GetMinSafeHeight();
        BestStep = -1;

        pAnim = m_FutureAnim;

        // Upper end of the skipped band: roughly halfway between the first safe-height step and
        // the first rebound, each halved with integer division. E.g. 31 and 20 give 15 + 10 = 25;
        // the value stays -1 when there is no safe-height step.
        int FtBb_MaxStep = GetSafeHeight1stStep(true, -1);
        int ForBack_Step = Ball.m_ReboundStep[0];
        if (FtBb_MaxStep >= 0)
            FtBb_MaxStep = (FtBb_MaxStep * 2 / 4) + (ForBack_Step * 2 / 4);

        {
            if (Ball.m_NbRebound == 0 && Ball.m_ReboundStep[0] != -1)
            {
                // Before the first bounce, the line is also kept at least 175 short of the
                // rebound's |y|.
                MyTargetY1 = CMath.Min(MyTargetY1, CMath.Abs(Ball.m_ReboundPos.y) - 175);
            }

            while (true)
            {
                var Pos = Ball.GetStep(Step1, false).Pos;

                CTooFloat TheHeight1 = (Pos.x - x) * m_Side * m_Talent[(int)ETalent.e_OverheadPower] <= 0 ? m_MaxHeightFH : m_MaxHeightBH;

                CTooFloat AdvanceInside = AdvanceInsideHitZone(Step1, ref Pos);
                // True when the ball at this step is beyond the player's m_Pos along m_Side. Such
                // steps pass the acceptance line at once, get a small fixed depth offset and face
                // a looser height test.
                bool UseMyTargetY = (Pos.y - m_Pos.y) * m_Side > 0;

                const int esDefaultXOfs = 40;
                // The step must be deeper than es_RacketSize less the standing offset, and must
                // lie between the height limits.
                if (Pos.y * m_Side > es_RacketSize - (esDefaultXOfs * m_ScaleFromBaseHeight - AdvanceInside))
                {
                    if (Pos.z <= TheHeight1 * (UseMyTargetY ? CTF.m_1 : CTF.Pc(98)) && Pos.z >= MyTopHeight1 * CTF.Pc(es_BodyRotationSpeed))
                    {
                        // Steps from the first rebound through FtBb_MaxStep are skipped; with
                        // FtBb_MaxStep at -1, nothing is skipped.
                        if (Step1 < Ball.m_ReboundStep[0] || Step1 > FtBb_MaxStep)
                        {
                            TimeLeft = Step1 * CGameTe.m_SecondByFrame - Ball.m_Time;
                            GoodPos.x = Pos.x;
                            GoodPos.y = Pos.y;

                            if (TimeLeft < GoingY)
                            {
                                pTargetPos = InertiaPos - RefSpeed * CTF.Pc(es_BodyRotationSpeed) * m_DecelerationHard.Acc * CMath.Squared(GoingY - TimeLeft);
                            }
                            else
                            {
                                pTargetPos = InertiaPos;
                            }

                            var SavedTargetPos = pTargetPos;

                            // The stroke is re-chosen when none is planned, or when being a smash
                            // disagrees with the ball being at overhead height. It is also
                            // re-chosen when a non-smash stroke's sweet spot would sit on the
                            // wrong side of the ball relative to the target.
                            bool AvA = pAnim != EAnimation.es_None && Anim2sk(pAnim) == EBaseSkill.e_Smash;
                            if (pAnim == EAnimation.es_None || (AvA ^ (Pos.z >= m_OverHeadHeight))
                                            || (!AvA && StrikeSweetSpot(pAnim).x * m_Side *
                                                        (Pos.x - pTargetPos.x) < 0))
                            {
                                pTargetPos.y = Pos.y;
                                pAnim = SetRallyAnim(ref Pos, ref pTargetPos);
                            }

                            // Standing depth offset: a small fixed one for a ball already past the
                            // player, otherwise the hit-zone offset.
                            CTooFloat pMyDist = (UseMyTargetY ? -13 * m_ScaleFromBaseHeight : esDefaultXOfs * m_ScaleFromBaseHeight - AdvanceInside) * m_Side;

                            CTooFloat dbg_PosX = GoodPos.x;
                            GoodPos.x -= StrikeSweetSpot(pAnim).x * m_Side;
                            StrikeRacketEnd(pAnim);
                            GoodPos.y += pMyDist;

                            // No overshoot: a coordinate that lands on the other side of the
                            // target from the ball is snapped to the target.
                            if (CMath.OppSign(GoodPos.x - SavedTargetPos.x, Pos.x - SavedTargetPos.x))
                                GoodPos.x = SavedTargetPos.x;
                            if (CMath.OppSign(GoodPos.y - SavedTargetPos.y, Pos.y - SavedTargetPos.y))
                                GoodPos.y = SavedTargetPos.y;

                            TimeLeftAfterReachBall = TimeLeftToGoThere(ref GoodPos, TimeLeft, ref InertiaPos, out SpeedWhenReachingBall,
                                ETimeLeftMode.e_TLM_Normal);

                            if (TimeLeftAfterReachBall < 0 && TimeLeftAfterReachBall >= -CTF.Pc(5) && GoodPos.x != SavedTargetPos.x)
                            {
                                // More precise X-axis positioning, if Y-axis is finished
                                GoodPos.x = dbg_PosX - StrikeRacketEnd(pAnim).x * m_Side;
                                if (CMath.OppSign(GoodPos.x - SavedTargetPos.x, Pos.x - SavedTargetPos.x))
                                    GoodPos.x = SavedTargetPos.x;

                                TimeLeftAfterReachBall = TimeLeftToGoThere(ref GoodPos, TimeLeft, ref InertiaPos, out SpeedWhenReachingBall,
                                ETimeLeftMode.e_TLM_Normal);
                            }

                            // Reachable in time and at or past the acceptance line: the step is
                            // accepted, unless the earlier best candidate should win in the
                            // min-safe-height case.
                            if (TimeLeftAfterReachBall >= 0)
                            {
                                if (Pos.y * m_Side >= MyTargetY1 || UseMyTargetY)
                                {
                                    // With a rebound predicted but no safe-height step, an earlier
                                    // best candidate within CTF.Pc(5) of being on time is
                                    // preferred.
                                    if (Ball.m_ReboundStep[0] != -1 && FtBb_MaxStep == -1 // MIN SAFE HEIGHT
                                        && BestStep != -1 && pBestTimeLeft >= -CTF.Pc(5)
                                    )
                                    {
                                        Step1 = BestStep;
                                        m_Good = pBestGoodPos;
                                        TimeLeftAfterReachBall = pBestTimeLeft;

                                        if (m_FutureAnim == EAnimation.es_None)
                                        {
                                            m_FutureAnim = SetRallyAnim(ref pBestPos, ref pBestGoodPos2);
                                        }
                                    }
                                    else
                                    {
                                        m_Good.x = Pos.x - StrikeSweetSpot(pAnim).x * m_Side;
                                        m_Good.y = Pos.y + (esDefaultXOfs * m_ScaleFromBaseHeight - AdvanceInside) * m_Side;
                                        m_Good.z = Pos.z;

                                        m_FutureAnim = pAnim;

                                        if (UseMyTargetY)
                                        {
                                            // For a ball already past the player, striking is held
                                            // back until the chosen step's frame: the current
                                            // court frame plus the steps left plus one.
                                            m_DoNoStrikeBeforeFrame = m_pCourt.m_Frame + Step1 - Ball.m_CurrentStep + 1;
                                        }
                                    }
                                    break;
                                }
                            }

                            // Steps before the first bounce get a CTF.Pc(6) bonus when compared as
                            // fallbacks.
                            if (Ball.m_NbRebound == 0 && Ball.m_ReboundStep[0] != -1 && Step1 < Ball.m_ReboundStep[0])
                            {
                                TimeLeftAfterReachBall += CTF.Pc(6);
                            }

                            if (BestStep == -1 || TimeLeftAfterReachBall > pBestTimeLeft)
                            {
                                BestStep = Step1;
                                pBestTimeLeft = TimeLeftAfterReachBall;
                                pBestSpeed = SpeedWhenReachingBall;

                                pBestGoodPos.x = Pos.x - StrikeSweetSpot(pAnim).x * m_Side;
                                pBestGoodPos.y = Pos.y;
                                if (!UseMyTargetY)
                                {
                                    pBestGoodPos.y += (esDefaultXOfs * m_ScaleFromBaseHeight - AdvanceInside) * m_Side;
                                }
                                pBestGoodPos.z = Pos.z;

                                pBestPos = Pos;
                                pBestGoodPos2 = pTargetPos;

                                pBestAnim = pAnim;
                            }
                        }
                    }
                }

                Step1++;

                // Near the next rebound (within a time margin converted to steps), with a fallback
                // in hand, the choice is between cancelling and using that fallback.
                if (Ball.m_ReboundStep[baIdx] != -1 && Step1 >= Ball.m_ReboundStep[baIdx] - CTF.Pc(es_AimRunGoodDist) * CGameTe.m_ProcessFps
                                    && BestStep != -1)
                {
                    bool CancelFrontX = false;
                    // && binds tighter than ||, so the strike is cancelled when the best slack is
                    // below -1 at the very first step, or below -2 at any step.
                    if (Step1 == CurrentStep && pBestTimeLeft < -1 || pBestTimeLeft < -2)
                    {
                        CancelFrontX = true;
                    }
                    else if (TimeLeftAfterReachBall <= CTF.Pc(5) && m_pCourt.m_DoubleTeam[m_Num & 1] && CMath.Abs(OtherPlayer.y) > 1114)
                    {
                        // In doubles with a deep partner and little slack, the ball's line from
                        // its current position through this step is projected to the partner's y.
                        // This is skipped when the player is 0 to 200 from the ball along m_Side
                        // and within es_RacketSize of it in x. A crossing on the partner's x side,
                        // or within es_RacketSize of x = 0, cancels.
                        var pQBaseY = (this.y - Ball.y) * m_Side;
                        if (pQBaseY < 0 || pQBaseY > 200 || CMath.Abs(Ball.x - x) > es_RacketSize)
                        {
                            CTooFloat pTempY = Pos.y - Ball.y;
                            // pTempA is the fraction along the ball's line at the partner's y;
                            // e.g. ball y 0, step y 100 and partner y 300 give 3, which
                            // extrapolates past the step.
                            CTooFloat pTempA = pTempY != 0 ? (OtherPlayer.y - Ball.y) / pTempY : CTF.m_1;
                            CTooFloat pTempX = CMath.Lerp(Ball.x, Pos.x, pTempA);
                            if (CMath.SameSign(pTempX, OtherPlayer.x) || CMath.Abs(pTempX) < es_RacketSize)
                            {
                                CancelFrontX = true;
                            }
                        }
                    }

                    if (CancelFrontX)
                    {
                        // Marks this player with e_KGP_Yes and e_KGP_CancelledStrike, and clears
                        // the partner's e_KGP_Yes unless the partner has cancelled too.
                        m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes | EKnowGoodPos.e_KGP_CancelledStrike;
                        if ((OtherPlayer.m_KnowGoodPos & EKnowGoodPos.e_KGP_CancelledStrike) == 0)
                        {
                            OtherPlayer.m_KnowGoodPos &= ~EKnowGoodPos.e_KGP_Yes;
                        }
                        m_NbFrameToStrike = es_FTS_Unknown;
                        m_FutureAnim = EAnimation.es_None;

                        m_Good.x = x;
                        m_Good.y = y;

                        return true;
                    }

                    // Otherwise the fallback is used, and the stroke is re-chosen if none is
                    // planned or the animations seen disagree.
                    Step1 = BestStep;
                    m_Good = pBestGoodPos;
                    TimeLeftAfterReachBall = pBestTimeLeft;

                    if (m_FutureAnim == EAnimation.es_None ||
                       ((pAnim != EAnimation.es_None && pAnim != m_FutureAnim) || (pBestAnim != EAnimation.es_None && pBestAnim != pAnim)))
                    {
                        pBestGoodPos2.y = m_Good.y;
                        m_FutureAnim = SetRallyAnim(ref pBestPos, ref pBestGoodPos2);
                    }

                    break;
                }
                else if (Step1 >= Ball.m_NbStepAhead)
                {
                    if (BestStep != -1 && pBestTimeLeft >= -CTF.Pc(5))
                    {
                        Step1 = BestStep;
                        m_Good = pBestGoodPos;
                        TimeLeftAfterReachBall = pBestTimeLeft;
                        SpeedWhenReachingBall = pBestSpeed;

                        m_TimeLeftAfterReachBall = TimeLeftAfterReachBall;
                        m_SpeedWhenReachingBall = SpeedWhenReachingBall;

                        if (m_FutureAnim == EAnimation.es_None ||
                           ((pAnim != EAnimation.es_None && pAnim != m_FutureAnim) || (pBestAnim != EAnimation.es_None && pBestAnim != pAnim)))
                        {
                            m_FutureAnim = SetRallyAnim(ref pBestPos, ref pBestGoodPos2);
                        }
                        break;
                    }
                    else
                    {
                        CTooFloat TheHeight2 = (Pos.x - x) * m_Side * m_Talent[(int)ETalent.e_OverheadPower] <= 0 ? m_MaxHeightFH : m_MaxHeightBH;
                        if (Pos.z >= TheHeight2 * CTF.Pc(95))
                        {
                            m_Good.y = CMath.Max(CMath.Abs(m_Good.y), CMath.Abs(y) + 100) * m_Side;
                        }
                        return false;
                    }
                }
            }
        }

        // Doubles: decides whether this player cancels and leaves the ball to the partner
        // (Cancel), or keeps it and sends the partner aside (Co1). Xside flips the side the
        // cancelling player moves to.
        if (m_pCourt.m_DoubleTeam[m_Num & 1])
        {
            bool Cancel = false;
            bool Co1 = false;
            bool Xside = false;
            // Target across x = 0 from the player, or at 0: cancels when very late, or when late
            // and far from the ball with the partner deep or closer to the target. It also cancels
            // when the partner is within |y| 640, on the target's side of x, with the player on
            // the other side.
            if (x * m_Good.x <= 0)
            {
                if (TimeLeftAfterReachBall < CTF.Pc(-35)
                 || (TimeLeftAfterReachBall < CTF.Pc(es_RacketExtraReachWhenRunningToTheSide)
                    && CMath.Abs(x - Ball.x) > es_RacketSize
                    && (CMath.Abs(OtherPlayer.y) > 640 || CMath.Abs(x - m_Good.x)
                                > CMath.Abs(OtherPlayer.x - m_Good.x)))
                 || (CMath.Abs(OtherPlayer.y) < 640 && CMath.SameSign(OtherPlayer.x, m_Good.x) && CMath.OppSign(OtherPlayer.x, x)))
                {
                    Cancel = true;
                }
                else
                {
                    Co1 = true;
                }
            }
            else if ((OtherPlayer.m_KnowGoodPos & EKnowGoodPos.e_KGP_CancelledStrike) != 0)
            {
                // The partner has already cancelled, so this player keeps the ball unless later
                // than CTF.Pc(-40).
                if (TimeLeftAfterReachBall < CTF.Pc(-40))
                {
                    Cancel = true;
                    Xside = true;
                }
                else
                {
                    Co1 = true;
                }
            }
            else
            {
                // Cancels and switches side when both players are deeper than 840, the sweet-spot
                // shift carries the strike across x = 0, and the partner's own target lies on the
                // other side.
                if (CMath.Abs(m_Good.y) > 840 && CMath.OppSign(m_Good.x, m_Good.x + StrikeSweetSpot(pAnim).x * m_Side)
                    && CMath.Abs(OtherPlayer.y) > 840 && CMath.OppSign(OtherPlayer.m_Good.x, m_Good.x))
                {
                    Cancel = true;
                    Xside = true;
                }
                else
                    if (CMath.Abs(m_Good.y) > 840 && CMath.Abs(OtherPlayer.y) > 1189
                    && Ball.m_TopStep[0] != -1 && Ball.GetStep(Ball.m_TopStep[0], false).Pos.z >= m_OverHeadHeight
                    && Ball.m_ReboundStep[0] != -1 && CMath.Abs(Ball.m_ReboundPos.x) < 300)
                {
                    // A high first top and a rebound with |x| under 300, with this player beyond
                    // 840 and the partner beyond 1189, are also left to the partner.
                    Cancel = true;
                }
                else if (TimeLeftAfterReachBall >= 0 || CMath.OppSign(m_Good.x - x, OtherPlayer.x - x))
                {
                    // On time, or the target lies away from the partner: the ball is kept.
                    Co1 = true;
                }
                else if (TimeLeftAfterReachBall < CTF.Pc(-20) && Ball.m_ReboundStep[0] != -1 && CMath.OppSign(Ball.m_ReboundPos.x, x) && CMath.SameSign(OtherPlayer.m_Good.x, Ball.m_ReboundPos.x))
                {
                    Cancel = true;
                    Xside = true;
                }
                else if (TimeLeftAfterReachBall < CTF.Pc(-40))
                {
                    Cancel = true;
                    Xside = true;
                }
            }

            if (Cancel)
            {
                m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes | EKnowGoodPos.e_KGP_CancelledStrike;

                m_NbFrameToStrike = es_FTS_Unknown;
                m_FutureAnim = EAnimation.es_None;

                // The cancelling player's x is es_DoubleGoodX or -256, chosen by the sign of the
                // old target and flipped by Xside, then scaled by
                // CTF.Pc(es_HandBounceThrow_FrameAdvancePercent); the depth stays at the current
                // y.
                m_Good.x = (m_Good.x < 0 ^ Xside ? es_DoubleGoodX : -256) * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
                m_Good.y = this.y;

                // A partner holding e_KGP_Yes without e_KGP_CancelledStrike and with unknown
                // frames loses e_KGP_Yes, and its m_NbSecondBeforeThink is scaled by CTF.Pc(33).
                if ((OtherPlayer.m_KnowGoodPos & EKnowGoodPos.e_KGP_CancelledStrike) == 0
                    && (OtherPlayer.m_KnowGoodPos & EKnowGoodPos.e_KGP_Yes) != 0
                    && OtherPlayer.m_NbFrameToStrike == es_FTS_Unknown)
                {
                    OtherPlayer.m_KnowGoodPos &= ~EKnowGoodPos.e_KGP_Yes;
                    OtherPlayer.m_NbSecondBeforeThink *= CTF.Pc(33);
                }

                return true;
            }

            if (Co1)
            {
                // Sends the partner aside with e_KGP_Yes set, no stroke and its current depth. Its
                // x of ±es_DoubleGoodX comes from this player's x and, when the target crosses x =
                // 0, from whether the target lies beyond 200 from it.
                OtherPlayer.m_KnowGoodPos |= EKnowGoodPos.e_KGP_Yes;

                OtherPlayer.m_NbFrameToStrike = es_FTS_Unknown;
                OtherPlayer.m_FutureAnim = EAnimation.es_None;
                OtherPlayer.m_Good.y = OtherPlayer.y;

                if (CMath.OppSign(m_Good.x, x))
                {
                    OtherPlayer.m_Good.x = (x > 0 ^ CMath.Abs(m_Good.x) > 200) ? -es_DoubleGoodX : es_DoubleGoodX;
                }
                else
                {
                    OtherPlayer.m_Good.x = (x > 0) ? -es_DoubleGoodX : es_DoubleGoodX;
                }
            }
        }

        // Good Position Founded !
        m_GoodStrikeTime = Step1 * Ball.m_StepTime - Ball.m_Time;
        // Final timing from Step1, which may be the fallback step; e.g. Step1 60 and current step
        // 52 give 9 frames.
        m_NbFrameToStrike = Step1 - Ball.m_CurrentStep + 1;

        m_GoodStrikeTime = m_GoodStrikeTime * 1000 + CGameTe.m_CurrentTime;

        // A step already passed leaves the timing unknown, yet the method still returns true.
        if (m_NbFrameToStrike < 0)
        {
            m_GoodStrikeTime = 0;
            m_NbFrameToStrike = es_FTS_Unknown;
        }

        return true;
    }
}
