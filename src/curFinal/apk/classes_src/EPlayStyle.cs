// Play style of a player bank (stored as a byte). The 9 styles index the CPlayer m_StyleTo* tables.
internal enum EPlayStyle : byte
{
    e_Defender,
    e_Bulldog,
    e_PowerBaseliner,
    e_CounterPuncher,
    e_Puncher,
    e_Varied,
    e_AllRounder,
    e_Volleyer,
    e_Counter,
    e_Nb,
    e_NoStyle = e_Nb,	// doubles specialists: the row after the styles
    e_PS_Defensive = e_Defender,
    e_PS_Loft = e_Defender,
    e_PS_Offensive = e_Puncher,
    e_PS_Counter = e_CounterPuncher,
    e_OffensiveBaseliner = e_PowerBaseliner,
    e_Powerful = e_PowerBaseliner,
    e_Ace = e_Puncher,
    e_Serveur_BigServe = e_Puncher,
    e_ServeAndVolley = e_Volleyer
}
