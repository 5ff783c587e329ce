/*
 * Sets up the tennis 3D camera and drives the component's start-up and quit sequences. UpdateCam3d
 * reads camera settings from the ini and, in a 3D stadium, either gives the camera a fixed lens
 * (subjective and higher modes) or fits focal length and unzoom limits by projecting court points.
 * Otherwise it derives a maximum zoom from two court points. Start runs FirstStaticInit inside a
 * CLoop bracket, and that starts a coroutine that waits for initialization to finish.
 * OnApplicationQuit may cancel the quit to show a crash-upload menu, syncs with the tour thread,
 * saves the tour, and then uninitializes its subsystems.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

internal partial class CGameTe : CGame
{
   /// <summary>
   /// A null Cam means m_Cam3D, and a negative Height or Aperture is read from the Camera ini
   /// section with 0.5 as the default. InitCam re-runs m_Court.InitCam only when a court ini is
   /// loaded.
   /// </summary>
   internal static void UpdateCam3d(CCamTe Cam = null, float Height = -1, float Aperture = -1, bool InitCam = false)
   {
      if(m_pCameraMode == null) return;
      if(Cam == null) Cam = m_Cam3D;
      m_Court.m_Stadium.m_ForceSunInCameraBack = CToo.m_Ini.GetBool("Camera", "ForceSunInBack", false);
      m_Court.m_Stadium.ForceSunInBack(true);
      if(Height < 0) Height = CToo.m_Ini.GetFloat("Camera", "Elevation", .5f);
      if(Aperture < 0) Aperture = CToo.m_Ini.GetFloat("Camera", "Aperture", .5f);
      Cam.SavePrevious();
      m_LastCameraMode = (ECameraMode)m_pCameraMode.GetInt();
      bool Custom = false;
      // && binds tighter than ||, so a court camera section alone is used only outside the e_3d
      // stadium mode, while the ini Custom flag applies in any mode.
      if(CToo.m_Ini.GetBool("Camera", "Custom", false) || m_Court.m_pCamSection != null && m_Court.m_Stadium.m_Mode != EStadiumMode.e_3d)
      {
         CTooIni.CSection pcs = m_Court.m_pCamSection ?? CToo.m_Ini.FindSection("Camera", true);
         float Focal = pcs.GetFloat("Focal", -1, true);
         // The CustomFocal fallback is scaled by 4/3 and then halved, so 1.5 gives 1.0. If both
         // keys are missing, -1 scaled stays negative and the focal length is left unchanged.
         if(Focal <= 0) Focal = pcs.GetFloat("CustomFocal", -1, true)*(4f/3f) * .5f;
         if(Focal > 0) Cam.m_Focal = Focal;
         Cam.m_Pos.y = pcs.GetFloat("Height", Cam.m_Pos.y, true);
         // Dist is stored as a magnitude, so the original side of the court is remembered and the
         // sign is reapplied. Yaw is 0 on the negative side and PI on the other.
         bool MinusDist = Cam.m_Pos.z < 0;
         Cam.m_Pos.z = pcs.GetFloat("Dist", Mathf.Abs(Cam.m_Pos.z), true);
         if(MinusDist) Cam.m_Pos.z *= -1;
         Cam.m_Ang.y = MinusDist ? 0 : CGlobal.es_PI;
         // The ini angle is in degrees. Its default is the current angle converted to degrees, so
         // a missing key keeps the current pitch.
         Cam.m_BaseAngX = Cam.m_Ang.x = pcs.GetFloat("Angle", Cam.m_Ang.x*CMath.es_ToDegFactor, true)*CMath.es_FromDegFactor;
         Custom = true;
      }
      if(m_Court.m_Stadium.m_Mode == EStadiumMode.e_3d)
      {
         Cam.SavePreviousMode();
         Cam.m_ScrollX = Cam.m_ScrollY = 0;
         if(m_LastCameraMode >= ECameraMode.e_Subjective)
         {
            if(m_LastCameraMode == ECameraMode.e_Subjective)
            {
               Cam.m_Aperture = 1;
               // Mathf.Lerp clamps the zoom setting to 0..1, giving an angle from 85 degrees down
               // to 25 degrees, and the focal length is half its tangent.
               Cam.m_Focal = .5f * Mathf.Tan(Mathf.Lerp(85, 25, m_pCameraZoom.GetFloat()) * CMath.es_FromDegFactor);
               Cam.m_Zoom = 1;
            }
            else
            {
               Cam.m_Aperture = Aperture;
               // With Aperture 0.5, focal = (8/9)/(0.625+0.15) ≈ 1.147. Zoom runs from 1.6 at
               // setting 0 down to 0.8 at setting 1.
               Cam.m_Focal = (8f/9f)/(Aperture*1.25f + .15f);
               Cam.m_Zoom = 1.6f - m_pCameraZoom.GetFloat()*.8f;
            }
            Cam.m_NearClipPlane = .1f;
            float ToHighReflectionOutside = 50;
            // The far plane covers the stadium radius plus 18 plus a 50 margin for reflections,
            // and the shadow distance is matched to it.
            Cam.m_FarClipPlane = m_Court.m_Stadium.GetRadius() + 18 + ToHighReflectionOutside;
            Cam.m_Height = Height;
            Cam.m_MaxUnzoom = 1;
            Cam.m_Translation = 0;
            QualitySettings.shadowDistance = Cam.m_FarClipPlane;
         }
         else
         {
            // The original angles and position are kept so they can be partly restored after the
            // temporary fitting pass below.
            Vector3 AngBack = Cam.m_Ang, PosBack = Cam.m_Pos;
            m_Court.m_CamAutoPlayer = 0;
            Cam.m_Pos.x = 0;
            if(Custom)
            {
               // A custom camera's Y position is turned back into a 0..1 height in two pieces:
               // below the mid camera height it maps to 0..es_MidHeight, above it to
               // es_MidHeight..1.
               if(Cam.m_Pos.y < es_MidCamHeight)
               {
                  Cam.m_Height = es_MidHeight * (Cam.m_Pos.y-es_MinCamHeight)/(es_MidCamHeight - es_MinCamHeight);
               }
               else
               {
                  Cam.m_Height = (1-es_MidHeight) * (Cam.m_Pos.y-es_MidCamHeight)/(es_MaxCamHeight-es_MidCamHeight) + es_MidHeight;
               }
            }
            else
            {
               Cam.m_Height = Height;
            }
            float NewAperture = Aperture;
            float MaxDist, MinHeight, MinAperture;
            // Height picks one of two segments, and MinAperture is the 0..1 position inside that
            // segment. For example, Height equal to es_MidHeight takes the second branch with t =
            // 0, so MaxDist = -es_MidCamDist and MinHeight = es_MidCamHeight.
            if(Height < es_MidHeight)
            {
               MinAperture = Height / es_MidHeight;
               MaxDist = -Mathf.Lerp(es_MaxCamDist, es_MidCamDist, MinAperture);
               MinHeight = Mathf.Lerp(es_MinCamHeight, es_MidCamHeight, MinAperture);
               NewAperture *= Mathf.Lerp(.425f, es_MidHeight, MinAperture);
            }
            else
            {
               MinAperture = (Height - es_MidHeight) / (1-es_MidHeight);
               MaxDist = -Mathf.Lerp(es_MidCamDist, es_MinCamDist, MinAperture);
               MinHeight = Mathf.Lerp(es_MidCamHeight, es_MaxCamHeight, MinAperture);
               NewAperture *= Mathf.Lerp(es_MidHeight, .25f, MinAperture);
            }
            if(Custom)
            {
               // This inverts the position lerp below, recovering the aperture that reproduces the
               // custom Y position, and undoes the segment scale.
               NewAperture = 1 - Cam.m_Pos.y/MinHeight;
               if(Height < es_MidHeight)
               {
                  NewAperture /= Mathf.Lerp(.425f, es_MidHeight, MinAperture);
               }
               else
               {
                  NewAperture /= Mathf.Lerp(es_MidHeight, .25f, MinAperture);
               }
               Aperture = NewAperture;
            }
            else
            {
               float MinDist = es_MinCamDist;
               // Without a custom camera, the position slides from the far point (MaxDist,
               // MinHeight) toward (MinDist, 0) as NewAperture grows.
               Cam.m_Pos.z = Mathf.Lerp(MaxDist, MinDist, NewAperture);
               Cam.m_Pos.y = Mathf.Lerp(MinHeight, 0, NewAperture);
            }
            Cam.m_Aperture = Aperture;
            Cam.m_Translation = CToo.m_Ini.GetFloat("Camera", "Translation", 0)*800*1.25f;
            // The pitch aims along the bisector of the directions to two fixed court points.
            // Because Sum is normalized, Asin of its y component is that pitch.
            Vector3 Look = new Vector3(0, 0, -1389), Left = new Vector3(0, 3, 21)*100;
            Vector3 LookDir = Look-Cam.m_Pos, LeftDir = Left-Cam.m_Pos;
            LookDir.Normalize();
            LeftDir.Normalize();
            Vector3 Sum = LookDir + LeftDir;
            Sum.Normalize();
            Cam.m_BaseAngX = Mathf.Asin(Sum.y);
            // The previous pitch is kept within 0.1 rad of the new base, to be restored after
            // fitting.
            float OldAngX = Mathf.Clamp(Cam.m_Ang.x, Cam.m_BaseAngX-.1f, Cam.m_BaseAngX+.1f);

            // The fitting pass runs with focal 1, the base pitch, a full viewport and zoom 1, so
            // the projections depend only on position and pitch.
            Cam.m_Focal = 1;
            Cam.m_Ang = Vector3.zero;
            Cam.m_Ang.x = Cam.m_BaseAngX;
            Rect PreviousRect = Cam.m_UnityCam.rect;
            float PreviousZoom = Cam.m_Zoom;
            Cam.m_UnityCam.rect = new Rect(0, 0, 1, 1);
            Cam.m_Zoom = 1;
            Cam.Update(1);
            Vector3 Court = new Vector3(CTF.GetFloatChecked(CCourt.es_GroundLaneOutside), -1389, 200);
            // Up to e_Verticale the fitted point moves out to y = -1800. Otherwise it blends
            // toward -1800 once pitch passes 40 degrees, reaching it fully at 55 degrees.
            if(m_LastCameraMode <= ECameraMode.e_Verticale)
            {
               Court.y = -1800;
            }
            else if(Mathf.Abs(Cam.m_BaseAngX) >= CMath.es_FromDegFactor*40)
            {
               Court.y = Mathf.Lerp(Court.y, -1800, Mathf.Min(1, (Mathf.Abs(Cam.m_BaseAngX)-CMath.es_FromDegFactor*40)/(CMath.es_FromDegFactor*15)));
            }
            Vector3 Norm = Cam.CourtToNormedScreenPoint(Court);
            // Dividing by the larger normalized coordinate puts the point exactly on the screen
            // edge: Norm (0.8, 0.5) gives focal 1.25. Taking the minimum with the ground-level
            // point keeps both points in view.
            Cam.m_Focal = 1/Mathf.Max(Mathf.Abs(Norm.x), Mathf.Abs(Norm.y));
            Court.z = 0;
            Norm = Cam.CourtToNormedScreenPoint(Court);
            Cam.m_Focal = Mathf.Min(Cam.m_Focal, 1/Mathf.Max(Mathf.Abs(Norm.x), Mathf.Abs(Norm.y)));
            Court = new Vector3(800, -1389, 200);
            Norm = Cam.CourtToNormedScreenPoint(Court);
            float FocalAtZero = 1/Mathf.Max(Mathf.Abs(Norm.x), Mathf.Abs(Norm.y));
            // MaxUnzoom is the focal ratio that fits the x = 800 points, capped at 1 so it can
            // only widen the view.
            Cam.m_MaxUnzoom = Mathf.Min(1, FocalAtZero/Cam.m_Focal);
            Court.z = 0;
            Norm = Cam.CourtToNormedScreenPoint(Court);
            FocalAtZero = 1/Mathf.Max(Mathf.Abs(Norm.x), Mathf.Abs(Norm.y));
            Cam.m_MaxUnzoom = Mathf.Min(Cam.m_MaxUnzoom, FocalAtZero/Cam.m_Focal);
            Court.y = -1800;
            Norm = Cam.CourtToNormedScreenPoint(Court);
            // If the far point at y = -1800 lies above the -1.063 screen limit, the unzoom is
            // raised enough to bring it in, still capped at 1.
            if(Norm.y > -1.063f/Cam.m_Focal)
            {
               Cam.m_MaxUnzoom = Mathf.Max(Cam.m_MaxUnzoom, 1.063f/(Cam.m_Focal*Mathf.Abs(Norm.y)));
               Cam.m_MaxUnzoom = Mathf.Min(1, Cam.m_MaxUnzoom);
            }

            Cam.m_Ang.x = OldAngX;
            Cam.m_UnityCam.rect = PreviousRect;
            Cam.m_Zoom = PreviousZoom;
            // Apart from e_Reglette, the saved angles come back. Modes up to e_Verticale keep the
            // fitted pitch, and the others keep their original X position.
            if(m_LastCameraMode != ECameraMode.e_Reglette)
            {
               float AngX = Cam.m_Ang.x;
               Cam.m_Ang = AngBack;
               if(m_LastCameraMode <= ECameraMode.e_Verticale)
               {
                  Cam.m_Ang.x = AngX;
               }
               else
               {
                  Cam.m_Pos.x = PosBack.x;
               }
            }
            // RenderSide's sign chooses which end of the court the camera sits behind, and the
            // translation is mirrored with it.
            Cam.m_Pos.z = -Mathf.Abs(Cam.m_Pos.z) * (int)m_Court.m_Cam.RenderSide;
            Cam.m_Pos.x = Cam.m_Translation * (int)m_Court.m_Cam.RenderSide;

            const float Max2020 = 2020;
            // Beyond 2020 units, the near plane grows with the distance past that point and the
            // height above 250, scaled by 0.01. Closer in, Y = 800 gives 8 - 6 = 2, which lies
            // inside the 0.5..3 clamp.
            float Dist = Mathf.Abs(Cam.m_Pos.z) - Max2020;
            if(Dist > 0)
            {
               Cam.m_NearClipPlane = Mathf.Sqrt(CMath.Squared(Dist) + CMath.Squared(Mathf.Max(0, Cam.m_Pos.y-250))) * .01f;
            }
            else
            {
               Cam.m_NearClipPlane = Mathf.Clamp(Cam.m_Pos.y*.01f - 6, .5f, 3);
            }
            Cam.m_FarClipPlane = m_Court.m_Stadium.GetRadius() + Mathf.Abs(Cam.m_Pos.z)*.01f;
            QualitySettings.shadowDistance = Cam.m_FarClipPlane;
            Cam.Update(1, true);
         }
         // The FOVs come from focal with a normalized screen height of 1 and a width equal to the
         // aspect ratio. The unzoom values use focal times MaxUnzoom.
         Cam.m_MaxUnZoomFov[0] = 2*Mathf.Atan(Cam.m_AspectRatio/2/(Cam.m_Focal*Cam.m_MaxUnzoom));
         Cam.m_MaxUnZoomFov[1] = 2*Mathf.Atan(.5f/(Cam.m_Focal*Cam.m_MaxUnzoom));
         Cam.m_HalfFov[0] = Mathf.Atan(Cam.m_AspectRatio/2/Cam.m_Focal);
         Cam.m_HalfFov[1] = Mathf.Atan(.5f/Cam.m_Focal);
         Cam.m_MaxUnZoomRotationY = Mathf.Atan(Cam.m_AspectRatio/2/(Cam.m_MaxUnzoom*Cam.m_Focal)) - Cam.m_HalfFov[0];
         for(int i = 0; i < 2; i++)
         {
            Cam.m_SinHalfFov[i] = Mathf.Sin(Cam.m_HalfFov[i]);
            Cam.m_MaxSinUnZoom[i] = Mathf.Sin(Cam.m_MaxUnZoomFov[i]);
         }
         // X position and yaw are taken from the values stored by SavePreviousMode and
         // SavePrevious.
         Cam.m_Pos.x = Cam.m_PreviousModePos.x * 100;
         Cam.m_Ang.y = Cam.m_PrevAng.y;
      }
      else
      {
         // Outside 3D the camera is centred with no yaw, and the near plane never goes below 0.5.
         Cam.m_Pos.x = Cam.m_Ang.y = 0;
         Cam.m_NearClipPlane = Mathf.Max(.5f, (Mathf.Abs(Cam.m_Pos.z)-2000)*.01f);
         Cam.m_FarClipPlane = (Cam.m_Pos.magnitude + 2250)*.01f;
         Rect PreviousRect = Cam.m_UnityCam.rect;
         Cam.m_UnityCam.rect = new Rect(0, 0, 1, 1);
         Cam.Update(1);
         Cam.m_UnityCam.ResetAspect();
         Cam.m_UnityCam.ResetProjectionMatrix();
         Vector3 Left = new Vector3(0, 1189, 200);
         Vector3 Norm = Cam.CourtToNormedScreenPoint(Left);
         // The maximum zoom scales the current zoom until the raised point (0, 1189, 200) and the
         // mirrored ground point both reach the screen edge.
         Cam.m_MaxZoom = Cam.m_Zoom/Mathf.Max(Mathf.Abs(Norm.x), Mathf.Abs(Norm.y));
         Left.y = -Left.y;
         Left.z = 0;
         Norm = Cam.CourtToNormedScreenPoint(Left);
         Cam.m_MaxZoom = Mathf.Min(Cam.m_MaxZoom, Cam.m_Zoom/Mathf.Max(Mathf.Abs(Norm.x), Mathf.Abs(Norm.y)));
         Cam.m_UnityCam.rect = PreviousRect;
         Cam.Update(1, true);
      }

      if(InitCam && m_Court.m_pCourtIni != null) m_Court.InitCam();
      // Unity's clip planes are written only when no smoothing is in progress.
      if(!Cam.IsSmoothing())
      {
         Cam.m_UnityCam.nearClipPlane = Cam.m_NearClipPlane;
         Cam.m_UnityCam.farClipPlane = Cam.m_FarClipPlane;
      }
   }
   #region inits, update, uninit

   #region platform specific
   internal void OnApplicationQuit()
   {
      // A disabled component skips the entire quit sequence.
      if(!enabled) return;
      if(m_KeyboardHook != null)
      {
         m_KeyboardHook.Dispose();
         m_KeyboardHook = null;
      }
      Debug.LogFormat("\tm_MaxLoopWhenSkipping = {0:0.#}\n", m_MaxLoopWhenSkipping);
      Debug.LogFormat("\tNbImpactPredictionLoop : {0} ; Time Per Loop = {1:0.000}ms", CPlayer.m_NbImpactPredictionLoop, CPlayer.m_ElapsedMsForImpactPrediction/CPlayer.m_NbImpactPredictionLoop);
      #region app exit
      // The first quit during an unfinished crash-log upload shows a menu and cancels the quit.
      // m_AllowQuitting is set first, so a later quit goes on.
      if(m_WwwCrash != null && m_WwwCrash.uploadProgress < 1 && m_MenuManager != null && !m_AllowQuitting)
      {
         m_AllowQuitting = true;
         if(CMenuManagerSys.OpenMenu("CrashLogUploading", 0, 0, 0, 0, 0, CMenuManagerSys.ESetTopMenuFlag.e_ForceTop | CMenuManagerSys.ESetTopMenuFlag.e_NeverBackTa | CMenuManagerSys.ESetTopMenuFlag.e_NeverExtBack))
         {
            Application.CancelQuit();
            return;
         }
      }
      m_MainThreadEnded = true;
      // The two wait handles hand control back and forth until the tour thread reports that it has
      // ended.
      if(m_TourThreadInDeepCall)
      {
         while(!m_TourThreadEnded)
         {
            m_WaitForMainThread.Set();
            m_WaitForTourThread.WaitOne();
         }
      }

      const EGameState g = EGameState.e_GS_MatchEnded;
      // Any state other than e_GS_MatchEnded counts as being in a match.
      bool InMatch = m_Court.m_GameState != g;
      bool UpdateTourState = m_Tour.m_InMatch == CWorldTour.EInMatch.e_IM_Yes;
      // Saving needs the tour's permission and Autosave >= 1, must not be blocked by the WT_Intern
      // flags, must not be in dev mode unless the exit came from an action, and needs no crash in
      // the tour.
      bool SaveTour = m_Tour.m_CanSave && CToo.m_Ini.GetInt("Game", "Autosave", 3, true) >= 1 && !CToo.m_Ini.GetBool("WT_Intern", "CreatingNewGame", false) && !CToo.m_Ini.GetBool("WT_Intern", "NoSave", false)
         && (!CGameSys.m_pDevMode.GetBool() || CMenuManagerSys.m_ExitedFromAction) && !m_CrashedInTour;
      // The flag is cleared while saving and stopping run, then set again before teardown.
      m_MainThreadEnded = false;

      if(UpdateTourState)
      {
         if(SaveTour)
         {
            // A match still in progress is saved as e_InProgress before the state is forced to
            // ended, so the later e_No save is skipped.
            m_Tour.Save("WT_Current.Sav", CWorldTour.ESaveMatch.e_InProgress);
         }
         m_Court.m_GameState = g;
      }

      if(InMatch)
      {
         // Peers are told to disconnect, and the messages are flushed before the match stops.
         if(CNetworkBase.IsRunning())
         {
            CNetwork.SendMiscState(CNetworkSys.EMisc.e_DisconnectAll, true);
            CNetworkBase.SendMessages();
         }
         StopSub(!UpdateTourState);
      }

      if(!UpdateTourState && SaveTour)
      {
         m_Tour.Save("WT_Current.Sav", CWorldTour.ESaveMatch.e_No);
      }
      #endregion app exit
      m_MainThreadEnded = true;
      CNetworkSys.Uninit(true);
      CMenuManagerSys.RestoreCfg();
      m_Court.m_Stadium.Uninit();
      m_Court.Uninit();
      m_Court.m_MouseAim.Uninit();
      m_pMenuManager.Uninit();
      m_pMenuManager = null;
      m_pModelIni = null;
      // Both handles are released so that neither thread stays blocked after teardown.
      if(m_WaitForMainThread != null)
      {
         m_WaitForMainThread.Set();
         m_WaitForTourThread.Set();
      }
      m_pPredCourt = null;
      m_Tour.m_CanSave = false;
      base.OnApplicationQuit();
   }
   #endregion

   #region generic
   new void Start()
   {
      Debug.LogFormat("Start - CGameTe\n");
      // Exit is reached only on success. An exception skips it and goes to CLoop.Check instead.
      CLoop.Enter(ELoop.e_Main);
      try
      {
         FirstStaticInit("Tennis.Ini");
         CLoop.Exit(ELoop.e_Main);
      }
      catch(System.Exception e)
      {
         Debug.LogErrorFormat("Crashed in CGameTe.Start() : {0}", e);
         CLoop.Check(ELoop.e_Main, e);
      }
   }


   internal void FirstStaticInit(string pIniDft = "MyGame.ini")
   {
      // Only the first instance becomes the current game.
      if(m_pCurrent == null) m_pCurrent = this;
      m_Cam3D.SetUnityCam(GetComponent<Camera>());
      // Split view 0 shares the main Unity camera, and view 1 uses the separate split camera.
      m_CamSplit3D[0].SetUnityCam(m_Cam3D.m_UnityCam);
      m_CamSplit3D[1].SetUnityCam(m_SplitCam);
      m_BaseCullingMask = m_Cam3D.m_UnityCam.cullingMask;
      m_SplitCam.cullingMask = m_BaseCullingMask;
      m_AudioListener = GetComponent<AudioListener>();

      string VersionPath = "SubBuild.txt";
      // The sub-build number is parsed after '-' and '.' are removed. uint.Parse throws on any
      // other non-digit text, and that exception reaches the catch in Start.
      CGlobal.es_GameSubBuild = uint.Parse(CToo.RemoveChars(CTooFile.ReadAllFile("Specifics/Data/" + VersionPath), '-', '.'));
      CGameSys.m_GameSubBuild = CGlobal.es_GameSubBuild;
      base.FirstStaticInit(pIniDft);
      StartCoroutine(OnFirstFrame());
   }


   IEnumerator OnFirstFrame()
   {
      // This polls once per frame until initialization is done. Holding Shift opens the base
      // folder in the shell and stops the wait.
      while(CGame.m_Initializing != CGame.EInitializing.e_None)
      {
         yield return null;
         if(Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
         {
            CToo.ShellOpen(CTooFile.GetBasePath(), true);
            break;
         }
      }
   }
   #endregion generic
   #endregion
}
