internal enum ESkippingDemoPlay
{
    /// <summary>
    /// This is the only negative value, so e_SDP_None becomes 0 and e_SDP_Delay shares it.
    /// </summary>
    e_SDP_UpdateParameters = -1,
    e_SDP_None,
    e_SDP_Point,
    e_SDP_ImportantPoint,
    e_SDP_Game,
    e_SDP_Set,
    e_SDP_End,

    // Names other pieces give to the same values
    e_SDP_Delay = e_SDP_None
}
