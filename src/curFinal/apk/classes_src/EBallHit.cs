// The errors come last: callers test BallHit >= e_BH_Error.
internal enum EBallHit
{
    e_BH_No,
    e_BH_Yes,
    e_BH_Error,
    e_BH_ErrorFront,
    e_BH_ErrorBehind
}
