/*
 * Builds and keeps up the court's rendered scene for CCourt. InitRendering places the officials,
 * ball boys, camera men, net and crowd prefabs. It gives the NPC sprite states their first
 * animation and fills m_AllObject with each object's court end, LOD threshold and shadow
 * threshold. UpdateLod, UpdateShadow and ShowDynamicStuff later read that table. InitRendering
 * must run first, and InitNpcAnim needs the line-judge and crowd animators that InitRendering
 * creates. InitCourtLines builds or reuses a flat line mesh through CreateTransparentLines. The
 * Animate methods and ApplyCrowdAnim move judges, crowd and the umpire's head each frame.
 */
using UnityEngine;



using ESkin = CCourt.ESkin;

//-----------------------------------------------------------------------------

partial class CCourt
{
    /// <summary>
    /// Safe to call again: objects are created only when their slot is null (or, for the net and
    /// chairs, when the configured model name changed). Existing objects are reskinned and
    /// repositioned. It ends by rebuilding m_AllObject, so UpdateLod and UpdateShadow see the
    /// current set.
    /// </summary>
    internal void InitRendering()
    {
        // The stadium gets the court texture and the court ini's [Data] Smoothness, which defaults
        // to 0.5 when the key is absent.
        m_Stadium.Init(m_pCourtTex,
            m_pCourtIni.GetFloat("Data", "Smoothness", 0.5f));

        int i;

        // Outside full 3D, both split-screen cameras are reset: x position, y angle and scroll go
        // to zero, and zoom and maximum unzoom share one fixed value.
        if (m_Stadium.m_Mode != EStadiumMode.e_3d)
        {
            i = 0;
            for (; i < 2; ++i)
            {
                CCamTe c = CGameTe.m_CamSplit3D[i];

                c.m_Pos.x = 0;
                c.m_Ang.y = 0;
                c.m_ScrollX = c.m_ScrollY = 0;

                c.m_MaxUnzoom = c.m_Zoom = 1.5140024f;
            }
        }

        // An empty m_IniSection skips all object building and only passes the stadium number from
        // the ini (or -1) to the stadium.
        if (m_IniSection.Length > 0)
        {
            Vector3 v;

            // Ball boys, their stands and camera men exist only for stadiums without their own
            // props; the prop branch of m_AllObject leaves them out.
            if (!m_Stadium.HasProp())
            {
                int _;

                for (_ = 0; _ < 2; ++_)
                {
                    if (m_BallBoy[_] == null)
                        m_BallBoy[_] = new CObject3D("BallBoy", CObject3D.EGrabMaterial.e_Instancied);

                    SetSkin(m_BallBoy[_], ESkin.e_BallBoy, "BallBoySkin");

                    Transform pTransform = m_BallBoy[_].m_Transform;

                    v = pTransform.localPosition;
                    // Only x is changed, so y and z keep what the mesh already had. With
                    // m_PlayerCfg nonzero, boy 0 goes to x -1.37 and boy 1 to +1.37; otherwise
                    // both sit at 0.
                    v.x = (m_PlayerCfg != 0 ? -1.37f : 0);
                    if (_ != 0) v.x *= -1;

                    pTransform.localPosition = v;

                    // The second boy is turned 180 degrees to face the other way.
                    if (_ == 1)
                        pTransform.localRotation = Quaternion.Euler(0, 180, 0);
                }

                for (_ = 0; _ < 4; ++_)
                {
                    if (m_BallBoyStand[_] == null)
                        m_BallBoyStand[_] = new CObject3D("BallBoyStand", CObject3D.EGrabMaterial.e_Instancied);

                    SetSkin(m_BallBoyStand[_], ESkin.e_BallBoy, "BallBoySkin");

                    Transform pTransform = m_BallBoyStand[_].m_Transform;

                    Vector3 s = Vector3.zero;

                    v = Vector3.zero; //x=X, y=Z
                    v.x = -750;
                    // Stands 0 and 1 use the line-judge depth for one end and stands 2 and 3 use
                    // the other end, 25 units further out.
                    v.y = -(m_Stadium.GetLineJudgeDepth(_ < 2) + 25);
                    s.y = 22.5f;

                    // Bit 0 mirrors x and the yaw, and indices 2 and 3 then mirror both axes and
                    // add 180. Traced: stand 0 is at x -750 with yaw 22.5, stand 1 at x 750 with
                    // yaw -22.5, stand 2 at x 750 with yaw 202.5, and stand 3 at x -750 with yaw
                    // 157.5.
                    if ((_ & 1) != 0)
                    {
                        v.x *= -1;
                        s.y *= -1;
                    }

                    if (_ >= 2)
                    { v.x *= -1; v.y *= -1; s.y += 180; }

                    pTransform.localPosition = CObject3D.GetWorldPos(v);
                    pTransform.localRotation = Quaternion.Euler(s);
                }

                for (_ = 0; _ < 2; ++_)
                {
                    if (m_CameraMan[_] == null)
                        m_CameraMan[_] = new CObject3D("CameraMan", CObject3D.EGrabMaterial.e_Instancied);

                    SetSkin(m_CameraMan[_], ESkin.e_Camera, "CameraManSkin");

                    Transform pTransform = m_CameraMan[_].m_Transform;

                    Vector3 s = Vector3.zero;

                    // Court coordinates are given before GetWorldPos converts them. Camera man 0
                    // ends at (-1140, -1300, -30) with yaw 70, and camera man 1 at y +1300 with
                    // yaw 110.
                    v = Vector3.zero; //x=X, y=Z
                    s.y = -20;
                    v.x = -1140;
                    v.y = -1300;
                    v.z = -30;

                    if (_ != 0)
                    { s.y *= -1; v.y *= -1; }

                    s.y += 90;

                    pTransform.localPosition = CObject3D.GetWorldPos(v);
                    pTransform.localRotation = Quaternion.Euler(s);

                    // Indoors the camera men go to the "InDark" layer with all their children,
                    // otherwise to layer 0.
                    CToo.SetLayerRecursively(pTransform,
                        (m_Stadium.IsIndoor()
                        ? LayerMask.NameToLayer("InDark")
                        : 0));
                }
            }

            if (m_ChairUmpire == null)
                m_ChairUmpire = new CObject3D();

            // The old GameObject is kept so a change of umpire model after LoadMesh can be
            // detected.
            GameObject pOldUmpire = m_ChairUmpire.m_Obj;

            v = Vector3.zero;
            v.x = m_PlayerCfg != 0 ? 0.685f : 0;

            m_ChairUmpire.LoadMesh(m_pChairUmpireName, CObject3D.EGrabMaterial.e_Instancied);
            m_ChairUmpire.m_Transform.localPosition = v;
            m_ChairUmpire.m_Transform.localRotation = Quaternion.Euler(0, 90, 0);


            // A new umpire object clears the cached base of skin slot 2 before SetSkin runs on it.
            if (m_ChairUmpire.m_Obj != pOldUmpire)
                m_Skin[2].m_Base = null;

            SetSkin(m_ChairUmpire, ESkin.e_ChairUmpire, "ChairUmpireSkin");

            // The head and neck come from the model's CChairUmpireDesc when it has one. Their
            // world rotations at load time are the base that AnimateUnityAllNPC turns the head
            // from.
            CChairUmpireDesc pHead = m_ChairUmpire.m_Transform.GetComponent<CChairUmpireDesc>();
            if (pHead != null)
            {
                m_ChairUmpireHead = pHead.m_Head;
                if (m_ChairUmpireHead != null)
                {
                    m_ChairUmpireHeadBaseRotation = m_ChairUmpireHead.rotation;
                    m_ChairUmpireNeck = pHead.m_Neck;
                    if (m_ChairUmpireNeck != null)
                        m_ChairUmpireNeckBaseRotation = m_ChairUmpireNeck.rotation;
                }
            }

            // Fallback by child path. Without a head the umpire simply does not follow the ball.
            if (m_ChairUmpireHead == null)
            {
                m_ChairUmpireHead = m_ChairUmpire.m_Transform.Find("Ump_Body/Ump_Head");
                if (m_ChairUmpireHead == null)
                    Debug.LogWarningFormat("Warning: can't find Chair Umpire Head in '{0}'\n",
                        m_ChairUmpire.m_Obj.name);
                else
                    m_ChairUmpireHeadBaseRotation = m_ChairUmpireHead.rotation;
            }

            // Chairs already exist on a rerun. This subtracts the old position of the judge each
            // chair belongs to, leaving only the chair's offset. The chair loop below adds the
            // judge's new position back, so chairs follow moved judges.
            if (m_LineJudgeChair[0] != null)
            {
                int _;
                for (_ = 0; _ < 4; ++_)
                {
                    // Maps chair 0, 1, 2, 3 to judge 3, 4, 8, 9: the last two judge types at each
                    // end.
                    int i1 = (_ % 2) + (_ / 2) * 5 + 3;
                    Transform ChairPos = m_LineJudgeChair[_].m_Transform;
                    Transform JudgePos = m_LineJudge[i1].m_Transform;

                    ChairPos.localPosition -= JudgePos.localPosition;
                }
            }

            // Ten line judges, five types per end. Indices 5 to 9 are the far end and get their
            // depth mirrored.
            for (i = 0; i < 10; ++i)
            {
                if (m_LineJudge[i] == null)
                {
                    m_LineJudge[i] = new CObject3D("LineJudge", CObject3D.EGrabMaterial.e_Instancied);
                    // The animator is created only together with a new judge object. InitNpcAnim
                    // reads m_LineJudgeAnimator[0] afterwards.
                    m_LineJudgeAnimator[i] = new CAnimator(m_LineJudge[i].m_Obj);
                }

                SetSkin(m_LineJudge[i], ESkin.e_LineJudge, "LineJudgeSkin");

                Transform pTransform = m_LineJudge[i].m_Transform;

                // The doubles flag of the team picked for this end selects the outside or inside
                // lane width.
                bool bOutside = m_DoubleTeam[CToo.OppIndex(i >= 5)]; // OutMid=true
                ELineJudge eType = (ELineJudge)(i % 5);
                Vector3 s = Vector3.zero;

                v = Vector3.zero; //x=X, y=Z
                // For these types x is the lane width times (eType - e_SideMid). e_SideMid itself
                // stands at x 0, and the types on either side of it go to opposite sides.
                if (eType < ELineJudge.e_SideLeft)
                {
                    v.x = CTF.GetFloatChecked(bOutside ? es_GroundLaneOutside : es_GroundLaneInside) * (int)(eType - ELineJudge.e_SideMid);
                    v.y = m_Stadium.GetLineJudgeDepth(i >= 5);
                }
                else
                {
                    v.x = m_Stadium.GetLineJudgeWidth();
                    v.y = (eType == ELineJudge.e_Baseline ? es_GroundBaseLine : es_GroundServiceLine);

                    // Judges on the lines across the court face sideways, +90 or -90 depending on
                    // which side of the court they sit.
                    s.y = (v.x < 0 ? -90 : 90);
                }

                // At the far end the depth is mirrored. Judges of the first group there get yaw
                // 180 in place of 0, and after the common +180 below they end at 360 against 180
                // at the near end.
                if (i >= 5)
                {
                    v.y *= -1;

                    if (eType < ELineJudge.e_SideLeft)
                        s.y = 180;
                }

                s.y += 180;

                pTransform.localPosition = CObject3D.GetWorldPos(v);
                pTransform.localEulerAngles = s;
            }

            for (i = 0; i < 4; ++i)
            {
                // A chair is rebuilt when missing or when its model name no longer matches
                // m_pLineJudgeChairName; the old one is uninitialised first.
                if (m_LineJudgeChair[i] == null || m_LineJudgeChair[i].m_Obj.name != m_pLineJudgeChairName)
                {
                    if (m_LineJudgeChair[i] != null)
                        m_LineJudgeChair[i].Uninit();

                    m_LineJudgeChair[i] = new CObject3D(m_pLineJudgeChairName, CObject3D.EGrabMaterial.e_Instancied);
                }

                SetSkin(m_LineJudge[i], ESkin.e_LineJudge, "LineJudgeSkin");

                int _ = (i % 2) + (i / 2) * 5 + 3;
                Transform Dest = m_LineJudgeChair[i].m_Transform;
                Transform Source = m_LineJudge[_].m_Transform;

                // Adds the judge position to the offset left by the earlier subtraction (or to the
                // prefab's own position for a new chair), then copies the judge's rotation.
                Dest.localPosition += Source.localPosition;
                Dest.localRotation = Source.localRotation;
            }

            if (m_Stadium.m_Mode == EStadiumMode.e_3d)
            {
                // The crowd prefab pool is built only once, tested on its first slot. It lives
                // under an inactive root kept across scene loads, so the instances stay dormant
                // templates.
                if (m_pCrowdType[0][0][0][0] == null)
                {
                    Transform pRoot = new GameObject("CrowdPrefabRoot").transform;
                    Object.DontDestroyOnLoad(pRoot.gameObject);
                    pRoot.gameObject.SetActive(false);

                    int CrowB, Static;
                    for (CrowB = 0; CrowB < 1 + CToo.Index(false); ++CrowB)
                    {
                        for (Static = 0; Static <= 1; ++Static)
                        {
                            for (i = 0; i < 2; ++i)
                            {
                                // A nonzero CrowB takes prefabs from "Crowd.Low/", and Static adds
                                // the "Static" suffix. Example: CrowB 0, Static 1, female gives
                                // "Crowd/CrowdFemaleStatic".
                                string pName = (CrowB != 0 ? "Crowd.Low/" : "Crowd/")
                                    + (i != 0 ? ("CrowdFemale") : "CrowdMale");

                                if (Static != 0)
                                    pName = pName + "Static";

                                GameObject pPref = CGameSys.GetPrefab(pName, CGameSys.EObjectType.e_Whatever);
                                int _;
                                for (_ = 0; _ < 8; ++_)
                                {
                                    string pName1 = "Crowd";
                                    if (Static != 0) pName1 = pName1 + "Static";
                                    // Each prefab is cloned eight times with names such as
                                    // "CrowdStaticF_3". Clone 3 of the female set gets material
                                    // "female_3" from Models/Crowd/Materials.
                                    pName1 = pName1 + (i != 0 ? ("F_") : "M_") + (_ + 1);

                                    CObject3D pChar = m_pCrowdType[CrowB][Static][i][_] = new CObject3D();

                                    pChar.m_Obj = Object.Instantiate(pPref);

                                    Object.DontDestroyOnLoad(pChar.m_Obj);

                                    pChar.m_Obj.name = pName1;

                                    pChar.m_Transform = pChar.m_Obj.transform;
                                    pChar.m_Transform.SetParent(pRoot, false);


                                    string s = (i != 0 ? "female" : "male") + "_" + (_ + 1);

                                    pChar.m_Material = (Material)Resources.Load(
                                        "Models/Crowd/Materials/" + s, typeof(Material));

                                    // Only the first Renderer found in the clone's hierarchy gets
                                    // the material.
                                    Renderer pRenderer = pChar.m_Obj.GetComponentInChildren<Renderer>();
                                    if (pRenderer != null)
                                        pRenderer.sharedMaterial = pChar.m_Material;

                                    pChar.SetActive(false);
                                }
                            }
                        }
                    }


                    //CrowdAnimated
                    int cpCrowdAnimated = 0;

                    m_Stadium.m_CrowdAnimatorRoot = new GameObject("CrowdAnimatorRoot");
                    Object.DontDestroyOnLoad(m_Stadium.m_CrowdAnimatorRoot);

                    for (i = 0; i < 2; ++i)
                    {
                        GameObject pPref = CGameSys.GetPrefab("Crowd/"
                            + (i != 0 ? "CrowdFemaleAnim" : "CrowdMaleAnim"), CGameSys.EObjectType.e_Whatever);

                        for (int _ = 0; _ < 4; ++_)
                        {
                            string pName1 = (i != 0 ? "CrowdAnimF_" : "CrowdAnimM_") + (_ + 1);


                            CObject3D pChar = m_CrowdAnimated[cpCrowdAnimated] = new CObject3D();

                            pChar.m_Obj = Object.Instantiate(pPref);

                            Object.DontDestroyOnLoad(pChar.m_Obj);

                            pChar.m_Obj.name = pName1;

                            pChar.m_Transform = pChar.m_Obj.transform;

                            m_CrowdAnimator[cpCrowdAnimated] = new CCrowdAnimator(pChar.m_Obj);

                            pChar.m_Transform.SetParent(m_Stadium.m_CrowdAnimatorRoot.transform, false);

                            ++cpCrowdAnimated;
                        }
                    }
                }
            }
        }
        else
        {
            m_Stadium.SetIniSection(CToo.m_Ini.GetInt(m_IniSection, "Stadium", -1));
        }

        // Must come after the animators above exist. Otherwise InitNpcAnim finds no clips and
        // leaves the NPC animation table unmatched.
        InitNpcAnim();


        // Five sprite states are started. In 3D their animation is first set to es_None before
        // SetJudgeAnim; otherwise it is set to e_NpcAnim_1st.
        for (i = 0; i < 5; ++i)
        {
            EAnimatedNpc Current = (EAnimatedNpc)i;
            CSpriteState AnimState = m_SpriteState[(int)Current];

            if (m_Stadium.m_Mode == EStadiumMode.e_3d)
                AnimState.m_Anim = EAnimation.es_None;
            else
                AnimState.m_Anim = EAnimation.e_NpcAnim_1st;

            // When m_Match is 0, states 1 and 4 start with the go-up animation instead of the
            // first one.
            if (m_Match == 0)
            {
                if (i == 1 || i == 4)
                { SetJudgeAnim(Current, EAnimation.e_NpcAnim_JudgeGoUp, true); continue; }
            }

            SetJudgeAnim(Current, EAnimation.e_NpcAnim_1st, true);
        }

        // Overall Scenery
        string pNetName = CToo.m_Ini.GetString(m_Stadium.m_IniSection, "Net",
            CToo.m_Ini.GetString("Game", "DefaultNet", "Net"));

        // The net is reloaded only when the configured name differs from the loaded object. The
        // old net and skin slot 4 are uninitialised first.
        if (m_Net == null || pNetName != m_Net.m_Obj.name)
        {
            if (m_Net != null)
            {
                m_Net.Uninit();
                m_Skin[4].Uninit();
            }

            m_Net = new CObject3D(pNetName, CObject3D.EGrabMaterial.e_Instancied);
        }

        SetSkin(m_Net, ESkin.e_Net, "NetSkin", "Nets");

        // An ini NetWidthScale wins. Otherwise, when m_PlayerCfg is nonzero, x is scaled by
        // (doubles width + pole width) / (singles width + pole width); else the scale is 1.
        float NetWidthScale = CToo.m_Ini.GetFloat(m_Stadium.m_IniSection, "NetWidthScale",
            m_PlayerCfg != 0 ? ( es_Net_DoubleWidth.GetFloatChecked() +es_Net_PoleWidth) / ( es_Net_Width.GetFloatChecked() +es_Net_PoleWidth) : 1.0f);

        m_Net.m_Transform.localScale = new Vector3(NetWidthScale, 1, 1);


        if (m_Stadium.HasProp())
        {
            // Each entry gives the court end (1, -1 or 0 for neither), the minimum detail level
            // that shows it and the minimum shadow mode that lets it cast shadows.
            m_AllObject=new SObject[]
            {
                new SObject { pObj=m_Net, Side=0, Lod=0, ShadowLod=1 }, new SObject { pObj=m_ChairUmpire, Side=0, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[0], Side=1, Lod=1, ShadowLod=2 }, new SObject { pObj=m_LineJudge[1], Side=1, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[2], Side=1, Lod=1, ShadowLod=2 }, new SObject { pObj=m_LineJudge[3], Side=0, Lod=3, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[4], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudge[5], Side=-1, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[6], Side=-1, Lod=1, ShadowLod=2 }, new SObject { pObj=m_LineJudge[7], Side=-1, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[8], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudge[9], Side=0, Lod=3, ShadowLod=2 },

                new SObject { pObj=m_LineJudgeChair[0], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudgeChair[1], Side=0, Lod=3, ShadowLod=2 },
                new SObject { pObj=m_LineJudgeChair[2], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudgeChair[3], Side=0, Lod=3, ShadowLod=2 }
            };
        }
        else
        {
            // Without stadium props, the ball boys, stands and camera men join the table. Their
            // OnlyFor3D flags let UpdateLod hide them outside 3D, and the stands only when on the
            // back side.
            m_AllObject=new SObject[]
            {
                new SObject { pObj=m_Net, Side=0, Lod=0, ShadowLod=1 }, new SObject { pObj=m_ChairUmpire, Side=0, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_BallBoy[0], Side=0, Lod=1, ShadowLod=2 }, new SObject { pObj=m_BallBoy[1], Side=0, Lod=1, ShadowLod=2 },

                new SObject { pObj=m_CameraMan[0], Side=1, Lod=3, ShadowLod=es_Net_PoleWidth, OnlyFor3D=true }, new SObject { pObj=m_CameraMan[1], Side=-1, Lod=3, ShadowLod=es_Net_PoleWidth, OnlyFor3D=true },
                new SObject { pObj=m_BallBoyStand[0], Side=1, Lod=3, ShadowLod=2, OnlyFor3D=true, OnlyFor3dIfOnBackSide=true }, new SObject { pObj=m_BallBoyStand[1], Side=1, Lod=3, ShadowLod=2, OnlyFor3D=true, OnlyFor3dIfOnBackSide=true },
                new SObject { pObj=m_BallBoyStand[2], Side=-1, Lod=3, ShadowLod=2, OnlyFor3D=true, OnlyFor3dIfOnBackSide=true }, new SObject { pObj=m_BallBoyStand[3], Side=-1, Lod=3, ShadowLod=2, OnlyFor3D=true, OnlyFor3dIfOnBackSide=true },

                new SObject { pObj=m_LineJudge[0], Side=1, Lod=1, ShadowLod=2 }, new SObject { pObj=m_LineJudge[1], Side=1, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[2], Side=1, Lod=1, ShadowLod=2 }, new SObject { pObj=m_LineJudge[3], Side=0, Lod=3, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[4], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudge[5], Side=-1, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[6], Side=-1, Lod=1, ShadowLod=2 }, new SObject { pObj=m_LineJudge[7], Side=-1, Lod=1, ShadowLod=2 },
                new SObject { pObj=m_LineJudge[8], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudge[9], Side=0, Lod=3, ShadowLod=2 },

                new SObject { pObj=m_LineJudgeChair[0], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudgeChair[1], Side=0, Lod=3, ShadowLod=2 },
                new SObject { pObj=m_LineJudgeChair[2], Side=0, Lod=3, ShadowLod=2 }, new SObject { pObj=m_LineJudgeChair[3], Side=0, Lod=3, ShadowLod=2 }
            };
        }

        // Outside 3D, or with no stadium description, the helpers keep a colour scale of 1.
        float _NewScale = m_Stadium.m_Mode == EStadiumMode.e_3d && m_Stadium.m_Desc != null
            ? m_Stadium.m_Desc.m_ColorScale
            : 1.0f;
        SetColorScale(m_DangerZone, _NewScale);
        SetColorScale(m_BallTrace, _NewScale);
        SetColorScale(m_BallPreview, _NewScale);
        SetColorScale(m_MouseAim.Obj, _NewScale);
        SetColorScale(m_MouseAim.Center, _NewScale);
        SetColorScale(m_MouseAim.Arrow, _NewScale);
        // Only player 0's acceleration smoke is scaled. Aiming markers are scaled only for players
        // whose Soul is not 0.
        SetColorScale(m_Player[0].m_AccelerationSmoke, _NewScale);

        for (i = 0; i < 4; ++i)
        {
            CPlayer pPlayer = m_Player[i];
            if (pPlayer.m_Info.Soul != 0)
            {
                SetColorScale(pPlayer.m_AimingFront, _NewScale);
                SetColorScale(pPlayer.m_AimingBack, _NewScale);
            }
        }
    }


    /// <summary>
    /// Mathf.Lerp clamps its factor, so Index 0 gives es_MouseAimZ, Index 3 gives 1.2, and any
    /// Index above 3 also gives 1.2.
    /// </summary>
    internal static float GetCrowdAnimSpeed(int Index)
    {
        return Mathf.Lerp(CCourt.es_MouseAimZ, 1.2f, Index / 3f);
    }

    /// <summary>
    /// Fills m_NpcAnim by matching the clips in each animator's controller to EAnimation values
    /// whose registered name ends with the clip's name.
    /// </summary>
    internal void InitNpcAnim()
    {
        int n;
        // Every speed is reset first, including entries no clip will match.
        for (n = 0; n < m_NpcAnim.Length; ++n)
            m_NpcAnim[n].m_Speed = CTF.m_1;


        for (int Pass = 0; Pass < 2; ++Pass)
        {
            bool Judge = Pass == 0;
            CAnimator pAnimator = Judge ? m_LineJudgeAnimator[0] : m_CrowdAnimator[0];
            // Pass 0 reads the line-judge controller and pass 1 the crowd one. A missing animator
            // skips its pass and leaves those entries unmatched.
            if (pAnimator == null) continue;

            Animator Animator = pAnimator.m_Animator;
            AnimationClip[] All = Animator.runtimeAnimatorController.animationClips;

            for (n = 0; n < All.Length; ++n)
            {
                int a, b;

                int start = Judge ? (int)EAnimation.e_NpcAnim_JudgeBack : (int)EAnimation.e_NpcAnim_CrowdBoring;
                int end = Judge ? start + CCourt.es_Net_PoleWidth + 1 : (int)EAnimation.e_NpcAnim_End;
                // Judge clips are searched only from e_NpcAnim_JudgeBack up to the computed end,
                // and crowd clips from e_NpcAnim_CrowdBoring to e_NpcAnim_End. The first matching
                // value wins.
                for (a = start; a < end; ++a)
                {
                    AnimationClip pClip = All[n];
                    if (CPlayer.m_AllAnimName[a]!=null)
                        if (CPlayer.m_AllAnimName[a].EndsWith(pClip.name))
                        {
                            // Both passes index m_NpcAnim relative to e_NpcAnim_JudgeBack, so
                            // judge and crowd entries share one table.
                            b = a - (int)EAnimation.e_NpcAnim_JudgeBack;

                            m_NpcAnim[b].m_Num = (EAnimation)a;
                            m_NpcAnim[b].GetTotalTime(pClip);

                            break;
                        }
                }

                // a reaches end only when no name matched; the check then reports the clip's name.
                CAssert.Check(a < end, All[n].name);
            }
        }
    }

    /// <summary>
    /// Builds or reuses the court-line mesh for the current NoCorridor setting. Forced rebuilds it
    /// even when cached. The colour is applied on every call.
    /// </summary>
    internal void InitCourtLines(bool Forced = false)
    {
        bool NoCorridor = CToo.m_Ini.GetBool(m_IniSection, "NoCorridor", false);
        bool Seas = false;

        MeshRenderer Render;

        // One cached mesh object is kept for each NoCorridor value, so switching the setting
        // reuses the other one.
        m_Line3d = m_CourtLine[CToo.Index(NoCorridor)];

        if (m_Line3d != null && !Forced)
        {
            Render = m_Line3d.GetComponent<MeshRenderer>();
        }
        else
        {
            m_Line3d = m_CourtLine[CToo.Index(NoCorridor)] = new GameObject(m_CourtLinesMeshName[CToo.Index(NoCorridor)]);
            Object.DontDestroyOnLoad(m_Line3d);

            MeshFilter MeshFilter = m_Line3d.AddComponent<MeshFilter>();
            
            Mesh MeshFlat = new Mesh();
            MeshFilter.mesh = MeshFlat;
            MeshFlat.name = m_CourtLinesMeshName[CToo.Index(NoCorridor)];

            CreateTransparentLines(MeshFlat, NoCorridor);
           
            Render = m_Line3d.AddComponent<MeshRenderer>();
            // The line material is loaded once per slot and then shared by every line mesh built
            // here.
            if (m_LineMaterial[CToo.Index(Seas)] == null)
            {
                string s = "Courts/Models/Materials/CourtLine";

                if (Seas) s = s + "-Used";

                m_LineMaterial[CToo.Index(Seas)] = (Material)Resources.Load(s, typeof(Material));
            }

            Render.sharedMaterial = m_LineMaterial[CToo.Index(Seas)];

            Render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }


        Color Col = CMenu.GetColorFromHex(m_pCourtIni.GetString("Data", "LinesColor", "0xF0F0F0F0"));


        Material Material = Render.sharedMaterial;
        // This sets the colour on the shared material, so every renderer using it changes. A
        // LinesColor with alpha 0 hides the lines entirely.
        Material.color = Col;

        m_Line3d.SetActive(Col.a > 0);
    }

    /// <summary>
    /// Fills Lines with flat quads for the corridor strips and court lines. Each quad has four
    /// vertices (x from SizePres by k%2, z from SizeEnd by k/2) and two triangles. Positions are
    /// finally scaled by 0.01 from court units.
    /// </summary>
    internal void CreateTransparentLines(Mesh Lines, bool NoCorridor)
    {
        int i, j, k;

        // With corridors this gives 16 quads, which makes 64 vertices and 96 indices. With
        // NoCorridor it gives 12 quads, 48 vertices and 72 indices.
        int _NbLines = (5 - ((NoCorridor) ? 2 : 0)) * 2 + 4 + 2;

        Vector3[] Verticies = new Vector3[_NbLines * 4];
        Vector3[] Normals = new Vector3[_NbLines * 4];
        Vector2[] UVs = new Vector2[_NbLines * 4];
        int[] TrianglesPoints = new int[_NbLines * 2 * 3];

        float[] SizePres = new float[2]; float[] SizeEnd = new float[2];
        float UV1=0.875F;

        ///x=y /y=X /z=Z
        float[] GroundWidth = new float[] { es_GroundBaseLine, es_GroundServiceLine,
            es_GroundLaneInside.GetFloatChecked(), es_GroundLaneOutside.GetFloatChecked(), 1167, -1 };

        if(NoCorridor)
            GroundWidth[3] = es_GroundLaneInside.GetFloatChecked();

        // Line entries: the two x ends, the z position, and a flag. A flag of 0 pulls both x ends
        // inward by 5.25.
        int[][] LinesDesc = new int[][]
        { 
            new int[]{-4,4, 1,1}, //(0)
            new int[]{-3,3, 2,0} // (1)
        };

        // Corridor entries: the x position (0 for a strip centred on x 0), the two z ends, and a
        // flag for the edge adjustment.
        int[][] CorridorsDesc = new int[][]{ 
         new int[]{4,-1, 1,1}, //(0)
         new int[]{3,-1, 1,0}, //(1)
         new int[]{0,-2, 2,0}, //(2)
         new int[]{0,1, 5,0}, //(3)
         new int[]{0,-1, -5,0} //(4)
     };
        int[] pTriangles = new int[] { 0, 2, 1, 1, 2, 3 };

        // Gives 0.0625, 1 and 0. Each quad's u runs across the strip's width and v along its
        // length.
        float[] UVPos = new float[] { UV1/14, (1-UV1)*8, 0 };

        int TempIndex = 0; int TempIndex1 = 0;


        // ZOffset is 7.875. PitchOffset starts at (10.5 - 6.125) * 0.5 = 2.1875.
        float ZOffset = 7 + UV1;
        float PitchOffset=((5.25F*2)-(7-UV1))*0.5F;
        float ScreenHeight=Screen.height;

        if(m_SplitScreen== ESplitScreen.e_Yes )
            ScreenHeight*=0.5F;

        // Small screens thicken the lines. A 500-pixel-high view gives 7.875 * 0.5 = 3.9375. A
        // 1080-pixel view gives 0, and anything at 300 pixels or less is capped at 1.5 * 7.875.
        ScreenHeight=ZOffset *Mathf.Clamp((600-ScreenHeight)/(800-600),0,1.5F);
        GroundWidth[4]-=ScreenHeight;

        // Multisampling above 1 removes half a ZOffset, which can make the extra width negative.
        // At 1080 pixels it becomes -3.9375.
        if(m_pCourtIni.GetInt("Display","MultiSample")>1)
            ScreenHeight-=ZOffset*0.5F;

        PitchOffset+=ScreenHeight;

        #region Corridors
        for (j = 0; j < 2; ++j)
        {
            //corridors
            bool _ = j == 0;
            // The first side builds all five corridor entries and the other side only the first
            // two. The centred entries 2 to 4 are built once.
            int _Loop = _ ? 5 : 2;
            float _Side = _ ? 1F : -1F;

            for (i = 0; i < _Loop; ++i)
            {
                SizePres[0] = (CorridorsDesc[i][0] != 0 ? GroundWidth[Mathf.Abs(CorridorsDesc[i][0]) - 1] : 0) * _Side;
                SizePres[1] = 0;
                SizeEnd[0] = GroundWidth[Mathf.Abs(CorridorsDesc[i][1]) - 1];
                SizeEnd[1] = GroundWidth[Mathf.Abs(CorridorsDesc[i][2]) - 1];

                // With NoCorridor the outer corridor entry is skipped on both sides, matching the
                // smaller quad count.
                if (i == 0)
                    if (NoCorridor)
                        continue;

                #region Setting SizeEnd
                for (k = 0; k < 2; ++k)
                    if (CorridorsDesc[i][k + 1] < 0)
                        SizeEnd[k] *= -1;
                #endregion


                // A centred strip spans x from -(3.5 + PitchOffset) to +(3.5 + PitchOffset).
                if (CorridorsDesc[i][0] == 0)
                {
                    SizePres[0] = -3.5F - PitchOffset;
                    SizePres[1] = -SizePres[0];
                }
                else
                {
                    SizePres[1] = SizePres[0];

                    // An off-centre strip is ZOffset + PitchOffset wide, with the PitchOffset part
                    // on the outer side. With PitchOffset 2.1875 a strip at x -400 spans -402.1875
                    // to -392.125.
                    if (SizePres[0] < 0)
                    {
                        SizePres[0] -= PitchOffset;
                        SizePres[1] += ZOffset;
                    }
                    else
                    {
                        SizePres[0] -= ZOffset;
                        SizePres[1] += PitchOffset;
                    }
                }

                // Unflagged strips have both z ends moved toward the centre by PitchOffset - 7,
                // which widens them when PitchOffset is below 7.
                if (CorridorsDesc[i][3] == 0)
                {
                    for (k = 0; k < 2; ++k)
                    {
                        if (SizeEnd[k] < 0)
                            SizeEnd[k] += PitchOffset-7;
                        else
                            SizeEnd[k] -= PitchOffset-7;
                    }

                    // Only the entry whose far end uses index 5 swaps its two x edges.
                    if (CorridorsDesc[i][2] == 5)
                        CToo.Swap(ref SizePres[0], ref SizePres[1]);
                }

                // A strip whose z ends have opposite signs crosses the middle of the court. It is
                // split at z 0 into two quads, which the quad count assumes.
                bool Last = SizeEnd[0] * SizeEnd[1] < 0;
                int _Max = Last ? 2 : 1;
                int LastJ = -1;
                float Temp = SizeEnd[1];
                // LastJ marks the vertex row lying on the z 0 seam; the edge adjustment below
                // leaves that row alone. The first quad runs from the first end to 0, and the
                // second from 0 to the saved end.
                if (Last)
                {
                    SizeEnd[1] = 0;
                    LastJ = 1 - (0);
                }

                for (int _1 = 0; _1 < _Max; ++_1)
                {
                    for (k = 0; k < 4; ++k)
                    {
                        int _2 = k / 2;

                        Verticies[k + TempIndex].x = SizePres[k % 2];
                        Verticies[k + TempIndex].z = SizeEnd[_2];
                        Verticies[k + TempIndex].y = 0;
                        Normals[k + TempIndex] = Vector3.up;

                        UVs[k + TempIndex].x = UVPos[k % 2];
                        UVs[k + TempIndex].y = UVPos[k / 2];

                        // For flagged strips each vertex row is moved along z. The side chosen by
                        // the vertex's x edge and its sign of x is pulled toward the middle by
                        // PitchOffset, and the other side is pushed outward by ZOffset.
                        if (CorridorsDesc[i][3] != 0 && _2 != LastJ)
                        {
                            if (((k & 1) != 0) ^ Verticies[k + TempIndex].x > 0)
                            {
                                if (Verticies[k + TempIndex].z < 0)
                                    Verticies[k + TempIndex].z += PitchOffset;
                                else
                                    Verticies[k + TempIndex].z -= PitchOffset;
                            }
                            else
                            {
                                if (Verticies[k + TempIndex].z < 0)
                                    Verticies[k + TempIndex].z -= ZOffset;
                                else
                                    Verticies[k + TempIndex].z += ZOffset;
                            }
                        }


                        Verticies[k + TempIndex] *= 0.01F;
                    }

                    // Triangles (0, 2, 1) and (1, 2, 3) of each quad are offset by its first
                    // vertex index. TempIndex1 counts triangles, two per quad.
                    for (k = 0; k < 6; ++k)
                    {
                        TrianglesPoints[TempIndex1 * 3 + k] = (pTriangles[k] + TempIndex);
                    }

                    TempIndex += 4; TempIndex1 += 2;

                    if (Last)
                    {
                        SizeEnd[0] = 0; SizeEnd[1] = Temp; LastJ = 0;
                    }
                }
            }
            #endregion
            #region Lines
            // Two lines per side. The flagged line spans the outer lanes at the baseline, and the
            // unflagged one spans the inner lanes at the service line.
            for (i = 0; i < 2; ++i)
            {
                SizePres[0] = GroundWidth[Mathf.Abs(LinesDesc[i][0]) - 1];
                SizePres[1] = GroundWidth[Mathf.Abs(LinesDesc[i][1]) - 1];
                SizeEnd[0] = GroundWidth[Mathf.Abs(LinesDesc[i][2]) - 1] * _Side;
                SizeEnd[1] = 0;

                for (k = 0; k < 2; ++k)
                    if (LinesDesc[i][k] < 0)
                        SizePres[k] = -SizePres[k];

                // Lines are PitchOffset * 3 thick along z, with the thicker part toward the
                // court's middle. With PitchOffset 2.1875 a line at z -1000 spans -1002.1875 to
                // -995.625.
                SizeEnd[1] = SizeEnd[0];
                if (SizeEnd[0] < 0)
                {
                    SizeEnd[0] -= PitchOffset;
                    SizeEnd[1] += PitchOffset*2;
                }
                else
                {
                    SizeEnd[0] -= PitchOffset*2;
                    SizeEnd[1] += PitchOffset;
                }

                if (LinesDesc[i][3] == 0)
                {
                    for (k = 0; k < 2; ++k)
                    {
                        if (SizePres[k] < 0)
                            SizePres[k] += 5.25F;
                        else
                            SizePres[k] -= 5.25F;
                    }
                }

                for (k = 0; k < 4; ++k)
                {
                    Verticies[k + TempIndex].x = SizePres[k % 2];
                    Verticies[k + TempIndex].z = SizeEnd[k / 2];
                    Verticies[k + TempIndex].y = 0;
                    Normals[k + TempIndex] = Vector3.up;

                    UVs[k + TempIndex].x = UVPos[k / 2];
                    UVs[k + TempIndex].y = UVPos[k % 2];

                    // Flagged lines have their x ends moved only when corridors exist. The row
                    // chosen by k>=2 and the sign of z moves inward by ZOffset, and the other row
                    // outward by PitchOffset.
                    if (LinesDesc[i][3] != 0 && !NoCorridor)
                        if ((k >= 2) ^ Verticies[k + TempIndex].z > 0)
                        {
                            if (Verticies[k + TempIndex].x < 0)
                                Verticies[k + TempIndex].x += ZOffset;
                            else
                                Verticies[k + TempIndex].x -= ZOffset;
                        }
                        else
                        {
                            if (Verticies[k + TempIndex].x < 0)
                                Verticies[k + TempIndex].x -= PitchOffset;
                            else
                                Verticies[k + TempIndex].x += PitchOffset;
                        }

                    Verticies[k + TempIndex] *= 0.01F;
                }

                for (k = 0; k < 6; ++k)
                {
                    TrianglesPoints[TempIndex1 * 3 + k] = (pTriangles[k] + TempIndex);
                }

                TempIndex += 4; TempIndex1 += 2;
            }
        }
        #endregion
        // Both checks fail if the descriptors produced more or fewer quads than the count
        // allocated above.
        CAssert.Check(TempIndex == Verticies.Length, string.Empty);
        CAssert.Check(TempIndex1 * 3 == TrianglesPoints.Length, string.Empty);

        Lines.vertices = Verticies;
        Lines.normals = Normals;
        Lines.uv = UVs;
        Lines.SetIndices(TrianglesPoints, MeshTopology.Triangles, 0);
    }


    internal void LoadPlayerModel()
    {
        int _;

        for (_ = 0; _ < 4; ++_)
        {
            CPlayer pPlayer = m_Player[_];

            if (pPlayer.m_Info.Soul == 0)
                continue;

            // The model is loaded before the sweet spot is computed, since the computation depends
            // on the loaded skin and the 2.5D or 3D mode.
            pPlayer.LoadModel(false);
            pPlayer.LoadShadow(false);

            pPlayer.ComputeStrikeSweetSpot(); // skin + depends of 2.5/3D
        }
    }
    // ---------------------------------------------------------------------------------------------
    // Objects of the court shown at this level of detail (es_GetDefaultLod: the [Game] LOD setting); in 2D, what the
    // court picture already holds is not shown again. AlsoProps: the stadium props too
    internal void UpdateLod(int Lod = es_GetDefaultLod, bool AlsoProps = true)
    {
        // es_GetDefaultLod is a sentinel, so the real level is read from the game settings on each
        // call.
        if (Lod == es_GetDefaultLod)
            Lod = CGameTe.m_pDetailLevel.GetInt();

        bool In3d = m_Stadium.m_Mode == EStadiumMode.e_3d;
        if (m_AllObject != null)
        {
            foreach (SObject o in m_AllObject)
            {
                if (o.pObj == null || o.pObj.m_Obj == null)
                    continue;
                // Example: at Lod 2 the net (0), the umpire and the side judges (1) show, and
                // every entry with threshold 3 is hidden.
                bool Visible = Lod >= o.Lod;
                // Outside 3D the OnlyFor3D objects are hidden. The back-side ones are hidden when
                // their court end has the same sign as the camera's RenderSide.
                if (!In3d && (o.OnlyFor3D || (o.OnlyFor3dIfOnBackSide && o.Side * m_Cam.RenderSide > 0)))
                    Visible = false;
                o.pObj.SetActive(Visible);
            }
        }

        if (AlsoProps && m_Stadium.m_Desc != null && m_Stadium.m_Desc.m_Prop != null)
        {
            GameObject[] Prop = m_Stadium.m_Desc.m_Prop;
            for (int i = 0; i < Prop.Length; ++i)
                if (Prop[i] != null)
                    Prop[i].SetActive(i <= Lod);
        }
    }

    // ---------------------------------------------------------------------------------------------
    // Shadows cast as the shadow mode says (-1: the [3dEngine] Shadow setting, else the new mode)
    internal void UpdateShadow(int Mode)
    {
        // A negative Mode keeps the current global shadow mode and only reapplies it.
        if (Mode >= 0)
            CGameTe.m_ShadowMode = (EShadowMode)Mode;
        int ShadowMode = (int)CGameTe.m_ShadowMode;

        if (m_AllObject != null)
            foreach (SObject o in m_AllObject)
                if (o.pObj != null && o.pObj.m_Obj != null)
                    SetShadowCasting(o.pObj.m_Obj, ShadowMode >= o.ShadowLod);

        // Players cast shadows from e_Normal up, and animated crowd members only from
        // e_AllPlusCrowd.
        for (int i = 0; i < 4; ++i)
            if (m_Player[i].m_Info.Soul != ESoul.e_None && m_Player[i].m_Obj != null)
                SetShadowCasting(m_Player[i].m_Obj, ShadowMode >= (int)EShadowMode.e_Normal);

        for (int i = 0; i < m_CrowdAnimated.Length; ++i)
            if (m_CrowdAnimated[i] != null && m_CrowdAnimated[i].m_Obj != null)
                SetShadowCasting(m_CrowdAnimated[i].m_Obj, ShadowMode >= (int)EShadowMode.e_AllPlusCrowd);
    }

    internal static void SetShadowCasting(GameObject Obj, bool On)
    {
        // Inactive children are included, so hidden objects keep the right setting when they show
        // again.
        foreach (Renderer r in Obj.GetComponentsInChildren<Renderer>(true))
            r.shadowCastingMode = On ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    // ---------------------------------------------------------------------------------------------
    // What moves during a match: players, ball, helpers, officials, animated crowd (hidden for the 2D court picture)
    internal void ShowDynamicStuff(bool Show)
    {
        for (int i = 0; i < 4; ++i)
            if (m_Player[i].m_Info.Soul != ESoul.e_None && m_Player[i].m_Obj != null)
                m_Player[i].SetActive(Show);

        if (m_Ball.m_Obj != null)
            m_Ball.SetActive(Show && !m_Ball.m_Hidden);

        // Hiding turns all these helpers off. Showing turns only the chair umpire back on, and the
        // other helpers wait for their own code (such as SetDangerZone) to show them.
        CObject3D[] Helper = { m_BallShadow, m_BallTrace, m_BallPreview, m_DangerZone, m_ChairUmpire };
        foreach (CObject3D o in Helper)
            if (o != null && o.m_Obj != null && (!Show || o == m_ChairUmpire))
                o.SetActive(Show);

        CObject3D[][] Npc = { m_LineJudge, m_BallBoy, m_CameraMan, m_CrowdAnimated };
        foreach (CObject3D[] Group in Npc)
            foreach (CObject3D o in Group)
                if (o != null && o.m_Obj != null)
                    o.SetActive(Show);

        // Every NPC group was just activated, so UpdateLod runs to hide again what the detail
        // level or camera side excludes.
        if (Show)
            UpdateLod();
    }

    // ---------------------------------------------------------------------------------------------
    // The camera goes to the other end of the court
    internal void SwapCameraEnds()
    {
        m_Cam.RenderSide.Swap();
        // The default camera copies the new side so a reset keeps the swapped end.
        m_DefaultCam.RenderSide.Set(m_Cam.RenderSide);
        m_CamMulSide = -m_CamMulSide;
        CGameTe.UpdateCam3d();
        // Back-side objects depend on RenderSide, so visibility is recomputed.
        UpdateLod();
    }

    // ---------------------------------------------------------------------------------------------
    // The helper's zone where the ball will come to Player (his first rebound ahead on Player's side)
    internal void SetDangerZone(CPlayer Player)
    {
        // Nothing is drawn while m_Prediction is set, and the zone keeps its last state.
        if (m_DangerZone == null || m_Prediction)
            return;
        // The zone shows only when the ball travels toward Player's side (m_GoSide times m_Side is
        // positive) and a rebound step exists (not -1).
        bool Show = !m_HideDangerZone && m_Ball.m_GoSide * Player.m_Side > 0 && m_Ball.m_ReboundStep[0] != -1;
        if (Show)
            m_DangerZone.SetPos(new Vector3(m_Ball.m_ReboundPos.x.GetFloatChecked(), m_Ball.m_ReboundPos.y.GetFloatChecked(), es_MarkZf));
        m_DangerZone.SetActive(Show);
    }

    internal void ClearDangerZone()
    {
        if (m_DangerZone != null && m_DangerZone.m_Obj != null)
            m_DangerZone.SetActive(false);
    }

    // ---------------------------------------------------------------------------------------------
    // The crowd is drawn (3D stadium with people in it)
    internal bool CrowdVisible()
    {
        // The first crowd animator exists only after InitRendering built the crowd, so its
        // presence is one of the tests.
        return m_Stadium.m_Mode == EStadiumMode.e_3d && m_Stadium.m_Desc != null && m_Stadium.m_CrowdDensity > 0 && m_CrowdAnimator[0] != null;
    }

    // ---------------------------------------------------------------------------------------------
    // Game time of the officials and the crowd groups: their sprite states go on by DeltaTime seconds
    internal void AnimateAllNPC(float DeltaTime)
    {
        // Speed is measured in game frames. For example, if a frame lasts 1/60 s, a DeltaTime of
        // 1/30 s gives a Speed of 2.
        CTooFloat Speed = CTooFloat.NewChecked(DeltaTime) / CGameTe.m_SecondByFrame;
        for (int i = 0; i < m_SpriteState.Length; ++i)
        {
            CSpriteState State = m_SpriteState[i];
            // States with no animation, or below the NPC range, are left alone.
            if (State.m_Anim == EAnimation.es_None || (int)State.m_Anim < (int)EAnimation.e_NpcAnim_JudgeBack)
                continue;
            CAnim3D Anim = m_NpcAnim[CSpriteState.GetNpcAnimIndex(State.m_Anim)];
            // A total time of 0 means InitNpcAnim matched no clip for this animation.
            if (Anim.m_TotalTimeTF == 0)
                continue;
            if (State.Anim3d(m_NpcAnim, Speed, EAnimation.e_NpcAnim_JudgeBack) == EAnimResult.e_AR_Finished)
            {
                // Looping animations restart. Others hold at their end, which is negative time for
                // negative speed because those play backward.
                if (Anim.m_Looping)
                    State.SetAnim3d(State.m_Anim, false);
                else
                    State.m_CurrentTime = Anim.m_Speed >= 0 ? Anim.m_TotalTimeTF : -Anim.m_TotalTimeTF;
            }
        }
    }

    // Real time of the officials' and the crowd's animators, and of the chair umpire's head following the ball
    internal void AnimateUnityAllNPC(float DeltaTime)
    {
        for (int i = 0; i < m_LineJudgeAnimator.Length; ++i)
        {
            if (m_LineJudgeAnimator[i] == null)
                continue;
            // Line judge i uses sprite state i.
            m_SpriteState[i].m_AnimStart.Process(m_LineJudgeAnimator[i], DeltaTime);
            m_LineJudgeAnimator[i].Update(DeltaTime);
        }

        if (CrowdVisible())
        {
            for (int i = 0; i < m_CrowdAnimator.Length; ++i)
            {
                if (m_CrowdAnimator[i] == null)
                    continue;
                // Crowd animator i uses sprite state 10 + i, after the line judges' states.
                m_SpriteState[10 + i].m_AnimStart.Process(m_CrowdAnimator[i], DeltaTime);
                m_CrowdAnimator[i].Update(DeltaTime);
            }
        }

        if (m_ChairUmpireHead != null && m_ChairUmpire != null)
        {
            Vector3 Target = Vector3.zero;
            if (!m_Ball.m_Hidden)
            {
                // Unity positions are multiplied by 100 and y and z are swapped to match
                // LookToBall's court space, where z is up.
                Vector3 Head = m_ChairUmpireHead.position * 100f, Front = m_ChairUmpire.m_Transform.forward;
                CToo.Swap<float>(ref Head.y, ref Head.z);
                CToo.Swap<float>(ref Front.y, ref Front.z);
                Vector3 HeadFront = Head + Front;
                float Dx, Dy;
                // The head is passed as both head and neck, so the turn is measured from the
                // umpire's facing.
                LookToBall(ref Head, ref HeadFront, ref Head, ref HeadFront, out Dx, out Dy, 1f);
                // When the ball is hidden the target stays zero and the head returns to its base
                // rotation.
                Target = new Vector3(Dx, Dy, 0) * Mathf.Rad2Deg;
            }
            // Each angle moves at most 180 degrees per second, so a 90 degree turn takes half a
            // second.
            for (int k = 0; k < 2; ++k)
                m_ChairUmpireHeadCurrentRotation[k] = Mathf.MoveTowards(m_ChairUmpireHeadCurrentRotation[k], Target[k], 180f * DeltaTime);
            // Yaw turns about world up and pitch about the umpire's right axis, both applied on
            // top of the rotation recorded at load.
            m_ChairUmpireHead.rotation = Quaternion.AngleAxis(-m_ChairUmpireHeadCurrentRotation.y, Vector3.up)
                * Quaternion.AngleAxis(-m_ChairUmpireHeadCurrentRotation.x, m_ChairUmpire.m_Transform.right) * m_ChairUmpireHeadBaseRotation;
        }
    }

    // The seated crowd moves its arms as the animated person of its group
    internal void ApplyCrowdAnim()
    {
        // Runs only while the stadium is applauding, the static crowd zones exist and the crowd is
        // visible.
        if (!m_Stadium.m_Applauding || m_Stadium.m_ZoneStatic == null || !CrowdVisible())
            return;
        foreach (CStadium.CStaticZone Zone in m_Stadium.m_ZoneStatic)
        {
            if (Zone == null || Zone.m_CrowdPerson == null)
                continue;
            foreach (CStadium.SCrowdPerson Person in Zone.m_CrowdPerson)
            {
                if (Person == null || !Person.Active)
                    continue;
                // Each seated person copies the arm rotations of one of the animated members,
                // chosen by AnimGroup modulo the animator count.
                CCrowdAnimator Group = m_CrowdAnimator[Person.AnimGroup % m_CrowdAnimator.Length];
                if (Group == null)
                    continue;
                for (int k = 0; k < 2; ++k)
                    if (Person.m_Arm[k] != null && Group.m_Arm[k] != null)
                        Person.m_Arm[k].localRotation = Group.m_Arm[k].localRotation;
            }
        }
    }

    // ---------------------------------------------------------------------------------------------
    // Angles (radians) to turn a head at HeadPos, looking to HeadTangent, toward the ball (court space): Dx up, Dy
    // to the left from the body's front (the neck's); true when the ball is further aside than the head can turn,
    // the more SweepCoeff the further it turns
    internal bool LookToBall(ref Vector3 HeadPos, ref Vector3 HeadTangent, ref Vector3 NeckPos, ref Vector3 NeckTangent, out float Dx, out float Dy, float SweepCoeff)
    {
        // The ref vectors are read only and never written.
        Vector3 ToBall = CTF.GetVec3(m_Ball.m_Pos) - HeadPos;
        Vector3 Front = NeckTangent - NeckPos, Look = HeadTangent - HeadPos;

        // Signed angle on the ground plane from the body's front to the ball, as atan2 of the
        // cross and dot products. A front of (1, 0) and the ball at (0, 1) give +90 degrees.
        Dy = Mathf.Atan2(Front.x * ToBall.y - Front.y * ToBall.x, Front.x * ToBall.x + Front.y * ToBall.y);
        // Dx is the ball's elevation minus the head's current elevation, clamped to 0.8 radians
        // (about 46 degrees) either way.
        Dx = Mathf.Atan2(ToBall.z, Mathf.Sqrt(ToBall.x * ToBall.x + ToBall.y * ToBall.y))
            - Mathf.Atan2(Look.z, Mathf.Sqrt(Look.x * Look.x + Look.y * Look.y));
        Dx = Mathf.Clamp(Dx, -0.8f, 0.8f);

        // The turn limit runs from 60 degrees at SweepCoeff 0 to 90 degrees at 1, so 0.5 allows 75
        // degrees. Beyond it Dy is held at the limit with its sign.
        float MaxTurn = Mathf.Lerp(60f, 90f, Mathf.Clamp01(SweepCoeff)) * Mathf.Deg2Rad;
        if (Mathf.Abs(Dy) <= MaxTurn)
            return false;
        Dy = Mathf.Sign(Dy) * MaxTurn;
        return true;
    }
}
