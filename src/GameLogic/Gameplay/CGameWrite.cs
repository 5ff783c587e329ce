using UnityEngine;


// for Replay
internal class SInputStrike
{
    internal    int        Button;
    internal    int        Axe;
}
