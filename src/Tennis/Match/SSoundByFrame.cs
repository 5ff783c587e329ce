/*
 * Tracks the asked and played sound IDs plus a sub-number. Clear resets all three.
 */
using UnityEngine;

// sound info across frames
internal class SSoundByFrame
{

    internal    ESoundTe    NumAsked;
    internal    ESoundTe    NumPlayed;
    internal    int         SubNum;

    internal void Clear()
    {
        NumAsked    = NumPlayed = ESoundTe.es_None;
        SubNum      = 0;
    }
}
