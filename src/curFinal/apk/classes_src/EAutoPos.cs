internal enum EAutoPos
{
    e_I_Try2Reach
}
