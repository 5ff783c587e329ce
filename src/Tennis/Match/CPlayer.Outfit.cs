/*
 * Rebuilds a player's customized outfit textures from per-texture .ini descriptions and also
 * supplies a few height values scaled to the player. CustomizeOutfit first checks whether anything
 * changed. It then clones each bone material once into a tagged copy backed by writable textures.
 * For every .ini section it loads the outfit image and optional mask, metal and normal images,
 * recolours pixels into cached buffers, and uploads each texture only if it was modified.
 * GetSideTexture finds those side images. The m_CustomizedTexture and m_CustomizedMaterial caches
 * persist across calls, and m_PrevOutfit is refreshed from m_InfoBnk.Outfit at the end so
 * OutfitChanged has a baseline on the next call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

using CI64 = System.Int64;
using CU64 = System.UInt64;
using CI8 = System.SByte;
using CU8 = System.Byte;
using CI16 = System.Int16;
using CU16 = System.UInt16;
using CI32 = System.Int32;
using CU32 = System.UInt32;
using CF32 = System.Single;


internal partial class CPlayer : CSkinEntity {
	/// <summary>
	/// Returns false when no outfit slot changed and neither the white-outfit flag nor NewScaling
	/// asks for a rebuild; otherwise it rebuilds and returns true. With OnlyNum at -1 every section
	/// is processed. Otherwise a section runs only if it is iteration i == OnlyNum, if its
	/// AlphaOther outfit Num equals OnlyNum, or if its position falls inside the area recorded when
	/// section OnlyNum was handled earlier in the walk.
	/// </summary>
	internal bool CustomizeOutfit(bool NewScaling, int OnlyNum = -1)
	{
		// The outfit config is reloaded only outside an in-progress network game and outside demo
		// playback; in those states the data already in memory is used as is.
		if(CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress && CGameSys.m_DemoMode != EDemoMode.e_Playing)
		{
			LoadOutfitConfig();
		}

		if( m_IniSection != null && !m_pCourt.IsRunning() ) // Only update if the game is not running to avoid locking the framerate for a too long period of time
		{
			// Drops the last three characters of the section name when it is longer than three;
			// for example, a seven-character name keeps its first four.
			string OutfitSectionName = m_IniSection.Length >3 ? m_IniSection.Substring(0, m_IniSection.Length - 3) : m_IniSection;
			m_pCourt.m_WhiteOutfit = CToo.m_Ini.GetBool(OutfitSectionName, "WhiteOutfit");
		}

		int NumMalus;
		// When the white-outfit flag matches the last call and NewScaling is false, the loop stops
		// at the first changed slot; if it runs through all es_CV_MaxMalus slots, nothing is
		// touched.
		if(m_PrevWhiteOutfit == m_pCourt.m_WhiteOutfit && !NewScaling)
		{
			for(NumMalus = 0; NumMalus < es_CV_MaxMalus; NumMalus++)
			{
				if(OutfitChanged(m_InfoBnk.Outfit[NumMalus], NumMalus))
				{
					break;
				}
			}

			if(NumMalus == es_CV_MaxMalus)
			{
				return false; // No change
			}
		}

		m_PrevWhiteOutfit = m_pCourt.m_WhiteOutfit;

		CRectangle ModifiedArea = new CRectangle();
		// Both-players shoe contrast only applies to network games that have not ended and to
		// players whose m_Num has bit 1 set, for example 2 or 3.
		bool DifferentShoes = m_pCourt.m_NetworkGame && m_pCourt.m_GameState != EGameState.e_GS_MatchEnded && (m_Num & 2) != 0;
		bool TextureChanged = false;

		// NumMalus is reused here as a bone index. Each bone's scale goes back to its prefab value
		// before its materials are swapped.
		for(NumMalus = 0; NumMalus < m_BoneList.Length; NumMalus++)
		{
			CSkinEntity.CBone pBone = m_BoneList[NumMalus];
			pBone.m_Transform.localScale = pBone.m_PrefabScale;
			pBone.m_HaveLocalScale = false;
			if(pBone.m_Material != null)
			{
				for(int NumBoneMat = 0; NumBoneMat < pBone.m_Material.Length; NumBoneMat++)
				{
					Material pBoneMat = pBone.m_Material[NumBoneMat];
					if(CToo.StartsWith(pBoneMat.name, es_CustomMaterialTag, 0)) continue; // customized material already created on previous call
					Texture2D pBaseTexture = pBoneMat.GetTexture(CImage.m_MainTextureId) as Texture2D;
					if(pBaseTexture == null) continue;

					CCustomizedTexture pCustomTex;
					string TextName = pBaseTexture.name;
					// The cache is keyed by base texture name. A miss marks TextureChanged and
					// looks for an .ini with the same base name under es_TexturePath.
					if(!m_CustomizedTexture.TryGetValue(TextName, out pCustomTex))
					{
						TextureChanged = true;
						string IniFileName = es_TexturePath + CTooFile.PutExt(TextName, ".ini");
						CTooIni pIni = new CTooIni(IniFileName, false);
						// Only an .ini that has sections yields a customized texture, sized from
						// Maps Width/Height and defaulting to the base texture size.
						if(pIni.m_Section.m_Count != 0)
						{
							const TextureFormat es_PrefTextureFormat = TextureFormat.RGBA32;
							pCustomTex = new CCustomizedTexture {	m_Texture = new Texture2D(
																				pIni.GetInt("Maps", "Width", pBaseTexture.width),
																				pIni.GetInt("Maps", "Height", pBaseTexture.height),
																				es_PrefTextureFormat, true)
																		};

							pCustomTex.m_Ini = pIni;
							pCustomTex.m_Texture.name = pBaseTexture.name;

							Texture2D pBaseMetalTexture = pBoneMat.GetTexture(CImage.m_MetallicTextureId) as Texture2D;
							// A base metallic texture named metaldefault switches to auto-metallic
							// mode: a blank metallic texture the size of the main one, later
							// filled from each section's Metallic/Smoothness values.
							if(pBaseMetalTexture != null && pBaseMetalTexture.name.ToLowerInvariant() == "metaldefault")
							{
								pCustomTex.m_AutoMetallic = true;
								pCustomTex.m_Metallic = new Texture2D(pBaseTexture.width, pBaseTexture.height, es_PrefTextureFormat, true);
							}
							else if(pIni.GetBool("Maps", "Metal"))
							{
								// With Metal set in Maps, the size defaults to the base metallic
								// texture, or to the main texture if there is none. Base pixels
								// are copied only when the sizes match exactly.
								pCustomTex.m_Metallic = new Texture2D(
													pIni.GetInt("Maps", "Metal_Width", (pBaseMetalTexture != null? pBaseMetalTexture: pBaseTexture).width),
													pIni.GetInt("Maps", "Metal_Height", (pBaseMetalTexture != null? pBaseMetalTexture: pBaseTexture).height),
													es_PrefTextureFormat, true);

								if(pBaseMetalTexture != null && pBaseMetalTexture.width == pCustomTex.m_Metallic.width && pBaseMetalTexture.height == pCustomTex.m_Metallic.height)
								{
									if(pBaseMetalTexture.format != es_PrefTextureFormat)
									{
										Debug.LogWarningFormat("Warning: Texture '{0}' format is {1} instead of RGBA32\n", pBaseMetalTexture.name, pBaseMetalTexture.format);
									}

									Graphics.CopyTexture(pBaseMetalTexture, 0, 0, pCustomTex.m_Metallic, 0, 0);
									if(pBaseMetalTexture.mipmapCount > 1)
									{
										Debug.LogWarningFormat("Warning: Texture '{0}' has {1} mipmaps, but doens't need them\n", pBaseMetalTexture.name, pBaseMetalTexture.mipmapCount);
									}
								}
							}

							bool NormalNeeded = pIni.GetBool("Maps", "Normal");
							if(m_BlendShaped || NormalNeeded) // If blendshaped model, better to allocate all the texture with alpha channel, because we don't know which outfit will updated parts of the texture or not
							{
								Texture2D pOriginalNormal = pBoneMat.GetTexture("_BumpMap") as Texture2D;
								// A BlendShapes section forces a normal map even without the
								// Normal flag, but then the original normal map is not copied into
								// it.
								bool NormalRequiredBlend = pIni.FindSection("BlendShapes") != null;
								if(pOriginalNormal != null)
								{
									if(NormalNeeded || NormalRequiredBlend)
									{
										// The final true argument creates the texture as linear
										// data, which normal maps need.
										pCustomTex.m_NormalMap = new Texture2D(	pIni.GetInt("Maps", "Normal_Width", pOriginalNormal.width),
													pIni.GetInt("Maps", "Normal_Height", pOriginalNormal.height),
													TextureFormat.RGBA32, true, true);

										if(!NormalRequiredBlend && pOriginalNormal.width == pCustomTex.m_NormalMap.width && pOriginalNormal.height == pCustomTex.m_NormalMap.height)
										{
											if(pOriginalNormal.format != pCustomTex.m_NormalMap.format)
											{
												Debug.LogWarningFormat("Warning: Copying normal map from {0} to {1} with different formats ! ({2} => {3})\n", pOriginalNormal.name, pCustomTex.m_Texture.name, pOriginalNormal.format, pCustomTex.m_NormalMap.format);
											}

											Graphics.CopyTexture(pOriginalNormal, 0, 0, pCustomTex.m_NormalMap, 0, 0);
										}
									}
								}
							}

							// The base pixels are copied with Graphics.CopyTexture only when the
							// dimensions match; a resized texture does not receive them.
							if(pBaseTexture.width == pCustomTex.m_Texture.width && pBaseTexture.height == pCustomTex.m_Texture.height)
							{
								if(pBaseTexture.format != pCustomTex.m_Texture.format)
								{
									Debug.LogWarningFormat("Warning: Copying {0} to {1} with different formats ! ({2} => {3})\n", pBaseTexture.name, pCustomTex.m_Texture.name, pBaseTexture.format, pCustomTex.m_Texture.format);
								}

								Graphics.CopyTexture(pBaseTexture, 0, 0, pCustomTex.m_Texture, 0, 0);
							}
						}
						else if(!pIni.Found())
						{
							Debug.LogWarningFormat("Warning: no customization .ini for texture {0} on bone {1}\n", TextName, pBone.m_Transform.name);
						}
						// A null entry is also cached when the .ini has no sections, so that
						// texture is not looked up again on later calls.
						m_CustomizedTexture.Add(TextName, pCustomTex);
					}

					if(pCustomTex != null)
					{
						Material new_mat;
						// Each original material is cloned at most once. The es_CustomMaterialTag
						// prefix on the clone's name is what makes the earlier StartsWith check
						// skip it on later calls.
						if(!m_CustomizedMaterial.TryGetValue(pBoneMat.name, out new_mat))
						{
							new_mat = new Material(pBoneMat);
							m_CustomizedMaterial.Add(pBoneMat.name, new_mat);
							new_mat.name = es_CustomMaterialTag + pBoneMat.name;
							new_mat.SetTexture(CImage.m_MainTextureId, pCustomTex.m_Texture);
							if(pCustomTex.m_Metallic != null)
							{
								new_mat.SetTexture(CImage.m_MetallicTextureId, pCustomTex.m_Metallic);
							}
							if(pCustomTex.m_NormalMap != null)
							{
								new_mat.SetTexture("_BumpMap", pCustomTex.m_NormalMap);
							}
						}
						pBone.m_Material[NumBoneMat] = new_mat;
						Renderer pRenderer = pBone.m_Transform.GetComponent<Renderer>();
						if(pRenderer != null)
						{
							// The whole array is reassigned so the renderer picks up the replaced
							// material slot.
							pRenderer.materials = pBone.m_Material;
						}
					}
				}
			}
		}

		// The AlphaOther (shoe) colour settings start as identity values: no hue shift and unit
		// saturation and brightness. They are declared outside the loops, so a value set by one
		// section carries into later sections and textures until another AlphaOther overwrites it.
		float Shoes_Hue = 0;
		float Shoes_Saturation = 1;
		float Shoes_Brightness = 1;
		float Shoes_MinSat = 0;
		bool Shoes_Insert = false;

		SOutfitCfg OutfitInMem = new SOutfitCfg();
		SOutfitCfg OutfitInFile = new SOutfitCfg();
		SOutfitCfg DependentOutfit = new SOutfitCfg();

		foreach(KeyValuePair<string, CCustomizedTexture> pair in m_CustomizedTexture)
		{
			CCustomizedTexture pCustomTex = pair.Value;
			if(pCustomTex == null)
			{
				continue;
			}

			// A texture on its first pass counts as modified, so it is uploaded even if no section
			// writes to it. m_1stTime is cleared just below.
			pCustomTex.m_Modified = pCustomTex.m_1stTime;
			pCustomTex.m_MetalModified = pCustomTex.m_NormalModified = false;

			Texture2D pMainTex = pCustomTex.m_Texture;
			Texture2D pMetallic = pCustomTex.m_Metallic;
			Texture2D pNormalMap = pCustomTex.m_NormalMap;

			// The auto-metallic and explicit-metal paths exclude each other: the first writes flat
			// colours, the second copies metal mask pixels.
			bool SetDefaultMetal = pCustomTex.m_AutoMetallic && pMetallic != null;
			bool MetalTextureNeeded = !pCustomTex.m_AutoMetallic && pMetallic != null;
			bool NormalMapNeeded = pCustomTex.m_NormalMap != null; // not required to be 1stTime, since it is shared between BlendShapes and Lib

			bool AnyBlendShape = false;
			CTooIni pIni = pCustomTex.m_Ini;
			CTooIni.CSection pSection = pIni.GetLastSection();
			string pBoneName = pair.Key;

			bool Process1stTime = false;
			bool Process1stTime_Metal = false;
			bool Process1stTime_Normal = false;
			// GlobalScale is at least 1 and multiplies PosX/PosY; for example, PosX 100 with
			// GlobalScale 2 places the image at x 200.
			int GlobalScale = Mathf.Max(1, pIni.GetInt("Maps", "GlobalScale", 1));

			Color32[] MainData = null;
			Color32[] MetalData = null;
			Color32[] NormalData = null;

			pCustomTex.m_1stTime = false;
			
			// Sections are walked from last to first through m_Prev. The counter i also advances
			// for the skipped Maps section, so OnlyNum refers to this reversed position.
			for(int i = 0; pSection != null; i++, pSection = pSection.m_Prev as CTooIni.CSection)
			{
				if(pSection.m_Name == "Maps")
				{
					continue;
				}

				bool AlphaNeeded = false;
				bool NoBaseColor = false;
				// AlphaOther names another section whose outfit colours the pixels whose mask
				// alpha is below 0.5.
				string UseAlphaOf = pSection.GetString("AlphaOther");
				Color32 AlphaOtherMetal = new Color32();

				OutfitInMem.Clear();
				OutfitInFile.Clear();
				GetOutfigConfig(pSection, ref OutfitInMem);
				string SecName;
				UInt16 NameNum = OutfitInMem.Num;
				if(UseAlphaOf != null && GetNameFromNumRange(out SecName, ref NameNum, UseAlphaOf))
				{
					CAssert.Check(SecName.IndexOf('\\') < 0, string.Empty);

					CTooIni.CSection pAlphaOtherFromSection = pIni.FindSection(SecName);
					// #Default# resets the shoe colour to identity instead of reading a section.
					if(SecName == "#Default#")
					{
						Shoes_Hue = Shoes_MinSat = 0;
						Shoes_Saturation = Shoes_Brightness = 1;
						Shoes_Insert = false;
						if(!pSection.GetBool("AlphaNeeded"))
						{
							NoBaseColor = AlphaNeeded = true;
						}
					}
					else if(pAlphaOtherFromSection != null)
					{
						GetOutfigConfig(pAlphaOtherFromSection, ref OutfitInFile);
						// Hue is stored in 1/0x1000 units, so 2048 gives 0.5. The other three
						// values are divided by es_Outfit_Precision.
						Shoes_Hue = ((float)OutfitInFile.Hue)/(float)0x1000;
						Shoes_Saturation = ((float)OutfitInFile.Saturation)/es_Outfit_Precision;
						Shoes_Brightness = ((float)OutfitInFile.Brightness)/es_Outfit_Precision;
						Shoes_MinSat = ((float)OutfitInFile.MinSat)/es_Outfit_Precision;
						Shoes_Insert = Shoes_Hue != 0 || Shoes_Saturation != 1 || Shoes_Brightness != 1 || OutfitInFile.Invert;

						// Unless the section sets AlphaNeeded, AlphaOther turns on alpha blending
						// and NoBaseColor, which keeps AlphaLeave from overriding it later.
						if(!pSection.GetBool("AlphaNeeded"))
						{
							NoBaseColor = AlphaNeeded = true;
						}

						// Red carries Metallic and alpha carries Smoothness (default 1). Green is
						// forced to 255 further down.
						AlphaOtherMetal = new Color(pAlphaOtherFromSection.GetFloat("Metallic"), 0, 0, pAlphaOtherFromSection.GetFloat("Smoothness", 1));
					}
					else
					{
						Debug.LogWarningFormat("Warning: can't find AlphaOther Section '{0}' from '{1}' in '{2}'\n", UseAlphaOf, pSection.m_Name, pIni.m_FileName);
						UseAlphaOf = null; // Discard the alpha extraction, because the specified setction doesn't exist
					}
				}
				else
				{
					UseAlphaOf = null;
				}

				// If both players' shoe brightness is below 48 (say 40 and 30), this player's
				// shoes become 192. If the two configs are nearly equal, this player's shoe
				// colours are inverted instead.
				if(DifferentShoes && pSection.m_Name == "Shoes")
				{
					SOutfitCfg OtherOutfit = new SOutfitCfg();
					m_pCourt.m_Player[m_Num & 1].GetOutfigConfig(pSection, ref OtherOutfit);
					if(OutfitInMem.Brightness < 48 && OtherOutfit.Brightness < 48)
					{
						OutfitInMem.Brightness = 192; // Light gray, since otherwise both shoes looks black
					}
					else if(
						OutfitInMem.Num == OtherOutfit.Num
						&& OutfitInMem.Preset == OtherOutfit.Preset
						&& OutfitInMem.Invert == OtherOutfit.Invert
						&& OutfitInMem.Model == OtherOutfit.Model
						&& Mathf.Abs(OutfitInMem.Saturation - OtherOutfit.Saturation) < 32
						&& Mathf.Abs(OutfitInMem.Brightness - OtherOutfit.Brightness) < 64
						&& Mathf.Abs(OutfitInMem.MinSat - OtherOutfit.MinSat) < 32
						&& Mathf.Abs(OutfitInMem.Hue - OtherOutfit.Hue) < 32
						&& Mathf.Abs(OutfitInMem.MinSat - OtherOutfit.MinSat) < 32
					)
					{
						OutfitInMem.Invert = true;
					}
				}

				int pos_x = pSection.GetInt("PosX") * GlobalScale;
				int pos_y = pSection.GetInt("PosY") * GlobalScale;
				// Skips sections outside the OnlyNum filter; see the method comment.
				if(OnlyNum != -1 && i != OnlyNum && OutfitInFile.Num != OnlyNum && !ModifiedArea.In(pos_x, pos_y))
				{
					continue;
				}

				string DependOf = pSection.GetString("DependOf");
				int PrevNum;
				// PrevNum receives the index of the matching previous slot, or -1.
				bool ModInMem = OutfitChanged(OutfitInMem, out PrevNum);
				// AnyBlendShape starts false for each texture and only becomes true once a
				// NormalBlend section is processed. After that, sections with a Normal key bypass
				// these change checks and are always reprocessed.
				if(!AnyBlendShape || pSection.GetString("Normal") == null)
				{
					ModInMem = ModInMem || (UseAlphaOf != null && OutfitChanged(OutfitInFile));
					// A section that did not change itself is still redrawn if the section named
					// in its DependOf changed. A missing dependee only logs a warning and skips
					// the section.
					if(!ModInMem && DependOf != null)
					{
						CTooIni.CSection pDependedSection = pIni.FindSection(DependOf);
						if(pDependedSection == null)
						{
							Debug.LogWarningFormat("Can't find section '{0}' from 'DependOf' within '{1}->[{2}]", DependOf, pIni.m_FileName, pSection.m_Name);
							continue;
						}

						DependentOutfit.Clear();
						GetOutfigConfig(pDependedSection, ref DependentOutfit);
						if(OutfitChanged(DependentOutfit) || (AnyBlendShape && pDependedSection.GetString("Normal") != null))
						{
							ModInMem = true;
						}
					}

					if(!ModInMem)
					{
						// If any of the depending Section/Outfit changed (ie: hat abd head wear, hand/armoured hand/glof and such), we should update
						CTooIni.CSection pPrevSection = pSection.m_Prev as CTooIni.CSection;
						// Looks through earlier sections for any whose DependOf names this
						// section, compared case-insensitively.
						while(pPrevSection != null)
						{
							string PrevDep = pPrevSection.GetString("DependOf");
							if(pSection.m_Name.Equals(PrevDep, StringComparison.OrdinalIgnoreCase))
							{
								DependentOutfit.Clear();
								GetOutfigConfig(pPrevSection, ref DependentOutfit);
								if(OutfitChanged(DependentOutfit) || (AnyBlendShape && pPrevSection.GetString("Normal") != null))
								{
									ModInMem = true;
									break;
								}
							}
							pPrevSection = pPrevSection.m_Prev as CTooIni.CSection;
						}
						if(!ModInMem)
						{
							continue; // No one of the Dependees changed
						}
					}
				}

				if(PrevNum >=0) // PrevNum == -1 if not found.
				{
					m_PrevOutfit[PrevNum].ClearButKeepName();
				}

				// Mode 0 (or any unknown value) uses Num as the model number. Mode 1 uses Model+1
				// and writes the resolved value minus one back into Model. Mode 2 uses Model
				// directly, needs both Model and the resolved number to be non-zero, then
				// increments Num. For example, Model 3 in mode 1 looks up 4.
				int IndepModel = pSection.GetInt("IndependantModel", 0);
				UInt16 ModelNum = OutfitInMem.Num;
				switch(IndepModel)
				{
				default:
				case 0: // Use the config for Num as the config for Models
					break;

				case 1:
					ModelNum = (UInt16)(OutfitInMem.Model + 1);
					break;

				case 2:
					ModelNum = OutfitInMem.Model;
					break;
				}

				string ModelName;
				// ModelNum is passed by ref, so the lookup may change it before the checks below.
				GetNameFromNumRange(out ModelName, ref ModelNum, pSection.GetString("Model"), EBoneModel.e_Yes, pIni, pSection);
				string ModelOnly = pSection.GetString("ModelOnly");
				// A section with ModelOnly is skipped when that bone's object is inactive. A
				// missing bone only logs a warning, and the section is still applied.
				if(ModelOnly != null)
				{
					CSkinEntity.CBone pBone = GetBone(ModelOnly, false);
					if(pBone == null)
					{
						Debug.LogWarningFormat("Warning: Can't find bone '{0}' in '{1}' for ModelOnly of '{2}'\n", ModelOnly, m_Obj.name, pSection);
					}
					else if(!pBone.m_Transform.gameObject.activeSelf)
					{
						continue; // Skip, this model is not needed
					}
				}

				string BlendShape = pSection.GetString("Blendshape");
				if(BlendShape != null)
				{
					GetNameFromNumRange(out ModelName, ref ModelNum, BlendShape, EBoneModel.e_Blendshape);
				}

				if(IndepModel == 1)
				{
					OutfitInMem.Model = (CU8)(ModelNum - 1);
				}

				if(IndepModel == 2)
				{
					if(OutfitInMem.Model == 0 || ModelNum == 0)
					{
						continue; // Only one can exist at the same time
					}
					OutfitInMem.Num++;
				}
				else if(OutfitInMem.Num == 0 || ModelNum == 0)
				{
					if(!pSection.GetBool("Visible0"))
					{
						continue; // Only apply the outfit if the user setting is != 0
					}
				}

				float Hue = ((float)OutfitInMem.Hue)/(float)0x1000;
				float Saturation = ((float)OutfitInMem.Saturation)/es_Outfit_Precision;
				float Brightness = ((float)OutfitInMem.Brightness)/es_Outfit_Precision;
				float MinSat = ((float)OutfitInMem.MinSat)/es_Outfit_Precision;
				int AsNum = OutfitInMem.Num;

				// The Texture key can redirect to another image: #None# skips the section;
				// otherwise everything after the first character is parsed as the file number, and
				// Convert.ToInt32 throws if that text is not numeric.
				string ForceTexture = pSection.GetString("Texture");
				string RealOutfitName;
				if(ForceTexture != null && GetNameFromNumRange(out RealOutfitName, ref OutfitInMem.Num, ForceTexture))
				{
					if(RealOutfitName == "#None#")
					{
						continue;
					}
					AsNum = Convert.ToInt32(RealOutfitName.Substring(1));
				}

				// D2 pads to two digits: section Shoes with AsNum 3 gives es_TexturePath +
				// "Shoes03", while 123 stays 123.
				string SectionName = es_TexturePath + pSection.m_Name + AsNum.ToString("D2");
				Texture2D pOutfitTexture = CTooFile.LoadTexture(SectionName);
				bool MainTexIsAsset = CTooFile.m_LastFileIsAnAsset;

				if(pOutfitTexture == null)
				{
					Debug.LogWarningFormat("Warning: Outfit file '{0}' not found\n", SectionName);
					continue;
				}

				bool AnyHSL = Hue != 0 || Saturation != 1 || Brightness != 1 || OutfitInMem.Invert;
				bool MaskAQMU = false;
				Texture2D pSideTex = GetSideTexture(pOutfitTexture, SectionName, "Mask", ref MaskAQMU, ref OutfitInMem, pIni, pSection);
				if(!NoBaseColor)
				{
					// AlphaLeave defaults to true when alpha was already needed or a mask image
					// exists.
					AlphaNeeded = pSection.GetBool("AlphaLeave", AlphaNeeded || pSideTex != null);
				}
				
				// Alpha mode defaults: keep the destination alpha when blending, copy source alpha
				// when the source or mask has it, otherwise write a default. A CopyAlpha key
				// overrides the choice.
				ECopyAlpha AlphaMode;
				if(AlphaNeeded)
				{
					AlphaMode = ECopyAlpha.e_No;
				}
				else if(CImage.HasAlpha(pOutfitTexture.format) || pSideTex != null)
				{
					AlphaMode = ECopyAlpha.e_Yes;
				}
				else
				{
					AlphaMode = ECopyAlpha.e_SetDefault; // Source has no alpha data, and Mask not used
				}
				AlphaMode = (ECopyAlpha)pSection.GetInt("CopyAlpha", (int)AlphaMode);

				// The copy rectangle is clipped to the main texture; for example, a 256-wide image
				// at x 900 on a 1024-wide texture copies 124 columns.
				int CpyWidth = Mathf.Min(pOutfitTexture.width, pMainTex.width - pos_x);
				int CpyHeight = Mathf.Min(pOutfitTexture.height, pMainTex.height - pos_y);

				if(OnlyNum == i)
				{
					ModifiedArea.xl = pos_x;
					ModifiedArea.yu = pos_y;
					ModifiedArea.xr = pos_x + CpyWidth;
					ModifiedArea.yd = pos_y + CpyHeight;
				}

				// The metal and normal images are copied whole only when no alpha blending is
				// needed or an AlphaOther section is in use.
				bool ContainAlpha = !AlphaNeeded || UseAlphaOf != null;
				Texture2D pMetalAlphaMask= null;
				bool MaskMetalIsAsset = false;;
				// The floats become bytes through the Color to Color32 conversion. Green is then
				// forced to 255 for both colours.
				Color32 MetalAlphaFromColor = new Color(pSection.GetFloat("Metallic"), 0, 0, pSection.GetFloat("Smoothness", 1));
				MetalAlphaFromColor.g = AlphaOtherMetal.g = 255;
				if(MetalTextureNeeded)
				{
					pMetalAlphaMask = GetSideTexture(pOutfitTexture, SectionName, "Metal", ref MaskMetalIsAsset, ref OutfitInMem, pIni, pSection);

					if(pMetalAlphaMask != null)
					{
						if(pMetalAlphaMask.format != TextureFormat.RGBA32)
						{
							Debug.LogWarningFormat("Metal Texture '{0}' format is {1} instead of RGBA32\n", CTooFile.PutName(SectionName, pMetalAlphaMask.name), pMetalAlphaMask.format);
						}

						if(!ContainAlpha && (pMetalAlphaMask.width != pOutfitTexture.width || pMetalAlphaMask.height != pOutfitTexture.height))
						{
							Debug.LogWarningFormat("Metal Texture '{0}' size ({1}x{2}) doesn't match Base texture '{3}' ({4}x{5})\n",
								CTooFile.PutName(SectionName, pMetalAlphaMask.name), pMetalAlphaMask.width, pMetalAlphaMask.height,
								pOutfitTexture.name, pOutfitTexture.width, pOutfitTexture.height);
						}
					}
				}

				Texture2D pNormalAlphaMask = null;
				bool MaskNormalIsAsset = false;
				if(NormalMapNeeded)
				{
					bool NormalBlend = pSection.GetBool("NormalBlend");
					if(NormalBlend)
					{
						if(!AnyBlendShape)
						{
							AnyBlendShape = true;
						}
					}
					else
					{
						pNormalAlphaMask = GetSideTexture(pOutfitTexture, SectionName, "Normal", ref MaskNormalIsAsset, ref OutfitInMem, pIni, pSection);

						if(pNormalAlphaMask != null)
						{
							if(pNormalAlphaMask.format != TextureFormat.RGBA32)
							{
								Debug.LogWarningFormat("Metal Texture '{0}' format is {1} instead of RGBA32\n", CTooFile.PutName(SectionName, pNormalAlphaMask.name), pNormalAlphaMask.format);
							}

							if(!ContainAlpha && (pNormalAlphaMask.width != pOutfitTexture.width || pNormalAlphaMask.height != pOutfitTexture.height))
							{
								Debug.LogWarningFormat("Metal Texture '{0}' size ({1}x{2}) doesn't match Base texture '{3}' ({4}x{5})\n",
									CTooFile.PutName(SectionName, pNormalAlphaMask.name), pNormalAlphaMask.width, pNormalAlphaMask.height,
									pOutfitTexture.name, pOutfitTexture.width, pOutfitTexture.height);
							}
						}
					}
				}

				// Flips Y from the .ini's top-down coordinates to the texture's bottom-up rows;
				// for example, height 1024, PosY 100 and CpyHeight 200 give 724.
				pos_y = pMainTex.height - (pos_y + CpyHeight);
				int MaskPixOffset = pSideTex != null && pSideTex.format == TextureFormat.Alpha8? 3: 0; // Alpha8 textures are faster to sample, that's why we use then for masks

				if(pMetalAlphaMask != null || SetDefaultMetal)
				{
					pCustomTex.m_MetalModified = true;
				}
				if(pNormalAlphaMask != null)
				{
					pCustomTex.m_NormalModified = true;
				}		

				// These images are copied whole on the GPU. If the buffer was already read, the
				// SetPixels32 at the end overwrites the copied region; the warnings flag that
				// case.
				if(ContainAlpha)
				{
					if(pMetalAlphaMask != null) // Apply a mask to the Metalness, using the original format (RGBA32)
					{
						if(Process1stTime_Metal)
						{
							Debug.LogWarningFormat("Warning: Metal Texture already copied to a Pixels32 buffer so the following CopyTexture() won't have any effect (for {0}{1}) !\n", pSection, pMetalAlphaMask.name);
						}
						Graphics.CopyTexture(pMetalAlphaMask, 0, 0, 0, 0, pMetalAlphaMask.width, pMetalAlphaMask.height,
							pMetallic, 0, 0, pos_x, pos_y);
						CToo.Free(ref pMetalAlphaMask, MaskMetalIsAsset);
					}

					if(pNormalAlphaMask != null) // Apply a mask to the Normal map, using the original format (RGBA32)
					{
						if(Process1stTime_Normal)
						{
							Debug.LogWarningFormat("Warning: Normal Texture already copied to a Pixels32 buffer so the following CopyTexture() won't have any effect (for {0}{1}) !\n", pSection, pNormalAlphaMask.name);
						}
						Graphics.CopyTexture(pNormalAlphaMask, 0, 0, 0, 0, pNormalAlphaMask.width, pNormalAlphaMask.height,
							pNormalMap, 0, 0, pos_x, pos_y);
						CToo.Free(ref pNormalAlphaMask, MaskNormalIsAsset);
					}
				}

				// Each texture's pixels are read once, on the first section that reaches this
				// point. Later sections write into the same buffer, which is uploaded once after
				// the walk.
				if(!Process1stTime)
				{
					MainData = pMainTex.GetPixels32();
					Process1stTime = true;
				}

				if(!Process1stTime_Metal && pMetallic != null)
				{
					if(pMetalAlphaMask != null || SetDefaultMetal)
					{
						MetalData = pMetallic.GetPixels32();
						Process1stTime_Metal = true;
					}
				}
				if(!Process1stTime_Normal && pNormalMap != null && pNormalAlphaMask != null)
				{
					NormalData = pNormalMap.GetPixels32();
					Process1stTime_Normal = true;
				}

				Color32[] OutfitArray = pOutfitTexture.GetPixels32();
				Color32[] MaskData = pSideTex != null ? pSideTex.GetPixels32(): null;
				Color32[] metal_data = pMetalAlphaMask != null ? pMetalAlphaMask.GetPixels32(): null;
				Color32[] normal_map_data = pNormalAlphaMask != null ? pNormalAlphaMask.GetPixels32(): null;


				// The time spent on the pixel loop is added to m_OutfitImageProcessingTime, but
				// only while the stopwatch runs.
				double const_time = 0;
				if(CToo.m_StopWatch.IsRunning())
				{
					const_time = CToo.m_StopWatch.GetElapsedMs();
				}

				for(int y = 0; y < CpyHeight; y++)
				{
					for(int x = 0; x < CpyWidth; x++)
					{
						// x and y index the outfit image; the destination is offset by
						// pos_x/pos_y.
						Color rgb_out = CToo.GetPixel(pOutfitTexture, OutfitArray, x, y);
						if(pSideTex != null)
						{
							rgb_out.a = CToo.GetPixel(pSideTex, MaskData, x, y)[MaskPixOffset];
						}

						bool ChangeDone = true;
						// A pixel is replaced when no alpha is needed or its alpha is at least
						// 0.5. Recolouring is skipped for alpha exactly 127/255, which can only
						// happen when alpha is not needed.
						if(!AlphaNeeded || rgb_out.a >= 0.5f)
						{
							rgb_out = CopyOutfitRgb(rgb_out, Hue, Saturation, Brightness, MinSat, OutfitInMem.Invert, AnyHSL && !(Mathf.RoundToInt(rgb_out.a * 255f) == 127), AlphaMode, AlphaNeeded);
							// When blending, the result is mixed with the destination by source
							// alpha. In both cases the destination alpha is kept.
							if(AlphaNeeded || AlphaMode == ECopyAlpha.e_No)
							{
								Color MainTexDestColor = CToo.GetPixel(pMainTex, MainData, pos_x + x, pos_y + y);
								if(AlphaNeeded)
								{
									rgb_out = Color.Lerp(MainTexDestColor, rgb_out, rgb_out.a);
								}

								// Leave Destination's Alpha untouched
								rgb_out.a = MainTexDestColor.a;
							}

							// Metal pixels are written only where the main pixel was replaced, so
							// they follow the same mask.
							if(SetDefaultMetal)
							{
								CToo.SetPixel(pMetallic, MetalData, pos_x + x, pos_y + y, MetalAlphaFromColor);
							}
							else if(pMetalAlphaMask != null)
							{
								Color32 metal_temp = CToo.GetPixel32(pMetalAlphaMask, metal_data, x, y);
								CToo.SetPixel(pMetallic, MetalData, pos_x + x, pos_y + y, metal_temp);
							}
							if(pNormalAlphaMask != null)
							{
								Color32 normal_temp = CToo.GetPixel32(pNormalAlphaMask, normal_map_data, x, y);
								CToo.SetPixel(pNormalMap, NormalData, pos_x + x, pos_y + y, normal_temp);
							}
						}
						else if(UseAlphaOf != null)
						{
							// Pixels below the 0.5 threshold get the AlphaOther colour and full
							// opacity, and flat metal values in auto-metallic mode.
							rgb_out = CopyOutfitRgb(rgb_out, Shoes_Hue, Shoes_Saturation, Shoes_Brightness, Shoes_MinSat, OutfitInFile.Invert, Shoes_Insert, ECopyAlpha.e_SetDefault, AlphaNeeded);
							rgb_out.a = 1;
							if(SetDefaultMetal)
							{
								CToo.SetPixel(pMetallic, MetalData, pos_x + x, pos_y + y, AlphaOtherMetal);
							}
						}
						else
						{
							ChangeDone = false;
						}

						if(ChangeDone)
						{
							CToo.SetPixel(pMainTex, MainData, pos_x + x, pos_y + y, (Color32)rgb_out);
						}
					}

				}
				if(CToo.m_StopWatch.IsRunning())
				{
					m_OutfitImageProcessingTime += (CToo.m_StopWatch.GetElapsedMs() - const_time);
				}

				// Destroy everything that was created
				CToo.Free(ref pOutfitTexture, MainTexIsAsset);
				CToo.Free(ref pSideTex, MaskAQMU);

				CToo.Free(ref pMetalAlphaMask, MaskMetalIsAsset);
				CToo.Free(ref pNormalAlphaMask, MaskNormalIsAsset);
				// m_Modified is set only for sections that got past every skip above.
				pCustomTex.m_Modified = true;
			}

			// Any texture newly created during this call forces every texture to upload, including
			// its metal map if there is one.
			pCustomTex.m_Modified |= TextureChanged;
			pCustomTex.m_MetalModified |= TextureChanged && pCustomTex.m_Metallic != null;
			// A normal map is uploaded only if it exists and a blend-shape section, a normal image
			// or a new texture touched it.
			pCustomTex.m_NormalModified = NormalMapNeeded && (AnyBlendShape || pCustomTex.m_NormalModified || TextureChanged);

			// Writes the edited buffer back, if any section filled it, and uploads it with Apply.
			if(pCustomTex.m_Modified)
			{
				pCustomTex.m_Modified = false;
				if(MainData != null)
				{
					pMainTex.SetPixels32(MainData);
				}
				pMainTex.Apply();
			}

			if(pCustomTex.m_MetalModified && pMetallic != null)
			{
				if(MetalData != null)
				{
					pMetallic.SetPixels32(MetalData);
				}
				pMetallic.Apply();
			}

			if(pCustomTex.m_NormalModified)
			{
				if(NormalData != null)
				{
					pNormalMap.SetPixels32(NormalData);
				}
				pNormalMap.Apply();
			}
		}

		// Stores the current slots as the baseline that OutfitChanged compares against on the next
		// call.
		for(NumMalus = 0; NumMalus < m_PrevOutfit.Length; NumMalus++)
		{
			m_PrevOutfit[NumMalus].CopyFrom(m_InfoBnk.Outfit[NumMalus]);
		}

		CTooFile.ClearBundle();

		return true;
	}

	/// <summary>
	/// Loads BaseFileName with _Tag appended. If that fails, the section's Tag key is resolved from
	/// the outfit Num to another file name. Returns null when neither exists, and TexIsAsset
	/// reports how the returned image was loaded. Sizes must divide one another: 512 against 1024
	/// passes, while 768 against 1024 only logs a warning.
	/// </summary>
	Texture2D GetSideTexture(Texture2D MainTex, string BaseFileName, string Tag, ref bool TexIsAsset, ref SOutfitCfg Main, CTooIni pOutFit, CTooIni.CSection pSection)
	{
		string MaskFileName = CTooFile.PutExt(BaseFileName, "_" + Tag);
		Texture2D pSideTel = CTooFile.LoadTexture(MaskFileName);// attempt to load Base_Mask.png
		TexIsAsset = CTooFile.m_LastFileIsAnAsset;

		if(pSideTel == null) // The 'Mask' texture not found using the MAIN outfit name, lets try to use the specified Num
		{
			UInt16 Number;

			Number = Main.Num;
			if(GetNameFromNumRange(out string SecName, ref Number, pSection.GetString(Tag)))
			{
				MaskFileName = CTooFile.PutName(MaskFileName, SecName);						// attempt to load Base_Mask3.png if MAIN says MAIN1
				pSideTel = CTooFile.LoadTexture(MaskFileName);
				if(pSideTel != null)
				{
					TexIsAsset = CTooFile.m_LastFileIsAnAsset;
				}
				else
				{
					Debug.LogWarningFormat("Can't find {0} '{1}' from '{2}->[{3}]", Tag, MaskFileName, pOutFit.m_FileName, pSection.m_Name);
				}
			}
		}

		if(pSideTel != null)
		{
			// Base sizes must be a multiple of materials sizes, or the opposite
			if(((pSideTel.width % MainTex.width) != 0 && (MainTex.width % pSideTel.width) != 0) || ((pSideTel.height % MainTex.height) != 0 && (MainTex.height % pSideTel.height) != 0))
			{
				Debug.LogWarningFormat
				(	"Warning: sizes of texture and {6} don't match ({0:g}x{1:g} vs {2:g}x{3:g} for '{4} with mask {5}')\n",
					MainTex.width, MainTex.height,
					pSideTel.width, pSideTel.height,
					BaseFileName, MaskFileName,
					Tag
				);
			}
		}
		return pSideTel;
	}

	/// <summary>
	/// Half of m_OverHeadHeight (shifted right by one) plus the scaled es_SafeStrikeHeight.
	/// </summary>
	internal CTooFloat GetMaxSafeHeight()
	{
		return (m_OverHeadHeight>>1) + es_SafeStrikeHeight * m_ScaleFromBaseHeight;
	}

	/// <summary>
	/// The same midpoint minus the scaled es_SafeStrikeHeight, so the two methods bracket it
	/// symmetrically.
	/// </summary>
	internal CTooFloat GetMinSafeHeight()
	{
		return (m_OverHeadHeight>>1) - es_SafeStrikeHeight * m_ScaleFromBaseHeight;
	}

	/// <summary>
	/// Delta is added before scaling; for example, Delta 0 yields es_RacketSize times
	/// m_ScaleFromBaseHeight.
	/// </summary>
	internal CTooFloat GetShoulderHeight(int Delta = 0)
	{
		return (es_RacketSize + Delta) * m_ScaleFromBaseHeight;
	}
}
