using UnityEngine;

// sound info across frames
internal class SSoundByFrame
{

    internal    ESoundTe    NumAsked;
    internal    ESoundTe    NumPlayed;
    internal    int         SubNum;

    internal void Clear()
    {
        NumAsked    = NumPlayed = 0;
        SubNum      = 0;
    }
}
