/// <summary>
/// Four event periods, from week to year, numbered 0 to 3.
/// </summary>
internal enum EEvent
{
    e_Event_Week,
    e_Event_Round,
    e_Event_Tournament,
    e_Event_Year
}
