/*
 * Adds the World Tour actions to the framework's menu manager. While a script is read,
 * ParseItemAction turns the wt_* words into action codes, and for wt and wtcfg it finds a
 * CWorldTour method by reflection and stores it in m_TourMethod under the action's CCfg. When the
 * item runs, SwitchAction reads that table back, builds the arguments from the parsed parameters
 * and invokes the method on CGame.m_Tour. Every other action falls to the base class.
 * RenderAlternateItem draws the country-flag item and keeps its image between frames; Uninit and
 * Dispose let go of that image and the method table.
 */
using EAction = CMenuItem.EAction;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The game's menu manager: the World Tour's commands added to the framework's.
//   wt_new [Mode]          a new career (CWorldTour.ENgMode: -1 auto, 0 from the new-game menu's settings)
//   wt_continue            the tour plays on (its thread runs until it waits for a menu)
//   wt_load [File]         loads a career of the profile (WT_Current.Sav when left out)
//   wt_save [File]
//   wt <Method> [params]   runs CWorldTour.<Method>(CMenuItem.SAction), or a slide method (item, ref action,
//                          way, ref ret, ref sound), with the parameters written after it; any other method gets
//                          the parameters as its arguments (left out: their defaults)
//   wtcfg <Method> <Section/Key> [params]   the same, the method's result (its action's entry) going to Section/Key
//   countryflag            (item line) the item shows the flag of the player's country (Intern/Country)
internal class CMenuManager : CMenuManagerSys
{
    internal enum EActionTour
    {
        /// <summary>
        /// Numbered from es_GameAction so the codes never clash with the framework's own actions;
        /// they are stored cast to EAction.
        /// </summary>
        e_Action_WT_New = EAction.es_GameAction,
        e_Action_WT_Continue,
        e_Action_WT_Load,
        e_Action_WT_Save,
        e_Action_WT_Method,
    }

    internal CImage m_pCountryFlag;
    int m_CountryFlagNum = -1;
    /// <summary>
    /// Keyed by the action's CCfg instance. An item line "copy" shares pCfg with the copied action,
    /// so both actions find the same method.
    /// </summary>
    readonly Dictionary<CCfg, MethodInfo> m_TourMethod = new Dictionary<CCfg, MethodInfo>();

    public override bool ParseItemAction(CMenuItem Item, CMenuItem.SAction Action, string Command, string Buf, ref int Offset, CMenu pMenu)
    {
        switch (Command)
        {
            case "wt_new":      Action.Action = (EAction)EActionTour.e_Action_WT_New; break;
            case "wt_continue": Action.Action = (EAction)EActionTour.e_Action_WT_Continue; break;
            case "wt_load":     Action.Action = (EAction)EActionTour.e_Action_WT_Load; break;
            case "wt_save":     Action.Action = (EAction)EActionTour.e_Action_WT_Save; break;
            case "wt":
            case "wtcfg":
                string Name = CInterpreter.GetToken(Buf, ref Offset);
                MethodInfo Method = null;                       // of overloads, the menu form (action first), else the first one
                // Names match case-insensitively, and every parameter must be of a type a script
                // can give. Of the matches, the first is kept unless a later one takes an SAction
                // first.
                foreach (MethodInfo m in typeof(CWorldTour).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (string.Equals(m.Name, Name, StringComparison.OrdinalIgnoreCase) && Array.TrueForAll(m.GetParameters(), p => IsScriptType(p.ParameterType))
                        && (Method == null || m.GetParameters().Length > 0 && m.GetParameters()[0].ParameterType == typeof(CMenuItem.SAction)))
                        Method = m;
                if (Method == null)
                {
                    Debug.LogWarningFormat("Warning: CWorldTour has no method '{0}' (Item '{1}/{2}')", Name, pMenu.m_Name, Item.m_gi.m_Name);
                    // Returning false makes CMenuBook drop the action it just added and warn of an
                    // unknown command.
                    return false;
                }
                Action.Action = (EAction)EActionTour.e_Action_WT_Method;
                m_TourMethod[Action.pCfg] = Method;
                // wtcfg reads its Section/Key into the action's own entry before the parameters,
                // so the result written at the invoke step lands there.
                if (Command == "wtcfg") Offset = Action.pCfg.ParseEntry(Buf, Offset);
                break;
            default:
                return base.ParseItemAction(Item, Action, Command, Buf, ref Offset, pMenu);
        }
        // Every tour command reads the rest of the line as its parameters, into Action.pCfg.
        ParseParams(Action, Buf, ref Offset, Item, pMenu);
        return true;
    }

    static bool IsScriptType(Type T)
    {
        // A ref or out parameter is judged by the type it refers to.
        if (T.IsByRef) T = T.GetElementType();
        return T.IsPrimitive || T.IsEnum || T == typeof(string) || T == typeof(CMenuItem.SAction) || T == typeof(CMenuItem);
    }

    public override bool ParseItemCommand(CMenuItem Item, ref string Command, string Buf, ref int Offset, CMenu pMenu, ref int ActionToCopy, ref int NextLine, ref bool ToJustify)
    {
        if (Command != "countryflag") return base.ParseItemCommand(Item, ref Command, Buf, ref Offset, pMenu, ref ActionToCopy, ref NextLine, ref ToJustify);
        Item.m_ExtendedType = CMenuItem.EType.e_Type_CountryFlag;
        // Returning true tells CMenuBook the line was an item command, not an action.
        return true;
    }

    public override bool SwitchAction(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound, CMenuItem pApplyOnItem = null)
    {
        CMenuItem.SAction Action = pItem.m_pAction[ActionNum];
        CCfg Cfg = Action.pCfg;
        switch ((EActionTour)Action.Action)
        {
            case EActionTour.e_Action_WT_Method:
                MethodInfo Method = m_TourMethod[Cfg];
                ParameterInfo[] Param = Method.GetParameters();
                // Anything not in the slide form (five parameters, item first) is called as a
                // plain method, and only on a choice; slides do nothing here.
                if (Param.Length != 5 || Param[0].ParameterType != typeof(CMenuItem))
                {
                    if (Way != 0) return false;
                    object[] Args = new object[Param.Length];
                    for (int i = 0, p = 0; i < Param.Length; i++)
                    {
                        // If the method takes the action first, it gets every parameter from the
                        // action, and its other arguments fall back to defaults.
                        Type T = Param[i].ParameterType.IsByRef ? Param[i].ParameterType.GetElementType() : Param[i].ParameterType;
                        if (T == typeof(CMenuItem.SAction)) Args[i] = Action;
                        else if (Param[0].ParameterType == typeof(CMenuItem.SAction) || p >= Cfg.m_NbParam)
                            Args[i] = Param[i].HasDefaultValue ? Param[i].DefaultValue : (T.IsValueType ? Activator.CreateInstance(T) : null);
                        else if (T.IsEnum) Args[i] = Enum.ToObject(T, Cfg.GetInt(p++));
                        else if (T == typeof(string)) Args[i] = Cfg.GetString(p++);
                        else Args[i] = Convert.ChangeType(T == typeof(bool) ? Cfg.GetBool(p++) : (object)Cfg.GetValue(p++), T);
                    }
                    // Example: for Foo(int n, string s = "x") written "wt Foo 3", n gets 3 through
                    // Convert.ChangeType and s keeps "x".
                    object Result = Method.Invoke(CGame.m_Tour, Args);
                    // A non-null result goes to the action's entry as an invariant-culture string,
                    // except when the action itself was passed in.
                    if (Result != null && Array.IndexOf(Args, Action) < 0) Cfg.SetString(Convert.ToString(Result, System.Globalization.CultureInfo.InvariantCulture), -1);
                    return false;
                }
                // Invoke writes ref parameters back into this array, so ActionNum, Ret and Sound
                // are read back from it.
                object[] Arg = { pItem, ActionNum, Way, Ret, Sound };
                Method.Invoke(CGame.m_Tour, Arg);
                ActionNum = (int)Arg[1];
                Ret = (bool)Arg[3];
                Sound = (int)Arg[4];
                return false;
        }
        // Slides and the framework's actions go to the base class; the tour actions run only on a
        // choice.
        if (Way != 0 || Action.Action < EAction.es_GameAction) return base.SwitchAction(pItem, ref ActionNum, Way, ref Ret, ref Sound, pApplyOnItem);
        switch ((EActionTour)Action.Action)
        {
            case EActionTour.e_Action_WT_New:
                CGame.m_Tour.StartNew((CWorldTour.ENgMode)Cfg.GetInt(0));
                Ret = true;
                return false;
            case EActionTour.e_Action_WT_Continue:
                CGame.m_ProcessTour = true;
                Ret = true;
                return false;
            case EActionTour.e_Action_WT_Load:
                string Name = Cfg.m_NbParam > 0 ? Cfg.GetString(0) : "WT_Current.Sav";
                bool Wta = CToo.m_Ini.GetBool("WT_Static", "WTA", false);
                // The WTA setting picks the profile subfolder and the check mode.
                CTooFile File = CGame.m_Tour.CheckSavValidity(CGameSys.AddPathToProfile(Name, Wta ? "WTA" : null), CGame.m_Tour.m_SaveHeader, Wta ? 1 : 0);
                if (File == null)       // an empty or locked slot: the player is told, the career in memory goes on
                {
                    // Ret takes OpenMenu's result; this path returns true, as a failed Load does
                    // below.
                    Ret = OpenMenu("WT_LoadFailed", 0, 0, 0, 0, 0, ESetTopMenuFlag.e_Push);
                    return true;
                }
                // The file was opened only for the check; Load reads it again by name.
                File.Close();
                Ret = CGame.m_Tour.Load(Name, false);
                return !Ret;
            case EActionTour.e_Action_WT_Save:
                Ret = CGame.m_Tour.Save(Cfg.m_NbParam > 0 ? Cfg.GetString(0) : "WT_Current.Sav", CWorldTour.ESaveMatch.e_No);
                return false;
        }
        return base.SwitchAction(pItem, ref ActionNum, Way, ref Ret, ref Sound, pApplyOnItem);
    }

    // The flag of Intern/Country (Menu/Flags/NNN), loaded again when the country changes.
    public override bool RenderAlternateItem(CMenuItem Item, Vector2 Pos, ref CGraphicItem.ERenderFlag Flag, bool Selected, CMenu pMenu)
    {
        if (Item.m_ExtendedType != CMenuItem.EType.e_Type_CountryFlag) return base.RenderAlternateItem(Item, Pos, ref Flag, Selected, pMenu);
        int Country = CToo.m_Ini.GetInt("Intern", "Country", 0);
        // Reloads when the country changes or when no image is held, releasing the old one first.
        if (Country != m_CountryFlagNum || m_pCountryFlag == null)
        {
            if (m_pCountryFlag != null) m_pCountryFlag.Release();
            // D3 pads the number, so country 7 loads Menu/Flags/007.
            m_pCountryFlag = CImage.Get("Menu/Flags/" + Country.ToString("D3"));
            m_CountryFlagNum = Country;
        }
        m_pCountryFlag.Draw(new Rect(Pos + Item.m_gi.m_Pos, new Vector2(48, 32)));
        // True makes CMenu.Render draw the item's text as well as the flag.
        return true;
    }

    internal void Uninit()
    {
        // Clearing the field makes the next render load the flag again.
        if (m_pCountryFlag != null) m_pCountryFlag.Release();
        m_pCountryFlag = null;
        base.Uninit();
    }

    internal void Dispose()
    {
        m_TourMethod.Clear();
        base.Dispose();
    }
}
