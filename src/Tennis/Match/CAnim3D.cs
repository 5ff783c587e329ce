/*
 * Loads one player animation. It picks the clip through the player's animation list and writes
 * that clip into the owner's override controllers, then reads an optional text description that
 * sets playback speed, event times, serve ball and racket points, and a timeline of off-hand
 * targets. Load is the entry point: it resets state, calls LoadClip (which can also take speed and
 * info from the list entry), then parses the description line by line, using GetTotalTime and
 * ParseInfoSup as helpers. Event times are kept in seconds divided by the speed factor, and
 * GetOffHandTarget later walks the parsed target timeline by animation time.
 */
using System;
using UnityEngine;

internal class CAnim3D
{
	/// <summary>
	/// Pose of one transform, stored either in world space or relative to the previous transform of
	/// a chain.
	/// </summary>
	internal struct SImpact
	{
		internal Vector3 m_Pos;

		internal Quaternion m_Rot;

		/// <summary>
		/// With no predecessor the world pose is stored. When the predecessor is the direct parent,
		/// the local values already express the pose in its space. Otherwise the position is
		/// inverse-transformed into the predecessor's space and the rotation is left-multiplied by
		/// the predecessor's inverse rotation.
		/// </summary>
		internal void Set(Transform From, Transform PrevInChainFrom)
		{
			if (PrevInChainFrom == null)
			{
				m_Pos = From.position;
				m_Rot = From.rotation;
			}
			else if (PrevInChainFrom == From.parent)
			{
				m_Pos = From.localPosition;
				m_Rot = From.localRotation;
			}
			else
			{
				m_Pos = PrevInChainFrom.InverseTransformPoint(From.position);
				m_Rot = Quaternion.Inverse(PrevInChainFrom.rotation) * From.rotation;
			}
		}
	}

	internal class COffHandTarget
	{
		/// <summary>
		/// Order matches m_OffHandPosName, and e_Nb (5) counts the named positionings.
		/// </summary>
		internal enum EPositioning
		{
			e_Free,
			e_Regular,
			e_Alternative,
			e_Sweetspot,
			e_Stable,
			e_Nb,
			e_End = e_Nb
		}

		internal EPositioning m_Pos;

		/// <summary>
		/// Animation time in seconds up to which this target applies; the large default lets a
		/// target written without a time cover any animation time.
		/// </summary>
		internal float m_TillTime = 100000f;

		/// <summary>
		/// Parsed as hundredths, so a file value of 50 is stored as 0.5.
		/// </summary>
		internal float m_DeltaAxis;

		/// <summary>
		/// Set by the R2OH prefix of an offhandtarget entry.
		/// </summary>
		internal bool m_RacketToOffHand;
	}

	internal const int es_MaxInfoSup = 4;

	/// <summary>
	/// Event times, at most es_MaxInfoSup of them; an entry of 0 counts as unset in Load's default
	/// and warning checks.
	/// </summary>
	internal CTooFloat[] m_InfoSup = new CTooFloat[4];

	internal string m_Name = string.Empty;

	internal CTooFloat m_Speed;

	internal CTooFloat m_TotalTimeTF;

	internal string m_Author;

	internal EAnimation m_Num;

	internal float m_TotalTime;

	internal float m_BaseTime;

	internal bool m_Looping;

	internal SImpact[] m_Impact;

	internal COffHandTarget[] m_OffHandTarget;

	/// <summary>
	/// Shared single-element defaults used by every instance whose description has no offhandtarget
	/// line. Both hold a Free target with the default time; Load picks one by whether the base
	/// strike is two-handed.
	/// </summary>
	private static COffHandTarget[] m_OffHandTargetFor2hHanded = new COffHandTarget[1] { new COffHandTarget() };

	private static COffHandTarget[] m_OffHandTargetFree = new COffHandTarget[1] { new COffHandTarget() };

	private static string[] m_OffHandPosName = new string[5] { "Free", "Reg", "Alt", "Sweet", "Stable" };

	private const int es_FramePerSecond = 30;

	public CAnim3D()
	{
	}

	/// <summary>
	/// A zero speed makes Loaded return false.
	/// </summary>
	internal void Uninit()
	{
		m_Speed = 0;
	}

	/// <summary>
	/// Both rounded values must be within 0.01 of whole numbers. For example, a 30 fps clip lasting
	/// 1.5 s gives 45 frames, so m_TotalTimeTF is 45/30 computed from whole frames, while
	/// m_TotalTime keeps the raw clip length.
	/// </summary>
	internal void GetTotalTime(AnimationClip Clip)
	{
		int frameRate = Mathf.RoundToInt(Clip.frameRate);
		int frameCount = Mathf.RoundToInt(Clip.length * Clip.frameRate);
		CAssert.Check(Mathf.Abs(Clip.frameRate - (float)frameRate) < 0.01f);
		CAssert.Check(Mathf.Abs(Clip.length * Clip.frameRate - (float)frameCount) < 0.01f);
		m_TotalTimeTF = CTF.Fi(frameCount) / frameRate;
		m_TotalTime = Clip.length;
	}

	/// <summary>
	/// Overload for callers that don't need the bundle the clip came from.
	/// </summary>
	internal bool LoadClip(ref string Name, EAnimation Num, out string AccelerationAnimName, CPlayer pOwner, string AltName, bool AutoSelected, string FileName = null)
	{
		AssetBundle FromAssetBundle;
		return LoadClip(ref Name, Num, out AccelerationAnimName, pOwner, AltName, AutoSelected, out FromAssetBundle, FileName);
	}

	/// <summary>
	/// Looks up the list entry for Num and Name and installs its clip. If the entry carries inline
	/// speed or info text, these are parsed here, exactly as a description file's speed: and info:
	/// lines are parsed.
	/// </summary>
	internal bool LoadClip(ref string Name, EAnimation Num, out string AccelerationAnimName, CPlayer pOwner, string AltName, bool AutoSelected, out AssetBundle FromAssetBundle, string FileName = null)
	{
		bool result = false;
		CAnimList.CAnimInfo animInfo = CPlayer.GetAnimInfo(Num, Name, out AccelerationAnimName, FileName, out FromAssetBundle, AltName, AutoSelected);
		AnimationClip animationClip = animInfo?.m_Strike;
		string controllerKey = CPlayer.m_AllAnimName[(int)Num] + "01";
		// Assigned even when the clip is null, so the slot named after the animation plus "01" is
		// cleared on both the owner and its skin mesh layer when no clip is found.
		pOwner.m_OverrideController[controllerKey] = animationClip;
		pOwner.m_SkinMeshLayer.m_OverrideController[controllerKey] = animationClip;
		if (animInfo != null)
		{
			if (animationClip != null)
			{
				GetTotalTime(animInfo.m_Strike);
			}
			if (animInfo.m_Speed.Length > 0 || animInfo.m_Info.Length > 0)
			{
				m_Speed = new CTooFloat(animInfo.m_Speed);
				// A zero speed would make the division below divide by zero, so it is replaced by
				// 1.
				if (m_Speed == CTF.m_0)
				{
					m_Speed = CTF.m_1;
				}
				int Offset = 0;
				ParseInfoSup(animInfo.m_Info, ref Offset, Name);
				for (int i = 0; i < m_InfoSup.Length; i++)
				{
					m_InfoSup[i] /= m_Speed;
				}
				if (animInfo.m_Author.Length > 0)
				{
					m_Author = animInfo.m_Author;
				}
			}
			// Name is passed by ref, so the caller sees the clip's actual name when one was found.
			Name = ((animationClip != null) ? animationClip.name : Name);
		}
		return result;
	}

	/// <summary>
	/// Reads whitespace-separated tokens from Offset until an empty token, storing at most four; a
	/// fifth token logs a warning and stops.
	/// </summary>
	internal void ParseInfoSup(string Buf, ref int Offset, string Name)
	{
		int count = 0;
		while (true)
		{
			string token = CToo.GetString(Buf, ref Offset);
			if (token.Length == 0)
			{
				break;
			}
			if (count >= 4)
			{
				Debug.LogWarningFormat("Warning: too much Info specified for Anim '{0}' (Max = {1:D})\n", Name, 4);
				break;
			}
			m_InfoSup[count] = new CTooFloat(token);
			// Converts a frame number to time at es_FramePerSecond (30) per second, adding 29
			// before the division.
			m_InfoSup[count].m_f = (m_InfoSup[count].m_f + 30 - 1) / 30;
			count++;
		}
	}

	internal string Load(string Path, string Name, EAnimation Num, CPlayer pOwner, string AltName = null, bool AutoSelected = false)
	{
		bool hasHandThrow = false;
		bool hasSweetSpot = false;
		bool hasHandBounce = false;
		// Every field a description can set is reset first, so a reused instance keeps nothing
		// from a previous Load.
		m_Author = null;
		m_Speed = 1;
		m_Num = Num;
		m_Name = Name;
		m_BaseTime = 0f;
		string AccelerationAnimName = null;
		AssetBundle FromAssetBundle = null;
		CArray.Clear(m_InfoSup);
		if (pOwner != null)
		{
			if (Num == EAnimation.e_Service)
			{
				// The z components become -1 before parsing; sweetspot: and handthrow: lines
				// overwrite all three components of these points.
				pOwner.m_ServeRacketHitBase.z = -1;
				pOwner.m_HandThrowBallBase.z = -1;
			}
			else if (Num == EAnimation.e_ServiceWaiting)
			{
				pOwner.m_HandBounceBallBase.z = -1;
			}
			if (LoadClip(ref Name, Num, out AccelerationAnimName, pOwner, AltName, AutoSelected, out FromAssetBundle))
			{
				return AccelerationAnimName;
			}
		}
		EAnimation baseStrike = CPlayer.GetBaseStrike(Num);
		// Default off-hand timeline, replaced if the description has an offhandtarget: line.
		m_OffHandTarget = ((baseStrike == EAnimation.e_Forehand_2H || baseStrike == EAnimation.e_Backhand_2H) ? m_OffHandTargetFor2hHanded : m_OffHandTargetFree);
		string infoPath = Path + Name;
		string infoText = null;
		if (FromAssetBundle != null)
		{
			// Path must be at least as long as "Animation", whose length is cut from its start to
			// build the bundle's asset path.
			string name = "Assets/Animation/" + FromAssetBundle.name + Path.Substring("Animation".Length) + Name + ".txt";
			TextAsset textAsset = FromAssetBundle.LoadAsset<TextAsset>(name);
			if (textAsset != null)
			{
				infoText = textAsset.text;
			}
		}
		if (infoText == null)
		{
			infoText = CTooFile.ReadAllFile(infoPath);
			if (infoText == null)
			{
				// Second try prefixes Name with the animation's base name.
				infoPath = Path + CPlayer.m_AllAnimName[(int)Num] + Name;
				infoText = CTooFile.ReadAllFile(infoPath);
			}
		}
		if (infoText == null)
		{
			// Only animations numbered below 11 without a first event time report the missing
			// file.
			if ((int)Num < 11 && m_InfoSup[0] == 0)
			{
				Debug.LogWarningFormat("Info file for animation '{0}' not found", infoPath);
			}
		}
		else
		{
			string content = CToo.RemoveComment(infoText);
			int nextLineOffset = 0;
			while (true)
			{
				int offset = nextLineOffset;
				// The next line's start is taken before the scan, so each continue and each
				// keyword moves on to a fresh line.
				nextLineOffset = CToo.GoToNextLine(content, offset);
				offset = CToo.GoTo1stChar(content, offset);
				if (offset < 0)
				{
					break;
				}
				char firstChar = content[offset];
				// Lines starting with // and blank lines are skipped.
				if ((firstChar == '/' && CToo.GetChar(content, offset + 1) == '/') || firstChar == '\n' || firstChar == '\r')
				{
					continue;
				}
				// Keywords are matched case-insensitively, including their colon.
				string keyword = CToo.GetString(content, ref offset).ToLowerInvariant();
				switch (keyword)
				{
				default:
					Debug.LogWarningFormat("Warning: '{0}' in '{1}' isn't a recognized Keyword for an animation description file\n", keyword, infoPath);
					break;
				case "anim:":
					{
						keyword = CTooFile.PutExt(CToo.GetString(content, ref offset), string.Empty);
						// A clip is loaded only when the named file, with its extension stripped,
						// differs from the default name of this animation with acceleration
						// removed.
						if (!keyword.Equals(CPlayer.m_AllAnimName[(int)CPlayer.RemoveAcceleration(Num)], StringComparison.OrdinalIgnoreCase))
						{
							Debug.LogFormat("Going to load custom animation '{0}' (from '{1}')", keyword, infoPath);
							LoadClip(ref keyword, Num, out AccelerationAnimName, pOwner, AltName, AutoSelected, infoPath);
						}
						break;
					}
				case "acceleration:":
					AccelerationAnimName = CToo.GetString(content, ref offset);
					break;
				case "info:":
					ParseInfoSup(content, ref offset, infoPath);
					break;
				case "speed:":
					keyword = CToo.GetString(content, ref offset);
					m_Speed = new CTooFloat(keyword);
					break;
				case "author:":
					m_Author = CToo.GetLine(content, ref offset);
					break;
				case "sweetspot:":
					// Six tokens: three for the hit point, then three for the direction.
					// hasSweetSpot is set even when the values are not stored.
					if (pOwner != null && Num == EAnimation.e_Service)
					{
						for (int i = 0; i < 3; i++)
						{
							keyword = CToo.GetString(content, ref offset);
							pOwner.m_ServeRacketHitBase[i] = new CTooFloat(keyword);
						}
						for (int j = 0; j < 3; j++)
						{
							keyword = CToo.GetString(content, ref offset);
							pOwner.m_ServeRacketHitDir[j] = new CTooFloat(keyword);
						}
					}
					hasSweetSpot = true;
					break;
				case "handthrow:":
					// Unlike sweetspot:, hasHandThrow is set only when the values are stored.
					if (pOwner != null && Num == EAnimation.e_Service)
					{
						for (int k = 0; k < 3; k++)
						{
							keyword = CToo.GetString(content, ref offset);
							pOwner.m_HandThrowBallBase[k] = new CTooFloat(keyword);
						}
						for (int l = 0; l < 3; l++)
						{
							keyword = CToo.GetString(content, ref offset);
							pOwner.m_HandThrowBallUp[l] = new CTooFloat(keyword);
						}
						hasHandThrow = true;
					}
					break;
				case "handbounce:":
					if (pOwner != null && Num == EAnimation.e_ServiceWaiting)
					{
						for (int m = 0; m < 3; m++)
						{
							keyword = CToo.GetString(content, ref offset);
							pOwner.m_HandBounceBallBase[m] = new CTooFloat(keyword);
						}
						for (int n = 0; n < 3; n++)
						{
							keyword = CToo.GetString(content, ref offset);
							pOwner.m_HandBounceBallUp[n] = new CTooFloat(keyword);
						}
					}
					hasHandBounce = true;
					break;
				case "offhandtarget:":
				{
					// Entries are separated by ';', each as "[R2OH] positioning [tillFrame]
					// [deltaAxis]"; the array is rebuilt with one target per entry.
					string[] targets = CToo.GetToken(CToo.GetLine(content, ref offset), ';');
					m_OffHandTarget = CArray.New<COffHandTarget>(targets.Length, true);
					for (int targetIndex = 0; targetIndex < targets.Length; targetIndex++)
					{
						string[] words = CToo.GetToken(targets[targetIndex], ' ');
						COffHandTarget target = m_OffHandTarget[targetIndex];
						string positioning = words[0].ToLowerInvariant();
						int shift = 0;
						// The prefix shifts every later word by one, so it must be followed by a
						// positioning word.
						if (positioning == "r2oh")
						{
							target.m_RacketToOffHand = true;
							positioning = words[1].ToLowerInvariant();
							shift++;
						}
						switch (positioning)
						{
						case "free":
							target.m_Pos = COffHandTarget.EPositioning.e_Free;
							break;
						case "reg":
							target.m_Pos = COffHandTarget.EPositioning.e_Regular;
							break;
						case "alt":
							target.m_Pos = COffHandTarget.EPositioning.e_Alternative;
							break;
						case "sweet":
							target.m_Pos = COffHandTarget.EPositioning.e_Sweetspot;
							break;
						case "stable":
							target.m_Pos = COffHandTarget.EPositioning.e_Stable;
							break;
						default:
							Debug.LogWarningFormat("Warning: '{0}' isn't a positioning in {1} (Possible values : Free, Reg, Alt, Sweet & Stable ; prefix = R2OH)\n", words[shift], infoPath);
							break;
						}
						if (words.Length > 1 + shift)
						{
							// A leading digit means a frame number: "Reg 15 50" gives m_TillTime
							// 15/30 = 0.5 s and m_DeltaAxis 0.5.
							if (words[1 + shift][0] >= '0' && words[1 + shift][0] <= '9')
							{
								target.m_TillTime = CToo.ParseFloat(words[1 + shift]) / 30f;
							}
							else
							{
								// With no frame number, the word is read as the delta axis
								// instead: "Alt -20" keeps the default time and sets m_DeltaAxis
								// to -0.2.
								shift--;
							}
							if (words.Length > 2 + shift)
							{
								target.m_DeltaAxis = CToo.ParseFloat(words[2 + shift]) * 0.01f;
							}
						}
					}
					break;
				}
				case "baseframe:":
					keyword = CToo.GetString(content, ref offset);
					// Frame number converted to seconds at 30 frames per second.
					m_BaseTime = new CTooFloat(keyword).GetFloatChecked() / 30f;
					break;
				}
			}
			if (!m_Speed)
			{
				m_Speed = 1;
			}
			// Event times are stored scaled by the speed; with speed 2, an event at 0.5 s becomes
			// 0.25 s.
			if (m_Speed != CTF.m_1)
			{
				for (int infoIndex = 0; infoIndex < 4; infoIndex++)
				{
					m_InfoSup[infoIndex] /= m_Speed;
				}
			}
		}
		if (Num == EAnimation.e_Service)
		{
			// Serve animations must define both the hit point and the ball throw; the waiting
			// animation must define the bounce.
			CAssert.Check(hasHandThrow && hasSweetSpot, "Service anim needs HandThrow & SweetSpot");
		}
		else if (Num == EAnimation.e_ServiceWaiting)
		{
			CAssert.Check(hasHandBounce, "ServiceWaiting anim needs HandBounce");
		}
		// With no first event time, the first two event times default to half the total time: 45
		// frames at 30 fps gives 0.75 s.
		if ((int)Num < 11 && m_InfoSup[0] == 0)
		{
			m_InfoSup[0] = (m_InfoSup[1] = m_TotalTimeTF / 2);
		}
		return AccelerationAnimName;
	}

	internal bool Loaded()
	{
		return m_Speed.m_f != 0;
	}

	/// <summary>
	/// Returns the first target whose m_TillTime is at or after CurrentAnimTime, so targets are
	/// expected in increasing time order. Prev and Next are its neighbours, wrapping around for
	/// looping animations and null at the ends otherwise.
	/// </summary>
	internal COffHandTarget GetOffHandTarget(float CurrentAnimTime, out COffHandTarget Prev, out COffHandTarget Next)
	{
		if (m_OffHandTarget != null)
		{
			for (int i = 0; i < m_OffHandTarget.Length; i++)
			{
				if (m_OffHandTarget[i].m_TillTime >= CurrentAnimTime)
				{
					Prev = ((i > 0) ? m_OffHandTarget[i - 1] : (m_Looping ? m_OffHandTarget[m_OffHandTarget.Length - 1] : null));
					Next = ((i < m_OffHandTarget.Length - 1) ? m_OffHandTarget[i + 1] : (m_Looping ? m_OffHandTarget[0] : null));
					return m_OffHandTarget[i];
				}
			}
		}
		// Past the last target, or with no timeline, the shared Free target is returned; Prev and
		// Next are that same target when looping, else null.
		Prev = (Next = (m_Looping ? m_OffHandTargetFree[0] : null));
		return m_OffHandTargetFree[0];
	}
}
