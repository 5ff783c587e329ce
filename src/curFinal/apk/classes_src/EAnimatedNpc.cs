// Index of CCourt.m_SpriteState: the line judges, 5 per end (the far end is + 5).
// Judges 3 and 4 of each end sit on chairs: their animations are the JudgeChair ones (Judge anim + 5).
internal enum EAnimatedNpc
{
    e_LineJudge_Baseline = 3,
    e_LineJudge_ServiceLine = 4,
    e_LineJudgeDown_Baseline = 8,
    e_LineJudgeDown_ServiceLine = 9
}
