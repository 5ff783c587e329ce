// Strike button of a default input strike (SInputStrike.Button).
internal enum EInputButton
{
    None = -1,
    Power,
    Consistency,
    Precision
}
