/*
 * Extends the shared menu manager with tennis-specific item commands and actions. ParseItemAction
 * turns a command word into an EActionTe value and parses its parameters into an action config;
 * SwitchAction later dispatches that value to the court, player, network, demo and crash-report
 * code and often writes a result back into the config. ParseItemCommand and RenderAlternateItem
 * add a character-sheet item whose player is shown through the 3D menu camera. CreateList builds
 * sorted lists of animation names. Static fields hold the chosen character-sheet player and the
 * .dmo name chunks that LoadDmoInfo fills and GetDmoName reads. Unhandled input always falls back
 * to the base class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using String = System.String;
using EAction = CMenuItem.EAction;

internal class CMenuManagerTe : CMenuManager
{
	/// <summary>
	/// Action codes are cast to CMenuItem.EAction when stored and cast back in SwitchAction, so
	/// they share the base action numbering.
	/// </summary>
	internal enum EActionTe
	{
		/// <summary>
		/// Later members count up one by one from 228 because none of them sets a value.
		/// </summary>
		e_Action_UpdateStat = 228,
		e_Action_StartReplay,
		e_Action_StopReplay,
		e_Action_TrainCfg,
		e_Action_AutoRetrain,
		e_Action_ResetStat,

		e_Action_DeletePlayer,
		e_Action_RejectClient,
		e_Action_Rematch,
		e_Action_GetNbGameELO,

		e_Action_UpdateHelper,
		e_Action_UpdateSimpleSkill,
		e_Action_SetOutfitCfg,
		e_Action_GetOutfitCfg,

		e_Action_CancelEloPenalty,
		e_Action_PlayAnim,
		e_Action_UpdateCam3d,
		e_Action_UpdateCrowdDensity,

		e_Action_GetMatchLogName,
		e_Action_FormatTeamName,

		e_Action_SetInTcMatch,
		e_Action_DeleteTcMatch,

		e_Action_LoadDmoInfo,
		e_Action_GetDmoName,

		e_Action_DemoSkip,

		e_Action_GetCrashLogUploadProgress,
		e_Action_SendCrashReport,

		e_Action_UpdateCourtLod,
		e_Action_UpdateShadowCasting,
		e_Action_UpdateComments,
		e_Action_BenchmarkGPU,

		/// <summary>
		/// These two members are size constants for the .dmo name table, not actions; they are
		/// never stored in an action.
		/// </summary>
		es_NbRecordPerChunk = 1000,
		es_NbRecordChunk = 100,
	}

	/// <summary>
	/// Table of up to 100 chunks of 1000 .dmo names. LoadDmoInfo allocates each chunk on first use
	/// and Uninit releases them.
	/// </summary>
	internal static string[][] m_pRecordChunk = new string[(int)EActionTe.es_NbRecordChunk][];
	/// <summary>
	/// m_CharSheetNum is the player index shown on the character sheet. m_PrevCharSheetNum starts
	/// at -1 so that the first render always sets the camera up.
	/// </summary>
	internal static int m_CharSheetNum, m_PrevCharSheetNum = -1;
	/// <summary>
	/// Player height seen at the last camera setup; a change forces RenderAlternateItem to
	/// recompute the framing.
	/// </summary>
	internal static CTooFloat m_CharSheetPrevHeight;

	public CMenuManagerTe()
	{
	}

	/// <summary>
	/// Sets Action.Action from Command and returns true for known words. The other words go to the
	/// base parser. Some commands parse their parameters with Item.ParseActionCfg. Others set
	/// NbParam, and the generic loop below reads that many parameters into a fresh config.
	/// </summary>
	public override bool ParseItemAction(CMenuItem Item,CMenuItem.SAction Action,string Command,string Buf,ref int Offset,CMenu pMenu)
	{
		int NbParam = 0;
		int BaseParam = 0;
		bool Ret = true;

		// Reset before parsing, because ParseActionCfg and ParseParam clear this shared flag when
		// parameters are missing and the warning below reads it.
		CCfg.m_ParseOk = true;

		if(Command == "updatestats")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateStat;
		}
		else if(Command == "replay" || Command == "startreplay")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_StartReplay;
		}
		else if(Command == "stopreplay")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_StopReplay;
		}
		else if(Command == "updatecharsheet")
		{
			Action.Action = EAction.e_Action_UpdateCharSheet;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,1,0);
		}
		else if(Command == "traincfg")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_TrainCfg;
			// The SwitchCfg form, so TrainCfg later receives the Way direction and can change the
			// value.
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SwitchCfg,(1 + 1),1);
		}
		else if(Command == "autoretrain")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_AutoRetrain;
			NbParam = (1 + 1);
		}
		else if(Command == "resetstat")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_ResetStat;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,0,0);
		}
		else if(Command == "deleteplayer")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_DeletePlayer;
			NbParam = 1;
		}
		else if(Command == "rejectclient")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_RejectClient;
		}
		else if(Command == "rematch")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_Rematch;
		}
		else if(Command == "getnbgameelo")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_GetNbGameELO;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,0,0);
		}
		else if(Command == "updatehelper")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateHelper;
		}
		else if(Command == "updatesimpleskill")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateSimpleSkill;
			NbParam = 1 + 1;
		}
		else if(Command == "setoutfitcfg")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_SetOutfitCfg;
			NbParam = 1 + 1;
		}
		else if(Command == "getoutfitcfg")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_GetOutfitCfg;
			NbParam = 1;
		}
		else if(Command == "cancelelopenalty")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_CancelEloPenalty;
		}
		else if(Command == "playanim")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_PlayAnim;
			NbParam = 1;
		}
		else if(Command == "updatecamera3d")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateCam3d;
			NbParam = 1 + 1;
		}
		else if(Command == "updatecrowddensity")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateCrowdDensity;
			NbParam = 0;
		}
		else if(Command == "getmatchlogname")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_GetMatchLogName;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,1,0);
		}
		else if(Command == "formatteamname")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_FormatTeamName;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,2,0);
		}
		else if(Command == "setintcmatch")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_SetInTcMatch;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,0,0);
		}
		else if(Command == "deletetcmatch")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_DeleteTcMatch;
		}
		else if(Command == "loaddmoinfo")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_LoadDmoInfo;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,2,0);
		}
		else if(Command == "getdmoname")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_GetDmoName;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,1,0);
		}
		else if(Command == "demoskip")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_DemoSkip;
			// 11 parameters, of which only the first is required (NbParam - BaseParam = 1). The
			// other ten are the optional flags that DemoSkip reads.
			NbParam = 1 + 10;
			BaseParam = 10;
		}
		else if(Command == "getcrashloguploadprogress")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_GetCrashLogUploadProgress;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,0,0);
		}
		else if(Command == "sendcrashreport")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_SendCrashReport;
			// The second parameter is optional; SendCrashReport checks m_NbParam to see whether it
			// was given.
			NbParam = 1 + 1;
			BaseParam = 1;
		}
		else if(Command == "updatecourtlod")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateCourtLod;
			NbParam = 1;
		}
		else if(Command == "updateshadowcasting")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateShadowCasting;
			NbParam = 1;
		}
		else if(Command == "updatecomments")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_UpdateComments;
		}
		else if(Command == "benchmarkgpu")
		{
			Action.Action = (CMenuItem.EAction)EActionTe.e_Action_BenchmarkGPU;
			Offset = Item.ParseActionCfg(Action,Command,Buf,Offset,pMenu,EAction.e_Action_SetCfg,1,1);
		}
		else 
		{
			Ret = false;
		}

		// Generic parameter loop for commands that set NbParam; it stops at the first ParseParam
		// failure.
		if(NbParam > 0)
		{
			Action.pCfg = CMenuItem.GetNewCfg(0);

			int i = 0;
			for(i = 0;i < NbParam;i++)
			{
				Offset = Action.pCfg.ParseParam(Buf,Offset,Item,pMenu,(int)ECfgForm.e_CF_DContent,false);

				if(!CCfg.m_ParseOk) break;
			}

			// BaseParam marks the trailing parameters as optional. For demoskip, a failure at i =
			// 1 still gives 1 >= 11 - 10, so the missing optional ones produce no warning.
			if(i >= (NbParam - BaseParam))
			{
				CCfg.m_ParseOk = true;
			}
		}

		// Also covers ParseActionCfg failures, because they report through the same flag.
		if(!CCfg.m_ParseOk)
			Debug.LogWarningFormat("Warning: not enough parameters specified after '{0}' in Item '{1}/{2:D}/{3}'\n",
								   Command,pMenu.m_Name,(pMenu.m_NbItem + 1),Item.m_gi.m_Name);

		// Only unknown commands reach the base parser.
		return (Ret ? true : base.ParseItemAction(Item,Action,Command,Buf,ref Offset,pMenu));
	}

	/// <summary>
	/// Handles the "imagecharsheet" item command, which reads a width, a height and an optional
	/// config string. Any other command goes to the base parser.
	/// </summary>
	public override bool ParseItemCommand(CMenuItem Item,ref String Command,string Buf,ref int Offset,CMenu pMenu,ref int ActionToCopy,ref int NextLine,ref bool ToJustify)
	{
		bool Ret = true;

		if(Command.Equals("imagecharsheet"))
		{
			Item.m_ExtendedType = CMenuItem.EType.e_Type_CharSheet;

			// The item config gets three parameter slots; slot 0 is later read as the framing-mode
			// flag in RenderAlternateItem.
			Item.m_pCfg.NeedParam(3);

			string Str = CToo.GetString(Buf,ref Offset,true,false);

			if(Str.Length > 0)
			{
				// Width and height are resolved through the current menu's variables rather than
				// read as literal numbers.
				Item.m_gi.m_Zone.width  = CMenuManagerSys.m_pCurrentMenu.GetVariableFloat(Str);

				Str = CToo.GetString(Buf,ref Offset,true,false);

				if(Str.Length > 0)
				{
					Item.m_gi.m_Zone.height = CMenuManagerSys.m_pCurrentMenu.GetVariableFloat(Str);

					Str = CToo.GetString(Buf,ref Offset,true,false);

					if(Str.Length > 0)
					{
						Item.m_pCfg.ParseParam(Str,Item,pMenu,0);
					}
				}
				else Debug.LogWarningFormat("Warning: not Height specified after '{0}' in Item '{1}/{2:D}/{3}'\n",
										    Command,pMenu.m_Name,(pMenu.m_NbItem + 1),Item.m_gi.m_Name);
			}
			else Debug.LogWarningFormat("Warning: not Width specified after '{0}' in Item '{1}/{2:D}/{3}'\n",
									    Command,pMenu.m_Name,(pMenu.m_NbItem + 1),Item.m_gi.m_Name);

			// Returns true even when width or height was missing, so a malformed imagecharsheet is
			// not handed to the base parser as well.
			Ret = true;
		}
		else Ret = false;

		return (Ret ? true : base.ParseItemCommand(Item,ref Command,Buf,ref Offset,pMenu,ref ActionToCopy,ref NextLine,ref ToJustify));
	}

	/// <summary>
	/// Draws the character-sheet item by placing the selected player in front of the 3D menu camera
	/// and limiting that camera to the item's screen zone. Other item types go to the base
	/// renderer.
	/// </summary>
	public override bool RenderAlternateItem(CMenuItem Item,Vector2 Pos,ref CGraphicItem.ERenderFlag Flag,bool Selected,CMenu pMenu)
	{
		switch(Item.m_ExtendedType)
		{
			case CMenuItem.EType.e_Type_CharSheet:
			{
				CPlayer[] Players = CGameTe.m_Court.m_Player;
				CPlayer CharSheetPlayer = Players[m_CharSheetNum];

				Rect ZoneRect = Item.m_gi.m_Zone;

				ZoneRect.position += (Pos + Item.m_gi.m_Pos);

				Camera m_CameraMenu3D = CGameSys.m_pCurrent.m_CameraMenu3D;

				if(m_CameraMenu3D != null)
				{
					// The heavy setup runs only when the camera was inactive, the selected player
					// changed, or that player's height changed since the last setup.
					if(!m_CameraMenu3D.gameObject.activeSelf || m_CharSheetNum != m_PrevCharSheetNum || m_CharSheetPrevHeight != CharSheetPlayer.m_PrevHeight)
					{
						m_PrevCharSheetNum = m_CharSheetNum;
						m_CharSheetPrevHeight = CharSheetPlayer.m_PrevHeight;

						float Height = 1.7112501f;
						float WidthScale = 2f;
						// At distance h * Scale, an object of height h fills the camera's vertical
						// field of view, since the visible height is 2 * distance * tan(fov / 2).
						float Scale = 0.5f / Mathf.Tan(m_CameraMenu3D.fieldOfView * 0.5f * Mathf.Deg2Rad);
						float Dist = WidthScale*1.7112501f*1.1f*Scale;

						// If config flag 0 is set, height and distance follow the player's height
						// and the zone is not widened. Otherwise the fixed framing is used, and
						// Height grows by 0.02 per unit above 200 (for example, 210 adds 0.2).
						if(Item.m_pCfg.GetBool(0))
						{
							Height = CharSheetPlayer.m_PrevHeight.GetFloatChecked() * 0.01f * 1.85f;
							Dist = CharSheetPlayer.m_PrevHeight.GetFloatChecked() * 0.01f * Scale * 0.25f;
							WidthScale = 1f;
						}
						else Height += 2 * Mathf.Max(0,CharSheetPlayer.m_PrevHeight.GetFloatChecked()-200) * 0.01f;

						ZoneRect = CGui.GetRect(ZoneRect);

						// Camera.pixelRect has its origin at the bottom left while GUI rects are
						// top-left based, so the y coordinate is flipped.
						ZoneRect.y = Screen.height - ZoneRect.yMax;

						// Scales the rect about its centre: with WidthScale 2, a 100x200 zone
						// keeps its centre and becomes 200x400.
						ZoneRect.position = ZoneRect.center - ZoneRect.size * WidthScale * 0.5f;

						ZoneRect.size *= WidthScale;

						CharSheetPlayer.m_Transform.localPosition = m_CameraMenu3D.transform.localPosition + new Vector3(0,-Height*0.5f,Dist);

						m_CameraMenu3D.pixelRect = ZoneRect;

						// The clip range is kept to 2 units either side of the player's distance,
						// and the near plane never goes below 0.1.
						m_CameraMenu3D.nearClipPlane = Mathf.Max(0.1f,Dist - 2f);
						m_CameraMenu3D.farClipPlane = Dist + 2f;

						// Only the shown player stays active; the other players' current animation
						// is reset.
						for(int j=0;j<Players.Length;j++)
						{
							CPlayer Player = Players[j];

							if(Player.m_Obj != null)
							{
								Player.m_Obj.SetActive(j == m_CharSheetNum);

								if(j != m_CharSheetNum)
								{
									Player.m_Animator.m_CurrentAnim = EAnimation.es_None;
								}
							}
						}
					}
				}

				// The ini angle uses 4096 units per full turn, so 1024 turns the model -90
				// degrees. It is applied on every render, outside the cached setup.
				CharSheetPlayer.m_Transform.localEulerAngles = new Vector3(0,-CToo.m_Ini.GetFloat("Intern","CharSheetAng",0) * 360 / 4096f,0);

				CharSheetPlayer.m_MenuObject3d.SetVisible();
				CGameSys.m_VisibilityCameraMenu3D.SetVisible();

				// Returns false once the player and camera are marked visible for this frame.
				CGameTe.m_DoAfterAnim = true;
				return false;
			}
		}

		return (base.RenderAlternateItem(Item,Pos,ref Flag,Selected,pMenu));
	}

	/// <summary>
	/// Runs this class's Uninit before the base Dispose.
	/// </summary>
	internal void Dispose()
	{
		Uninit();

		base.Dispose();
	}

	/// <summary>
	/// Releases the country flag and the base resources, then empties every .dmo name chunk, so the
	/// next LoadDmoInfo allocates new ones.
	/// </summary>
	internal void Uninit()
	{
		if(m_pCountryFlag != null)
		{
			m_pCountryFlag.Release();
			m_pCountryFlag = null;
		}

		base.Uninit();

		for(int c=0;c<m_pRecordChunk.Length;c++)
		{
			if(m_pRecordChunk[c] == null) continue;

			for(int r=0;r<m_pRecordChunk[c].Length;r++) m_pRecordChunk[c][r] = null;

			m_pRecordChunk[c] = null;
		}
	}

	/// <summary>
	/// After the base reload, the court HUD menus are retextured, but only when no menu is open, or
	/// when the game runs with a non-fullscreen menu.
	/// </summary>
	public override void Reload(CMenu.EReload Flag)
	{
		base.Reload(Flag);

		if(CGameTe.m_Court.m_pHudAboveMenu != null)
		{
			if(CGameSys.m_Menu <= EMenuState.e_MS_Nothing ||
			   (!CMenuManagerSys.m_FullScreen && CMenuManagerSys.m_InGame) )
			{
				CMenuManagerSys.Reload(CGameTe.m_Court.m_pHudAboveMenu,CMenu.EReload.e_Reload_Texturing);

				CMenuManagerSys.Reload(CGameTe.m_Court.m_pHudCustom,CMenu.EReload.e_Reload_Texturing);
			}
		}
	}

	/// <summary>
	/// Lets other code reach the base SwitchAction directly, skipping the tennis cases below.
	/// </summary>
	public bool ParentSwitchAction(CMenuItem pItem,ref int ActionNum,int Way,ref bool Ret,ref int Sound,CMenuItem pApplyOnItem = null)
	{
		return (base.SwitchAction(pItem,ref ActionNum,Way,ref Ret,ref Sound,pApplyOnItem));
	}

	/// <summary>
	/// Runs one action of pItem. Cases that return false stop there. Language and SndFxVolume break
	/// out so that the base handling also runs, and any unlisted action goes to the base. Many
	/// cases write their result back into Action.pCfg, with index -1 as the target slot.
	/// </summary>
	public override bool SwitchAction(CMenuItem pItem,ref int ActionNum,int Way,ref bool Ret,ref int Sound,CMenuItem pApplyOnItem = null)
	{
		CMenuItem.SAction Action = pItem.m_pAction[ActionNum];

		switch((EActionTe)(int)Action.Action)
		{
			case (EActionTe)EAction.e_Action_Pause:
			{
				CGameSys.m_pCurrent.SetPause(!CGameSys.m_Pause,1);
				return false;
			}

			case (EActionTe)EAction.e_Action_GiveUp:
			{
				// Giving up is processed only when the game state is below 4 or at least 6; in
				// other states nothing happens.
				if((int)CGameTe.m_Court.m_GameState < 4 || (int)CGameTe.m_Court.m_GameState >= 6)
				{
					if(CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
					{
						// In an online match the winner is set to 2 when hosting and 1 otherwise,
						// and the bad result is recorded. Offline, side 1 wins directly. The
						// give-up state is sent in both cases.
						CGameTe.m_WinMatch = CNetworkSys.m_Hosting ? 2 : 1;
						CGameTe.SetMyBadWhenGaveUp();
					}
					else CGameTe.m_Court.WinMatch(1,true);

					CNetwork.SendMiscState(CNetworkSys.EMisc.e_GiveUp,true);
				}
				return false;
			}

			case EActionTe.e_Action_UpdateStat:
			{
				CGameTe.m_Court.UpdateStat(false);
				return false;
			}

			case EActionTe.e_Action_StartReplay:
			{
				Ret = CGameTe.StartReplay();
				return false;
			}

			case EActionTe.e_Action_StopReplay:
			{
				CGameTe.StopReplay();
				return false;
			}

			case (EActionTe)EAction.e_Action_UpdateCharSheet:
			{
				string SectionName = Action.pCfg.GetString(-1);

				// The index is kept within 0..3: 5 gives 1, and -3 gives 0.
				m_CharSheetNum = Mathf.Max(0,Action.pCfg.GetInt(0)) % 4;

				CPlayer CharSheetPlayer = CGameTe.m_Court.m_Player[Mathf.Max(0,m_CharSheetNum)];

				CharSheetPlayer.m_IniSection = SectionName;
				CharSheetPlayer.LoadCharacterSheetInfo(CharSheetPlayer.m_IniSection);
				CharSheetPlayer.LoadModel(true);
				return false;
			}

			case EActionTe.e_Action_TrainCfg:
			{
				CGameTe.TrainCfg(pItem,Action,Way,ref Ret,ref Sound);
				return false;
			}

			case EActionTe.e_Action_AutoRetrain:
			{
				CGameTe.AutoRetrain(Action);
				return false;
			}

			case EActionTe.e_Action_ResetStat:
			{
				String Name = Action.pCfg.m_pEntry.GetString(String.Empty,false);
				CGameTe.m_Court.m_Player[0].ResetStat(Name);
				return false;
			}

			case EActionTe.e_Action_DeletePlayer:
			{
				string Name = Action.pCfg.GetString(0);

				// The name gets an .Ini extension and is resolved against the profile folder
				// before the file is deleted.
				Name = CTooFile.PutExt(Name,".Ini");

				CTooFile.Delete(CGameSys.AddPathToProfile(Name,null));
				return false;
			}

			case EActionTe.e_Action_RejectClient:
			case EActionTe.e_Action_Rematch:
			case EActionTe.e_Action_CancelEloPenalty:
			case (EActionTe)EAction.e_Action_Misc:
			case (EActionTe)EAction.e_Action_CaptureTitle:
			case (EActionTe)EAction.e_Action_SelectListenPort:
			case (EActionTe)EAction.e_Action_SelectServer:
			{
				CNetwork.SwitchAction(pItem,ref ActionNum,Way,ref Ret,ref Sound,pApplyOnItem);

				// Players are reloaded after a title capture, or after a client is rejected while
				// PlayerCfg is 4.
				if(Action.Action == EAction.e_Action_CaptureTitle
				|| ((EActionTe)Action.Action == EActionTe.e_Action_RejectClient
				  &&(CToo.m_Ini.GetInt("NW_Intern","PlayerCfg",0,true) == 4)/*No User*/))
				{
					CNetwork.LoadPlayers(true);
				}

				return false;
			}

			case (EActionTe)EAction.e_Action_GiveReputation:
			{
				// Lost is true only when m_GiveUp differs from the index of the local hosting flag
				// and the online match is marked lost. The elapsed match time is rounded to an
				// integer.
				bool Lost = CGameTe.m_Court.m_GiveUp != CToo.Index(CNetworkSys.m_Hosting) && CGameTe.m_OnlineMatchLost;

				CNetworkSys.GiveReputation(Action.pCfg,Action.pCfg.GetInt(0),
				                           Mathf.RoundToInt((float)(CToo.m_SystemTime - CGameTe.m_MatchStartTime)),Lost);
				return false;
			}

			case EActionTe.e_Action_GetNbGameELO:
			{
				int NbGame = CToo.m_Ini.GetInt("OnlineRanking","NbGame",0,true),
					NbGiveUp = CToo.m_Ini.GetInt("OnlineRanking","NbGiveUp",0,true);

				// The give-up percentage is rounded half up by adding NbGame / 2 before dividing.
				// For example, 7 games with 2 give-ups gives (200 + 3) / 7 = 29, so "7 -29%". With
				// zero games it shows 0%.
				CNetwork.m_NbGameELO = String.Format("{0:D} -{1:D}%",NbGame,(NbGame != 0)?((NbGiveUp * 100 + (NbGame >>1)) / NbGame):(0));

				Action.pCfg.SetString(CNetwork.m_NbGameELO,-1);
				return false;
			}

			case EActionTe.e_Action_UpdateHelper:
			{
				// Helper settings are reloaded only while not connected and not recording a demo,
				// and only for human players.
				if(CNetworkSys.m_Status <= CNetworkSys.EStatus.e_NotConnected && CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
				{
					for(int i=0;i<4;i++)
					{
						CPlayer pPlayer = CGameTe.m_Court.m_Player[i];

						if(pPlayer.m_Info.Soul == ESoul.e_Human)
						{
							pPlayer.m_Info.AutoPos         = (EAutoPositioning)Mathf.Clamp(CToo.m_Ini.GetInt(pPlayer.m_IniSection,"AutoPos",2,true),
															                               (int)EAutoPositioning.e_AP_None,
															                               (int)EAutoPositioning.e_AP_Anticipe);

							// The stored Preview value is shifted by one, so the default of 2
							// gives level 3.
							pPlayer.m_Info.Level           = (sbyte)(CToo.m_Ini.GetInt(pPlayer.m_IniSection,"Preview",2,true) + 1);

							pPlayer.LevelSet();

							// InGame only ...
							pPlayer.m_BallDifficultyScale  = new CTooFloat(CToo.m_Ini.GetString(pPlayer.m_IniSection,"BallDiffScale","1"));
							pPlayer.m_PrecisionScale       = new CTooFloat(CToo.m_Ini.GetString(pPlayer.m_IniSection,"PrecisionScale","1"));
		
							// Scales that are zero or negative fall back to 1 before they are
							// copied into the player info.
							if(pPlayer.m_BallDifficultyScale <= 0)
							{
								pPlayer.m_BallDifficultyScale = (CTooFloat)1;
							}

							if(pPlayer.m_PrecisionScale <= 0)
							{
								pPlayer.m_PrecisionScale = (CTooFloat)1;
							}

							pPlayer.m_Info.BallDifficultyScale = pPlayer.m_BallDifficultyScale.GetFloatChecked();
							pPlayer.m_Info.PrecisionScale      = pPlayer.m_PrecisionScale.GetFloatChecked();

							if(i == 0 /*HUMAIN ONLY*/)
							{
								// Only player 0 sets elite mode: 0 when its ball difficulty scale
								// is above 1, otherwise -1.
								CGameTe.m_Court.SetEliteMode((pPlayer.m_BallDifficultyScale > 1)?0:-1);
							}
						}
					}

					if(CGameSys.m_DemoMode == EDemoMode.e_DM_Play)
						CGameTe.m_Court.m_DemoHelperUpdated = true;
				}
				return false;
			}

			case EActionTe.e_Action_UpdateSimpleSkill:
			{
				string SectionName = Action.pCfg.GetString(0);
				int    PlayerId    = Mathf.Clamp(Action.pCfg.GetInt(1),0,(4-1));

				CPlayer pPlayer = CGameTe.m_Court.m_Player[PlayerId];

				pPlayer.Load(SectionName,false);

				pPlayer.LevelSet();

				// After loading the chosen section, the skill is written to the player's in-game
				// section, so player id 2 uses "InGame_p3".
				string NewSectionName = string.Format("InGame_p{0:D}",(PlayerId + 1));

				pPlayer.UpdateSimpleSkill(NewSectionName);
				return false;
			}

			case EActionTe.e_Action_SetOutfitCfg:
			{
				// Player ids are clamped at 0 and wrapped modulo 4, as in UpdateCharSheet.
				int PlayerId   = Mathf.Max(0,Action.pCfg.GetInt(0)) % 4;
				string Infos   = Action.pCfg.GetString(1);

				CPlayer pPlayer = CGameTe.m_Court.m_Player[PlayerId];

				CGame.m_Tour.
				SetOutfitCfg(pPlayer.m_InfoBnk,Infos,
				             CToo.m_Ini.FindSection("Outfit_Shortcut",false,false),
				             true,false);

				pPlayer.m_InfoBnk.SaveOutfitConfig(pPlayer.m_IniSection,false);
				return false;
			}

			case EActionTe.e_Action_GetOutfitCfg:
			{
				int PlayerId = Mathf.Max(0,Action.pCfg.GetInt(0)) % 4;
	
				CPlayer pPlayer = CGameTe.m_Court.m_Player[PlayerId];

				CGame.m_Tour.CopyOutfitCfg(pPlayer.m_InfoBnk);
				return false;
			}

			case EActionTe.e_Action_PlayAnim:
			{
				CPlayer pPlayer = CGameTe.m_Court.m_Player[m_CharSheetNum];
				pPlayer.LoadCharacterSheetInfo(pPlayer.m_IniSection);
				pPlayer.LoadAllAnim();

				// The result is clamped between es_TPose and es_NbAnim. If it comes out as
				// es_None, es_Strike is played and remembered instead.
				EAnimation Anim = (EAnimation)Mathf.Clamp(Action.pCfg.GetInt(0),(int)EAnimation.es_TPose,(int)EAnimation.es_NbAnim);
	
				CGameTe.m_MenuStrikeAnim = (Anim == EAnimation.es_None)?EAnimation.es_Strike:Anim;

				if(Anim == EAnimation.es_TPose)
				{
					pPlayer.m_Animator.m_Animator.Play("T-Pose");
					pPlayer.m_Animator.m_CurrentAnim = Anim;
				}
				else
				{
					pPlayer.m_Animator.PlayDirect(CGameTe.m_MenuStrikeAnim,0,0);
				}

				CLoopAnim pLoopAnim = CGameSys.m_pCurrent.GetComponent<CLoopAnim>();

				// Looping stays enabled only for non-negative animation values.
				if((int)Anim >= 0)
				{
					pLoopAnim.enabled = true;
					pLoopAnim.m_Animator = pPlayer.m_Animator;
				}
				else
				{
					pLoopAnim.enabled = false;
				}

				// The author of the played animation is stored for the menu, with "-1" when the
				// value is negative or the author is null.
				CToo.m_Ini.SetValue("Intern","AnimAuthor",(int)CGameTe.m_MenuStrikeAnim >= 0? ( pPlayer.m_Anim[(int)CGameTe.m_MenuStrikeAnim].m_Author != null?
																	pPlayer.m_Anim[(int)CGameTe.m_MenuStrikeAnim].m_Author:"-1"):"-1");
				return false;
			}

			case EActionTe.e_Action_UpdateCam3d:
			{
				float Height = Action.pCfg.GetFloat(0),
					  Aperture = Action.pCfg.GetFloat(1);

				if(CGameTe.m_Cam3D.m_Aperture != Aperture
				 ||CGameTe.m_Cam3D.m_Height != Height
				 ||(int)CGameTe.m_LastCameraMode != CGameTe.m_pCameraMode.GetInt())
				{
					// Changing the aperture, the height or the camera mode clears the custom
					// camera flag, unless AutoClearCustom is false.
					if(CToo.m_Ini.GetBool("Camera","AutoClearCustom",true))
						CToo.m_Ini.SetValue("Camera","Custom",0);
				}

				CGameTe.UpdateCam3d(CGameTe.m_Cam3D,Height,Aperture,true);

				return false;
			}

			case EActionTe.e_Action_UpdateCrowdDensity:
			{
				CGameTe.m_Court.m_Stadium.GenerateCrowd(false);
				return false;
			}

			case EActionTe.e_Action_GetMatchLogName:
			{
				int InMatchNb;
				string Match = CGameTe.GetMatchLogName(Action.pCfg.GetBool(0),out InMatchNb,true);

				if(Match != null)
				{
					Action.pCfg.SetString(Match,-1);
				}
				else Action.pCfg.SetValue(-1,-1);

				return false;
			}

			case EActionTe.e_Action_FormatTeamName:
			{
				CGameTe.m_Court.FormatTeamName(Action);
				return false;
			}

			case EActionTe.e_Action_SetInTcMatch:
			{
				bool Loaded = CGame.m_Tour.LoadMatch("TrainingClub",false);

				if(Loaded)
				{
					CCourt m_Court = CGameTe.m_Court;
					CTooIni.CEntry pScoreBoardEntry  = CGameTe.m_pInfoBoard.m_pEntry;

					string Set = string.Empty;

					// Builds one "games/games" pair per set up to the current set, separated by
					// spaces; for example, sets 6/4 and 3/2 give "6/4 3/2".
					for(int si=0;si<(m_Court.m_SetNum + 1);si++)
					{
						Set += String.Format("{0}{1:D}/{2:D}",(si != 0)?(" "):(String.Empty),
																m_Court.m_Score[si][0],
																m_Court.m_Score[si][1]);
					}

					// Points are turned into text keys such as "Score03" for a point value of 2,
					// and those keys are looked up as localized text.
					for(int i=0;i<2;i++) m_TcMatchScore[i] = String.Format("Score0{0:D}",(m_Court.m_Points[i] + 1));

					Set += String.Format(" - {0}:{1}",CMenuManagerSys.GetTextDirect(m_TcMatchScore[0],true,false),
													  CMenuManagerSys.GetTextDirect(m_TcMatchScore[1],true,false));

					pScoreBoardEntry.SetValue(Set);
					Action.pCfg.SetString(Set,-1);
				}
				else Action.pCfg.SetValue(-1,-1);

				return false;
			}

			case EActionTe.e_Action_DeleteTcMatch:
			{
				string TcMatch = CGameSys.AddPathToProfile("TrainingClub.match",null);

				CTooFile.Delete(TcMatch);
				return false;
			}

			// Rebuilds the interface, then breaks out so that the base handling also runs.
			case (EActionTe)EAction.e_Action_Language:
			{
				CGameSys.m_pCurrent.InitInterface();
				break;
			}

			case (EActionTe)EAction.e_Action_SndFxVolume:
			{
				CGameTe.UpdateMyFxVolume();
				break;
			}

			case EActionTe.e_Action_LoadDmoInfo:
			{
				int i = 0;

				// With parameter 1 non-zero, the .dmo files are listed without being opened.
				// Otherwise each file is opened, and files that fail to open are skipped.
				bool DontReload = Action.pCfg.GetValue(1) != 0;

				string sPath = CGameSys.m_DataFolder + "Profiles/Demos/";

				string[] Files = CTooFile.FindFilesDirect(sPath,"*.dmo");

				foreach(string Name in Files)
				{
					if(!DontReload)
					{
						CGameSys.m_DemoName = Name;

						if(!CGameTe.DemoOpen(true)) continue;
					}

					// Each name goes into chunk i / 1000 at slot i % 1000: the 2345th file (i =
					// 2344) goes to chunk 2, slot 344. More than 100000 files stop the loop.
					uint Chunk = (uint)i / (uint)EActionTe.es_NbRecordPerChunk;

					if(Chunk >= (uint)EActionTe.es_NbRecordChunk)
					{
						Debug.LogWarningFormat("Warning: too much .dmo files ! (Max = {0:D})\n",
											   ((int)EActionTe.es_NbRecordChunk * (int)EActionTe.es_NbRecordPerChunk));
						break;
					}

					if(m_pRecordChunk[Chunk] == null)
					{
						m_pRecordChunk[Chunk] = new string[(int)EActionTe.es_NbRecordPerChunk];
					}

					int Record = i % (int)EActionTe.es_NbRecordPerChunk;

					m_pRecordChunk[Chunk][Record] = CTooFile.PutExt(CTooFile.GetName(Name),string.Empty);

					i++;
				}

				// The result is the number of names stored, which is how many indices GetDmoName
				// can use.
				Action.pCfg.SetValue(i,-1);

				return false;
			}

			case EActionTe.e_Action_GetDmoName:
			{
				int Nb = (int)Action.pCfg.GetValue(0);

				// A negative index becomes a huge value as uint, so it also fails this range
				// check.
				uint Chunk = (uint)Nb / (uint)EActionTe.es_NbRecordPerChunk;

				if(Chunk >= (uint)EActionTe.es_NbRecordChunk)
				{
					Debug.LogWarningFormat("Warning: GetDmoName requests n°{0:D} => Out of Range ! (Max = {1:D})\n",
										   Nb,((int)EActionTe.es_NbRecordChunk * (int)EActionTe.es_NbRecordPerChunk));
					Action.pCfg.SetString("OutOfRange",-1);
					return false;
				}

				Nb = Nb % (int)EActionTe.es_NbRecordPerChunk;

				if(m_pRecordChunk[Chunk] == null || m_pRecordChunk[Chunk][Nb] == null)
				{
					Debug.LogWarningFormat("Warning: GetDmoName requests n°{0:D} => Out of Range ! (Max = {1:D})\n",
										   Nb,((int)EActionTe.es_NbRecordChunk * (int)EActionTe.es_NbRecordPerChunk));
					Action.pCfg.SetString("OutOfRange",-1);
					return false;
				}

				Action.pCfg.SetString(m_pRecordChunk[Chunk][Nb],-1);
				return false;
			}

			case EActionTe.e_Action_DemoSkip:
			{
				EImportantPoint Ips = EImportantPoint.e_IP_None;

				// Parameters 4 to 10 become bits 0 to 6 of the important-point mask; for example,
				// flags 4 and 6 set give 1 | 4 = 5.
				for(int idx=0;idx < 7;idx++)
					if(Action.pCfg.GetBool(4 + idx))
						Ips |= (EImportantPoint)(1 << idx);

				CGameTe.SkipTo((ESkippingDemoPlay)Action.pCfg.GetInt(0),
							   Action.pCfg.GetBool(1),
							   Action.pCfg.GetBool(2),
							   Action.pCfg.GetBool(3),
							   Ips);
				return false;
			}

			case EActionTe.e_Action_GetCrashLogUploadProgress:
			{
				// Upload progress is reported as a whole percentage, -1 when there is no request,
				// or 0 while a report is being sent but no request exists yet.
				float Up = (CGameTe.m_WwwCrash != null)?(Mathf.FloorToInt(CGameTe.m_WwwCrash.uploadProgress * 100)):(-1);

				if(CGameTe.m_SendingCrashReport && Up < 0)
					Up = 0;

				Action.pCfg.SetValue(Up,-1);
				return false;
			}

			case EActionTe.e_Action_SendCrashReport:
			{
				// Both strings must be present to send the report. With only one, the pending-send
				// flag is cleared instead.
				if(Action.pCfg.m_NbParam == (1 + 1))
				{
					CGameTe.SendCrashReport(Action.pCfg.GetString(0),Action.pCfg.GetString(1));
				}else CGameTe.m_WaitingToSendCrashReport = false;
				return false;
			}

			case EActionTe.e_Action_UpdateCourtLod:
			{
				CGameTe.m_Court.UpdateLod(Action.pCfg.GetInt(0));
				return false;
			}

			case EActionTe.e_Action_UpdateShadowCasting:
			{
				CGameTe.m_Court.UpdateShadow(Action.pCfg.GetInt(0));
				return false;
			}

			case EActionTe.e_Action_BenchmarkGPU:
			{
				int Score;
				// The benchmark time is scaled by 0.001 and written with one decimal. The score
				// goes into the ini value bound to parameter 0, if that parameter is an ini leaf.
				Action.pCfg.SetString((CGameTe.BenchMarkGPU(out Score) * 0.001f/*seconds*/).ToString("0.0"),-1);

				if(Action.pCfg.m_NbParam > 0)
				{
					CParam pParam = Action.pCfg.GetParam(0);
					CInterpreter.CTreeLeafIni pLeafIni = pParam.m_Tree as CInterpreter.CTreeLeafIni;

					if(pLeafIni != null)
					{
						pLeafIni.m_Cfg.SetValue(Score);
					}
				}

				return false;
			}
		}

		return (base.SwitchAction(pItem,ref ActionNum,Way,ref Ret,ref Sound,pApplyOnItem));
	}

	/// <summary>
	/// Reusable buffer for the two text keys built in SetInTcMatch.
	/// </summary>
	static readonly string[] m_TcMatchScore = new string[2];

	/// <summary>
	/// Names of the form "Animation/&lt;name&gt;" (matched without case) build a sorted list of the
	/// animation names in that group. Unknown animation names log a warning, and they and all other
	/// names go to the base list builder.
	/// </summary>
	public override CMenuManagerSys.CStringList  CreateList(string Name,CMenuItem pItem)
	{
		if(CToo.StartsWith(Name,"Animation/"))
		{
			string AnimName = Name.Substring("Animation/".Length);
			int AnimNbr = 0;

			for(AnimNbr = 0;AnimNbr<CPlayer.m_AllAnimName.Length;AnimNbr++)
			{
				if(string.Equals(CPlayer.m_AllAnimName[AnimNbr],AnimName,StringComparison.InvariantCultureIgnoreCase)) break;
			}

			if(AnimNbr < CPlayer.m_AllAnimName.Length)
			{
				CMenuManagerSys.CStringList  pList = new CMenuManagerSys.CStringList ();

				string SectionName = "HiddenAnim_" + CPlayer.m_AllAnimName[AnimNbr];
				CTooIni.CSection pSect = CToo.m_Ini.FindSection(SectionName,false,false);

				CPlayer.InitAnim();

				Dictionary<String,CMenuManagerSys.CStringList.CEntry> pStrings = new Dictionary<String,CMenuManagerSys.CStringList.CEntry>();

				for(int CatIdx=0;CatIdx<CPlayer.m_AnimList[AnimNbr].Length;CatIdx++)
				{
					CAnimList.CAnimInfo[] Anims = CPlayer.m_AnimList[AnimNbr][CatIdx].m_List;

					bool LastCat = (CatIdx == (CPlayer.m_AnimList[AnimNbr].Length - 1));

					for(int an=0;an<Anims.Length;an++)
					{
						CAnimList.CAnimInfo pAnimInfo = Anims[an];

						// Hidden animations are listed only when the matching HiddenAnim_ section
						// sets their key to "show". Entries without a strike are always skipped.
						if((pAnimInfo.m_Hidden && 
						   (pSect == null || pSect.GetString(pAnimInfo.m_Name,null,true) != "show")) ||
						    pAnimInfo.m_Strike == null) continue;

						// The cleaned name is written back into the shared animation info, and
						// duplicates are detected on that cleaned name, so the first category that
						// has a name keeps it.
						pAnimInfo.m_Name = CMenuManagerSys.CStringList.CEntry.CleanName(pAnimInfo.m_Name);

						if(pStrings.ContainsKey(pAnimInfo.m_Name)) continue; // Anim already added ...

						string Lower = pAnimInfo.m_Name.ToLowerInvariant();

						pStrings.Add(pAnimInfo.m_Name,new CMenuManagerSys.CStringList.CEntry(pAnimInfo.m_Name,Lower,LastCat));
					}
				}

				pList.m_EntryDic = pStrings;

				pList.m_Entry = new CMenuManagerSys.CStringList.CEntry[pStrings.Count];
				pStrings.Values.CopyTo(pList.m_Entry,0);

				// Entries are sorted by the shared comparer, and each one then records its
				// position in the sorted array.
				Array.Sort(pList.m_Entry,CMenuManagerSys.m_StringListComparer);

				for(int si=0;si<pList.m_Entry.Length;si++)
					pList.m_Entry[si].SetIndex(si);

				return pList;
			}
			else
			{
				Debug.LogWarningFormat("Warning: unknown animation '{0}' in Item '{1}'\n",Name,pItem.m_gi.m_Name);
			}
		}
		return (base.CreateList(Name,pItem));
	}
}
