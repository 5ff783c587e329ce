// CCourt.m_Match (an int): 0 when no match is being played (training); 1 and more for a match.
internal enum EMatch
{
    e_Training,
    e_M_None = e_Training,
    e_Stopped = e_Training
}
