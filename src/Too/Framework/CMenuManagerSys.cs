/*
 * Keeps the menus read from the scripts and the stack of menus opened over one another, turns each
 * frame's keys and device buttons into selection moves, choices and backs, and runs the chosen
 * items' actions. Scripts are read first (Init, LoadBook through CMenuBook, which calls back
 * AddMenu and the parse hooks); SetTopMenu, OpenMenu, MenuBack, ExitMenu and MenuRestore then move
 * m_pTopMenu along the CMenu.m_Prev/m_Next chain while keeping CGameSys.m_Menu, m_InGame and
 * m_FullScreen in step. Update drives RunItem, which hands each action to the virtual SwitchAction
 * of Manager, so a game's manager can add actions and fall back to these. A "Cancel" menu's
 * changed settings are remembered by BackupCfg and given back by RestoreCfg unless "validate"
 * cleared them. The same file also loads the language texts and copies ini sections to and from
 * settings files.
 */
using EAction = CMenuItem.EAction;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

// The framework's menu manager. Its static part holds the menus read from the scripts (CMenuBook), the history
// of the menus opened over one another (m_pTopMenu on top, linked by CMenu.m_Prev/m_Next), the input that moves
// through them, the texts of the language file and the settings the menus change. Its instance part is the game's
// hook (CMenuManager, CMenuManagerTe): the commands it adds to the scripts and how it runs them.
internal class CMenuManagerSys
{
    [Flags]
    internal enum ESetTopMenuFlag
    {
        e_Empty = 1 << 0,                   // the history is emptied first (the main menu stays at its bottom)
        e_Push = 1 << 1,                    // opened over the top menu
        Refresh = 1 << 2,                   // a menu already on top is entered again
        Escape = 1 << 3,                    // escape leaves it
        InGame = 1 << 4,                    // opened over a match
        e_ForceTop = 1 << 5,                // a menu already on top is entered again
        ENSURE_SINGLE_HISTORY = 1 << 6,     // a menu already in the history is gone back to, not opened twice
        ENSURE_BG_HIDDEN_MENU = 1 << 7,     // hides the match behind it
        e_MoveMouse = 1 << 8,               // the selection goes to its first item
        e_NeverBackTa = 1 << 9,             // leaving it never comes back to it
        e_NeverExtBack = 1 << 10,           // escape does not leave it
        /// <summary>
        /// Both names are aliases: DeleteHistory has the same value as e_Empty and
        /// FORCE_SET_TOP_MENU the same as e_ForceTop, so either spelling takes the same paths in
        /// SetTopMenu.
        /// </summary>
        DeleteHistory = e_Empty,
        FORCE_SET_TOP_MENU = e_ForceTop,
    }

    internal enum ESystemCursor
    {
        e_Computer,
        e_Select,
        e_Wait,
    }

    // The entries a list item picks from, sorted by name.
    internal class CStringList
    {
        internal class CEntry
        {
            /// <summary>
            /// m_Lower is the lowercased name, the key CStringListComparer sorts on, so "beta" and
            /// "Alpha" come out as Alpha then beta.
            /// </summary>
            internal string m_Name, m_Lower;
            internal bool m_LastCat;
            /// <summary>
            /// The entry's place in the sorted m_Entry array, set once by CreateList after sorting;
            /// it is the number a list item writes to its cfg entry.
            /// </summary>
            internal int m_Index;

            internal CEntry(string Name, string Lower, bool LastCat)
            {
                m_Name = Name;
                m_Lower = Lower;
                m_LastCat = LastCat;
            }

            internal void SetIndex(int Index) { m_Index = Index; }

            /// <summary>
            /// Underscores become spaces and outer blanks go, so " Big_Map" gives "Big Map".
            /// </summary>
            internal static string CleanName(string Name)
            {
                return Name.Replace('_', ' ').Trim();
            }
        }

        internal CEntry[] m_Entry = new CEntry[0];
        internal Dictionary<string, CEntry> m_EntryDic = new Dictionary<string, CEntry>();
    }

    /// <summary>
    /// Compares ordinally on m_Lower, so the order ignores case but not accents or culture.
    /// </summary>
    class CStringListComparer : IComparer<CStringList.CEntry>
    {
        public int Compare(CStringList.CEntry a, CStringList.CEntry b) { return string.CompareOrdinal(a.m_Lower, b.m_Lower); }
    }

    internal const string es_ScriptFolder = "Menu/Scripts/";
    /// <summary>
    /// Update reads these as button numbers of each attached input, and skips any input with no
    /// more than es_ButtonBack bindings, so a device needs at least six to move the menus.
    /// </summary>
    internal const int es_ButtonAction = 4, es_ButtonBack = 5;    // in the order of the game's binding strings

    /// <summary>
    /// Menus by name, case ignored; a later script that defines the same name replaces the earlier
    /// menu (AddMenu).
    /// </summary>
    static readonly Dictionary<string, CMenu> m_Menus = new Dictionary<string, CMenu>(StringComparer.OrdinalIgnoreCase);
    static readonly List<CMenuBook> m_Books = new List<CMenuBook>();
    static readonly Dictionary<string, string> m_IniText = new Dictionary<string, string>();
    /// <summary>
    /// The first value of each entry a "Cancel" menu changed, kept until RestoreCfg writes them
    /// back or "validate" drops them.
    /// </summary>
    static readonly List<KeyValuePair<CGameSys.CIniEntry, string>> m_CfgBackup = new List<KeyValuePair<CGameSys.CIniEntry, string>>();
    static readonly CMenuManagerSys m_Default = new CMenuManagerSys();
    /// <summary>
    /// The history set aside by ExitMenu while a match runs; SetTopMenu and MenuRestore put it back
    /// on top.
    /// </summary>
    static CMenu m_pSavedTop;
    /// <summary>
    /// Set once the virtual screen matrix is applied, so SetViewPort applies it only once until
    /// ClearScreenMode resets it.
    /// </summary>
    static bool m_ScreenModeSet;
    static ESystemCursor m_SysCursor;

    internal static CMenu m_pTopMenu, m_pCurrentMenu;
    internal static string m_MainMenu = "Main";
    internal static bool m_AutoReload, m_BgGameAvailable, m_EscPressed, m_ExitedFromAction, m_ForceEscape;
    internal static bool m_FullScreen = true, m_InGame, m_InProcess, m_RenderingTopMenu, m_WideScreenDefault;
    internal static int m_MouseDrag;
    /// <summary>
    /// -1 means no mouse drag is under way; otherwise the position along a dragged item, from 0 to
    /// 1, which SlideCfg turns into a value.
    /// </summary>
    internal static float m_MousePercent = -1;
    internal static float m_LastInputTime;
    internal static IComparer<CStringList.CEntry> m_StringListComparer = new CStringListComparer();

    // The game's manager, else the framework's own.
    internal static CMenuManagerSys Manager { get { return CGameSys.m_pMenuManager ?? m_Default; } }

    // ====================================================================== Scripts
    // Reads the menu base (CGameSys.m_TrialCheckFile) and the scripts it includes.
    internal static void Init(CMenu.EReload Flag)
    {
        // Everything read before is dropped, including the saved history, because the menus it
        // points at are replaced by the new reading.
        m_Menus.Clear();
        m_Books.Clear();
        m_pTopMenu = m_pSavedTop = null;
        // CGameSys.m_TrialCheckFile, when set, is read instead of the default base script.
        LoadBook(CGameSys.m_TrialCheckFile ?? es_ScriptFolder + "MenuBase2.Def");
    }

    internal static CMenuBook LoadBook(string FileName)
    {
        // Books are matched by file name with case ignored, so a script included twice is read
        // once.
        CMenuBook Book = m_Books.Find(b => string.Equals(b.m_FileName, FileName, StringComparison.OrdinalIgnoreCase));
        if (Book != null) return Book;
        Book = new CMenuBook(FileName);
        // The book is listed before it is read, so an Include that leads back to a file being read
        // finds it here and does not read it again.
        m_Books.Add(Book);
        Book.Load();
        return Book;
    }

    internal static void AddMenu(CMenu pMenu)
    {
        // The warning is only a note: the new menu still replaces the old one under that name.
        if (m_Menus.ContainsKey(pMenu.m_Name)) Debug.LogWarningFormat("Warning: menu '{0}' is defined twice", pMenu.m_Name);
        m_Menus[pMenu.m_Name] = pMenu;
    }

    internal static CMenu GetMenu(string Name)
    {
        CMenu pMenu;
        return Name != null && m_Menus.TryGetValue(Name, out pMenu) ? pMenu : null;
    }

    // e_Init reads the scripts again (the history is kept by name), e_Reload_Texturing loads the images again.
    public virtual void Reload(CMenu.EReload Flag)
    {
        if (Flag == CMenu.EReload.e_Init)
        {
            List<string> History = new List<string>();
            // Walking down from the top and inserting at the front lists the names bottom first,
            // so pushing them in order rebuilds the same stack.
            for (CMenu m = m_pTopMenu; m != null; m = m.m_Prev) History.Insert(0, m.m_Name);
            List<string> Files = m_Books.ConvertAll(b => b.m_FileName);
            m_Menus.Clear();
            m_Books.Clear();
            m_pTopMenu = null;
            // The files are read again in the order they were first read; an included file is
            // reached again through its Include line and then skipped here, as LoadBook finds it
            // already listed.
            foreach (string File in Files) LoadBook(File);
            foreach (string Name in History)
            {
                CMenu pMenu = GetMenu(Name);
                // A menu that the new scripts no longer define is left out of the rebuilt history.
                if (pMenu != null) SetTopMenu(pMenu, ESetTopMenuFlag.e_Push);
            }
        }
        else foreach (CMenu pMenu in m_Menus.Values) pMenu.Reload(Flag);
    }

    internal static void Reload(CMenu pMenu, CMenu.EReload Flag)
    {
        if (pMenu != null) pMenu.Reload(Flag);
    }

    // ====================================================================== History
    internal static void SetTopMenu(CMenu pMenu, ESetTopMenuFlag Flag)
    {
        if (pMenu == null) return;
        // Opening the menu already on top does not touch the history; Refresh or e_ForceTop only
        // runs its OnEnter again, keeping the selection.
        if (pMenu == m_pTopMenu && CGameSys.m_Menu > EMenuState.e_Out)
        {
            if ((Flag & (ESetTopMenuFlag.Refresh | ESetTopMenuFlag.e_ForceTop)) != 0) pMenu.OnEnter(true);
            return;
        }
        // Unless the menu goes over a match, the history set aside by ExitMenu is put back first,
        // so the new menu is stacked over it.
        if (m_pTopMenu == null && m_pSavedTop != null && (Flag & ESetTopMenuFlag.InGame) == 0)
        {
            m_pTopMenu = m_pSavedTop;                   // back from a match: the history comes back
            m_pSavedTop = null;
        }

        CMenu Main = GetMenu(m_MainMenu);
        if ((Flag & ESetTopMenuFlag.e_Empty) != 0)
            while (m_pTopMenu != null && m_pTopMenu != Main) Unlink(m_pTopMenu);
        // A menu already in the history is taken out before it is linked again on top, so it never
        // appears twice; with ENSURE_SINGLE_HISTORY the menus above it are dropped as well, which
        // goes back to it instead.
        if ((pMenu.m_Next != null || pMenu.m_Prev != null || pMenu == m_pTopMenu) && pMenu != Main)
        {
            if ((Flag & ESetTopMenuFlag.ENSURE_SINGLE_HISTORY) != 0)
                while (m_pTopMenu != pMenu) Unlink(m_pTopMenu);
            Unlink(pMenu);
        }
        // Opening the main menu drops every menu above it; when the main menu is not in the
        // history at all, the loop empties it, and main ends up alone on top.
        if (pMenu == Main)
            while (m_pTopMenu != null && m_pTopMenu != Main) Unlink(m_pTopMenu);
        else if (m_pTopMenu != null)
        {
            // A top menu opened with e_NeverBackTa is taken out before the new menu is linked, so
            // backing from the new menu skips it.
            if (m_pTopMenu.m_NeverBack) Unlink(m_pTopMenu);
            if (m_pTopMenu != null)
            {
                pMenu.m_Prev = m_pTopMenu;
                m_pTopMenu.m_Next = pMenu;
            }
        }

        // These two are set anew on every opening, so they hold only for the flags of the latest
        // SetTopMenu call on this menu.
        pMenu.m_NeverBack = (Flag & ESetTopMenuFlag.e_NeverBackTa) != 0;
        pMenu.m_NoEscape = (Flag & ESetTopMenuFlag.e_NeverExtBack) != 0;
        m_pTopMenu = pMenu;
        m_InGame = (Flag & ESetTopMenuFlag.InGame) != 0 || (pMenu.m_Flag & CMenu.EFlag.InGame) != 0;
        // A menu over a match leaves the match visible unless ENSURE_BG_HIDDEN_MENU asks to hide
        // it; a menu out of a match always fills the screen.
        m_FullScreen = !m_InGame || (Flag & ESetTopMenuFlag.ENSURE_BG_HIDDEN_MENU) != 0;
        // Coming from outside the menus gives e_SlideIn, which Update turns into e_MS_InMenu on
        // the next frame.
        CGameSys.m_Menu = CGameSys.m_Menu > EMenuState.e_Out ? EMenuState.e_MS_InMenu : EMenuState.e_SlideIn;
        // The selection is kept only on Refresh without e_MoveMouse; otherwise OnEnter resets it
        // to the first selectable item.
        pMenu.OnEnter((Flag & ESetTopMenuFlag.e_MoveMouse) == 0 && (Flag & ESetTopMenuFlag.Refresh) != 0);
    }

    /// <summary>
    /// Removes the menu from the doubly linked history, joining its neighbours; when it was on top,
    /// the menu under it becomes the top.
    /// </summary>
    static void Unlink(CMenu pMenu)
    {
        if (pMenu.m_Prev != null) pMenu.m_Prev.m_Next = pMenu.m_Next;
        if (pMenu.m_Next != null) pMenu.m_Next.m_Prev = pMenu.m_Prev;
        if (m_pTopMenu == pMenu) m_pTopMenu = pMenu.m_Prev;
        pMenu.m_Next = pMenu.m_Prev = null;
    }

    // Opens a menu with up to 5 parameters (%0..%4 in its script).
    internal static bool OpenMenu(string Name, float P0, float P1, float P2, float P3, float P4, ESetTopMenuFlag Flag)
    {
        CMenu pMenu = GetMenu(Name);
        if (pMenu == null)
        {
            Debug.LogWarningFormat("Warning: no menu named '{0}'", Name);
            return false;
        }
        // The parameter set is created when missing; only %0..%4 are written, and the other five
        // values stay as they were.
        pMenu.SetParamSet();
        float[] Param = { P0, P1, P2, P3, P4 };
        // e_Push is always added, whatever flags the caller gives.
        for (int i = 0; i < Param.Length; i++) pMenu.m_ParamSet.SetValue(i, Param[i]);
        SetTopMenu(pMenu, Flag | ESetTopMenuFlag.e_Push);
        return true;
    }

    // Leaves the top menu (or every menu down to the main one). A "Cancel" menu gives back the settings it changed.
    internal static void MenuBack(bool ToMainMenu = false, bool KeepSettings = false)
    {
        CMenu Main = GetMenu(m_MainMenu);
        // Runs once, or on down to the main menu when ToMainMenu is set; the main menu itself is
        // never left this way.
        do
        {
            if (m_pTopMenu == null || m_pTopMenu == Main) break;
            // RestoreCfg gives back every backed-up entry and empties the list, so a Cancel menu
            // also undoes entries changed in menus opened over it.
            if ((m_pTopMenu.m_Flag & CMenu.EFlag.Cancel) != 0 && !KeepSettings) RestoreCfg();
            Unlink(m_pTopMenu);
        }
        while (ToMainMenu);

        // An empty history means the menus are left for the game; otherwise the menu now on top is
        // entered again with its selection kept.
        if (m_pTopMenu == null)
        {
            CGameSys.m_Menu = EMenuState.e_Out;
            m_InGame = false;
        }
        else
        {
            m_InGame = (m_pTopMenu.m_Flag & CMenu.EFlag.InGame) != 0;
            m_pTopMenu.OnEnter(true);
        }
    }

    // Leaves the menus for the game; MenuRestore brings the history back.
    internal static void ExitMenu()
    {
        CMenu pMenu = m_pTopMenu;
        while (pMenu != null && (pMenu.m_Flag & CMenu.EFlag.InGame) != 0) pMenu = pMenu.m_Prev;   // a menu over the match (one the game's start opened) is no menu to come back to
        if (pMenu != null) m_pSavedTop = pMenu;
        m_pTopMenu = null;
        m_InGame = false;
        CGameSys.m_Menu = EMenuState.e_Out;
    }

    internal static void MenuRestore()
    {
        // With nothing saved, the main menu is the one restored; with no main menu either, nothing
        // changes.
        if (m_pSavedTop == null) m_pSavedTop = GetMenu(m_MainMenu);
        if (m_pSavedTop == null) return;
        m_pTopMenu = m_pSavedTop;
        m_pSavedTop = null;
        m_InGame = false;
        m_FullScreen = true;
        CGameSys.m_Menu = EMenuState.e_SlideIn;
        m_pTopMenu.OnEnter(true);
        CGameSys.PlayMusic(EMusic.e_Music_Menu, true);
    }

    internal static bool IsTopMenu(string Name)
    {
        return m_pTopMenu != null && CGameSys.m_Menu > EMenuState.e_Out && string.Equals(m_pTopMenu.m_Name, Name, StringComparison.OrdinalIgnoreCase);
    }

    // True when the match keeps running under the top menu.
    internal static bool RunGame()
    {
        return m_pTopMenu != null && (m_pTopMenu.m_Flag & CMenu.EFlag.RunGame) != 0;
    }

    // True when a menu hides the whole screen.
    internal static bool NeedClearing(CMenu pMenu)
    {
        // A null pMenu means the top menu; the answer depends only on whether such a menu exists,
        // the menus are shown and m_FullScreen is set.
        pMenu = pMenu ?? m_pTopMenu;
        return pMenu != null && CGameSys.m_Menu > EMenuState.e_Out && m_FullScreen;
    }

    // ====================================================================== Input and actions
    internal static void Update()
    {
        if (CGameSys.m_Menu == EMenuState.e_SlideIn) CGameSys.m_Menu = EMenuState.e_MS_InMenu;
        // m_ForceEscape lets other code ask for one escape; it counts for this frame only and is
        // cleared straight away.
        bool Escape = Input.GetKeyDown(KeyCode.Escape) || m_ForceEscape;
        m_ForceEscape = false;
        if (m_pTopMenu == null || CGameSys.m_Menu <= EMenuState.e_Out)
        {
            // Out of the menus, the escape is only noted in m_EscPressed for the game to read.
            if (Escape) m_EscPressed = true;
            return;
        }
        // No input is read while another thread runs for the game or while RunItem is running an
        // item's actions.
        if (CGameSys.m_OnAnotherThread || m_InProcess) return;

        bool Up = false, Down = false, Left = false, Right = false, Choose = false, Back = Escape || Input.GetKeyDown(KeyCode.Backspace);
        // Enter counts on release while Escape and Backspace count on press.
        Choose = Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter);
        // The attached inputs are read from the second one on, each adding its freshly pressed
        // directions, choose and back buttons.
        for (int i = 1; i < CGameSys.m_pAttachedInput.Length; i++)
        {
            CTooInterface In = CGameSys.m_pAttachedInput[i];
            if (In.m_Input.Length <= es_ButtonBack) continue;
            Up |= In.GetDeltaState((int)CGameSys.EPhysCommand.e_Up) == CInputData.EDeltaState.es_StartPressed;
            Down |= In.GetDeltaState((int)CGameSys.EPhysCommand.e_Down) == CInputData.EDeltaState.es_StartPressed;
            Left |= In.GetDeltaState((int)CGameSys.EPhysCommand.e_Left) == CInputData.EDeltaState.es_StartPressed;
            Right |= In.GetDeltaState((int)CGameSys.EPhysCommand.e_Right) == CInputData.EDeltaState.es_StartPressed;
            Choose |= In.GetDeltaState(es_ButtonAction) == CInputData.EDeltaState.es_StartPressed;
            Back |= In.GetDeltaState(es_ButtonBack) == CInputData.EDeltaState.es_StartPressed;
        }
        if (Up || Down || Left || Right || Choose || Back) GotSomeInput();

        CMenu pMenu = m_pTopMenu;
        if (Up || Down || Left || Right) CGameSys.PlaySound(ESound.e_SndMisc_Move);
        // Pressing up and down in the same frame runs both moves, up first.
        if (Up) pMenu.Select(-1);
        if (Down) pMenu.Select(1);
        CMenuItem pItem = pMenu.GetSelected();
        // An item whose cond lines no longer hold is neither slid nor chosen, but back still
        // works.
        if (pItem != null && !pItem.IsSelectable()) pItem = null;         // its cond no longer holds
        if (pItem != null && (Left || Right)) RunItem(pItem, Left ? -1 : 1, 0, null);
        // Back is handled only when no item was chosen, and only if the top menu is still the one
        // read at the start, so a slide that opened another menu does not also leave it.
        if (pItem != null && Choose) RunItem(pItem, 0, 0, null);
        else if (Back && m_pTopMenu == pMenu)
        {
            // A "link back" item replaces the default back; without one, the main menu, NoBack
            // menus and menus opened with e_NeverExtBack stay up.
            CMenuItem pLink = pMenu.m_pItemLink[(int)CMenuBook.EItemLink.es_back];
            if (pLink != null) RunItem(pLink, 0, 0, null);
            else if ((pMenu.m_Flag & CMenu.EFlag.NoBack) == 0 && !pMenu.m_NoEscape && pMenu != GetMenu(m_MainMenu)) MenuBack();
        }
    }

    internal static void GotSomeInput()
    {
        m_LastInputTime = Time.realtimeSinceStartup;
    }

    // Runs the item's actions from FirstAction on (Way 0: chosen; -1/+1: slid); a list item moves its index.
    // True when the top menu changed.
    internal static bool RunItem(CMenuItem pItem, int Way, int FirstAction, CMenuItem pApplyOnItem)
    {
        CMenu Before = m_pTopMenu;
        bool Ret = false;
        int Sound = 0;
        // A list item steps its index on a slide, wrapping round: with 3 entries at index 0, Way
        // -1 gives ((0 - 1) % 3 + 3) % 3 = 2. An empty list is skipped, which also keeps n from
        // being 0.
        if (pItem.m_pList != null && Way != 0 && pItem.m_pList.m_Entry.Length > 0)
        {
            int n = pItem.m_pList.m_Entry.Length;
            BackupCfg(pItem.m_pCfg);
            pItem.m_pCfg.SetValue(((pItem.m_pCfg.GetInt(-1) + Way) % n + n) % n);
        }
        // m_InProcess stops Update from reading input while the actions run; the finally clears it
        // even when an action throws.
        m_InProcess = true;
        try
        {
            for (int a = FirstAction; a < pItem.m_pAction.Length; a++)
            {
                // SwitchAction may move a by reference (to skip actions) and returns true when the
                // rest must not run.
                if (Manager.SwitchAction(pItem, ref a, Way, ref Ret, ref Sound, pApplyOnItem)) break;
                if (pItem.m_pAction[a].Action == EAction.e_Action_SwitchCfg) Way = 0;     // slid: the actions after the switch run as on a choice
            }
        }
        finally { m_InProcess = false; }
        if (Sound != 0) CGameSys.PlaySound((ESound)Sound);
        // The result compares the top menu before and after, so an action that reopens the same
        // top menu reports no change.
        return m_pTopMenu != Before;
    }

    // Runs an item (or the top menu's linked item); a choice runs with Way 0. True while a menu stays up.
    internal static bool DoAction(CMenuItem pItem, CMenuBook.EItemLink Link, int Way, CMenuItem.EFlag Flag, CMenuItem pApplyOnItem, int FirstAction)
    {
        // With no item given, the top menu's linked item for Link is run, for example the "link
        // back" item.
        if (pItem == null && m_pTopMenu != null) pItem = m_pTopMenu.m_pItemLink[(int)Link];
        if (pItem == null) return false;
        // The es_Choice flag forces a choice (Way 0) whatever Way is given.
        RunItem(pItem, (Flag & CMenuItem.EFlag.es_Choice) != 0 ? 0 : Way, FirstAction, pApplyOnItem);
        return m_pTopMenu != null && CGameSys.m_Menu > EMenuState.e_Out;
    }

    // A "Cancel" menu keeps the first value of each entry its items change.
    static void BackupCfg(CCfg Cfg)
    {
        // Only entries changed while a Cancel menu is on top are kept, and only the first value of
        // each, matched by section and key name, so several slides restore the value from before
        // the first.
        if (Cfg.m_pIniEntry == null || m_pTopMenu == null || (m_pTopMenu.m_Flag & CMenu.EFlag.Cancel) == 0) return;
        if (m_CfgBackup.Exists(b => b.Key.m_pSectionName == Cfg.m_pIniEntry.m_pSectionName && b.Key.m_pEntryName == Cfg.m_pIniEntry.m_pEntryName)) return;
        m_CfgBackup.Add(new KeyValuePair<CGameSys.CIniEntry, string>(Cfg.m_pIniEntry, Cfg.m_pIniEntry.GetString()));
    }

    internal static void RestoreCfg()
    {
        foreach (KeyValuePair<CGameSys.CIniEntry, string> b in m_CfgBackup) b.Key.SetValue(b.Value);
        m_CfgBackup.Clear();
    }

    // Steps the entry of a switchcfg between its Min and Max by Step (1 when left out), wrapping round;
    // a drag with the mouse sets it from m_MousePercent.
    internal static void SlideCfg(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound)
    {
        CCfg Cfg = pItem.m_pAction[ActionNum].pCfg;
        // Step defaults to 1 when the switchcfg line gives no third parameter.
        float Min = Cfg.GetFloat(0), Max = Cfg.GetFloat(1), Step = Cfg.m_NbParam > 2 ? Cfg.GetFloat(2) : 1f;
        float Value;
        if (m_MousePercent != -1f && (pItem.m_Flag & CMenuItem.EFlag.Drag) != 0)
            Value = Min + Mathf.Round((Max - Min) * m_MousePercent / Step) * Step;
        else
        {
            // A choice (Way 0) steps up like Way +1. Going past an end wraps to the other: Min 0,
            // Max 10, Step 2 at 10 gives 12, above 10.002, so 0; at 0 going down gives -2, so 10.
            // The thousandth of a step absorbs float rounding.
            Value = Cfg.GetFloat(-1) + (Way == 0 ? 1 : Way) * Step;
            if (Value > Max + Step * 0.001f) Value = Min;
            else if (Value < Min - Step * 0.001f) Value = Max;
        }
        BackupCfg(Cfg);
        Cfg.SetValue(Value, -1);
        Ret = true;
    }

    // ====================================================================== The game's hooks
    // The framework's commands; the game's managers add theirs and call this one for the rest.
    public virtual bool ParseItemAction(CMenuItem Item, CMenuItem.SAction Action, string Command, string Buf, ref int Offset, CMenu pMenu)
    {
        // The commands are matched as written, and CMenuBook passes them lowercased. The
        // framework's actions without an entry take their parameters to the end of the line
        // through ParseParams.
        switch (Command)
        {
            case "goto":                Action.Action = EAction.e_Action_Goto; break;
            case "back":                Action.Action = EAction.e_Action_Back; break;
            case "validate":            Action.Action = EAction.e_Action_Validate; break;
            case "startgame":           Action.Action = EAction.e_Action_StartGame; break;
            case "stop":                Action.Action = EAction.e_Action_Stop; break;
            case "quit":                Action.Action = EAction.e_Action_Quit; break;
            case "pause":               Action.Action = EAction.e_Action_Pause; break;
            case "giveup":              Action.Action = EAction.e_Action_GiveUp; break;
            case "language":            Action.Action = EAction.e_Action_Language; break;
            case "sndfxvolume":         Action.Action = EAction.e_Action_SndFxVolume; break;
            case "video":               Action.Action = EAction.e_Action_Video; break;
            case "misc":                Action.Action = EAction.e_Action_Misc; break;
            case "capturetitle":        Action.Action = EAction.e_Action_CaptureTitle; break;
            case "selectlistenport":    Action.Action = EAction.e_Action_SelectListenPort; break;
            case "selectserver":        Action.Action = EAction.e_Action_SelectServer; break;
            case "givereputation":      Action.Action = EAction.e_Action_GiveReputation; break;
            case "setcfg":
                Action.Action = EAction.e_Action_SetCfg;
                // setcfg needs an entry and one value; switchcfg needs an entry, Min and Max, and
                // ParseActionCfg reads on to the end of the line, so an optional Step is taken as
                // well.
                Offset = Item.ParseActionCfg(Action, Command, Buf, Offset, pMenu, EAction.e_Action_SetCfg, 1, 0);
                return true;
            case "switchcfg":
                Action.Action = EAction.e_Action_SwitchCfg;
                Offset = Item.ParseActionCfg(Action, Command, Buf, Offset, pMenu, EAction.e_Action_SwitchCfg, 2, 0);
                return true;
            default:
                // False makes CMenuBook drop the action it added for this line and warn of an
                // unknown command.
                return false;
        }
        ParseParams(Action, Buf, ref Offset, Item, pMenu);
        return true;
    }

    // The parameters written to the end of the line.
    internal static void ParseParams(CMenuItem.SAction Action, string Buf, ref int Offset, CMenuItem Item, CMenu pMenu)
    {
        CCfg.m_ParseOk = true;
        // n starts at -1 so ParseParam is called at least once; the loop stops at the first call
        // that adds no parameter, usually at the end of the line.
        for (int n = -1; n != Action.pCfg.m_NbParam; )
        {
            n = Action.pCfg.m_NbParam;
            Offset = Action.pCfg.ParseParam(Buf, Offset, Item, pMenu, 0, true);
        }
    }

    // The framework's item lines that are not actions.
    public virtual bool ParseItemCommand(CMenuItem Item, ref string Command, string Buf, ref int Offset, CMenu pMenu, ref int ActionToCopy, ref int NextLine, ref bool ToJustify)
    {
        switch (Command)
        {
            case "cfg":
                CCfg.m_ParseOk = true;
                // The item shows and its list writes to this entry; CCfg.m_ParseOk is reset first
                // so an earlier failed line does not count against this one.
                Offset = Item.m_pCfg.ParseEntry(Buf, Offset);
                return true;
            case "cond":
                CCfg.m_ParseOk = true;
                CCfg Cond = CMenuItem.GetNewCfg(0);
                // The entry is read first and then one optional value; with a value the cond
                // compares the entry to it, without one it asks for a set, non-"0" entry
                // (CMenuItem.IsSelectable).
                Offset = Cond.ParseParam(Buf, Cond.ParseEntry(Buf, Offset), Item, pMenu, 0, true);
                Array.Resize(ref Item.m_pCond, Item.m_pCond.Length + 1);
                Item.m_pCond[Item.m_pCond.Length - 1] = Cond;
                return true;
            case "values":
                List<string> Values = new List<string>();
                bool Quoted;
                // The loop also goes on for a quoted empty text, so "" is kept as a value; bare
                // words are looked up in the language file once, here, with no warning.
                for (string v = CInterpreter.GetToken(Buf, ref Offset, out Quoted); v.Length > 0 || Quoted; v = CInterpreter.GetToken(Buf, ref Offset, out Quoted))
                    Values.Add(Quoted ? v : GetTextDirect(v, false));
                Item.m_pValueText = Values.ToArray();
                return true;
            case "list":
                Item.m_pList = CreateList(CInterpreter.GetToken(Buf, ref Offset), Item);
                return true;
            case "flag":
                for (string f = CInterpreter.GetToken(Buf, ref Offset); f.Length > 0; f = CInterpreter.GetToken(Buf, ref Offset))
                {
                    CMenuItem.EFlag Flag;
                    // Drag is taken as written, MouseWheel and Right get the "e_" prefix of their
                    // enum names; other words are passed over silently.
                    if (Enum.TryParse(f == "MouseWheel" || f == "Right" ? "e_" + f : f, out Flag)) Item.m_Flag |= Flag;
                }
                return true;
            case "link":
                CMenuBook.EItemLink Link;
                // "link back" becomes es_back, and the item is then what escape and DoAction run
                // for that link on this menu.
                if (Enum.TryParse("es_" + CInterpreter.GetToken(Buf, ref Offset), out Link)) pMenu.m_pItemLink[(int)Link] = Item;
                return true;
            case "copy":
                string Name = CInterpreter.GetToken(Buf, ref Offset);
                // Only items written earlier in the same menu can be found; an unknown name gives
                // -1, and CMenuBook then copies nothing.
                ActionToCopy = pMenu.m_Item.FindIndex(i => string.Equals(i.m_gi.m_Name, Name, StringComparison.OrdinalIgnoreCase));
                return true;
            case "skip":
                // A word that is not a number gives 0, so no blank line is added.
                int.TryParse(CInterpreter.GetToken(Buf, ref Offset), out NextLine);
                return true;
            case "right":
                ToJustify = true;
                return true;
        }
        return false;
    }

    // Runs the action ActionNum of the item; true when the remaining actions must not run (the menu changed).
    public virtual bool SwitchAction(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound, CMenuItem pApplyOnItem = null)
    {
        CMenuItem.SAction Action = pItem.m_pAction[ActionNum];
        CCfg Cfg = Action.pCfg;
        if (Action.Action == EAction.e_Action_SwitchCfg)
        {
            // A switchcfg runs on slides and on choices alike, and never stops the actions after
            // it.
            SlideCfg(pItem, ref ActionNum, Way, ref Ret, ref Sound);
            return false;
        }
        if (Way != 0) return false;                                 // the other actions run on a choice
        CGameSys Game = CGameSys.m_pCurrent;
        switch (Action.Action)
        {
            case EAction.e_Action_Goto:
                // Parameter 0 is the menu name and 1..5 become %0..%4. A goto that fails returns
                // false, so the item's later actions still run.
                Ret = OpenMenu(Cfg.GetString(0), Cfg.GetFloat(1), Cfg.GetFloat(2), Cfg.GetFloat(3), Cfg.GetFloat(4), Cfg.GetFloat(5), ESetTopMenuFlag.e_Push);
                return Ret;
            case EAction.e_Action_Back:
                MenuBack();
                Ret = true;
                return true;
            case EAction.e_Action_Validate:
                // Dropping the backups keeps the changed values: a later back from the Cancel menu
                // has nothing to restore.
                m_CfgBackup.Clear();
                Ret = true;
                return false;
            case EAction.e_Action_SetCfg:
                BackupCfg(Cfg);
                // The value parameter is written to the item's entry as a string.
                Cfg.SetString(Cfg.GetString(0), -1);
                Ret = true;
                return false;
            case EAction.e_Action_StartGame:
                ExitMenu();                                         // before the start, so that a menu it opens (the help) stays
                Ret = Game != null && Game.StartGame(Cfg.m_NbParam > 0 ? Cfg.GetString(0) : null, Cfg.m_NbParam > 1 ? Cfg.GetString(1) : null, true);
                // The menus are left before the start; when the game refuses it, the history is
                // put back at once.
                if (!Ret) MenuRestore();
                return true;
            case EAction.e_Action_Stop:
            case EAction.e_Action_GiveUp:
                Ret = Game != null && Game.Stop(Cfg.m_NbParam > 0 ? Cfg.GetString(0) : null);
                // The history comes back whether or not the game accepted the stop.
                MenuRestore();
                return true;
            case EAction.e_Action_Quit:
                m_ExitedFromAction = true;
                Application.Quit();
                return true;
            case EAction.e_Action_Pause:
                if (Game != null) Game.SetPause(!CGameSys.m_Pause);
                return false;
            case EAction.e_Action_Language:
                ParseLanguageFile(CGameSys.GetLangage(), -1, "Text");
                return false;
            case EAction.e_Action_SndFxVolume:
                CGameSys.m_SoundFx = CToo.m_Ini.GetFloat("Sound", "FxVolume", 1f) > 0;
                return false;
            case EAction.e_Action_Video:
                if (Game != null) Game.UpdateVideo();
                return false;
        }
        // Reached by action numbers this switch does not handle, such as the network's or the
        // game's (es_GameAction and above) when no game manager takes them.
        Debug.LogWarningFormat("Warning: action {0} of '{1}/{2}' is run by no manager", Action.Action, pItem.m_pMenu != null ? pItem.m_pMenu.m_Name : "-", pItem.m_gi.m_Name);
        return false;
    }

    // Draws an item of a special type; true when its text must be drawn as well.
    public virtual bool RenderAlternateItem(CMenuItem Item, Vector2 Pos, ref CGraphicItem.ERenderFlag Flag, bool Selected, CMenu pMenu)
    {
        return true;
    }

    // The list of the keys of ini section Name.
    public virtual CStringList CreateList(string Name, CMenuItem pItem)
    {
        CStringList pList = new CStringList();
        CTooIni.CSection pSection = CToo.m_Ini.FindSection(Name, false);
        if (pSection == null) Debug.LogWarningFormat("Warning: no section '{0}' for the list of Item '{1}'", Name, pItem.m_gi.m_Name);
        // An ini key met twice is listed once; a missing section gives an empty list after the
        // warning.
        for (CTooIni.CEntry e = pSection != null ? pSection.m_Entry : null; e != null; e = e.m_Next as CTooIni.CEntry)
            if (!pList.m_EntryDic.ContainsKey(e.m_Name))
                pList.m_EntryDic.Add(e.m_Name, new CStringList.CEntry(e.m_Name, e.m_Name.ToLowerInvariant(), false));
        pList.m_Entry = new CStringList.CEntry[pList.m_EntryDic.Count];
        pList.m_EntryDic.Values.CopyTo(pList.m_Entry, 0);
        // Sorted ordinally on the lowercased names, then each entry learns its place, so index 0
        // is the first key in that order.
        Array.Sort(pList.m_Entry, m_StringListComparer);
        for (int i = 0; i < pList.m_Entry.Length; i++) pList.m_Entry[i].SetIndex(i);
        return pList;
    }

    internal void Uninit()
    {
        foreach (CMenu pMenu in m_Menus.Values)
        {
            // Images are released but the menus stay loaded; Dispose then drops the menus
            // themselves.
            if (pMenu.m_pImage != null) pMenu.m_pImage.Release();
            pMenu.m_pImage = null;
        }
        m_pTopMenu = m_pSavedTop = null;
        CGameSys.m_Menu = EMenuState.e_MS_Nothing;
    }

    internal void Dispose()
    {
        m_Menus.Clear();
        m_Books.Clear();
        CGameSys.m_Menu = EMenuState.e_MS_NotLoaded;
    }

    // ====================================================================== Screen
    internal static void Render()
    {
        if (m_pTopMenu == null || CGameSys.m_Menu <= EMenuState.e_Out) return;
        // The viewport follows the top menu's screen mode, once per ClearScreenMode.
        SetViewPort(m_pTopMenu);
        // A menu that does not fill the screen is drawn as an overlay, so its background image is
        // not drawn over the match.
        m_pTopMenu.Render(Vector2.zero, true, !m_FullScreen, true);
    }

    internal static void SetViewPort(CMenu pMenu)
    {
        if (m_ScreenModeSet) return;
        CGui.ResetMatrix(pMenu.GetScreenMode());
        m_ScreenModeSet = true;
    }

    internal static void ClearScreenMode()
    {
        m_ScreenModeSet = false;
    }

    internal static void SetSysCursor(ESystemCursor Cursor, bool Force)
    {
        // The same cursor is set again only with Force; e_Wait hides the system cursor and the
        // other two show it.
        if (Cursor == m_SysCursor && !Force) return;
        m_SysCursor = Cursor;
        UnityEngine.Cursor.visible = Cursor != ESystemCursor.e_Wait;
    }

    // ====================================================================== Texts
    // The text of a code in the language file, with its %Section/Key% shown (Expand); the code itself when missing.
    internal static string GetTextDirect(string Code, bool Warn = true, bool Expand = true)
    {
        string Text = CMenuSys.GetText(Code, false);
        if (Text == null)
        {
            if (Warn) Debug.LogWarningFormat("Warning: no text '{0}' in the language file", Code);
            // A missing code falls back to the code itself, so an untranslated text still shows
            // something.
            Text = Code;
        }
        return Expand ? CInterpreter.Expand(Text) : Text;
    }

    // Ini names are kept once: the same name gives back the same string.
    internal static string GetIniText(string Name)
    {
        string Kept;
        if (Name == null) return null;
        // The first string met for a name is stored and returned for every later equal name, so
        // callers share one instance.
        if (!m_IniText.TryGetValue(Name, out Kept)) m_IniText[Name] = Kept = Name;
        return Kept;
    }

    internal static CCodeText GetCodeText(string Code, bool Warn)
    {
        string Text = CMenuSys.GetText(Code, false);
        if (Warn && Text == null) Debug.LogWarningFormat("Warning: no text '{0}' in the language file", Code);
        // Unlike GetTextDirect there is no fallback: the text may be null, with only the optional
        // warning.
        return new CCodeText(Code, Text);
    }

    // Reads <Folder>/<Language>.txt (English when it is missing): "Code = Text" lines, \n for a new line;
    // the codes after a [WTA] line replace the others while the WTA tour is played (Wind 1, or -1: as the settings say).
    internal static void ParseLanguageFile(string Language, int Wind, string Folder)
    {
        // English is read when the chosen language has no file; both tables are cleared and m_Wind
        // set even when neither file exists.
        string Text = CTooFile.ReadAllFile(Folder + "/" + Language + ".txt") ?? CTooFile.ReadAllFile(Folder + "/English.txt");
        CMenuSys.m_Text[0].Clear();
        CMenuSys.m_Text[1].Clear();
        CMenuSys.m_Wind = Wind;
        if (Text == null)
        {
            Debug.LogWarningFormat("Warning: no language file for '{0}' in {1}/", Language, Folder);
            return;
        }
        int Table = 0;
        foreach (string RawLine in Text.Split('\n'))
        {
            string Line = RawLine.Trim();
            if (Line.Length == 0 || Line.StartsWith("//")) continue;
            // A [WTA] line sends the codes after it to table 1; any other bracketed line sends
            // them back to table 0.
            if (Line.StartsWith("[")) { Table = Line.StartsWith("[WTA]", StringComparison.OrdinalIgnoreCase) ? 1 : 0; continue; }
            int Equal = Line.IndexOf('=');
            if (Equal <= 0) continue;
            // The code and text are trimmed and a written \n becomes a new line: "Hello =
            // Hi\nthere" stores "Hi", a new line and "there" under "Hello". A later line with the
            // same code replaces the earlier one, and lines without a code before an '=' are
            // skipped.
            CMenuSys.m_Text[Table][Line.Substring(0, Equal).Trim()] = Line.Substring(Equal + 1).Trim().Replace("\\n", "\n");
        }
    }

    // ====================================================================== Settings files
    // Copies ini section Section to file FileName (IniExt: beside it, as .ini; InDataFolder: under the writable
    // folder), as section FileSection (Section when null); Replace rewrites the file, else its other sections stay.
    // Restore copies it back, OnlyIfMissing only the keys the settings lack.
    internal static void BackupIniSection(string Section, string FileName, bool Restore, string FileSection, bool OnlyIfMissing, bool Replace, bool IniExt, bool InDataFolder)
    {
        // IniExt swaps the extension: "Save/Player" gives "Save/Player.ini", prefixed with
        // CGameSys.m_DataFolder when InDataFolder is set.
        string FilePath = (InDataFolder ? CGameSys.m_DataFolder : string.Empty) + (IniExt ? Path.ChangeExtension(FileName, ".ini") : FileName);
        FileSection = FileSection ?? Section;
        Dictionary<string, List<string>> File = ReadSections(FilePath);
        if (Restore)
        {
            List<string> Lines;
            // A file without that section changes nothing; each of its lines holds an '=' past the
            // first character, as ReadSections keeps no others.
            if (!File.TryGetValue(FileSection, out Lines)) return;
            foreach (string Line in Lines)
            {
                int Equal = Line.IndexOf('=');
                string Key = Line.Substring(0, Equal), Value = Line.Substring(Equal + 1);
                CTooIni.CSection Mine = CToo.m_Ini.FindSection(Section, false);
                // OnlyIfMissing keeps the values already in the settings and adds only the keys
                // they lack.
                if (OnlyIfMissing && Mine != null && Mine.FindEntry(Key) != null) continue;
                CToo.m_Ini.SetValue(Section, Key, Value);
            }
            return;
        }
        // Without Replace the other sections read from the file are written back too, though only
        // their key=value lines, as ReadSections drops the rest.
        if (Replace) File.Clear();
        List<string> Entries = new List<string>();
        CTooIni.CSection pSection = CToo.m_Ini.FindSection(Section, false);
        for (CTooIni.CEntry e = pSection != null ? pSection.m_Entry : null; e != null; e = e.m_Next as CTooIni.CEntry) Entries.Add(e.m_Name + "=" + e.m_Value);
        File[FileSection] = Entries;
        StringBuilder Out = new StringBuilder();
        foreach (KeyValuePair<string, List<string>> s in File)
        {
            Out.Append('[').Append(s.Key).Append("]\n");
            foreach (string Line in s.Value) Out.Append(Line).Append('\n');
        }
        string Dir = Path.GetDirectoryName(FilePath);
        // The folder is created when the path names one, so the first backup into a new folder
        // does not fail.
        if (!string.IsNullOrEmpty(Dir)) Directory.CreateDirectory(Dir);
        System.IO.File.WriteAllText(FilePath, Out.ToString());
    }

    static Dictionary<string, List<string>> ReadSections(string FilePath)
    {
        Dictionary<string, List<string>> Sections = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(FilePath)) return Sections;
        List<string> Current = null;
        foreach (string RawLine in File.ReadAllLines(FilePath))
        {
            string Line = RawLine.Trim();
            // Section names match with case ignored; a section seen twice starts anew, and key
            // lines before any section header are dropped.
            if (Line.StartsWith("[") && Line.EndsWith("]")) Sections[Line.Substring(1, Line.Length - 2)] = Current = new List<string>();
            else if (Current != null && Line.IndexOf('=') > 0) Current.Add(Line);
        }
        return Sections;
    }
}
