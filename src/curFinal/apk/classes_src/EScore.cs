/// <summary>
/// Game score steps 00, 15, 30, 40 and AD, valued 0 through 4 in declaration order.
/// </summary>
internal enum EScore
{
    e_Score_00,
    e_Score_15,
    e_Score_30,
    e_Score_40,
    e_Score_AD
}
