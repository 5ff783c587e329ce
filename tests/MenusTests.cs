using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The menu manager and CGameSys are statics, so these tests must run one at a time.
/// </summary>
[CollectionDefinition("Menus", DisableParallelization = true)]
public class MenusCollection { }

// The framework's game object and menus: the scripts of data/Menu/Scripts, the menu history, the items' actions
// driven by keys through the player loop, the live ini bindings and the trial state.
[Collection("Menus")]
public class MenusTests : IDisposable
{
    /// <summary>
    /// A new empty profile for each test; Dispose deletes it.
    /// </summary>
    private readonly string m_Profile = Path.Combine(Path.GetTempPath(), "tem2-menus-" + Guid.NewGuid().ToString("N"));
    private readonly string m_OldData = Environment.GetEnvironmentVariable("TEM2_DATA");
    private readonly string m_OldProfile = Environment.GetEnvironmentVariable("TEM2_PROFILE");
    private GameObject m_Obj;

    public MenusTests()
    {
        Directory.CreateDirectory(m_Profile);
        DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(d.FullName, "data", "Tennis.Ini"))) d = d.Parent;
        // Set before Start, since FirstStaticInit reads the settings from these folders.
        Environment.SetEnvironmentVariable("TEM2_DATA", Path.Combine(d.FullName, "data") + "/");
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_Profile);
    }

    public void Dispose()
    {
        // Destroyed at once, so the next test's Start finds no CGameSys left.
        if (m_Obj != null) UnityEngine.Object.DestroyImmediate(m_Obj);
        // Disposing the manager drops every menu, so the next test parses its scripts again.
        CMenuManagerSys.Manager.Dispose();                      // no menu left for the next tests
        CGameSys.m_pCurrent = null;
        Environment.SetEnvironmentVariable("TEM2_DATA", m_OldData);
        Environment.SetEnvironmentVariable("TEM2_PROFILE", m_OldProfile);
        Directory.Delete(m_Profile, true);
    }

    // The framework's start as CGame runs it: settings, StaticInit, the menus with the main menu on top.
    private CGameSys Start()
    {
        m_Obj = new GameObject("Game");
        CGameSys Game = m_Obj.AddComponent<CGameSys>();
        // The statics of an earlier test are cleared before this game starts.
        CGameSys.m_pCurrent = null;
        CGameSys.m_pMenuManager = null;
        // Pairs of a setting's name and the key it is given: Up to UpArrow, MenuAction to LeftAlt,
        // and so on.
        CGameSys.m_pKeyIniString = new[] { "Up", "UpArrow", "Down", "DownArrow", "Left", "LeftArrow", "Right", "RightArrow", "MenuAction", "LeftAlt", "MenuBack", "LeftControl" };
        CGameSys.m_TrialCheckFile = "Menu/Scripts/MenuBase2.Def";
        CGameSys.m_TrialCheckCode = "ABCD";
        CGameSys.m_pKeyForbidList = CGlobal.m_KeyForbidList;
        CMenuManagerSys.m_MainMenu = "MainTe";
        // Reads the settings and leaves initialization at e_InitGame, which the next assert
        // requires.
        Game.FirstStaticInit("Tennis.Ini");
        Assert.Equal(CGameSys.EInitializing.e_InitGame, CGameSys.m_Initializing);
        Assert.True(Game.StaticInit("Test"));
        Game.InitMenu(0, true);
        // No frames are run here, so initialization is marked as over by hand, or the menus would
        // wait for it.
        CGameSys.m_Initializing = CGameSys.EInitializing.e_None;
        return Game;
    }

    internal static void Press(string Key)
    {
        // A key is queued and then given three frames, so the menu reads it and runs its action.
        PlayerLoopStandIn.QueueInput(Key);
        PlayerLoopStandIn.Run(3);
    }

    [Fact]
    public void ScriptsAreParsedIntoMenusItemsAndActions()
    {
        Start();
        CMenu Main = CMenuManagerSys.GetMenu("MainTe");
        Assert.Equal(new[] { "Exhibition", "WorldTour", "Online", "Demos", "Options", "Quit" }, Main.m_Item.ConvertAll(i => i.m_gi.m_Name).ToArray());
        Assert.Equal(CMenuItem.EAction.e_Action_Goto, Main.m_Item[0].m_pAction[0].Action);
        Assert.Equal("Exhibition", Main.m_Item[0].m_pAction[0].pCfg.GetString(0));
        Assert.Equal(CMenuItem.EAction.e_Action_Quit, Main.m_Item[5].m_pAction[0].Action);

        // every menu the code opens by name is in the scripts, from the included files as well
        foreach (string Name in new[] { "Hud", "HudAbove", "InGameAnnounce", "MenuTimeOff", "MessageGeneric", "CrashLog", "CrashLogUploading",
                                        "WT_Locked", "WT_LoadCrashed", "WT_NotPlayed", "WT_NextMatch", "BoardDraw", "Match", "WT_StartRealTimeMatch",
                                        "InGame", "MatchEnd", "MatchStat", "PlayerStat", "Replay", "WT_TrialEnd", "WT_TravelPlan", "WT_Performance" })
            Assert.NotNull(CMenuManagerSys.GetMenu(Name));
        Assert.Contains("MenuData", CTooFile.ReadAllFile("Menu/Scripts/WT_Performance.def"));

        // the statements: flags, a quoted text and a text code, an ini entry and its parameters, values, a back link
        CMenuBook Book = new CMenuBook("Test.Def");
        // One script: flags and a comment on the Menu line, a title without quotes (taken as a
        // text code), a switchcfg with three parameters, two value texts, a back link, a quoted
        // setcfg value and a back action.
        Book.Parse("Menu TestMenu Cancel InGame // a comment\n Title Loading\n Item Volume \"Volume: %0%\"\n  switchcfg Sound/FxVolume 0 1 0.25\n"
                 + "  values Off On\n Item Leave \"Leave\"\n  link back\n  setcfg Intern/Left \"two words\"\n  back\n");
        CMenu Test = CMenuManagerSys.GetMenu("TestMenu");
        Assert.Equal(CMenu.EFlag.Cancel | CMenu.EFlag.InGame, Test.m_Flag);
        Assert.True(Test.m_TitleIsCode);
        Assert.Equal(2, Test.m_NbItem);
        CCfg Switch = Test.m_Item[0].m_pAction[0].pCfg;
        Assert.Equal("FxVolume", Switch.m_pEntry.m_Name);
        Assert.Equal(3, Switch.m_NbParam);
        Assert.Equal(0.25f, Switch.GetFloat(2));
        Assert.Equal(2, Test.m_Item[0].m_pValueText.Length);
        // "link back" makes the item it belongs to the menu's back item.
        Assert.Same(Test.m_Item[1], Test.m_pItemLink[(int)CMenuBook.EItemLink.es_back]);
        Assert.Equal("two words", Test.m_Item[1].m_pAction[0].pCfg.GetString(0));
        Assert.Equal(CMenuItem.EAction.e_Action_Back, Test.m_Item[1].m_pAction[1].Action);
    }

    [Fact]
    public void OpenMenuSetTopMenuAndBackKeepTheHistory()
    {
        Start();
        CMenu Main = CMenuManagerSys.GetMenu("MainTe");
        Assert.Same(Main, CMenuManagerSys.m_pTopMenu);
        Assert.True(CGameSys.m_Menu > EMenuState.e_Out);

        Assert.True(CMenuManagerSys.OpenMenu("Options", 0, 0, 0, 0, 0, CMenuManagerSys.ESetTopMenuFlag.e_Push));
        // The five numbers become the message's parameter set: the first is 3.
        Assert.True(CMenuManagerSys.OpenMenu("MessageGeneric", 3, 1, 0, 0, 2, CMenuManagerSys.ESetTopMenuFlag.Escape));
        CMenu Message = CMenuManagerSys.m_pTopMenu;
        Assert.Equal(3, Message.m_ParamSet.GetValue(0));
        Assert.Same(CMenuManagerSys.GetMenu("Options"), Message.m_Prev);
        Assert.Same(Main, Message.m_Prev.m_Prev);

        // a menu the tour waits on: the history is emptied down to the main menu; it stays linked until left
        CMenu Locked = CMenuManagerSys.GetMenu("WT_Locked");
        // DeleteHistory cuts the chain down to the main menu; Locked is linked to the main menu
        // until it is left.
        CMenuManagerSys.SetTopMenu(Locked, CMenuManagerSys.ESetTopMenuFlag.DeleteHistory | CMenuManagerSys.ESetTopMenuFlag.Refresh);
        Assert.Same(Main, Locked.m_Prev);
        Assert.Null(Message.m_Prev);
        Assert.True(CMenuManagerSys.IsTopMenu("WT_Locked"));
        CMenuManagerSys.MenuBack();
        Assert.Same(Main, CMenuManagerSys.m_pTopMenu);
        Assert.True(Locked.m_Next == null && Locked.m_Prev == null);

        // over a match: the history waits while an in-game menu comes and goes
        CMenuManagerSys.ExitMenu();
        // After ExitMenu no menu is shown (the state is e_Out or lower).
        Assert.True(CGameSys.m_Menu <= EMenuState.e_Out);
        Assert.True(CGameSys.OpenInGameMenu("InGame"));
        // The in-game menu starts a history of its own with no link to the main menu.
        Assert.Null(CMenuManagerSys.m_pTopMenu.m_Prev);
        CMenuManagerSys.MenuBack();
        Assert.Null(CMenuManagerSys.m_pTopMenu);
        Assert.True(CGameSys.m_Menu <= EMenuState.e_Out);
        // MenuRestore brings the history kept before ExitMenu back with the main menu on top.
        CMenuManagerSys.MenuRestore();
        Assert.Same(Main, CMenuManagerSys.m_pTopMenu);
        // An unknown menu name opens nothing and gives false.
        Assert.False(CMenuManagerSys.OpenMenu("NoSuchMenu", 0, 0, 0, 0, 0, 0));
    }

    [Fact]
    public void KeysMoveThroughItemsAndTheirActionsChangeTheSettings()
    {
        Start();
        Press("Return");                                        // MainTe: Exhibition match
        Assert.True(CMenuManagerSys.IsTopMenu("Exhibition"));
        Assert.Contains("> Players: Singles", PlayerLoopStandIn.shownTexts);

        Press("DownArrow");                                          // Sets, a switchcfg from 1 to 5 by 2
        // The value before the keys, to check the steps and the restore on Escape.
        int Sets = CToo.m_Ini.GetInt("TrainingClub", "NbSet", 1);
        Press("RightArrow");
        Assert.Equal(Sets + 2, CToo.m_Ini.GetInt("TrainingClub", "NbSet", 0));
        Press("RightArrow");
        Press("RightArrow");
        // Values 1, 3, 5 and then back to 1: from 1, three RightArrows give 3, 5 and then 1 (7 >
        // 5).
        Assert.Equal(Sets + 6 > 5 ? 1 : Sets + 6, CToo.m_Ini.GetInt("TrainingClub", "NbSet", 0));   // wraps round
        Press("LeftArrow");
        // LeftArrow from 1 wraps to the top, 5.
        Assert.Equal(5, CToo.m_Ini.GetInt("TrainingClub", "NbSet", 0));

        // a "Cancel" menu gives the settings back when left with escape, the main menu keeps them
        Press("Escape");
        Assert.True(CMenuManagerSys.IsTopMenu("MainTe"));
        // Escape from a Cancel menu puts NbSet back to its value before the menu.
        Assert.Equal(Sets, CToo.m_Ini.GetInt("TrainingClub", "NbSet", 0));

        // setcfg: the choice writes its value
        CMenu Test = new CMenu("SetCfgTest", null);
        CMenuItem Item = Test.AddItem("Set", "Set", false);
        int Offset = 0;
        CMenuItem.SAction Action = Item.AddAction();
        // Offset is passed by ref, for the parser to move through the argument text.
        Assert.True(CMenuManagerSys.Manager.ParseItemAction(Item, Action, "setcfg", "Intern/Answer 42", ref Offset, Test));
        CMenuManagerSys.RunItem(Item, 0, 0, null);
        Assert.Equal(42, CToo.m_Ini.GetInt("Intern", "Answer", 0));
    }

    [Fact]
    public void TrackEntryFollowsItsKey()
    {
        Start();
        CGameSys.CIniEntry Entry = CGameSys.TrackEntry("Intern", "Tracked", 5f);
        Assert.Equal(5, Entry.GetInt());
        // The key did not exist, so TrackEntry writes its default into the ini.
        Assert.Equal(5, CToo.m_Ini.GetInt("Intern", "Tracked", 0));     // created with its default

        CToo.m_Ini.SetValue("Intern", "Tracked", 7);
        // A value written through the ini shows in the entry without reading it again.
        Assert.Equal(7, Entry.GetInt());
        Entry.SetValue(2.5);
        Assert.Equal(2.5f, CToo.m_Ini.GetFloat("Intern", "Tracked", 0f));
        Entry.SetValue(true);
        Assert.True(CToo.m_Ini.GetBool("Intern", "Tracked", false));

        // a key written before the binding keeps its value
        CToo.m_Ini.SetValue("Intern", "Before", 3);
        // The key exists already, so the default 9 is not used.
        Assert.Equal(3, CGameSys.TrackEntry("Intern", "Before", 9f).GetInt());
    }

    [Fact]
    public void TheTrialStaysOnWithNoKeyAndWithAForbiddenOne()
    {
        Start();
        Assert.True(CGameSys.m_Trial);
        Assert.False(CGameSys.m_ForcedTrial);
        // m_MaxDayTrial is -1: no day limit, so at least 7 days are left.
        Assert.True(CGameSys.m_DayLeft >= 7);                            // no day limit (m_MaxDayTrial -1)

        // a key of the forbid list is refused and removed
        CToo.m_Ini.SetValue("Registration", "Code", CGlobal.m_KeyForbidList[0]);
        CGameSys.InitTrial();
        Assert.True(CGameSys.m_Trial);
        // A refused code is removed: the ini's entry becomes empty, not the default "?".
        Assert.Equal(string.Empty, CToo.m_Ini.GetString("Registration", "Code", "?"));

        // so is any key of a forbidden e-mail, whole or as (tld, domain, user)
        CToo.m_Ini.SetValue("Registration", "Code", "ABCD-EFGH");
        CToo.m_Ini.SetValue("Registration", "Email", "example_user1@yahoo.com");
        CGameSys.InitTrial();
        Assert.True(CGameSys.m_Trial);
        Assert.Equal(string.Empty, CToo.m_Ini.GetString("Registration", "Code", "?"));
        // IsKeyForbidden refuses any code given with a forbidden e-mail, whatever the code.
        Assert.True(CGameSys.IsKeyForbidden("x", "averticationfrm@doublemail.com"));

        // any other key is kept but does not register this copy
        CToo.m_Ini.SetValue("Registration", "Email", "someone@example.org");
        CToo.m_Ini.SetValue("Registration", "Code", "ABCD-EFGH");
        CGameSys.InitTrial();
        Assert.True(CGameSys.m_Trial);
        // An unknown code is kept but the copy stays in trial.
        Assert.Equal("ABCD-EFGH", CToo.m_Ini.GetString("Registration", "Code", "?"));
    }
}
