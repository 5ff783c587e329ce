// The hand talent (ETalent.e_Hand): the side the player strikes forehands on.
internal enum EHand : sbyte
{
    e_Left = -1,
    e_Right = 1
}
