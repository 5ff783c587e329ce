/// <summary>
/// Trial end options valued 0 to 3, with e_TrialEnd_None at zero.
/// </summary>
internal enum ETrialend
{
    e_TrialEnd_None,
    e_TrialEnd_Top20,
    e_TrialEnd_Final,
    e_TrialEnd_2Year
}
