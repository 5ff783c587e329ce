// Columns of a human's accounting (CCoach.SHumanExtra.Accounting: 13): earnings, then spendings, then the week's
// balance, where the net earnings (e_MA_Profit) and every spending (CWorldTour.Pay) add up.
internal enum EMoney
{
    e_MA_PlayEarning,
    e_MA_SponsorEarning,
    e_MA_Federation,
    e_MA_Taxes,
    e_MA_PayCoach,
    e_MA_Team,
    e_MA_Plane,
    e_MA_Hotel,
    e_MA_Equipment,
    e_MA_BasicNeeds,
    e_MA_BankAgio,
    e_MA_Leisure,
    e_MA_Total,
    e_MA_Profit = e_MA_Total
}
