// CPlayer.m_StyleFlag = 1 << m_InfoBnk.Style.
[System.Flags]
internal enum EPlayStyleFlag
{
    /// <summary>
    /// Value 1, bit 0, since e_Defender is style 0.
    /// </summary>
    e_Defender = 1 << EPlayStyle.e_Defender,
    /// <summary>
    /// Value 2, bit 1, since e_Bulldog is style 1.
    /// </summary>
    e_Bulldog = 1 << EPlayStyle.e_Bulldog
}
