// Day of the tour week (m_Global.DayOfWeek): the week ends on Sunday.
internal enum EDay
{
    Monday,
    Tuesday,
    Wednesday,
    Thursday,
    Friday,
    Saturday,
    Sunday
}
