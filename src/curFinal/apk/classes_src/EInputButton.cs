// Strike button of a default input strike (SInputStrike.Button): the CPlayer.m_Fire it gives (0: none).
internal enum EInputButton
{
    None,
    Power,
    Consistency,
    Precision
}
