// Ini Intern/EditSheet (default Fixed).
internal enum ECharSheet
{
    Fixed,
    FreeMode,
    Creation,
    Training
}
