// Place of a line judge at its end of the court (judge number % 5).
internal enum ELineJudge
{
    e_SideMid = 1,	// the three lane judges 0..2 sit at (type - e_SideMid) lanes from the centre
    e_SideLeft = 3,	// first judge that is not a lane judge
    e_Baseline = 3,
    e_LineJudge_ServiceLine = 4
}
