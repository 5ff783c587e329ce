/*
 * CAnimStart holds a requested animation start and hands it to a CAnimator through Process. A
 * negative start time acts as a delay that counts up by each frame's delta. CSpriteState advances
 * an animation clock through Anim3d. When the clip end plus m_PendingDelay is reached, it starts
 * the queued m_PendingAnim or reports the animation finished. SetAnim3d switches the animation,
 * stamps the previous end time and fills m_AnimStart with the matching start.
 * CSpriteState.CopyFrom copies every field except m_AnimateDone.
 */
using UnityEngine;

internal class CAnimStart
{
    internal EAnimation m_Anim;
    internal float      m_Time;
    internal float      m_CurrentSpeed;
    internal bool       m_Blend;
    internal CTooFloat  m_GameTime;

    internal void   CopyFrom(CAnimStart Other)
    {

        m_CurrentSpeed  = Other.m_CurrentSpeed;
        m_Anim          = Other.m_Anim;
        m_Time          = Other.m_Time;
        m_Blend         = Other.m_Blend;
        m_GameTime      = Other.m_GameTime;
    }
    internal void   Init()
    {

        m_Anim          = EAnimation.es_None;
        m_CurrentSpeed  = 1;
    }
    // ---------------------------------------------------------------------------------------------
    internal bool   Process(CAnimator Animator, float DeltaTime)
    {
        if (m_Anim != EAnimation.es_None)
        {
            // Example: a start of −0.25 with deltas of 0.125 goes −0.125, then 0, and plays on the
            // third call, because the delay only advances in the else branch.
            if (m_Time >= 0)
            {
                // An animation that is already current is not restarted, but the request is still
                // used up.
                if (m_Anim != Animator.m_CurrentAnim)
                    Animator.Play(m_Anim, m_Time, m_Blend);

                m_Anim  = EAnimation.es_None;
                return true;
            }
            else
                m_Time  += DeltaTime;
        }

        return false;
    }
}


// stuff that has been saved/loaded by replay

internal class CSpriteState
{

    internal EAnimation m_Anim;
    internal EAnimation m_PrevAnim;
    internal EAnimation m_PendingAnim;
    internal bool       m_PendingAnimBlend;

    internal bool       m_AnimateDone;


    internal CTooFloat  m_CurrentTime;
    internal CTooFloat  m_PendingDelay;
    internal CTooFloat  m_PreviousAnimEndTime;

    internal CAnimStart m_AnimStart     = new CAnimStart();

    // ---------------------------------------------------------------------------------------------
    // 3D Anims
    public              CSpriteState()
    {
        Init();
    }
    // ---------------------------------------------------------------------------------------------
    internal static int GetNpcAnimIndex(EAnimation Anim)
    {
        // Values of 41 and below all map to 0, and 45 maps to 4.
        return Mathf.Max(0, (int)Anim - 41);
    }
    // ---------------------------------------------------------------------------------------------
    internal void       CopyFrom(CSpriteState Other)
    {
        m_Anim                  = Other.m_Anim;
        m_PrevAnim              = Other.m_PrevAnim;

        m_PendingAnim           = Other.m_PendingAnim;
        m_PendingAnimBlend      = Other.m_PendingAnimBlend;

        m_CurrentTime           = Other.m_CurrentTime;
        m_PendingDelay          = Other.m_PendingDelay;
        m_PreviousAnimEndTime   = Other.m_PreviousAnimEndTime;

        m_AnimStart.CopyFrom(Other.m_AnimStart);
    }
    // ---------------------------------------------------------------------------------------------
    internal void       Init       ()
    {
        // Unlike Reset, this also clears the pending blend and delay and resets m_AnimStart.
        m_PrevAnim          = EAnimation.e_NbStrike;
        m_PendingAnim       = EAnimation.es_None;
        m_PendingAnimBlend  = false;

        m_Anim              = EAnimation.es_None;
        m_PendingDelay      = 0;
        m_CurrentTime       = 0;

        m_AnimStart.Init();
    }

    // ---------------------------------------------------------------------------------------------
    internal void       Reset()
    {
        // Leaves m_PendingAnimBlend, m_PendingDelay and m_AnimStart unchanged.
        m_PendingAnim   = m_PrevAnim = m_Anim  = EAnimation.es_None;
        m_CurrentTime   = 0;
    }

    // ---------------------------------------------------------------------------------------------
    internal EAnimResult Anim3d(CAnim3D[] pAnim)
    {
        return Anim3d(pAnim, CTF.m_1);
    }
    // ---------------------------------------------------------------------------------------------
    internal EAnimResult Anim3d(CAnim3D[] pAnim, CTooFloat Speed, EAnimation Base = EAnimation.e_Forehand)
    {
        // Requires m_Anim to be at or above Base, because it indexes pAnim relative to Base.
        CAnim3D         pCurrentAnim    = pAnim[(int)m_Anim - (int)Base];

        // Stored as a per-second speed, then multiplied by the frame length. Speed 1 with
        // animation speed 2 at 1/60 s per frame advances 1/30 s.
        Speed  *= pCurrentAnim.m_Speed;

        m_AnimStart.m_CurrentSpeed = Speed.GetFloatChecked();

        Speed  *= CGameTe.m_SecondByFrame;

        m_CurrentTime   += Speed;
        m_AnimStart.m_Time += Speed.GetFloatChecked();
        m_AnimateDone   = true;

        // Abs lets clips playing backwards end too. With a total time of 1 s and a pending delay
        // of 0.5 s, the clip ends at |time| ≥ 1.5 s.
        if (CMath.Abs(m_CurrentTime) >= pCurrentAnim.m_TotalTimeTF + m_PendingDelay)
        {
            m_PrevAnim                  = m_Anim;
            m_PreviousAnimEndTime       = CGameTe.m_Court.GetUnifiedTime();

            if (m_PendingAnim != EAnimation.es_None)
            {
                if (pCurrentAnim.m_Speed >= 0)
                    m_CurrentTime   = pCurrentAnim.m_TotalTimeTF - CTF.m_Epsilon;
                else
                    m_CurrentTime   = -(pCurrentAnim.m_TotalTimeTF - CTF.m_Epsilon);

                // m_Anim now equals m_PrevAnim, so SetAnim3d keeps the end time stamped above.
                SetAnim3d(m_PendingAnim, m_PendingAnimBlend);
                m_PendingAnim       = EAnimation.es_None;
                m_PendingAnimBlend  = false;

                return EAnimResult.e_AR_StartedPending;
            }
            else
            {
                return EAnimResult.e_AR_Finished;
            }
        }
        else
        {
            return EAnimResult.e_AR_Playing;
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetAnim3d   (EAnimation Anim, bool BlendWithPrevious = true, CTooFloat Delay = new CTooFloat(), EAnimation Base = EAnimation.e_Forehand)
    {
        // The end time is stamped only when the outgoing animation differs from the previous one.
        if (m_Anim != m_PrevAnim)
            m_PreviousAnimEndTime   = CGameTe.m_Court.GetUnifiedTime();



        m_PrevAnim          = m_Anim;
        m_Anim              = Anim;
        // The clock starts at −Delay, so the delay runs out before the clip time counts.
        m_CurrentTime       = -Delay;

        m_AnimStart.m_Anim  = m_Anim;
        m_AnimStart.m_Time  = -Delay.GetFloatChecked();
        m_AnimStart.m_Blend = BlendWithPrevious;

        // Records when the request was made.
        m_AnimStart.m_GameTime = CGameTe.m_CurrentTime;
    }
}
