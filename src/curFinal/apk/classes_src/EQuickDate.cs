// Index of CPlayerBnk.Date: the birth date (day, month, year).
internal enum EQuickDate
{
    e_Day,
    e_Month,
    e_Year
}
