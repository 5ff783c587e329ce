// Bonus flags of a match simulation: bit j is the bonus that CWorldTour.m_BonusEntry[j] names.
[System.Flags]
internal enum EMatchBonus
{
}
