/*
 * Drives a Unity camera from a position, radian angles, focal length and zoom, pushing each pose
 * through the base class's SaveNew and Interpolate calls. After SavePreviousMode captures the
 * current pose, Update blends from it over half a second of unscaled time. For non-3D stadium
 * modes, ClampFor2d narrows the viewport and Update shifts the projection by the scroll values.
 * Ambient occlusion and antialiasing follow explicit arguments, or the ini settings on e_Auto.
 */
using UnityEngine;
using UnityEngine.PostProcessing;


internal class CCamTe : CInterpolableObject3D
{
	internal enum ESsao {e_Auto = -1, e_Off, e_On};
	internal enum EFsaa {e_Auto = -1, e_Off, e_FAAA = 1, e_SMAA = 2};

	internal float[]		m_HalfFov = new float[2], m_SinHalfFov = new float[2], m_MaxUnZoomFov = new float[2], m_MaxSinUnZoom = new float[2];

	internal Camera			m_UnityCam;
	internal Vector3		m_Pos, m_Ang, m_PreviousModePos;
	// Modes pos & ang are in meters & rad
	internal Quaternion		m_PreviousModeRotation;
	internal float			m_Focal, m_MaxUnzoom = 0.8f, m_MaxZoom = 1.75f, m_BaseAngX = 0,
							m_MaxUnZoomRotationY, m_LastModeTime = 1, m_Aperture, m_Height, m_Translation, m_PreviousModeFoV, m_PreviousModeNearClipPlane,
							m_NearClipPlane, m_PreviousModeFarClipPlane, m_FarClipPlane;
	internal EFollowMode	m_FollowMode = EFollowMode.e_FM_Auto;

	internal PostProcessingBehaviour m_PostProccessing;
	internal bool			m_2d;


	// Options de fov
	internal float	m_AspectRatio {get {return m_UnityCam.aspect;}}

	// 2d
	internal float m_ScrollX, m_ScrollY;
	internal Vector3 m_PrevAng;
	internal float m_PrevScrollX, m_PrevScrollY;
	// Zoom in/out
	internal CSide			m_Side = new CSide();
	internal float			m_Zoom = 1, m_PrevZoom = 1;
	private const float		es_ModeSmoothTime = 0.5f;

	// Old values
	internal Vector3		m_PosBack, m_AngBack;
	internal float			m_ZoomBack, m_ScrollXBack, m_ScrollYBack;


	internal void SetUnityCam(Camera Cam)
	{
		m_UnityCam	= Cam;
		m_Obj		= m_UnityCam.gameObject;
		m_Transform	= m_UnityCam.transform;

		m_PostProccessing			= Cam.GetComponent< PostProcessingBehaviour >();
	}

	internal void UpdateDisplay( )
	{
		SetSsao();
		SetFSAA();
	}

	internal void SetSsao( ESsao Ssao = ESsao.e_Auto )
	{
		// An explicit e_On or e_Off overrides the ini value.
		bool		Ao	= Ssao == ESsao.e_Auto ? CToo.m_Ini.GetBool("Display", "AmbientOcclusion", true) : Ssao == ESsao.e_On;

		if( m_PostProccessing != null )
			m_PostProccessing.profile.ambientOcclusion.enabled = Ao;
	}
	internal void SetFSAA( EFsaa On = EFsaa.e_Auto )
	{
		if( m_PostProccessing != null )
		{
			if( On == EFsaa.e_Auto )
				On = (EFsaa) System.Convert.ToInt32(CToo.m_Ini.GetBool("Display", "FSAA", true));

			m_PostProccessing.profile.antialiasing.enabled	= On > 0;
		}
	}

	internal Quaternion GetRotation()
	{
		// Radians become degrees, and the x and y signs are flipped to match Unity's rotation
		// convention.
		return Quaternion.Euler(-m_Ang.x * Mathf.Rad2Deg, -m_Ang.y * Mathf.Rad2Deg, m_Ang.z * Mathf.Rad2Deg);
	}

	internal void SavePrevious()
	{
		SavePrevious(m_Pos * 0.01f, GetRotation());

		// 2D
		m_PrevAng = m_Ang;
		m_PrevScrollX = m_ScrollX;
		m_PrevScrollY = m_ScrollY;

		m_PrevZoom = m_Zoom;
	}


	internal void SavePreviousMode(bool Force = false)
	{
		// Running Update first puts the transform at the current target pose before it is
		// captured.
		Update(1, true);

		// The target clip planes are read from the camera only while still zero, so only the first
		// call records them.
		if( m_NearClipPlane == 0 )
		{
			m_NearClipPlane = m_UnityCam.nearClipPlane;
			m_FarClipPlane = m_UnityCam.farClipPlane;
		}

		// A time of 0 starts the blend; 1 already exceeds the 0.5 window, so no blend runs.
		m_LastModeTime = Force || CMenuManagerSys.m_BgGameAvailable ? 0 : 1;
		m_PreviousModePos = m_Transform.localPosition;
		m_PreviousModeRotation = m_Transform.localRotation;
		m_PreviousModeFoV = m_UnityCam.fieldOfView;
		m_PreviousModeNearClipPlane = m_UnityCam.nearClipPlane;
		m_PreviousModeFarClipPlane = m_UnityCam.farClipPlane;
	}
	internal bool IsSmoothing()	{ return m_LastModeTime < es_ModeSmoothTime ; }

	
	internal void Backup()
	{
		m_PosBack = m_Pos;
		m_AngBack = m_Ang;
		m_ScrollXBack = m_ScrollX;
		m_ScrollYBack = m_ScrollY;
		m_ZoomBack = m_Zoom;
	}
	internal void Restore()
	{
		m_Pos = m_PosBack;
		m_Ang = m_AngBack;
		m_ScrollX = m_ScrollXBack;
		m_ScrollY = m_ScrollYBack;
		m_Zoom = m_ZoomBack;
	}


	internal void Update(float InterpolationCoeff = 1, bool Smooth = true)
	{
		// The field of view is 2·atan(0.5/(focal·zoom)). With focal 1 and zoom 1 it is about
		// 53.1°; at zoom 2 it is about 28.1°.
		m_UnityCam.fieldOfView = 2 * Mathf.Atan(.5f / (m_Focal * Mathf.Lerp(m_PrevZoom, m_Zoom, InterpolationCoeff))) * Mathf.Rad2Deg;

		SaveNew(m_Pos * 0.01f, GetRotation());

		Interpolate(InterpolationCoeff);

		// Smoothing when scenario change
		if( IsSmoothing() && Smooth )
		{
			// Capping each step at 0.03 s means a blend lasts at least about 17 frames, even after
			// a long frame.
			m_LastModeTime			+= Mathf.Min(0.03f, Time.unscaledDeltaTime);
			if( IsSmoothing() )
			{
				// With an exponent of 0.75 the blend starts fast. At 0.125 s, t = 0.25^0.75 ≈
				// 0.35.
				float				t = Mathf.Pow(m_LastModeTime / es_ModeSmoothTime, 0.75f);

				m_Transform.localPosition	= Vector3.Lerp(m_PreviousModePos, m_Transform.localPosition, t);
				m_Transform.localRotation	= Quaternion.Lerp(m_PreviousModeRotation, m_Transform.localRotation, t);

				m_UnityCam.fieldOfView		= Mathf.Lerp(m_PreviousModeFoV, m_UnityCam.fieldOfView, t);
				m_UnityCam.nearClipPlane	= Mathf.Lerp(m_PreviousModeNearClipPlane, m_NearClipPlane, t);
				m_UnityCam.farClipPlane		= Mathf.Lerp(m_PreviousModeFarClipPlane, m_FarClipPlane, t);
			}
			else
			{
				// Once the window ends, the clip planes snap to their targets.
				m_UnityCam.nearClipPlane	= m_NearClipPlane;
				m_UnityCam.farClipPlane		= m_FarClipPlane;
			}
		}

		// 2d
		if( m_2d )
		{
			float Sx = Mathf.Lerp(m_PrevScrollX, m_ScrollX, InterpolationCoeff), Sy = Mathf.Lerp(m_PrevScrollY, m_ScrollY, InterpolationCoeff);

			m_UnityCam.ResetAspect();
			m_UnityCam.ResetProjectionMatrix();
			var P = m_UnityCam.projectionMatrix;
			// m02 and m12 shift the projection centre by the interpolated scroll, without moving
			// the camera.
			P.m02 = Sx;
			P.m12 = -Sy;

			m_UnityCam.projectionMatrix = P;
			// The aspect is widened by 1+|ScrollX|, using the raw value and not the interpolated
			// one.
			m_UnityCam.aspect *= 1 + Mathf.Abs(m_ScrollX);
		}
	}

	internal Vector3 CourtToNormedScreenPoint(Vector3 PointInCourt)
	{
		Vector3		v = m_UnityCam.WorldToViewportPoint(CObject3D.GetWorldPos(PointInCourt));
		// Viewport 0..1 becomes −1..1; for example, 0.75 becomes 0.5. z is left unchanged.
		v.x = 2 * v.x - 1;
		v.y = 2 * v.y - 1;
		return v;
	}

	internal void ClampFor2d(CStadium Stadium)
	{
		m_UnityCam.ResetAspect();
		m_UnityCam.ResetProjectionMatrix();
		m_2d = Stadium.m_Mode != EStadiumMode.e_3d;
		if( m_2d )
		{
			if( m_AspectRatio > Stadium.Get2dCourtAspectRatio() + 0.01f )
			{
				// Diff is the share of the width to trim. For aspect 2.0 and court 1.5, Diff is
				// 0.25, so x moves by 0.125 and the view stays centred.
				float		Diff	= (m_AspectRatio - Stadium.Get2dCourtAspectRatio()) / m_AspectRatio;
				Rect		Cam = m_UnityCam.rect;
				Cam.x += Diff * 0.5f;
				Cam.width -= Diff;
				m_UnityCam.rect = Cam;
				Stadium.m_NeedClearingFor2d = true;
			}

			if( IsSmoothing() )
			{
				// During a blend, the start height is kept no higher than the new height, and the
				// start z no farther from zero than the new z.
				m_PreviousModePos.y = Mathf.Min(m_Pos.y * 0.01f, m_PreviousModePos.y);
				if( Mathf.Abs(m_PreviousModePos.z) > Mathf.Abs(m_Pos.z * 0.01f) )
					m_PreviousModePos.z = m_Pos.z * 0.01f;
			}
		}
	}
}
