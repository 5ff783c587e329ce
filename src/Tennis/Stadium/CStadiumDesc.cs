/*
 * Describes one stadium scene and feeds its data to the shared CStadium held by CGameTe.m_Court.
 * Start caches the TextMeshPro boards for serve speed, speed unit and match time. Unless the
 * object is a coach centre or boards-only scene, Start also registers itself as the stadium's
 * description, loads the court texture, tints or hides the ad sign, adjusts shadow light masks and
 * indexes props. SetText later pushes values to those boards, writing only what changed. The
 * editor buttons FindAllSeats and PrintInfo bake seat zones from the m_SeatRoot hierarchy, and
 * GenerateCrowd turns them into animated and static crowd instances under two roots kept on the
 * stadium.
 */
using UnityEngine;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.PostProcessing;

public class CStadiumDesc : MonoBehaviour
{
    /// <summary>
    /// One crowd spot, with its position in this object's local space and its Y rotation in
    /// degrees, as baked by FindAllSeats.
    /// </summary>
    [System.Serializable]
    public class CSeat
    {
        public Vector3      m_Pos;
        public float        m_AngY;
    }
    /// <summary>
    /// Seats found under one child of m_SeatRoot; m_Level is the first digit in that child's name,
    /// or -1 when there is none, and GenerateCrowd uses near density only for level 1.
    /// </summary>
    [System.Serializable]
    public class CSeatZone
    {
        public GameObject   m_Root;
        public int          m_Level;
        public CSeat[]      m_Seat;
    }
    /// <summary>
    /// e_CoachCenter skips all of Start, e_Boards stops Start after the board texts are cached, and
    /// e_Indoor puts crowd objects on the "InDark" layer.
    /// </summary>
    public enum EType { e_Outdoor, e_Indoor, e_Boards, e_CoachCenter }
    public int                          m_GroundMatOut;
    public int                          m_GroundMatIn = 1;
    public float                        m_Radius = 100.0f;
    public GameObject                   m_Ground;
    public GameObject                   m_Sign;
    public GameObject                   m_SeatRoot;
    public GameObject                   m_Extra;
    public Material                     m_Material;
    public Material                     m_AdsMaterial;
    public GameObject[]                 m_ServeSpeed;
    public GameObject[]                 m_SpeedUnit;
    public GameObject[]                 m_MatchTime;
    /// <summary>
    /// Defaults to an empty array so the mask loop in Start runs zero times when nothing is
    /// assigned.
    /// </summary>
    public Light[]                      m_ShadowingLight = new Light[0];
    public float                        m_ColorScale = 1.0f;
    /// <summary>
    /// Local axis of a seat mesh pivot that points the way a seated person faces; FindAllSeats
    /// turns it into a yaw angle.
    /// </summary>
    public Vector3                      m_SeatForward = new Vector3(-1, 0, 0);
	/// <summary>
	/// Only y and z are read, for 'b' row seats: z pushes each spot along the facing direction and
	/// y is added to its height.
	/// </summary>
	public Vector3	m_PlaneSeatDelta = new Vector3(0.0f, -0.02f, +0.05f);
    public EType                        m_Type;
    public PostProcessingProfile	    m_PostProcessingProfile;
		/// <summary>
		/// Index 0 is the front judge and index 1, when present, the back one; GetLineJudgeDepth
		/// and GetLineJudgeWidth read their world positions.
		/// </summary>
		public Transform[]                  m_LineJudge;
    internal TextMeshPro[]              m_ServeSpeedText;
    internal TextMeshPro[]              m_SpeedUnitText;
    internal TextMeshPro[]              m_MatchTimeText;
    /// <summary>
    /// Static, so every instance shares the unit texts, which are loaded once by the first Start
    /// that gets past the coach-centre check.
    /// </summary>
    private static CCodeText            m_pMph;
    private static CCodeText            m_pKmh;
    [Tooltip("If a chair pivot hasn't been correctly rotated in 3DS Max (and thus gives a forward vector going up or down), then use this forward instead")]
    public Vector3                      m_SeatRotatedForward = new Vector3(-1, 0, 0);
    public float                        m_SeatB_RotY = -45.0f;
    public int                          m_NbChairPerRow = 1;
    public CSeatZone[]                  m_SeatZone = new CSeatZone[0];
    public string                       PlaneSeatContains = string.Empty;
    public GameObject[]                 m_Prop;
    /// <summary>
    /// One array per m_Prop entry, holding one CStadiumProp per child of that entry; the slot stays
    /// null where the entry is null.
    /// </summary>
    internal CStadiumProp[][]           m_PropDesc;
    /// <summary>
    /// Captured from RenderSettings in Start, before anything else can change the scene lighting.
    /// </summary>
    internal float                      m_AmbientIntensity;
    internal float                      m_ReflectionIntensity;
    /// <summary>
    /// Last values written by SetText; a call whose value equals the stored one skips that board.
    /// </summary>
    private int                         m_PrevSpeed = -1;
    private int                         m_PrevMph = -1;
    private string                      m_PrevMatchTime = string.Empty;


    private void Start()
    {
        // A coach centre has no boards and is never registered as the stadium's description.
        if (m_Type == EType.e_CoachCenter)
            return;

        // Guarded by the static field, so the lookup happens only once across all stadium
        // instances.
        if (m_pMph == null)
        {
            m_pMph              = CMenuManagerSys.GetCodeText("SpeedMphBoard", true);
            m_pKmh              = CMenuManagerSys.GetCodeText("SpeedKmhBoard", true);
        }
        // Each entry must carry a TextMeshPro, because the GetComponent result is used with no
        // null check; the same holds for the two loops below.
        if (m_ServeSpeed != null)
        {
            m_ServeSpeedText	= new TextMeshPro[m_ServeSpeed.Length];
            for (int i = 0; i < m_ServeSpeed.Length; ++i)
            {
                m_ServeSpeedText[i] = m_ServeSpeed[i].GetComponent<TextMeshPro>();
                m_ServeSpeedText[i].enableCulling = true;
            }
        }
        if (m_SpeedUnit != null)
        {
            m_SpeedUnitText     = new TextMeshPro[m_SpeedUnit.Length];
            for (int i = 0; i < m_SpeedUnit.Length; ++i)
            {
                m_SpeedUnitText[i] = m_SpeedUnit[i].GetComponent<TextMeshPro>();
                m_SpeedUnitText[i].enableCulling = true;
            }
        }
        if (m_MatchTime != null)
        {
            m_MatchTimeText     = new TextMeshPro[m_MatchTime.Length];
            for (int i = 0; i < m_MatchTime.Length; ++i)
            {
                m_MatchTimeText[i] = m_MatchTime[i].GetComponent<TextMeshPro>();
                m_MatchTimeText[i].enableCulling = true;
            }
        }

        // A boards-only scene needs nothing beyond the cached texts.
        if (m_Type == EType.e_Boards)
            return;

        CStadium S          = CGameTe.m_Court.m_Stadium;
        // From here on, other code reaching the stadium through S.m_Desc sees this instance.
        S.m_Desc            = this;
        m_AmbientIntensity  = RenderSettings.ambientIntensity;
        m_ReflectionIntensity = RenderSettings.reflectionIntensity;
        if (m_Material != null)
        {
            // For example, with Skin "Night" and a material named "Clay", the texture loaded is
            // "Courts/Textures/Night/Clay"; with no Skin key it is "Courts/Textures/Clay". The
            // texture is set on the shared material, and OnDestroy clears it again.
            string path = "Courts/Textures/";
            string Skin = CToo.m_Ini.GetString(S.m_IniSection, "Skin", null);
            if (Skin != null)
                path += Skin + "/";
            path += m_Material.name;
            m_Material.SetTexture(CImage.m_MainTextureId, CGui.LoadTexture(path));
        }
        if (m_Sign != null)
        {
            // The sign's shared material overrides any assigned m_AdsMaterial, so the tint below
            // reaches every renderer that shares that material.
            m_AdsMaterial   = m_Sign.GetComponent<MeshRenderer>().sharedMaterial;
        }
        if (m_AdsMaterial != null)
        {
            // When the key is missing the colour is "0xFFFFFFFF", and a plain "0" is passed on as
            // "0x0". A zero alpha hides the sign instead of tinting it, but when there is no sign
            // object the colour is always applied.
            string SignColor= CToo.m_Ini.GetString(S.m_IniSection, "SignColor", "0xFFFFFFFF");
            Color color     = CMenu.GetColorFromHex(SignColor != "0" ? SignColor : "0x0");
            if ((color.a > 0) || (m_Sign == null))
                m_AdsMaterial.color = color;
            else
                m_Sign.SetActive(false);
        }
        if (m_ShadowingLight != null)
        {
            // Each shadowing light stops lighting the Menu3D layer and always includes the Player
            // layer, whatever mask it had in the scene.
            int NotMenu   = ~(1 << LayerMask.NameToLayer("Menu3D"));
            int IsPlayer  = (1 << LayerMask.NameToLayer("Player"));

            for (int i = 0; i < m_ShadowingLight.Length; ++i)
            {
                m_ShadowingLight[i].cullingMask	&= NotMenu;
                m_ShadowingLight[i].cullingMask	|= IsPlayer;
            }
        }

        GetPropList(m_Prop);
    }


    /// <summary>
    /// Replaces m_Prop with the given roots and rebuilds m_PropDesc from their direct children. Any
    /// child without a CStadiumProp gets one added, so every slot of a non-null root is filled. A
    /// null argument leaves both fields unchanged.
    /// </summary>
    internal void GetPropList(GameObject[] AllPropLOD)
    {
        if (AllPropLOD != null)
        {
            m_Prop          = AllPropLOD;
            m_PropDesc      = new CStadiumProp[AllPropLOD.Length][];
            for (int i = 0; i < m_PropDesc.Length; ++i)
            {
                // All LODs are optional
                if (AllPropLOD[i] == null)
                    continue;
                Transform p     = AllPropLOD[i].transform;
                m_PropDesc[i]   = new CStadiumProp[p.childCount];
                for (int j = 0; j < p.childCount; ++j)
                {
                    Transform t = p.GetChild(j);
                    m_PropDesc[i][j]   = t.GetComponent<CStadiumProp>();
                    // t may not have a PropDesc script (new level editor object), so add a CStadiumProp so we can still access it
                    if (m_PropDesc[i][j] == null)
                        m_PropDesc[i][j]     = t.gameObject.AddComponent<CStadiumProp>();
                }
            }
        }

    }


    /// <summary>
    /// Gives every TextMeshPro under this object the given material, both on its renderer and as
    /// its font material. It then sorts the boards into slots by name: index 0 for the 'b' names
    /// and index 1 for the 'f' names. The arrays are always rebuilt with two slots, so a name that
    /// is not found leaves a null slot, which CopyLocationToSymmetry does not allow for serve speed
    /// or match time. Unknown names are warned about but still get the material.
    /// </summary>
    internal void FindBoards(Material TextMaterial)
    {
        TextMeshPro[] TMPs  = GetComponentsInChildren<TextMeshPro>();
        m_ServeSpeed        = new GameObject[2];
        m_SpeedUnit         = new GameObject[2];
        m_MatchTime         = new GameObject[2];
        for (int i = 0; i < TMPs.Length; ++i)
        {
            GameObject go       = TMPs[i].gameObject;
            Renderer rd         = TMPs[i].GetComponent<Renderer>();

            rd.material         = TextMaterial;
            TMPs[i].fontMaterial= TextMaterial;
            // Lower-casing lets "ServeSpeedB" and "servespeedb" land in the same case.
            switch (go.name.ToLowerInvariant())
            {
                case "servespeedb":
                    m_ServeSpeed[0] = go;
                break;
                case "servespeedf":
                    m_ServeSpeed[1] = go;
                break;
                case "servespeedb-unit":
                    m_SpeedUnit[0]  = go;
                break;
                case "servespeedf-unit":
                    m_SpeedUnit[1]  = go;
                break;
                case "matchtimeb":
                    m_MatchTime[0]  = go;
                break;
                case "matchtimef":
                    m_MatchTime[1]  = go;
                break;
                default:
                    Debug.LogWarningFormat("InfoBoard {0} is unknown", go.name);
                break;
            }
        }

        // Only the serve speed and match time boards are repositioned; the unit boards are left
        // where they are.
        CopyLocationToSymmetry(m_ServeSpeed);
        CopyLocationToSymmetry(m_MatchTime);
    }


    /// <summary>
    /// Moves the parent of the back board to the front board parent's position mirrored through the
    /// local origin in X and Z, keeping Y, and turns it 180 degrees about Y. For example, a front
    /// parent at (3, 2, 10) puts the back parent at (-3, 2, -10). Both slots must be set.
    /// </summary>
    internal void CopyLocationToSymmetry(GameObject[] Board)
    {
        Transform Front         = Board[1].transform.parent;
        Transform Back          = Board[0].transform.parent;

        Vector3 LocalDir        = Front.localPosition;  // Direction from CourtCoach to TV screen
        LocalDir.x              = -LocalDir.x;
        LocalDir.z              = -LocalDir.z;
        Back.localPosition      = LocalDir;
        Back.localRotation      = Front.localRotation * Quaternion.Euler(0, 180, 0);
    }

    /// <summary>
    /// Return child transform who name matches the 'partial' string
    /// </summary>
    internal static Transform PartialFindInChildren(Transform t, string PartialMatch, bool WarnIfNotFound = true)
    {
        // Searches depth first and tests the node itself before its children. The recursive calls
        // pass false, so only the outermost call logs a warning when nothing matches.
        if (t.name.Contains(PartialMatch))
            return t;
        for (int i = 0; i < t.childCount; ++i)
        {
            Transform res   = PartialFindInChildren(t.GetChild(i), PartialMatch, false);
            if (res != null)
                return res;
        }

        if (WarnIfNotFound)
            Debug.LogWarningFormat("Didn't find partial name '{0}' in {1}\n", PartialMatch, t.name);
        return null;
    }


    /// <summary>
    /// Builds or refreshes the crowd for every baked seat, with random draws seeded by
    /// S.m_CrowdSeed. Each seat always uses five draws in the same order, active or not. Animated
    /// instances are kept between calls unless Init destroys the roots. The static copies are
    /// re-instantiated on every call and merged per zone by CCombineChildren.
    /// </summary>
    internal void GenerateCrowd(bool Init)
    {
        CCourt Court        = CGameTe.m_Court;
        CStadium S          = Court.m_Stadium;
        CRandom rand        = new CRandom();

        rand.SetSeed(S.m_CrowdSeed);

        int TotalSpotNeeded = 0;
        for (int iZone = 0; iZone < m_SeatZone.Length; ++iZone)
            TotalSpotNeeded += m_SeatZone[iZone].m_Seat.Length;

        // The person array is only reallocated when the seat count changes; with the same count,
        // Init clears each entry instead, and without Init the entries keep their instances.
        if (S.m_CrowdPerson == null || TotalSpotNeeded != S.m_CrowdPerson.Length)
            S.m_CrowdPerson = new CStadium.SCrowdPerson[TotalSpotNeeded];
        else if (Init)
        {
            for (int i = 0; i < S.m_CrowdPerson.Length; ++i)
                S.m_CrowdPerson[i].Clear();
        }

        // Init throws away both roots, so the block below recreates them together with a fresh
        // m_ZoneStatic.
        if (Init && S.m_CrowdRootAnimated != null)
        {
            Destroy(S.m_CrowdRootAnimated);
            S.m_CrowdRootAnimated       = null;
            Destroy(S.m_CrowdRootStatic);
            S.m_CrowdRootStatic         = null;
        }
        
        // The new roots have no parent, so copying this object's local transform places them where
        // the stadium is; seat positions are local to this object.
        if (S.m_CrowdRootAnimated == null)
        {
            S.m_CrowdRootAnimated       = new GameObject("CrowdRoot");
            S.m_CrowdRootAnimated.transform.localPosition = transform.localPosition;
            S.m_CrowdRootAnimated.transform.localRotation = transform.localRotation;
            S.m_CrowdRootAnimated.transform.localScale = transform.localScale;
            S.m_CrowdRootStatic         = new GameObject("CrowdRootStatic");
            S.m_CrowdRootStatic.transform.localPosition = transform.localPosition;
            S.m_CrowdRootStatic.transform.localRotation = transform.localRotation;
            S.m_CrowdRootStatic.transform.localScale = transform.localScale;
            S.m_ZoneStatic              = new CStadium.CStaticZone[m_SeatZone.Length];
        }

        Transform Root      = S.m_CrowdRootAnimated.transform;
        Transform RootStatic= S.m_CrowdRootStatic.transform;
        int iSpot           = 0;
        // Layer 0 is Unity's Default layer, used for every type except indoor.
        int CrowdLayer      = (m_Type == EType.e_Indoor ? LayerMask.NameToLayer("InDark") : 0);

        // The shared stopwatch is reset once and started only around each Combine call, so the
        // logged total covers merging alone.
        CStopwatch Watch    = CToo.m_StopWatch;
        Watch.Reset();

        // Templates are indexed [type][state][gender][character]. State 0 templates are always
        // active, the others only while the stadium is applauding, and the layer set here is
        // carried by the copies made from them.
        for (int iType = 0; iType < Court.m_pCrowdType.Length; ++iType)
        {
            for (int iState = 0; iState < Court.m_pCrowdType[iType].Length; ++iState)
            {
                for (int iGender = 0; iGender < Court.m_pCrowdType[iType][iState].Length; ++iGender)
                {
                    for (int iChar = 0; iChar < Court.m_pCrowdType[iType][iState][iGender].Length; ++iChar)
                    {
                        CObject3D o = Court.m_pCrowdType[iType][iState][iGender][iChar];
                        if (o != null)
                        {
                            CToo.SetLayerRecursively(o.m_Obj.transform, CrowdLayer);
                            o.SetActive(S.m_Applauding || iState == 0);
                        }
                    }
                }
            }
        }

        for (int iZone = 0; iZone < m_SeatZone.Length; ++iZone)
        {
            CSeatZone SZ                    = m_SeatZone[iZone];
            // For example, m_CrowdDensity 0.8 with an ini value of 50 gives 0.4, the threshold
            // each seat's draw is compared against; every level other than 1, including -1, reads
            // CrowdDensityFar.
            float Density                   = S.m_CrowdDensity * CToo.m_Ini.GetFloat("Stadium", SZ.m_Level != 1 ? "CrowdDensityFar" : "CrowdDensityNear") / 100;
            // Never changed below, so only the first crowd type's templates are instantiated.
            int Type                        = 0;
            CStadium.CStaticZone ZS;
            Transform ZoneStaticRoot;
            CCombineChildren Combine;

            // On the first pass a static root is created under RootStatic with a combiner that
            // destroys its children once merged. On later passes the old children are removed with
            // DestroyImmediate, so Combine only sees the copies made in this call.
            if (S.m_ZoneStatic[iZone] == null)
            {
                ZS								= S.m_ZoneStatic[iZone] = new CStadium.CStaticZone(SZ);
                ZoneStaticRoot					= S.m_ZoneStatic[iZone].m_Root.transform;
                ZoneStaticRoot.SetParent(RootStatic, false);
                ZoneStaticRoot.localRotation	= Quaternion.identity;
                Combine							= ZS.m_Root.AddComponent<CCombineChildren>();
                Combine.destroyAfterOptimized	= true;
                if (m_Type == EType.e_Indoor)
                    S.m_ZoneStatic[iZone].m_Root.layer = CrowdLayer;
            }
            else
            {
                ZS                              = S.m_ZoneStatic[iZone];
                ZoneStaticRoot                  = ZS.m_Root.transform;
                Combine                         = ZS.m_Root.GetComponent<CCombineChildren>();
                for (int i = ZoneStaticRoot.childCount - 1; i >= 0; --i)
                    DestroyImmediate(ZoneStaticRoot.GetChild(i).gameObject);
            }
            Combine.m_LightProbeUsage		= LightProbeUsage.Off;
            for (int iSeat = 0; iSeat < SZ.m_Seat.Length; ++iSeat)
            {
                if (S.m_CrowdPerson[iSpot] == null)
                    S.m_CrowdPerson[iSpot]  = new CStadium.SCrowdPerson();
                // The same person object is stored in the stadium-wide array at iSpot, which runs
                // across all zones in order, and in the zone's own array at the seat index.
                CStadium.SCrowdPerson CP    = ZS.m_CrowdPerson[iSeat] = S.m_CrowdPerson[iSpot++];

                CSeat Seat                  = SZ.m_Seat[iSeat];
                // Drawn for inactive seats too, keeping every later seat's draws in the same
                // sequence.
                float Variety               = rand.GetGaussianNumber(0.075f, 0.025f, 1);

                CP.Active                   = (rand.Get() < Density);
                CP.Female                   = (rand.Get() < 0.45f);
                // CharNum indexes the template list of a gender, so each list must be long enough
                // for any value rand.Get(8) returns.
                CP.CharNum                  = (byte)rand.Get(8);
                CP.AnimGroup                = (byte)rand.Get(4);

                if (CP.Active)
                {
                    // Created once per person and then reused; a reused instance is not moved to
                    // the seat's position again.
                    if (CP.m_Transform == null)
                    {
                        Quaternion QuatY    = Quaternion.Euler(0, Seat.m_AngY, 0);
                        GameObject o        = Instantiate(Court.m_pCrowdType[Type][0][CToo.Index(CP.Female)][CP.CharNum].m_Obj, Root);
                        CP.m_Transform       = o.transform;
                        CP.m_Transform.localPosition = Seat.m_Pos;
                        CP.m_Transform.localRotation = QuatY;
                        CP.m_Transform.localScale		= new Vector3(Variety, Variety, Variety);
                        CP.m_SkinRenderer	= CP.m_Transform.GetComponentInChildren<SkinnedMeshRenderer>();
                        // The exact Bip01 path is tried first; if the left clavicle is missing
                        // there, both arms are looked up by partial name, which warns when nothing
                        // is found.
                        CP.m_Arm[0]			= o.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 L Clavicle/");
                        if (CP.m_Arm[0] == null)
                        {
                            CP.m_Arm[0]		= PartialFindInChildren(o.transform, "L Clavicle");
                            CP.m_Arm[1]		= PartialFindInChildren(o.transform, "R Clavicle");
                        }
                        else
                            CP.m_Arm[1]		= o.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/");
                    }
                    if (CP.m_StaticTransform == null)
                    {
                        // The static copy uses state 1 templates and takes the animated instance's
                        // rotation and scale, which always exists here because the person is
                        // active.
                        GameObject o        = Instantiate(Court.m_pCrowdType[Type][1][CToo.Index(CP.Female)][CP.CharNum].m_Obj, ZoneStaticRoot);
                        Transform t         = o.transform;
                        CP.m_StaticTransform= t;
                        t.localPosition     = Seat.m_Pos;
                        t.localRotation     = CP.m_Transform.localRotation;
                        t.localScale        = CP.m_Transform.localScale;
                    }
                }
                // The skinned, animated body is shown only while the person is active and the
                // crowd is applauding; otherwise the static copy stands in.
                if (CP.m_Transform != null)
                    CP.SetSkinnedActive(CP.Active && S.m_Applauding);
                if (CP.m_StaticTransform != null)
                {
                    CP.m_StaticTransform.gameObject.SetActive(CP.Active);
                    // The reference is dropped because the combiner consumes the copy, which is
                    // why a new one is made on every call.
                    CP.m_StaticTransform= null;
                }
            }
            Watch.Start();
            Combine.Combine();
            Watch.Stop();
            // Cleared after merging, since any earlier renderer reference no longer matches the
            // combined result.
            ZS.m_Renderer		            = null;
        }
        Debug.LogFormat("\tTotal Crowd Combine Time = {0}ms\n", Watch.GetElapsedMs());
        // Every baked seat must have consumed exactly one person entry.
        CAssert.Check(iSpot == TotalSpotNeeded);
    }


    private void OnDestroy()
    {
        // The texture was set on the shared material asset in Start, so it is cleared when this
        // object goes away.
        if (m_Material != null)
            m_Material.SetTexture(CImage.m_MainTextureId, null);
    }


    /// <summary>
    /// Writes each board only when its value differs from the last one written; boards whose text
    /// arrays were never built by Start are skipped.
    /// </summary>
    internal void SetText(int Speed, bool Mph, string MatchTime)
    {
        if (m_ServeSpeedText != null && Speed != m_PrevSpeed)
        {
            // In .NET, the "#" format prints nothing for zero, so 95 becomes " 95" and 0 becomes
            // three spaces.
            string Value		= Speed.ToString("#").PadLeft(3);
            m_PrevSpeed			= Speed;
            for (int i = 0; i < m_ServeSpeedText.Length; ++i)
                m_ServeSpeedText[i].text = Value;
        }

        // Depends on m_pMph and m_pKmh, which Start loads.
        if (m_SpeedUnitText != null && CToo.Index(Mph) != m_PrevMph)
        {
            string Value		= Mph ? m_pMph.GetText(false) : m_pKmh.GetText(false);
            m_PrevMph			= CToo.Index(Mph);
            for (int i = 0; i < m_SpeedUnitText.Length; ++i)
                m_SpeedUnitText[i].text = Value;
        }

        if (m_MatchTimeText != null && MatchTime != m_PrevMatchTime)
        {
            m_PrevMatchTime		= MatchTime;
            for (int i = 0; i < m_MatchTime.Length; ++i)
                m_MatchTimeText[i].text = MatchTime;
        }
    }


    /// <summary>
    /// Returns the absolute world z of the chosen judge times 100; a judge at z = -18.5 gives 1850,
    /// the same as the default. The back judge is used only when asked for and when two or more are
    /// set.
    /// </summary>
    internal float GetLineJudgeDepth(bool Back = false)
    {
        if (m_LineJudge == null || m_LineJudge.Length == 0)
            return 1850; // Standard court size
        float Depth         = m_LineJudge[Back && m_LineJudge.Length >= 2 ? 1 : 0].position.z;

        return Mathf.Abs(Depth) * 100.0f; // Back Edge of gizmo
    }


    /// <summary>
    /// Unlike the depth, the sign is kept: a judge at x = -8.45 gives -845, the default, which is
    /// also returned when |x| is below 1.
    /// </summary>
    internal float GetLineJudgeWidth()
    {
        if (m_LineJudge == null || m_LineJudge.Length == 0 || Mathf.Abs(m_LineJudge[0].position.x) < 1)
            return -845; // Standard court size

        return m_LineJudge[0].position.x * 100.0f; // Back Edge of gizmo
    }


    /// <summary>
    /// Editor tool that bakes m_SeatZone from each child of m_SeatRoot. Pass 0 counts spots, four
    /// for a 'b' row bench and one otherwise, then allocates the array. Pass 1 fills it in the same
    /// child order. Children must be named starting with "seat", have a mesh, and carry a row
    /// letter as their fifth character.
    /// </summary>
    [ContextMenu("Find All Seats")]
    [EditorButton]
    void FindAllSeats()
    {
        if (m_SeatRoot == null)
        {
            Debug.LogError("Assign 'SeatRoot' 1st !");
            return;
        }

        int NbZones         = m_SeatRoot.transform.childCount;
        m_SeatZone          = CArray.New<CSeatZone>(NbZones, true);
        if (m_NbChairPerRow <= 0)
            m_NbChairPerRow = 1;
        Debug.LogFormat("Got {0} seat zones\n", NbZones);
        for (int iZone = 0; iZone < NbZones; ++iZone)
        {
            CSeatZone SZ    = m_SeatZone[iZone];
            Transform z     = m_SeatRoot.transform.GetChild(iZone);
            SZ.m_Root       = z.gameObject;
            SZ.m_Level      = -1;
            // Only the first digit is taken, so a child named "Zone23" gets level 2.
            for (int i = 0; i < z.name.Length; ++i)
            {
                char c      = z.name[i];
                if (c >= '0' && c <= '9')
                {
                    SZ.m_Level = (byte)(c - '0');
                    break;
                }
            }
            Debug.LogFormat("Zone-{0} [{1}] : {2} children ; Level {3}\n", iZone, z.name, z.childCount, SZ.m_Level);
            for (int pass = 0; pass < 2; ++pass)
            {
                int si      = 0;
                for (int iSeat = 0; iSeat < z.childCount; ++iSeat)
                {
                    Transform seat = z.GetChild(iSeat);
                    string s    = seat.name.ToLowerInvariant();
                    if (!CToo.StartsWith(s, "seat"))
                    {
                        if (pass == 0)
                            Debug.LogWarningFormat("{0}->{1}-{2} isn't a seat ?!\n", z.name, iSeat, seat.name);
                        continue;
                    }
                    MeshFilter mf   = seat.GetComponent<MeshFilter>();
                    if (mf == null || mf.sharedMesh == null)
                    {
                        if (pass == 0)
                            Debug.LogWarningFormat("{0}->{1}-{2} doesn't have a Mesh !\n", z.name, iSeat, seat.name);
                        continue;
                    }
                    // OR-ing with 32 lower-cases an ASCII letter, so "SeatB01" and "seatb01" both
                    // give 'b'; the name needs at least five characters.
                    char Row        = (char)(seat.name[4] | 32);
                    if (pass == 0)
                    {
                        if (Row == 'b') // Front, Back, Center
                            si  += 4;
                        else
                            ++si;
                        continue;
                    }
                    // Converts the seat's forward into this object's space; if it points mostly up
                    // or down (|y| > 0.5), the pivot is taken as badly rotated and
                    // m_SeatRotatedForward is used instead.
                    Vector3 dir     = transform.InverseTransformDirection(seat.TransformDirection(m_SeatForward));
                    if (Mathf.Abs(dir.y) > 0.5f)
                        dir         = transform.InverseTransformDirection(seat.TransformDirection(m_SeatRotatedForward));
                    // Atan2(x, z) gives the yaw measured from +Z toward +X, so a direction of (-1,
                    // 0, 0) gives -90 degrees.
                    float Ang       = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
                    if (Row == 'b') // Front, Back, Center
                    {                        
                        Ang         += m_SeatB_RotY;
                        // A positive scale product means the bench is not mirrored, and it gets an
                        // extra 90 degrees.
                        if (seat.localScale.x * seat.localScale.y * seat.localScale.z > 0)
                            Ang     += 90.0f;
                        float a     = Ang * Mathf.Deg2Rad;
                        // adir runs along the bench, the local X axis of a yaw of a, and Symmetry
                        // is its facing direction.
                        Vector3 adir= new Vector3(Mathf.Cos(a), 0, -Mathf.Sin(a));
                        Vector3 Size= seat.TransformVector(mf.sharedMesh.bounds.size);
                        Size.y      = 0; // Scale has a Y -> Long dimension is Z
                        float L     = Size.magnitude;
                        byte MaxRow = 4;
                        Vector3 ctr = seat.localPosition;
                        // The world bench length over four spots is converted into this object's
                        // units, using only the X scale.
                        float dist  = L / (MaxRow * transform.localScale.x);
                        Vector3 Symmetry = new Vector3(Mathf.Sin(a), 0, Mathf.Cos(a));
                        for (int Right=0; Right < MaxRow; ++Right)
                        {
                            CSeat S = SZ.m_Seat[si++];
                            // MaxRow / 2 is integer 2, so the offsets are -1.5, -0.5, 0.5 and 1.5
                            // spacings; a bench 4 units long at scale 1 puts spots 0.5 and 1.5 to
                            // each side of its centre.
                            S.m_Pos = ctr + adir * (Right - MaxRow / 2 + 0.5f) * dist;
                            S.m_AngY= Ang;
                            S.m_Pos += Symmetry * m_PlaneSeatDelta.z;
                            S.m_Pos.y += m_PlaneSeatDelta.y;
                        }
                    }
                    else
                    {
                        CSeat S     = SZ.m_Seat[si++];
                        S.m_Pos     = seat.localPosition;
                        S.m_AngY    = Ang;
                        // Row 'c' seats move 0.05 forward and 0.2 down; all other single seats
                        // move 0.2 back and 0.02 down.
                        if (Row == 'c')
                        {
                            S.m_Pos += dir * 0.05f;
                            S.m_Pos.y-= 0.2f;
                        }
                        else
                        {
                            S.m_Pos -= dir * 0.2f;
                            S.m_Pos.y-= 0.02f;
                        }
                    }
                }
                if (pass == 0)
                {
                    SZ.m_Seat = CArray.New<CSeat>(si, true);
                    Debug.LogFormat("Zone-{0}: {1} seats\n", iZone, si);
                }
                else
                    CAssert.Check(si == SZ.m_Seat.Length);
            }
        }
        PrintInfo();
    }


    [ContextMenu("Print Info")]
    [EditorButton]
    void PrintInfo()
    {
        // Each zone must have its m_Seat array baked, because the loop reads its length with no
        // null check.
        if (m_SeatZone != null)
        {
            int TotalSeat   = 0;
            for (int iZone = 0; iZone < m_SeatZone.Length; ++iZone)
            {
                CSeatZone SZ= m_SeatZone[iZone];
                TotalSeat   += SZ.m_Seat.Length;
            }
            Debug.LogFormat("{0} Seat Zones, with a total of {1} seats\n", m_SeatZone.Length, TotalSeat);
        }
        else
            Debug.Log("Seat Zones not computed. Run 'Find All Seats'.\n");
    }

}
