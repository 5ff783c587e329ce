// Outfit parts of a player (SOutfitCfg / CPlayerBnk.m_OutfitBnk index).
internal enum EOutfit
{
    e_Skin,
    e_Hair,
    e_FacialHair,
    e_Hat,
    e_ShirtColor = 6,
    e_PantColor = 8,
    e_Shoe = 10,
    e_ShoeColor,
    e_WristBand,
    e_Racket,	// the last part: the random outfit (up to e_NbOutfitType - 1) leaves it alone
    e_NbOutfitType
}
