/*
 * Wraps the Unity Animator on one game object and keeps its own record of the current and previous
 * animation and of the game time of the last play, so that this record stays up to date while the
 * object is hidden. Play and PlayNormalized cross-fade, or pass to PlayDirect and
 * PlayDirectNormalized when Blend is false. Each of these records the animation before it touches
 * the Animator. Every method that drives the Animator skips it while the object is inactive. State
 * names come from CPlayer hash tables indexed by EAnimation, and GetCurrentTime reads layer 0 back
 * to report how far an animation has played.
 */
using UnityEngine;

internal class CAnimator
{
    internal    Animator    m_Animator;
    internal    CTooFloat   m_LastPlayTime;
    internal     GameObject  m_Obj;
    internal    EAnimation  m_CurrentAnim  = EAnimation.es_None;
    internal    EAnimation  m_PreviousAnim = EAnimation.es_None;

    // ---------------------------------------------------------------------------------------------
    internal    CAnimator   (GameObject Obj)
    {
        Set(Obj);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   Set  (GameObject Obj)
    {
        m_Obj       = Obj;
        m_Animator  = Obj.GetComponent<Animator>();

        // GetCurrentTime only reads layer 0 and compares against layer-0 path hashes, so the base
        // layer must be the first one.
        CAssert.Check(m_Animator != null  &&  m_Animator.GetLayerName(0) == "Base", string.Empty);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   PlayDirect  (EAnimation Anim, float Time = 0, int Layer = 0)
    {
        // A hard cut keeps no previous animation, unlike the blended Play.
        m_PreviousAnim  = EAnimation.es_None;
        m_CurrentAnim   = Anim;
        m_LastPlayTime = CGameTe.m_CurrentTime;

        if (m_Obj.activeSelf)
        {
            // T-Pose is played by its state name and not through the hash table.
            if (Anim == EAnimation.es_TPose)
                m_Animator.PlayInFixedTime("T-Pose",               Layer, Time);
            else
                m_Animator.PlayInFixedTime(CPlayer.m_AnimNameHash[(int)Anim], Layer, Time);
        }
    }


    // ---------------------------------------------------------------------------------------------
    internal void   Update  (float DeltaTime = 0)
    {
        // can't be called if the game-obj is hidden !
        if (m_Obj.activeSelf)
            m_Animator.Update(DeltaTime);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   PlayDirectNormalized    (EAnimation Anim, float NormalizedTime = 0, int Layer = 0)
    {
        m_CurrentAnim   = Anim;

        if (m_Obj.activeSelf)
            m_Animator.Play(CPlayer.m_AnimNameHash[(int)Anim], Layer, NormalizedTime);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   Play         (EAnimation Anim, float Time = 0, bool Blend = true, int Layer = 0)
    {
        // Without blending, the whole call becomes a hard cut at Time seconds.
        if (!Blend)
        {
            PlayDirect(Anim, Time, Layer);
            return;
        }

        m_LastPlayTime = CGameTe.m_CurrentTime;

        bool    Changed;

        // A new animation or a restart near zero counts as a change and fades in 0.15 s. Replaying
        // the same animation at Time 0.5 is a seek inside it and fades in only 0.075 s.
        if (Anim != m_CurrentAnim)
        {
            m_PreviousAnim  = m_CurrentAnim;
            m_CurrentAnim   = Anim;
            Changed         = true;
        }
        else
            Changed = Time <= 0.001f;

        // CrossFadeInFixedTime takes both the fade length and the start offset in seconds.
        if (m_Obj.activeSelf)
            m_Animator.CrossFadeInFixedTime(CPlayer.m_AnimNameHash[(int)Anim], Changed ? 0.15f : 0.075f, Layer, Time);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   PlayNormalized  (CAnim3D[] pAnim, EAnimation Anim, float NormalizedTime = 0, EAnimation Base = EAnimation.e_Forehand, bool Blend = true, int Layer = 0)
    {
        // pAnim is indexed from Base, so Anim = Base + 2 reads entry 2. Time is the clip length,
        // used to turn fixed fade lengths into normalized ones.
        float   Time    = pAnim[(int)Anim - (int)Base].m_TotalTime;

        if (!Blend)
        {
            PlayDirectNormalized(Anim, NormalizedTime, Layer);
            return;
        }

        bool    Changed;

        // This is the same change rule as in Play, but the normalized start is turned into seconds
        // first, e.g. 0.5 of a 2 s clip is 1 s.
        if (Anim != m_CurrentAnim)
        {
            m_PreviousAnim  = m_CurrentAnim;
            m_CurrentAnim   = Anim;
            Changed         = true;
        }
        else
            Changed = (NormalizedTime * Time) <= 0.001f;

        // CrossFade measures the fade in clip fractions, so for a 1.5 s clip a changed fade is
        // 0.15 / 1.5 = 0.1 of the clip.
        if (m_Obj.activeSelf)
            m_Animator.CrossFade(CPlayer.m_AnimNameHash[(int)Anim], (Changed ? 0.15f : 0.075f) / Time, Layer, NormalizedTime);
    }

    // ---------------------------------------------------------------------------------------------
    internal float  GetCurrentTime  (bool Normalized = false)
    {
        return GetCurrentTime(m_CurrentAnim, Normalized);
    }
    internal float  GetCurrentTime  (EAnimation MyAnim, bool Normalized = false)
    {
        // Returns 0 when the object is hidden or the enum value is negative, since the Animator
        // cannot be queried then.
        if (!m_Obj.activeSelf  ||  (int)MyAnim < 0)
            return 0;

        AnimatorStateInfo  Info;

        // During a transition the target state is checked first, and the source state is checked
        // when the target does not match.
        if (m_Animator.IsInTransition(0))
        {
            Info  = m_Animator.GetNextAnimatorStateInfo(0);

            if (Info.fullPathHash != CPlayer.m_AnimLayerNameHash[0][(int)MyAnim])
                Info  = m_Animator.GetCurrentAnimatorStateInfo(0);
        }
        else
        {
            Info  = m_Animator.GetCurrentAnimatorStateInfo(0);
        }

        // Returns -1 when neither state is MyAnim, which keeps a mismatch apart from the 0
        // returned for a hidden object.
        if (Info.fullPathHash == CPlayer.m_AnimLayerNameHash[0][(int)MyAnim])
        {
            // Otherwise the result is in seconds, e.g. 0.5 × 2 s length × speed 1 × multiplier 1 =
            // 1 s.
            if (Normalized)
                return Info.normalizedTime;
            else
                return Info.normalizedTime * Info.length * Info.speed * Info.speedMultiplier;
        }

        return -1;
    }

    // ---------------------------------------------------------------------------------------------
    internal bool   OnTransition    ()
    {
         return m_Animator.IsInTransition(0);
    }

    // ---------------------------------------------------------------------------------------------
    internal void   SetSpeed(float Value, EAnimation Anim = EAnimation.es_None)
    {
        // es_None sets the shared speed parameter, and any other value sets that animation's own
        // speed parameter.
        if(m_Obj.activeSelf)
            m_Animator.SetFloat(Anim == EAnimation.es_None ? CPlayer.m_SpeedHash : CPlayer.m_AnimSpeedHash[(int)Anim], Value);
    }
}
