/*
 * Drives the tennis stadium environment, which is either a 3D scene with its own CStadiumDesc or a
 * persistent 2D setup of two billboard backgrounds, a ground, boards and a light. Load picks the
 * ini section and scene name, LoadScene brings in the scene (through asset bundles for 3D),
 * SetMode runs SetModeCoroutine to swap which set of objects is active, and Init then applies the
 * court texture, lighting and camera clear flags. Crowd applause is switched over several frames
 * by swapping the static zone meshes for the skinned crowd. The sun's base rotation is cached with
 * a -1000 y sentinel meaning "not captured", and ForceSunInBack mirrors it to the camera's side.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

//===========================================================================
internal class CStadium {
	//---------------------------------------------------------------------------
	internal const int es_MinAngleForFullRender = 40;
	/// <summary>
	/// Fallback radius that GetRadius returns in 3D mode while no m_Desc is set.
	/// </summary>
	internal const float es_MaxRadius = 100f;
	/// <summary>
	/// Number of crowd sprite states, starting at index 10, that SetModeCoroutine puts into the
	/// crowd idle animation.
	/// </summary>
	internal const int m_NbCrowdSkin = 8;
	internal const bool m_NewCrowd = false;

	//---------------------------------------------------------------------------
	private static AssetBundle m_CommonStadiumBundle;
	/// <summary>
	/// Static; LoadScene unloads the previous stadium bundle, including its loaded objects, before
	/// loading the next one.
	/// </summary>
	private static AssetBundle m_CurrentStadiumBundle;
	/// <summary>
	/// Cached and reused by ActivateApplauding so each per-frame step does not allocate a new wait
	/// object.
	/// </summary>
	private static readonly WaitForEndOfFrame m_ApplaudingToggleWait = new WaitForEndOfFrame();

	//---------------------------------------------------------------------------
	internal class SCrowdPerson {
		internal Transform m_Transform;
		internal Transform m_StaticTransform;
		internal SkinnedMeshRenderer m_SkinRenderer;
		internal bool Active;
		internal bool Female;
		internal byte CharNum;
		internal byte AnimGroup;

		/// <summary>
		/// One transform per arm; Clear empties both slots but keeps the array.
		/// </summary>
		internal Transform[] m_Arm = new Transform[2] { null, null };

		/// <summary>
		/// Drops the scene references so the entry can be refilled; Active, Female, CharNum and
		/// AnimGroup keep their values.
		/// </summary>
		internal void Clear() {
			m_Transform = m_StaticTransform = null;
			m_SkinRenderer = null;
			CArray.Clear(m_Arm);
		}

		/// <summary>
		/// Toggles only the renderer, not the GameObject, so the person's transforms keep updating;
		/// m_SkinRenderer must already be assigned.
		/// </summary>
		internal void SetSkinnedActive(bool On) {
			m_SkinRenderer.enabled = On;
		}
	}

	//---------------------------------------------------------------------------
	internal class CStaticZone {
		internal GameObject m_Root;
		internal MeshRenderer[] m_Renderer;
		internal SCrowdPerson[] m_CrowdPerson;

		/// <summary>
		/// The new root copies the zone's name, which ActivateApplauding matches by prefix and by
		/// the character at index 5; crowd entries start null, and ActivateApplauding reads each
		/// one.
		/// </summary>
		internal CStaticZone(CStadiumDesc.CSeatZone Zone) {
			m_Root = new GameObject(Zone.m_Root.name);
			m_CrowdPerson = new SCrowdPerson[Zone.m_Seat.Length];
		}

		/// <summary>
		/// Renderers are collected on the first call and cached, so children added to m_Root later
		/// are not toggled.
		/// </summary>
		internal void SetActive(bool On) {
			if (m_Renderer == null) {
				GetMeshRenderer();
			}

			for (int i = 0; i < m_Renderer.Length; i++) {
				m_Renderer[i].enabled = On;
			}
		}

		internal void GetMeshRenderer() {
			m_Renderer = m_Root.GetComponentsInChildren<MeshRenderer>();
		}
	}

	//---------------------------------------------------------------------------
	internal uint m_CrowdSeed;
	internal EStadiumMode m_Mode = EStadiumMode.e_Uninitialized;
	/// <summary>
	/// Mode requested by the last Load; LoadScene reads it to decide whether asset bundles are
	/// needed, while m_Mode is the mode actually applied.
	/// </summary>
	internal EStadiumMode m_LoadedMode = EStadiumMode.e_Uninitialized;

	internal string m_IniSection = string.Empty;   // "Stadium" + '01', '02' etc
	internal string m_Name;  // Scene Name
	/// <summary>
	/// -1 means no stadium is loaded: Load compares against it to skip reloads, Uninit resets it,
	/// and SetModeCoroutine loads the scene and court texture only when it is zero or more.
	/// </summary>
	internal int m_Num = -1; // '01', '02' etc

	internal int m_Ambient;
	/// <summary>
	/// Read from the section's "Light" key only when Load switches to a different stadium number.
	/// </summary>
	internal float m_LightScale = 1f;
	internal float m_CrowdDensity;

	internal float m_ApplaudingSpeed;
	/// <summary>
	/// Width over height of the 2D court, parsed in the init phase of SetModeCoroutine and used to
	/// scale the 2D backgrounds.
	/// </summary>
	internal float m_2dCourtAspectRatio;

	/// <summary>
	/// Actual state; becomes true only once the switch-on coroutine has finished.
	/// </summary>
	internal bool m_Applauding;
	/// <summary>
	/// Requested state; a gradual ActivateApplauding run stops as soon as this no longer matches
	/// its target.
	/// </summary>
	internal bool m_ApplaudingNeeded;
	internal bool m_Indoor2D;
	internal bool m_ForceSunInCameraBack;
	internal bool m_NeedClearingFor2d;

	internal CStadiumDesc m_Desc;

	internal MeshRenderer m_GroundMeshRenderer;
	internal SCrowdPerson[] m_CrowdPerson;

	internal GameObject m_CrowdRootAnimated;
	internal GameObject m_CrowdRootStatic;

	internal GameObject m_CrowdAnimatorRoot;

	internal CStaticZone[] m_ZoneStatic;

	internal Transform m_Root2d;
	/// <summary>
	/// One background per court side: index 0 faces the +z side, index 1 the -z side.
	/// </summary>
	internal Transform[] m_Background2d = new Transform[2];
	internal Transform m_Ground2d;
	internal CStadiumDesc m_Board2d;
	internal GameObject m_PropLOD;
	internal Light m_Light2d;
	internal Vector2 m_LineJudgePos2d;

	/// <summary>
	/// Camera side seen at the last sun update; setting it to 0 makes the next ForceSunInBack call
	/// recompute the sun.
	/// </summary>
	internal CSide m_PrevCamSide = new CSide();

	// Sun
	internal Vector3 m_SunBaseDir;
	/// <summary>
	/// Applied by Get2dCourtAspectRatio only when the court is in split screen.
	/// </summary>
	internal const float es_SplitScreen2dCourtRatioMultiplier = 1.5140024f;

	// Sun
	internal Quaternion m_SunBaseRotation = new Quaternion(0f, -1000f, 0f, 0f);

	//===========================================================================
	internal CStadium() {
		m_Num = -1;
	}

	//---------------------------------------------------------------------------
	internal void GenerateCrowd(bool Init = false) {
		// If the clock returns 0, the seed stays 0 and is taken again on the next call.
		if ( m_CrowdSeed == 0 )	{ m_CrowdSeed = (uint)CToo.GetMilliseconds(); }

		// Crowd generation happens only in 3D with a description; in 2D this call only seeds.
		if ( m_Desc != null && m_Mode == EStadiumMode.e_3d )
		{
			m_Desc.GenerateCrowd( Init );
		}
	}

	//---------------------------------------------------------------------------
	internal bool SetApplauding(float Speed, bool Instantly = false) {
		// Applause is needed only for a nonzero speed while the crowd is visible; the speed is
		// stored either way.
		bool OnOffNeeded = (Speed != 0) && CGameTe.m_Court.CrowdVisible();

		m_ApplaudingSpeed = Speed;

		// A coroutine starts only when the need changes, so repeated calls with the same need just
		// update the speed.
		if ( OnOffNeeded != m_ApplaudingNeeded )
		{
			m_ApplaudingNeeded = OnOffNeeded;

			if ( OnOffNeeded ) { CToo.StartCoroutine( ActivateApplauding( Instantly ) ); }
			else
			{		// Start Stationary immediately
				// With On false the coroutine re-enables the static zone meshes and hides the
				// skinned crowd.
				CToo.StartCoroutine( ActivateApplauding( Instantly, false ) );
				m_Applauding = false; // And see what we do later...
			}

			// With Instantly the coroutine never yields, so it has already finished inside
			// StartCoroutine; this makes the returned flag match at once.
			if ( Instantly ) { m_Applauding = OnOffNeeded; }
		}

		// For a gradual switch-on this returns false until the coroutine sets m_Applauding several
		// frames later.
		return m_Applauding;
	}

	//---------------------------------------------------------------------------
	IEnumerator ActivateApplauding(bool Instantly, bool On = true) {
		// Two height passes over three zone groups (back, front, then left and right), so six
		// steps and, when not instant, one frame per step.
		for ( int Height = 0; Height < 2; Height++ )
		{ 
			for ( int i = 0; i < 3; i++ )
			{
				if ( !Instantly ) { yield return m_ApplaudingToggleWait; } // Low first... Just because it's cool !

				bool DoneIt = false;

				for ( int a = 0; a < m_ZoneStatic.Length; a++ )
				{
					string ZoneName = m_ZoneStatic[ a ].m_Root.name;

					// Operator precedence groups this as prefix && (char at index 5 is '3' XOR
					// Height is 0): pass 0 takes zones without '3' there, pass 1 takes zones with
					// it, e.g. "Crt_B3..." is handled in pass 1.
					if ( ( i == 0 ? CToo.StartsWith( ZoneName, "Crt_B", 0 ) : ( i == 1 ? CToo.StartsWith( ZoneName, "Crt_F", 0 ) : ( CToo.StartsWith( ZoneName, "Crt_L", 0 ) || CToo.StartsWith( ZoneName, "Crt_R", 0 ) ) ) ) && CToo.GetChar( ZoneName, 5 ) == '3' ^ ( Height == 0 ) )
					{ 
						// The static mesh and the skinned crowd are swapped: applause on hides the
						// static meshes and shows the skinned people.
						m_ZoneStatic[ a ].SetActive( !On );

						foreach ( SCrowdPerson Person in m_ZoneStatic[ a ].m_CrowdPerson )
						{
							// Unused seats keep their skinned renderer off in both directions.
							if ( Person.Active ) 
							{
								Person.SetSkinnedActive( On ); 
							}
						}

						DoneIt = true;
					}
				}

				// A gradual run stops when the request flips, leaving the run started by that new
				// request to finish the work; instant runs never stop early.
				if ( m_ApplaudingNeeded != On && !Instantly ) { yield break; }
			}
		}

		if ( !Instantly ) { yield return m_ApplaudingToggleWait; }

		// Court animators change only after every zone has been swapped and, when gradual, one
		// more frame has passed.
		for ( int i = 0; i < CGameTe.m_Court.m_CrowdAnimator.Length; i++ )
		{
			CGameTe.m_Court.m_CrowdAnimator[ i ].m_Animator.enabled = On;
		}

		// Only switching on sets the flag; SetApplauding already cleared it when switching off.
		if ( On ) { m_Applauding = true; }
	}

	//---------------------------------------------------------------------------
	internal int SetIniSection(int Num) {
		// Trial builds always use stadium 7; otherwise zero or a negative number falls back to the
		// court's stadium number.
		if ( CGameSys.m_Trial ) { Num = 7; }
		else if ( Num <= 0 ) { Num = CGameTe.m_Court.m_Num; }

		// D2 pads to two digits, e.g. 3 gives "Stadium03".
		m_IniSection = "Stadium" + Num.ToString( "D2" );

		return Num;
	}

	//---------------------------------------------------------------------------
	internal void Dispose() {
		Uninit();
	}

	//---------------------------------------------------------------------------
	internal void Uninit() {
		m_Num = -1;
		m_Applauding = false;

		if ( m_Desc != null )
		{
			GameObject Ground = m_Desc.m_Ground;

			if ( Ground != null )
			{
				MeshRenderer MeshRend = Ground.GetComponent<MeshRenderer>();

				if ( MeshRend != null )
				{
					// Resets the ground's material instance to plain white so the old court
					// texture is no longer held.
					MeshRend.material.SetTexture( CImage.m_MainTextureId, Texture2D.whiteTexture );
				}
			}
		}

		// Clears the texture on the shared material, which changes it for every renderer using
		// that material.
		if ( m_Background2d[ 0 ] != null ) { m_Background2d[ 0 ].GetComponent<MeshRenderer>().sharedMaterial.mainTexture = null; }

		CToo.Destroy( ref m_CrowdAnimatorRoot );
	}

	//---------------------------------------------------------------------------
	internal bool Load(int Num, EStadiumMode Mode = EStadiumMode.e_Auto) {
		// The resolved number is the one compared with m_Num, e.g. a trial build always compares
		// 7.
		Num = SetIniSection( Num );

		// The "Scene" key wins; without it the "Mesh" key is used, defaulting to "Stadium01".
		m_Name = CToo.m_Ini.GetString( m_IniSection, "Scene", null );

		if ( m_Name == null ) 
		{
			m_Name = CToo.m_Ini.GetString( m_IniSection, "Mesh", "Stadium01" );
		}

		// Name and requested mode are refreshed even when the stadium number is unchanged.
		m_LoadedMode = Mode;

		// Returns false when the same stadium is already loaded, so the caller can skip loading it
		// again.
		if ( Num == m_Num ) { return false; }

		m_Num = Num;

			m_LightScale = CToo.m_Ini.GetFloat( m_IniSection, "Light", 1f );

		// Cleared so that a 3D Init warns and returns until a new description is set.
		m_Desc = null;

		return true;
	}

	//---------------------------------------------------------------------------
	internal void Init(Texture2D CourtTex, float Glossiness) {
		CCourt Court = CGameTe.m_Court;

		if (m_Mode == EStadiumMode.e_3d) { 
			// Without a description the 3D branch returns before the camera clear flags at the end
			// are set.
			if ( m_Desc == null )
			{
				Debug.LogWarning( "No CStadiumDesc attached to the Stadium root object ?" );
				return; 
			}

			m_Applauding = false;

			if ( m_Desc.m_Ground != null )
			{
				m_GroundMeshRenderer = m_Desc.m_Ground.GetComponent<MeshRenderer>();
			}
			else
			{
				Debug.LogWarning( "No m_Ground specified in the Stadium Desc !?" );
			}

			// Apply Court texture
			if ( m_GroundMeshRenderer != null )
			{
				// Accessing .material gives this renderer its own material copy, so the texture,
				// color and gloss do not touch the shared asset.
				m_GroundMeshRenderer.material.SetTexture( CImage.m_MainTextureId, CourtTex );
				m_GroundMeshRenderer.material.color = new Color( 0.95f, 0.95f, 0.95f ); // That's the trick so that brillance is somehow neutral!
				m_GroundMeshRenderer.material.SetFloat( "_Glossiness", Glossiness );
			}

			CGameTe.SetPostProcessing( m_Desc.m_PostProcessingProfile );

			RenderSettings.ambientIntensity = m_Desc.m_AmbientIntensity;
			RenderSettings.reflectionIntensity = m_Desc.m_ReflectionIntensity;
		}
		else { // Mode2d
			Debug.LogFormat( "\tInit 2D Stadium {0}", m_Name );
			
			// Indoor or outdoor in 2D comes from the stadium ini, while in 3D IsIndoor reads the
			// description's type.
			m_Indoor2D = CToo.m_Ini.GetBool( m_IniSection, "Indoor", false );
			
			// Try to init the 2d gamplay environnment: Root, Backgrounds, Ground, and Light
			if ( m_Root2d == null )
			{ 
				// Setup the root GO
				m_Root2d = new GameObject( "Stadium2d" ).transform;
				// The 2D root, and the backgrounds and ground parented to it, survive scene loads
				// and are built only once.
				Object.DontDestroyOnLoad( m_Root2d );

				GameObject Back = CGameSys.GetPrefab( "Background2d", CGameSys.EObjectType.e_Stadium2d, true );

				for ( int i = 0; i < 2; i++ ) 
				{ 
					m_Background2d[ i ] = Object.Instantiate( Back ).transform; 
					m_Background2d[ i ].SetParent( m_Root2d, false );
				}

				m_Ground2d = Object.Instantiate( CGameSys.GetPrefab( "Ground2d", CGameSys.EObjectType.e_Stadium2d, true ) ).transform;
				m_Ground2d.SetParent( m_Root2d, false );
			}
			
			string SunLightPrefab = m_Indoor2D ? "Sun2d-Indoor" : "Sun2d-OutDoor";

			// The light is rebuilt when missing or when its name differs from the wanted prefab
			// name, destroying the previous one first.
			if ( m_Light2d == null || SunLightPrefab != m_Light2d.name )
			{
				if ( m_Light2d != null ) { Object.Destroy( m_Light2d.gameObject ); }

				Transform Trans = Object.Instantiate( CGameSys.GetPrefab( SunLightPrefab, CGameSys.EObjectType.e_Stadium2d, true ), m_Root2d ).transform;
				m_Light2d = Trans.GetComponent< Light >();
			}

			RenderSettings.ambientIntensity = 0.4f;
			RenderSettings.reflectionIntensity = 0.25f;

			CGameTe.SetPostProcessing( m_Indoor2D );

			string BoardsPrefabName = Court.m_pCourtIni.GetString( "Data", "Boards", string.Empty );
			string BoardsLODName = BoardsPrefabName;

			// E.g. a Boards value of "Clay" gives prefab "BoardsClay"; an empty value leaves the
			// name empty, so no board is created.
			if ( BoardsPrefabName.Length > 0 ) {
				BoardsPrefabName = "Boards" + BoardsPrefabName;
				BoardsLODName = "LOD_" + BoardsLODName;
			}

			// Instances carry a "(Clone)" suffix, stripped before comparing with the wanted prefab
			// name; a different board is destroyed so the block below can rebuild it.
			if ( m_Board2d != null && ((Object)m_Board2d).name.Replace( "(Clone)", string.Empty ) != BoardsPrefabName )
			{
				Object.Destroy( m_Board2d.gameObject );
				m_Board2d = null;
			}

			if ( m_Board2d == null )
			{
				if ( BoardsPrefabName.Length > 0 ) 
				{
					// Passed false, so a missing prefab comes back null and only logs a warning.
					GameObject Prefab = CGameSys.GetPrefab( BoardsPrefabName, CGameSys.EObjectType.e_Stadium2d, false );

					if ( Prefab != null )
					{
						GameObject Instance = Object.Instantiate( Prefab );
						m_Board2d = Instance.GetComponent<CStadiumDesc>();
						Instance.transform.SetParent( m_Root2d, false );
					}
					else
					{
						Debug.LogWarningFormat( "Can't find Boards Prefab '{0}' (from '{1}')", BoardsPrefabName, Court.m_pCourtIni.m_FileName );
					}
				}
			}

			// Defaults tilt the 2D sun 50 degrees down and -30 degrees around Y.
			m_Light2d.transform.localRotation = Quaternion.Euler(
				Court.m_pCourtIni.GetFloat( "Data", "LightRotX", 50f ),
				Court.m_pCourtIni.GetFloat( "Data", "LightRotY", -30f ),
				0f );

			// In 2D the line judge position is taken from the court ini; GetLineJudgeWidth and
			// GetLineJudgeDepth return these x and y values.
			m_LineJudgePos2d.x = Court.m_pCourtIni.GetFloat( "Data", "LineJudgeX", -845f );
			m_LineJudgePos2d.y = Court.m_pCourtIni.GetFloat( "Data", "LineJudgeY", 1850f );

			CCamTe Camera3d = CGameTe.m_Cam3D;
			Camera3d.Update( 1f, false );
			m_Background2d[ 0 ].GetComponent<MeshRenderer>().sharedMaterial.mainTexture = CourtTex;

			// Parsed as a hex color with a default of "0x90000000".
			Color GroundColor = CMenu.GetColorFromHex( Court.m_pCourtIni.GetString( "Data", "ShadowColor", "0x90000000" ) );
			m_Ground2d.GetComponent<MeshRenderer>().sharedMaterial.color = GroundColor;
		}

		// 2D clears only depth, leaving the color buffer as it is.
		CameraClearFlags WantedFlags = m_Mode != EStadiumMode.e_3d ? CameraClearFlags.Depth : ( IsIndoor() ? CameraClearFlags.Color : CameraClearFlags.Skybox ); // 3d Outdoor=Skybox + 3d Indoor = Color

		for ( int c = 0; c < CGameTe.m_CamSplit3D.Length; c++ )
		{
			CGameTe.m_CamSplit3D[ c ].m_UnityCam.clearFlags = WantedFlags;
		}
	}

	//---------------------------------------------------------------------------
	internal void AdaptBackground2d( CCamTe Cam, bool Splitscreen = false ) {
		// Needs the backgrounds that the 2D branch of Init creates.
		if ( m_Background2d[ 0 ] == null ) { return; }

		// Zoom, x position and yaw are reset for the Update below and restored afterward, but
		// scroll stays at 0 and the camera transform keeps the neutral pose until the camera's
		// next Update.
		Cam.m_PrevZoom = Cam.m_Zoom;
		Cam.m_Zoom = 1;
		Cam.m_ScrollX = Cam.m_ScrollY = 0;

		// Alter camera transform to adapt backgrounds transform
		float TmpTrans = Cam.m_Pos.x;
		float TmpAng = Cam.m_Ang.y;
		Cam.m_Pos.x = 0;
		// Yaw is π when the camera sits on the +z side and 0 otherwise, so it looks straight along
		// the court axis.
		Cam.m_Ang.y = Cam.m_Pos.z > 0 ? Mathf.PI : 0;
		Cam.Update( 1f, false );
		Cam.m_Zoom = Cam.m_PrevZoom;
		Cam.m_Pos.x = TmpTrans;
		Cam.m_Ang.y = TmpAng;

		for ( int i = 0; i < 2; i++ )
		{
			float WorldSide = i == 0 ? 1f : -1f; //3d CourtSide iterator

			Transform Trans = m_Background2d[ i ];
			float TmpDist = Cam.m_UnityCam.farClipPlane - 0.01f; // We're trying to put background just before rendering shader artifacts appears
			Vector3 Pos = Cam.m_Transform.localPosition + ( Cam.m_Transform.forward * TmpDist );
			Pos.z *= WorldSide; // This is necessary because Pos.z=0 only when rot = 0 while background must remain centered on the diag
			Trans.localPosition = Pos;

			if ( WorldSide < 0 ) 
			{ 
				// The -z background is turned 180 degrees about Y so it faces the camera from the
				// opposite end.
				Trans.localRotation = Quaternion.Euler( 0, 180, 0 ) * Cam.m_Transform.localRotation; 
			}
			else 
			{ 
				Trans.localRotation = Cam.m_Transform.localRotation;
			}

			// Tan( Hfov/2 ) * 2 * dist = Htotal
			float HTotal = Mathf.Tan( ( Cam.m_UnityCam.fieldOfView * 0.5f ) * Mathf.Deg2Rad ) * 2f * TmpDist;

			// With a 16/9 ratio that 1155 height gives a width of about 2053.
			Trans.localScale = new Vector3( HTotal * m_2dCourtAspectRatio, HTotal, 1 );
		}
	}

	//---------------------------------------------------------------------------
	// 3D Split didn't reduce the court width factor, so lets be generic here...
	internal float Get2dCourtAspectRatio() {
		if ( CGameTe.m_Court.m_SplitScreen == CCourt.ESplitScreen.e_Yes )
		{
			return m_2dCourtAspectRatio * es_SplitScreen2dCourtRatioMultiplier;
		}

		return m_2dCourtAspectRatio;
	}

	//---------------------------------------------------------------------------
	internal bool IsIndoor() {
		// In 3D this reads m_Desc, so a description must be set.
		return m_Mode == EStadiumMode.e_3d ? m_Desc.m_Type == CStadiumDesc.EType.e_Indoor : m_Indoor2D;
	}

	//---------------------------------------------------------------------------
	internal string GetChairUmpireName() {
		// An ini override wins; otherwise the default name depends on indoor or outdoor.
		return CToo.m_Ini.GetString( m_IniSection, "ChairUmpire", IsIndoor() ? "ChairUmpireIndoor" : "ChairUmpire" );
	}

	//---------------------------------------------------------------------------
	internal string GetLineJudgeChairName() {
		return CToo.m_Ini.GetString( m_IniSection, "LineJudgeChair", "LineJudgeChair" );	
	}

	//---------------------------------------------------------------------------
	internal Light GetSun() {
		if (m_Mode == EStadiumMode.e_3d) {
			// Only a single shadowing light counts as the sun; zero or several give null.
			return m_Desc.m_ShadowingLight.Length == 1 ? m_Desc.m_ShadowingLight[0] : null;
		}

		return m_Light2d;
	}

	//---------------------------------------------------------------------------
	internal float GetRadius() {
		if (m_Mode == EStadiumMode.e_3d) {
			return m_Desc != null ? m_Desc.m_Radius : es_MaxRadius;
		}
		else {
			// 2D uses a fixed radius.
			return 2000.5f;
		}
	}

	//---------------------------------------------------------------------------
	internal float GetLineJudgeDepth(bool Back = false) {
		return m_Mode == EStadiumMode.e_3d ? m_Desc.GetLineJudgeDepth(Back) : m_LineJudgePos2d.y;
	}

	//---------------------------------------------------------------------------
	internal float GetLineJudgeWidth() {
		return m_Mode == EStadiumMode.e_3d ? m_Desc.GetLineJudgeWidth() : m_LineJudgePos2d.x;
	}

	//---------------------------------------------------------------------------
	internal void SetMode(EStadiumMode Mode, bool Init = false) {
		// Before the first Init, non-init calls are ignored; a call with the current mode does
		// nothing unless Init is set.
		if ((Mode != m_Mode && m_Mode != EStadiumMode.e_Uninitialized) || Init) {
			// Switching to None clears the applause flag at once, without the gradual coroutine.
			if (Mode == EStadiumMode.e_None) { m_Applauding = false; }

			CGameSys.m_pCurrent.StartCoroutine( SetModeCoroutine( Mode, Init ) );
		}
	}

	//---------------------------------------------------------------------------
	internal static void ListAllScenes() {
		for ( int c = SceneManager.sceneCount, i = 0; i < c; i++ ) 
		{
			Scene SceneLoaded = SceneManager.GetSceneAt( i );
			Debug.LogFormat( "Scene {0} = {1} ({2})\n", i, SceneLoaded.path, SceneLoaded.name );
		}
	}

	//---------------------------------------------------------------------------
	internal static bool IsSceneAvailable( string	Name ) {
		return false; // Because in asset bundles this will ALWAYS return false...
	}

	//---------------------------------------------------------------------------
	internal bool LoadScene() { 
		// Compared without case; returns false and loads nothing if the scene is already active.
		if ( SceneManager.GetActiveScene().name.Equals( m_Name, System.StringComparison.OrdinalIgnoreCase ) ) { return false; }

		// Bundles are involved only when the last Load asked for 3D; since IsSceneAvailable
		// returns false, that path always loads them.
		if ( m_LoadedMode == EStadiumMode.e_3d )
		{
			if ( IsSceneAvailable(m_Name ) )
			{ 
				Debug.LogFormat("===> Going to load scene '{0}' from Disk, not Asset Bundle\n", m_Name );
			}
			else
			{
				if ( CStadium.m_CommonStadiumBundle == null )
				{
					m_CommonStadiumBundle = CTooFile.LoadBundle( "Stadium-Common", true );
				}

				if (m_CurrentStadiumBundle != null) { m_CurrentStadiumBundle.Unload(true); }

				// The bundle name is "Stadium-" plus the name that CTooFile.GetName derives from
				// the scene name.
				m_CurrentStadiumBundle = CTooFile.LoadBundle("Stadium-" + CTooFile.GetName(m_Name), true);

				ListAllScenes();
			}
		}

		// Unity completes a non-async LoadScene on the next frame, not within this call.
		SceneManager.LoadScene( m_Name );

		return true;
	}

	//---------------------------------------------------------------------------
	internal IEnumerator SetModeCoroutine(EStadiumMode Mode, bool Init) {
		// Taken before m_Mode is overwritten below.
		bool SameMode = Mode == m_Mode;
		CCourt Court = CGameTe.m_Court;

		// Put back default sun lighting if the mode will change
		if ( !Init && IsSunCopied() ) { Light Sun = GetSun(); Sun.transform.rotation = m_SunBaseRotation; }
		m_Mode = Mode;

		if ( !Init )
		{
			if ( !SameMode )
			{
				if ( m_Mode != EStadiumMode.e_3d )
				{
					if ( m_Desc != null )
					{
						m_Desc.gameObject.SetActive( false );
						if ( m_Desc.m_Ground != null ) { m_Desc.m_Ground.SetActive( false ); }
						if ( m_Desc.m_Extra != null ) { m_Desc.m_Extra.SetActive( false ); }
						// Both crowd roots are assumed to exist whenever a description is set.
						m_CrowdRootAnimated.SetActive( false );
						m_CrowdRootStatic.SetActive( false );
					}

					if ( m_Root2d != null )
					{
						m_Root2d.gameObject.SetActive( true );
					}
				}
				else
				{
					if ( m_Root2d != null )
					{
						m_Root2d.gameObject.SetActive( false );
					}

					if ( m_Desc != null && SceneManager.GetActiveScene().name == m_Name )
					{
						m_Desc.gameObject.SetActive( true );
						if ( m_Desc.m_Ground != null ) { m_Desc.m_Ground.SetActive( true ); }
						if ( m_Desc.m_Extra != null ) { m_Desc.m_Extra.SetActive( true ); }
						( m_Applauding ? m_CrowdRootAnimated : m_CrowdRootStatic ).SetActive( true );
					}
					else
					{
						if ( m_Num >= 0 )
						{
							// The background-game flag is held off across the frame of the scene
							// load and then restored.
							bool BgAvailable = CMenuManagerSys.m_BgGameAvailable;
							CMenuManagerSys.m_BgGameAvailable = false;

							Debug.LogFormat( "\tLoading 3D Stadium {0}", m_Name );

							SceneManager.LoadScene(m_Name);
							yield return null;

							CMenuManagerSys.m_BgGameAvailable = BgAvailable;
						}
					}
				}
			}
		}
		else
		{ // INIT PHASE 
			string AspectRatio = Court.m_pCourtIni.GetString( "Camera", "AspectRatio", "1.7777" );
			string[] Ratio = CToo.GetToken( AspectRatio, ':' );
			// E.g. "16:9" gives 16 / 9 ≈ 1.778, while a single token such as "1.7777" is used as
			// is.
			m_2dCourtAspectRatio = Ratio.Length == 2 ? ( CMath.ParseFloat( Ratio[ 0 ] ) / CMath.ParseFloat( Ratio[ 1 ] ) ) : ( CMath.ParseFloat( Ratio[ 0 ] ) );

			// A zero or NaN result falls back to 16/9 with a warning.
			if ( m_2dCourtAspectRatio == 0 || float.IsNaN( m_2dCourtAspectRatio ) )
			{
				Debug.LogWarningFormat( "Incorrect [Camera]AspectRatio '{0}' in '{1}'", AspectRatio, Court.m_pCourtIni.m_FileName );
				m_2dCourtAspectRatio = 16f / 9;
			}
		}

		if ( m_Num >= 0 )
		{
			// The court texture is loaded only when a stadium number is set.
			Court.LoadCourtTexture();
		}

		if (Init) { m_SunBaseRotation.y = -1000; }

		bool Stad2D = Mode != EStadiumMode.e_3d;

		for ( int i = 0; i < CGameTe.m_CamSplit3D.Length; i++ )
		{
			CCamTe Camera = CGameTe.m_CamSplit3D[ i ];
			// 2D forces forward rendering; 3D returns to the player settings path.
			Camera.m_UnityCam.renderingPath = Stad2D ? RenderingPath.Forward : RenderingPath.UsePlayerSettings;
		}

		if ( m_Mode == EStadiumMode.e_3d )
		{
			GenerateCrowd( Init );

			for ( int c = 0; c < m_NbCrowdSkin; c++ )
			{
				// The crowd skins use sprite states 10 to 17.
				CSpriteState Person = Court.m_SpriteState[ 10 + c ];
				Person.SetAnim3d( EAnimation.e_NpcAnim_CrowdIdle, false, default( CTooFloat ), EAnimation.e_Forehand );
			}
		}

		Court.InitCam( false );

		// If applicable: apply LOD on Stadium and stuffs
		Court.UpdateLod( -111, false );

		// Court Lines, Court wear
		Court.InitCourtLines( false );

		// Update the sun dir from camera 'mirror' pos next frame
		m_PrevCamSide.Set( 0 );

		// Resets the sentinel so ForceSunInBack recaptures the new light's base rotation.
		m_SunBaseRotation.y = -1000;

		UpdateAllReflectionProbe();

		if ( SameMode || Init ) { yield break; };

	}

	//---------------------------------------------------------------------------
	void UpdateAllReflectionProbe() {
		// Only in 3D with an Extra object, and in 3D m_Desc must be set.
		if ( m_Mode != EStadiumMode.e_3d || m_Desc.m_Extra == null ) { return; } 

		ReflectionProbe[] Probes = m_Desc.m_Extra.GetComponentsInChildren<ReflectionProbe>();

		// The complement mask, ANDed into each probe's mask below, removes the Menu3D and Player
		// layers and keeps the layers already selected.
		int CullingMask = ~( ( 1 << LayerMask.NameToLayer( "Menu3D" ) ) | ( 1 << LayerMask.NameToLayer( "Player" ) ) );

		for ( int a = 0; a < Probes.Length; a++ )
		{
			ReflectionProbe Probe = Probes[ a ];
			// Probes are switched to realtime with scripted refresh and rendered once here, with
			// faces rendered individually.
			Probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
			Probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
			Probe.timeSlicingMode = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.IndividualFaces;
			Probe.cullingMask &= CullingMask;
			Probe.RenderProbe();
		}
	}

	//---------------------------------------------------------------------------
	internal bool IsSunCopied() { return m_SunBaseRotation.y > -500; }

	//---------------------------------------------------------------------------
	internal void ForceSunInBack( bool ForceUpdate = false ) {
		// Applies when the flag asks for it or in any non-3D mode.
		if ( m_ForceSunInCameraBack || m_Mode != EStadiumMode.e_3d )
		{
			// Runs only when the camera changed sides since the last update or when forced.
			if ( CGameTe.m_Cam3D.m_Side != m_PrevCamSide || ForceUpdate ) 
			{
					Light Sun = GetSun(); 

					if ( Sun != null )
					{
						// The first capture replaces the -1000 sentinel with a real rotation whose
						// y lies in [-1, 1], so IsSunCopied turns true.
						if ( !IsSunCopied() ) { m_SunBaseRotation = Sun.transform.rotation; m_SunBaseDir = m_SunBaseRotation * Vector3.forward; }
						Quaternion SunRotation = m_SunBaseRotation;
						// A flip happens when the base direction's z and the camera side have
						// opposite signs, e.g. z = 0.6 with side -1 gives -0.6 < 0 and turns the
						// sun 180 degrees about Y.
						if ( m_SunBaseDir.z * (int) CGameTe.m_Cam3D.m_Side < 0 )
						{
							SunRotation = Quaternion.Euler( 0, 180, 0 ) * SunRotation;
						}

						Sun.transform.rotation = SunRotation;
					}

				// The side is recorded even without a sun, so the check is not repeated every
				// call.
				m_PrevCamSide.Set( (int) CGameTe.m_Cam3D.m_Side );
			}
		}
		else if ( ForceUpdate && IsSunCopied() ) 
		{
			Light Sun = GetSun();
			if ( Sun != null ) { Sun.transform.rotation = m_SunBaseRotation; }
		}
	}

	/// <summary>
	/// True only when a description with prop data is set.
	/// </summary>
	public bool HasProp() {
		return m_Desc != null && m_Desc.m_PropDesc != null;
	}
}
