// An extra "Code=Value" parameter that a caller adds to a call of the game's web server (CNetworkSys.GlobalServerContact).
internal class SUrlParam
{
    internal string Code;
    internal int Value;
}
