internal enum EBallFault
{
    e_NotFault
}
