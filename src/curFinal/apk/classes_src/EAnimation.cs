// The animations, in the order of CPlayer.m_AllAnimName: the 41 player animations (strikes 0-10, their accelerated
// versions 11-21, waiting and moving, gestures), then the line judges' and the crowd's (CSpriteState.GetNpcAnimIndex).
// Several pieces name a value after another member of the same value: those names are kept as aliases below.
internal partial class CPlayer
{
    internal enum EAnimation
    {
        es_TPose = -2,
        es_None = -1,
        e_Forehand = 0,
        e_Forehand_2H,
        e_Forehand_Slice,
        e_Backhand,
        e_Backhand_2H,
        e_SliceBH,
        e_Smash,
        e_SmashBH,
        e_Service,
        e_VolleyFH,
        e_VolleyBH,
        e_ForehandWaiting = 22,     // 11-21: the accelerated strikes (strike + 11)
        e_ServiceWaiting,
        e_ReturnWaiting,
        e_ReturnWaitingFlipRacket,
        e_MoveLeft,
        e_MoveRight,
        e_MoveForward,
        e_MoveBackward,
        e_Idle,
        e_ThrowRacquet,
        e_HitRacket,
        e_Stupid,
        e_Applause,
        e_RagingFist,
        e_CheerFist,
        e_CheerJump,
        e_Sorry,
        e_Victory,
        e_VictoryGreat,
        e_NpcAnim_1st,              // 41: JudgeDown
        e_NpcAnim_JudgeGoDown,
        e_NpcAnim_JudgeGoUp,
        e_NpcAnim_JudgeIn,
        e_NpcAnim_JudgeOutLeft,
        e_NpcAnim_JudgeOutRight,
        e_NpcAnim_JudgeChairGoDown,
        e_NpcAnim_JudgeChairGoUp,
        e_NpcAnim_JudgeChairIn,
        e_NpcAnim_JudgeChairOutLeft,
        e_NpcAnim_JudgeChairOutRight,
        e_NpcAnim_CrowdApplause,
        e_NpcAnim_CrowdIdle,
        e_NpcAnim_End,

        // Bounds
        e_NbStrike = e_ForehandWaiting,
        es_NbAnim = e_NpcAnim_1st,
        SA_STANDARD_END = e_ThrowRacquet,           // the gestures stop the player's moves
        es_PlayerStartScaled = e_MoveLeft,          // animations whose speed follows the player's
        es_PlayerEndScaled = e_MoveBackward,
        es_Strike = e_Forehand,                     // strike the menu shows when none is chosen

        // Other names of the same values
        e_Bh = e_Forehand,
        e_NpcAnim_NbJudge = e_SliceBH,
        e_SwingForeDown = e_Forehand_Slice,
        e_SwingBackDown = e_SliceBH,
        e_MidVolleyBH = e_VolleyBH,
        e_ServiceToss_2H = e_Service,
        e_Overhead = e_NbStrike,
        e_On_Left_0 = e_NbStrike,
        e_Forehand_Push = e_NbStrike,
        e_ReturnTwinkle = e_NbStrike,
        Service_IN = e_NbStrike,
        e_NpcAnim_Reverence = e_ForehandWaiting,
        e_ServiceIdleAlone = e_ServiceWaiting,
        e_SwapEnds = e_Idle,
        e_A_Start = es_None,
        e_Neutral = es_None,
        e_SrvForward = e_ThrowRacquet,              // first gesture
        e_Stagger_GroupA1 = e_ThrowRacquet,
        e_Stagger_GroupA2 = e_HitRacket,
        e_Stagger_GroupB1 = e_Stupid,
        e_Stagger_GroupB2 = e_Sorry,
        e_Happy_GroupA1 = e_RagingFist,
        e_Happy_GroupA2 = e_CheerFist,
        e_Happy_GroupB1 = e_CheerJump,
        e_Happy_GroupB2 = e_Victory,
        e_Lob = e_Stupid,
        e_ArmsUpLeft = e_RagingFist,
        e_ArmsUp = e_CheerFist,
        e_ArmsUpRight = e_CheerJump,
        e_WinMatch = e_Victory,
        e_WinMatchTight = e_VictoryGreat,
        e_NpcAnim = e_NpcAnim_1st,
        e_NpcAnim__First = e_NpcAnim_1st,
        e_NpcAnim_JudgeBack = e_NpcAnim_1st,
        e_NpcAnim_LastJudgeStand = e_NpcAnim_JudgeOutRight,
        e_NpcAnim_CrowdBoring = e_NpcAnim_CrowdApplause
    }
}
