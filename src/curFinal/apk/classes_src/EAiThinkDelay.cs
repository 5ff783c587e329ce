/// <summary>
/// Names six consecutive values, 0 through 5, in declaration order.
/// </summary>
internal enum EAiThinkDelay
{
    e_AITD_Rally,
    e_AITD_Net,
    e_AITD_Volley,
    e_AITD_DoublePartnerOnStrike,
    e_AITD_Returner,
    e_AITD_Server
}
