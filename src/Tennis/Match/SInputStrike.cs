/*
 * Pairs an EInputButton with an integer Axe value.
 */
using UnityEngine;


// for Replay
internal class SInputStrike
{
    internal    EInputButton Button;
    internal    int        Axe;
}
