/// <summary>
/// e_NbStrike is 10, counting the strikes before it, e_None is 11, and e_EndOfGrunts equals
/// e_DropShot (6).
/// </summary>
internal enum EStrikeControl
{
    e_ShortStrike,
    e_Normal,
    e_TopSpin,
    e_ShortAcceleration,
    e_Acceleration,
    e_AttackLob,
    e_DropShot,
    e_Slice,
    e_DefenseLob,
    e_SafeStrike,
    e_NbStrike,
    e_None,

    // Names other pieces give to the same values
    e_FireLast = e_NbStrike,
    e_EndOfGrunts = e_DropShot
}
