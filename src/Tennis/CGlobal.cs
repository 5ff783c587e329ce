/// <summary>
/// Gathers build, version, naming, trial and menu-script path settings as static members; the const
/// members are fixed at compile time, while the non-const fields (sub-build, string list, trial
/// flag, minimum RAM) are ordinary statics that other code can reassign at run time.
/// </summary>
internal static class CGlobal
{
    internal const int es_GameBuild = 0x38;
    /// <summary>
    /// Unlike the build number, this is a mutable field rather than a const, so it can be changed
    /// at run time; it starts at zero.
    /// </summary>
    internal static uint es_GameSubBuild = 0x0;

    internal const string es_GameName = "Tennis Elbow Manager 2";
    internal const string es_GameNameShort = "TEM2";

    /// <summary>
    /// Both the array reference and its elements can be replaced at run time because the field is
    /// neither readonly nor const.
    /// </summary>
    internal static string[] m_KeyForbidList =
        {
        "YuTN20VBh8Wvvl7tMSEUDIOPRBGPGJHOLI",
        @"all.BLAH.BLah",
        @"moc.liamelbuod@mrfnoitacitreva",
        "PK6411AVqVJMSXVgOSEPMLTFQHFTKNUMUN",
        @"all.BLAH.BLah",
        @"moc.liamelbuod@mrfnoitacitreva",

            @"moc",    @"oohay",               @"1resu_elpmaxe",
            @"moc",    @"liamg",               @"2resu_elpmaxe",
            @"moc",    @"liamtoh",             @"3resu_elpmaxe",
            @"moc",    @"liamtoh",             @"4resu_elpmaxe",
            @"rf",     @"liamtoh",             @"5resu_elpmaxe",
            @"rf",     @"liamtoh",             @"6resu_elpmaxe",
            @"Nl3X2YJ9I9KidLJmSTEHQQSGOCQMPSTPPP",
            @"all.BLAH.BLah",
            @"all.BLAH.BLah",
            @"PMJK4XAyCwbc7RBqKUEKKJIJJBKOKMPIIM",
            @"all.BLAH.BLAH",
            @"all.BLAH.BLah",
            @"moc",    @"361",         @"7resu_elpmaxe",
            @"5z1KXUPLKkLb057XNUDLPJLFFBRJGRMLRE",
            @"all.BLAH.BLah",
            @"all.BLAH.BLah"
        };

    private static bool m_TheCompilationIsDone = true;
    internal static bool m_TrialTour = true;

    internal static int es_MinRamGB = 1;
    internal const string es_GameVersion = "1.0e";
    internal const int es_MaxDayTrial = -1;
    /// <summary>
    /// As a float this literal rounds to single precision, about seven significant digits.
    /// </summary>
    internal const float es_PI = 3.14159265f;

    /// <summary>
    /// Concatenating const strings is folded at compile time, so the result is still a single
    /// compile-time constant.
    /// </summary>
    internal const string es_TrialCheckFile = @"Menu/Scripts/MenuBase2" + ".Def";
    internal const string es_MenuPerfCheck = @"Menu/Scripts/WT" + "_Performance" + ".def";
}
