// Type of an outfit bank: the bank number in CPlayerBnk.m_OutfitBnk.
internal enum EOutfitBnk
{
    e_Hair = EOutfit.e_Hair,
    e_FacialHair = EOutfit.e_FacialHair
}
