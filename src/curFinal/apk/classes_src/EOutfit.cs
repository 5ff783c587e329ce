// Outfit parts of a player (SOutfitCfg / CPlayerBnk.m_OutfitBnk index).
internal enum EOutfit
{
    e_Skin,
    e_Hair,
    e_Hat,
    e_ShirtColor,
    e_PantColor,
    e_Shoe,
    e_ShoeColor,
    e_WristBand,
    e_FacialHair,	// the last part: the random outfit (up to e_NbOutfitType - 1) leaves it alone
    e_NbOutfitType
}
