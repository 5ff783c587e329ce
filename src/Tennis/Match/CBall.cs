using System;
using UnityEngine;

// The ball: its flight (gravity, air drag, Magnus effect of the spin), its bounce, the net, the walls and the fault
// rules, and the prediction of its flight that the players read (the m_All steps, the rebounds and the tops).
// Units: centimetres, seconds, spins in revolutions per second (a vector along the spin axis), all in CTooFloat so that
// a demo or an online game replays the same inputs into the same points.
//
// Flight, per step of m_StepTime (one frame), integrated at the mid-step:
//		acceleration = -g z  -  m_k |v| v  +  es_Magnus (Spin ^ v)
// Bounce (the ball grips the court for an instant):
//		vertical:	vz' = -e vz, e = m_CoR(incidence angle, |vz|) + m_DeltaE (the court's CoR formula, Court.Ini)
//		tangential:	the friction impulse min(m_CoF (1 + e) |vz|, what stops the sliding) slows the contact point and spins
//					the ball; the normal reaction, m_NormalReactionDistanceFromCenterOfMass ahead of the centre, brakes
//					the rotation; on grass the ball skids (it never gets to roll during the bounce).
internal class CBall : CObject3D
{
	// ---------------------------------------------------------------------------------------------
	internal enum ENet
	{
		e_None,
		e_Clipped,		// touched the tape and went on
		e_Stopped,		// stopped by the net, falls back on the striker's side
	}

	// One step of the predicted flight
	internal class CAll
	{
		internal SPointTF	Pos;
		internal SPointTF	Speed;
		internal SPointTF	Spin;
	}

	// The ball as it stood on the previous frames (strike detection, replay, interpolation)
	internal class SPrevious
	{
		internal SPointTF	Pos;
		internal Quaternion	Quat = Quaternion.identity;
		internal Vector3	SpinAxis;

		// Bytes of one record in the replay buffer: position, rotation and spin axis, 3 + 4 + 3 shorts
		internal static int	GetSize()	{ return sizeof(short) * 10; }
	}

	// A flight out of Data/BallCurves.Dat: launched at Angle (4096 = one turn) with the speed Power (cm/s);
	// distances are horizontal from the strike, HiNetDist* where it goes up through and down through the height of the
	// net at the posts (-1 if it never gets that high)
	internal class SCurve
	{
		internal short		Angle;
		internal short		AngleSlice;
		internal CTooFloat	Power;
		internal CTooFloat	TotalDist;
		internal CTooFloat	TopHeight;
		internal CTooFloat	TopDist;
		internal CTooFloat	HiNetDistIn;
		internal CTooFloat	HiNetDistOut;
	}

	// ---------------------------------------------------------------------------------------------
	internal const int		es_MaxStep		= 1000;			// steps of prediction
	internal const int		es_MaxRebound	= 3;			// rebounds kept in the prediction
	internal const int		es_NbPrevious	= 3;
	internal static readonly CTooFloat
							es_Gravity		= 978,
							es_DragRefSpeed	= 1000,				// m_AirDrag * es_BallInAir is the drag rate (1/s) at this speed
							es_Magnus		= CTF.Pm(69) / 10,	// 2 pi * 0.0011: lift per (rev/s * cm/s)
							es_Inertia		= CTF.Pc(55),		// I / (m r^2) of the felt ball
							es_RollingSpeed	= 40,				// below this vertical speed after a bounce, the ball rolls
							es_RollingDecel	= 60,
							es_MaxSpin		= 100,
							es_NoNet		= 1000,				// net clearance of a flight that never reaches the net
							es_RefAngle		= 20,				// impact whose restitution is m_e (degrees, m/s)
							es_RefVy		= 8,
							es_TraceTime	= CTF.Pc(150);
	/// <summary>
	/// A spin in rev/s times this gives the speed of the ball's surface in cm/s.
	/// </summary>
	internal static readonly CTooFloat	es_RadiusTurn	= CCourt.es_BallRadius * CTF.m_Pi * 2;	// cm by revolution

	// Ini
	internal static CGameSys.CIniEntry	m_pScaleSize;
	internal CGameSys.CIniEntry			m_pMotionBlur;
	internal CGameSys.CIniEntry			m_pRealShadow;

	// State
	internal CCourt			m_pCourt;
	internal SPointTF		m_Pos;
	internal SPointTF		m_Origin;			// where the current flight started (strike, rebound, hand)
	internal SPointTF		m_Speed0;
	internal SPointTF		m_Speed;
	internal SPointTF		m_Spin0;
	internal SPointTF		m_Spin;
	internal CTooFloat		m_Time;				// since m_Origin: m_CurrentStep * m_StepTime
	internal CTooFloat		m_GroundTime;		// from m_Origin to the next rebound
	internal CSide			m_GoSide		= new CSide();
	internal CSide			m_ServiceSide	= new CSide();
	internal int			m_NbRebound;
	internal int			m_NbStrike;
	internal EFault			m_Fault;
	internal ENet			m_Net;
	internal bool			m_HitWall;
	internal bool			m_HiddenSub;
	internal CPlayer		m_InHand;
	internal bool			m_SmoothInHand;
	/// <summary>
	/// Index 0 is the most recent frame.
	/// </summary>
	internal SPrevious[]	m_Previous		= CArray.New<SPrevious>(es_NbPrevious, true);

	// Prediction, from m_Origin
	internal CAll[]			m_All			= CArray.New<CAll>(es_MaxStep, true);
	internal SPointTF[]		m_AllReboundPos	= new SPointTF[es_MaxRebound];
	/// <summary>
	/// -1 where no rebound or top is predicted.
	/// </summary>
	internal int[]			m_ReboundStep	= new int[es_MaxRebound];
	internal int[]			m_TopStep		= new int[es_MaxRebound];
	internal int			m_NbStepAhead;
	internal int			m_NbReboundAhead;
	/// <summary>
	/// Restart adds the steps flown before each new origin, so m_BaseStep + m_CurrentStep counts
	/// from the strike.
	/// </summary>
	internal int			m_BaseStep;			// steps of the previous flights since the strike
	internal int			m_CurrentStep;
	internal CTooFloat		m_StepTime;
	internal SPointTF		m_ReboundPos;		// first rebound ahead and the speed just after it
	internal SPointTF		m_ReboundSpd;
	/// <summary>
	/// -1 when the prediction does not reach the net.
	/// </summary>
	internal int			m_NetStep		= -1;
	internal ENet			m_NetAhead;
	internal bool			m_ClippedNet;
	internal bool			m_NoticeablyInTheNet;

	// Physics (Court.Ini [Physics], or the demo)
	internal int			m_AirDrag;
	internal CTooFloat		m_k;				// quadratic air drag (1/cm)
	internal CTooFloat		m_SpinLoss;			// share of the spin lost by second
	internal CTooFloat		m_e;				// restitution of a usual rebound (es_RefAngle, es_RefVy)
	internal CTooFloat		m_DeltaE;
	internal CTooFloat		m_CoF;
	internal CTooFloat		m_NormalReactionDistanceFromCenterOfMass;
	internal CFormulaCoR	m_CoR			= new CFormulaCoR();
	internal bool			m_OnGrass;

	// Trace (the mark of the rebound the helper shows)
	internal float			m_Trace;
	internal SPointTF		m_TracePos;
	internal SPointTF		m_TraceDir;
	internal bool			m_TracePreview;
	internal bool			m_CreatePreview;	// the helper's prediction says the strike is a fault

	// Rendering
	internal Quaternion		m_Quaternion			= Quaternion.identity;
	internal Quaternion		m_QuaternionIdentity	= Quaternion.identity;
	internal Vector3		m_SpinAxis;
	internal Vector3		m_InterpolatedPos;
	internal Vector3		m_NextPos;
	internal Vector3		m_NextSpinAxis;
	internal Quaternion		m_InterpolatedQuat		= Quaternion.identity;
	internal Quaternion		m_NextQuat				= Quaternion.identity;
	internal bool			m_Interpolating;
	internal bool			m_InterpolatingToNextStep;
	internal float			m_Scaling				= 1f;
	internal Color			m_MyColor				= Color.white;
	internal MeshRenderer	m_MeshRenderer;
	internal GameObject		m_MotionBlurRoot;
	internal GameObject		m_RealShadow;

	// ---------------------------------------------------------------------------------------------
	internal CTooFloat x { get { return m_Pos.x; } set { m_Pos.x = value; } }
	internal CTooFloat y { get { return m_Pos.y; } set { m_Pos.y = value; } }
	internal CTooFloat z { get { return m_Pos.z; } set { m_Pos.z = value; } }

	internal bool m_Hidden
	{
		get { return m_HiddenSub; }
		set
		{
			m_HiddenSub = value;
			// Before the mesh is loaded, only the flag is kept.
			if (m_Obj != null)
				SetActive(!value);
		}
	}

	// Curves of Data/BallCurves.Dat, by height, spin, power and angle
	internal static int[]			m_CurveHeight;
	internal static int[]			m_CurveSpin;
	internal static int[]			m_CurvePower;
	internal static short[]			m_CurveAngle;
	internal static SCurve[][][][]	m_Curves;

	// ---------------------------------------------------------------------------------------------
	internal CBall()
	{
		Reset();
	}

	// ---------------------------------------------------------------------------------------------
	// The physics of the court (Court.Ini [Physics]); FromDemo: a demo being played gave them already
	internal void Init(CTooIni Ini, bool FromDemo)
	{
		m_StepTime = CGameTe.m_SecondByFrame;
		// Read even for a demo, which does not give it.
		m_SpinLoss	= new CTooFloat(Ini.GetString("Physics", "SpinLoss", "0.04"));
		if (!FromDemo)
		{
			m_AirDrag	= Ini.GetInt("Physics", "AirDrag", 6);
			m_k			= m_AirDrag * CCourt.es_BallInAir / es_DragRefSpeed;
			m_CoF		= new CTooFloat(Ini.GetString("Physics", "CoF", "0.6"));
			m_NormalReactionDistanceFromCenterOfMass = new CTooFloat(Ini.GetString("Physics", "NormalReactionDistance", "0.3"));
			m_DeltaE	= new CTooFloat(Ini.GetString("Physics", "DeltaE", "0"));
			m_OnGrass	= Ini.GetBool("Physics", "Grass", false);

			// Restitution measured at 4 impacts (CoR, impact angle in degrees, vertical speed in m/s)
			string[] Default = { "0.706", "10", "12", "0.804", "20", "4", "0.7605", "45", "10", "0.817", "70", "6" };
			CFormulaCoR.SPoint[] p = CArray.New<CFormulaCoR.SPoint>(4, true);
			for (int i = 0; i < 4; i++)
			{
				p[i].CoR	= new CTooFloat(Ini.GetString("Physics", "CoR" + i, Default[i * 3]));
				p[i].Angle	= new CTooFloat(Ini.GetString("Physics", "CoR" + i + "Angle", Default[i * 3 + 1]));
				p[i].Vy		= new CTooFloat(Ini.GetString("Physics", "CoR" + i + "Vy", Default[i * 3 + 2]));
			}
			m_CoR.Init(p);
		}
		else
			m_AirDrag = (int)(m_k * es_DragRefSpeed / CCourt.es_BallInAir).GetIntRounded();
		// Must come after m_CoR and m_DeltaE, which it reads.
		m_e = GetRestitution(es_RefAngle, es_RefVy);
		if (m_Obj == null)
		{
			LoadMesh("Ball", EGrabMaterial.e_Instancied);
			m_MeshRenderer = m_Obj.GetComponentInChildren<MeshRenderer>();
		}
		Reset();
	}

	// ---------------------------------------------------------------------------------------------
	internal override void Uninit()
	{
		base.Uninit();
		m_MeshRenderer = null;
	}

	// ---------------------------------------------------------------------------------------------
	// A new point: nothing struck, nothing predicted
	internal void Reset()
	{
		m_NbRebound = m_NbStrike = 0;
		m_Fault = EFault.e_None;
		m_Net = m_NetAhead = ENet.e_None;
		m_HitWall = m_ClippedNet = m_NoticeablyInTheNet = m_CreatePreview = m_TracePreview = false;
		m_InHand = null;
		m_Speed0 = m_Speed = m_Spin0 = m_Spin = default(SPointTF);
		// The ball stays where it stands.
		m_Origin = m_Pos;
		m_Time = m_GroundTime = CTF.m_0;
		m_CurrentStep = m_BaseStep = m_NbStepAhead = m_NbReboundAhead = 0;
		m_NetStep = -1;
		for (int i = 0; i < es_MaxRebound; i++)
			m_ReboundStep[i] = m_TopStep[i] = -1;
		m_Trace = 0f;
		m_Hidden = false;
	}

	// ---------------------------------------------------------------------------------------------
	internal void Hide()
	{
		m_Hidden = true;
		m_Trace = 0f;
	}

	// ---------------------------------------------------------------------------------------------
	// The ball leaves from there (hand, toss); Smooth: the rendering glides to it instead of jumping (a jump puts its last
	// steps there too: a ball put in hand has not come from anywhere, for the strike that follows, PhysicalPrecision)
	internal void SetNewOrigin(CTooFloat X, CTooFloat Y, CTooFloat Z, bool Smooth = false)
	{
		m_Origin = new SPointTF(X, Y, Z);
		// Runs from the oldest down so each entry reads its newer neighbour before that is
		// overwritten. m_Pos is read before it moves below. Without Smooth, the whole history is
		// the origin.
		for (int i = es_NbPrevious - 1; i >= 0; i--)
			m_Previous[i].Pos = !Smooth ? m_Origin : i == 0 ? m_Pos : m_Previous[i - 1].Pos;
		m_Pos = m_Origin;
		m_Time = CTF.m_0;
		m_CurrentStep = 0;
		m_Interpolating = Smooth;
		m_Hidden = false;
	}

	// ---------------------------------------------------------------------------------------------
	internal void SetSpin(CTooFloat Wz, CTooFloat Wx)
	{
		SetSpin(Wz, Wx, true, ESpinMode.e_Spin_Normal);
	}

	internal void SetSpin(CTooFloat Wz, CTooFloat Wx, bool Limit, ESpinMode Mode)
	{
		SetSpin(Wz, Wx, Limit, Mode, ref m_Origin, ref m_Speed0, ref m_Spin0);
	}

	// Spin vector of a strike leaving Pos at Speed: Wz topspin, Wx slice (rev/s); the curved slice turns part of the
	// slice into side spin, the ball curving further the way it goes; Limit: no more than the felt can hold
	internal void SetSpin(CTooFloat Wz, CTooFloat Wx, bool Limit, ESpinMode Mode, ref SPointTF Pos, ref SPointTF Speed, ref SPointTF Spin)
	{
		SPointTF Dir = new SPointTF(Speed.x, Speed.y, CTF.m_0);
		// With no horizontal speed, the ball is taken to head for the other half.
		if (Dir.Normalize() == 0)
			Dir = new SPointTF(CTF.m_0, Pos.y > 0 ? -CTF.m_1 : CTF.m_1, CTF.m_0);
		SPointTF TopAxis = new SPointTF(-Dir.y, Dir.x, CTF.m_0);		// z ^ Dir: rolling forward
		if (Mode == ESpinMode.e_Spin_DropShot)
			Spin = TopAxis * -CMath.Abs(Wx);
		else if (Mode == ESpinMode.e_Spin_Curved)
		{
			CTooFloat Side = Wx * CTF.Pc(70);
			Spin = TopAxis * (Wz - Side) + new SPointTF(CTF.m_0, CTF.m_0, Speed.x * Dir.y >= 0 ? -Side : Side);
		}
		else
			Spin = TopAxis * (Wz - Wx);
		if (Limit)
		{
			// Scaled as a whole with the axis kept: 120 rev/s becomes 100.
			CTooFloat n = Spin.Norme();
			if (n > es_MaxSpin)
				Spin = Spin * (es_MaxSpin / n);
		}
	}

	// ---------------------------------------------------------------------------------------------
	// The ball leaves m_Origin at m_Speed0 with m_Spin0: predict its flight. Striked: a racket sent it (new rally
	// shot: no rebound, no fault, no net yet)
	internal void PreRebound(bool Striked = false)
	{
		if (Striked)
		{
			m_NbRebound = 0;
			m_Fault = EFault.e_None;
			m_Net = ENet.e_None;
			m_HitWall = false;
		}
		m_InHand = null;
		m_Hidden = false;
		m_BaseStep = 0;
		StartFlight();
		// The helper's fault check runs once per request and needs a predicted rebound.
		if (m_pCourt != null && m_pCourt.m_CheckFaultForHelper)
		{
			m_CreatePreview = m_ReboundStep[0] != -1 && CheckFault(ref m_ReboundPos, false, true);
			m_pCourt.m_CheckFaultForHelper = false;
		}
	}

	// The flight from m_Origin, m_Speed0, m_Spin0
	private void StartFlight()
	{
		if (m_StepTime == 0)
			m_StepTime = CGameTe.m_SecondByFrame;
		m_Pos = m_Origin;
		m_Speed = m_Speed0;
		m_Spin = m_Spin0;
		m_CurrentStep = 0;
		m_Time = CTF.m_0;
		SPointTF Rebound = new SPointTF();
		ComputeStepAhead(0, ref Rebound, ref m_Origin, ref m_Speed0, ref m_Spin0, false);
	}

	// ---------------------------------------------------------------------------------------------
	// Predict the flight of a ball at Pos, Speed, Spin (step FirstStep of m_All). Rebound gets the first rebound, its z
	// being the clearance over the net tape (negative: in the net; es_NoNet: never reaches the net). ToServiceLine: the
	// ground is ignored and Rebound gets where the ball crosses the far service line, z being the height of its bottom
	// there. Simulation: m_All and the rest of the prediction are left alone, the flight stops at the first rebound.
	internal void ComputeStepAhead(int FirstStep, ref SPointTF Rebound, ref SPointTF Pos, ref SPointTF Speed, ref SPointTF Spin, bool ToServiceLine, bool Simulation = false)
	{
		bool Store = !Simulation && !ToServiceLine;
		SPointTF p = Pos, v = Speed, w = Spin;
		CTooFloat dt = m_StepTime, r = CCourt.es_BallRadius, Clearance = es_NoNet;
		// A ball on the court with no vertical speed starts rolling, not flying.
		bool NetDone = false, Rolling = p.z <= r && v.z == 0, Ended = false;
		int NbRebound = 0, i = FirstStep;
		Rebound = p;
		Rebound.z = es_NoNet;
		if (Store)
		{
			for (int k = 0; k < es_MaxRebound; k++)
				m_ReboundStep[k] = m_TopStep[k] = -1;
			m_NetStep = -1;
			m_NetAhead = ENet.e_None;
			m_ClippedNet = m_NoticeablyInTheNet = false;
			SetStep(i, ref p, ref v, ref w);
		}
		// Keeps i + 1 a valid m_All index.
		while (i + 1 < es_MaxStep && !Ended)
		{
			// Works on copies so the net, line and ground tests can compare the step's start p
			// with its end np.
			SPointTF np = p, nv = v, nw = w;
			if (Rolling)
				Roll(ref np, ref nv, dt);
			else
				Fly(ref np, ref nv, ref nw, dt);

			// Net
			if (!NetDone && (np.y == 0 || CMath.OppSign(p.y, np.y)) && p.y != 0)
			{
				NetDone = true;
				ENet Net = CrossNet(ref p, ref np, ref nv, ref nw, out Clearance);
				if (Store && Net != ENet.e_None)
				{
					m_NetStep = i + 1;
					m_NetAhead = Net;
					m_ClippedNet = Net == ENet.e_Clipped;
					// Noticeably in the net means the centre passed more than three radii below
					// clearing the tape.
					m_NoticeablyInTheNet = Net == ENet.e_Stopped && Clearance < -3 * r;
				}
				if (ToServiceLine && Net == ENet.e_Stopped)
				{
					Rebound.z = -es_NoNet;
					return;
				}
			}

			// Far service line
			if (ToServiceLine)
			{
				// The far line lies on the side the ball goes to, and its crossing only counts
				// when moving that way.
				CTooFloat Line = v.y >= 0 ? CTF.Fi(CCourt.es_GroundServiceLine) : -CCourt.es_GroundServiceLine;
				if ((np.y - Line) * (p.y - Line) <= 0 && p.y != Line && CMath.SameSign(Line, v.y))
				{
					// Share of the step at the line: p.y 600, np.y 660 and a line at 640 give t =
					// 2/3.
					CTooFloat t = (Line - p.y) / (np.y - p.y);
					Rebound = p + (np - p) * t;
					Rebound.z -= r;
					return;
				}
				// Fell below -es_NoNet or ran out of steps: Rebound gets the last point.
				if (np.z < -es_NoNet || i + 2 >= es_MaxStep)
				{
					Rebound = np;
					Rebound.z -= r;
					return;
				}
			}
			// Ground
			else if (!Rolling && np.z < r && nv.z < 0)
			{
				// Share of the step at contact: p.z 5, np.z 1 and radius 3 give t = 0.5. A ball
				// already that low bounces at the step's start.
				CTooFloat t = p.z > r ? (p.z - r) / (p.z - np.z) : CTF.m_0;
				SPointTF Contact = p + (np - p) * t;
				Contact.z = r;
				// Speed at contact, then the bounce, then flight for the rest of the step.
				nv = v + (nv - v) * t;
				Bounce(ref nv, ref nw);
				np = Contact + nv * (dt * (1 - t));
				// Too slow to bounce again, so the ball rolls from here on.
				if (nv.z < es_RollingSpeed)
				{
					nv.z = CTF.m_0;
					Rolling = true;
				}
				if (np.z < r)
					np.z = r;
				if (NbRebound == 0)
				{
					// Rebound.z keeps the net clearance of the flight that led there.
					Rebound = Contact;
					Rebound.z = Clearance;
					if (Simulation)
						return;
				}
				if (Store)
				{
					m_ReboundStep[NbRebound] = i + 1;
					m_AllReboundPos[NbRebound] = Contact;
				}
				// The prediction stops at es_MaxRebound rebounds.
				if (++NbRebound >= es_MaxRebound)
					Ended = true;
			}

			// Walls, fences: the ball stops there
			if (CMath.Abs(np.x) >= CCourt.es_Court_MaxX - r || CMath.Abs(np.y) >= CCourt.es_Court_MaxY - r)
			{
				np.x = CMath.Clamp(np.x, r - CCourt.es_Court_MaxX, CCourt.es_Court_MaxX - r);
				np.y = CMath.Clamp(np.y, r - CCourt.es_Court_MaxY, CCourt.es_Court_MaxY - r);
				nv = nw = default(SPointTF);
				Ended = true;
			}
			if (Rolling && nv.x == 0 && nv.y == 0)
				Ended = true;

			// Top of the flight
			if (Store && NbRebound < es_MaxRebound && v.z > 0 && nv.z <= 0 && m_TopStep[NbRebound] == -1)
				m_TopStep[NbRebound] = np.z >= p.z ? i + 1 : i;

			p = np;
			v = nv;
			w = nw;
			i++;
			// Stored after i++ so m_All[i] is always the state at step i. Step FirstStep was
			// stored before the loop.
			if (Store)
				SetStep(i, ref p, ref v, ref w);
		}
		if (!Store)
		{
			if (NbRebound == 0)
			{
				// With no rebound, Rebound is the last point, still carrying the net clearance.
				Rebound = p;
				Rebound.z = Clearance;
			}
			return;
		}
		// The count includes step 0.
		m_NbStepAhead = i + 1;
		m_NbReboundAhead = NbRebound;
		if (m_ReboundStep[0] != -1)
		{
			m_ReboundPos = m_AllReboundPos[0];
			// The speed stored at the rebound step is already the one after the bounce.
			m_ReboundSpd = m_All[m_ReboundStep[0]].Speed;
			m_GroundTime = m_ReboundStep[0] * m_StepTime;
		}
		else
		{
			m_ReboundPos = p;
			m_ReboundSpd = v;
			// With no rebound, the ground is taken as beyond the whole prediction.
			m_GroundTime = es_MaxStep * m_StepTime;
		}
	}

	private void SetStep(int i, ref SPointTF p, ref SPointTF v, ref SPointTF w)
	{
		CAll a = m_All[i];
		a.Pos = p;
		a.Speed = v;
		a.Spin = w;
	}

	// ---------------------------------------------------------------------------------------------
	// One step in the air, at the mid-step
	private void Fly(ref SPointTF p, ref SPointTF v, ref SPointTF w, CTooFloat dt)
	{
		CTooFloat Half = dt / 2;
		// Acceleration is taken at the half-step speed, and position moves by the mean of the old
		// and new speeds.
		SPointTF v2 = v + GetAcceleration(ref v, ref w) * Half;
		SPointTF nv = v + GetAcceleration(ref v2, ref w) * dt;
		p = p + (v + nv) * Half;
		v = nv;
		// SpinLoss is a share per second: 0.04 removes about 4% of the spin each second, spread
		// over the steps.
		w = w * (1 - m_SpinLoss * dt);
	}

	private SPointTF GetAcceleration(ref SPointTF v, ref SPointTF w)
	{
		SPointTF a = (w ^ v) * es_Magnus - v * (m_k * v.Norme());
		a.z -= es_Gravity;
		return a;
	}

	// Rolling on the court
	private void Roll(ref SPointTF p, ref SPointTF v, CTooFloat dt)
	{
		CTooFloat n = v.Norme(), Slower = n - es_RollingDecel * dt;
		// The ball slows but never turns back: a speed below one step's deceleration stops it.
		v = Slower > 0 ? v * (Slower / n) : default(SPointTF);
		p = p + v * dt;
	}

	// ---------------------------------------------------------------------------------------------
	internal CTooFloat GetRestitution(CTooFloat Angle, CTooFloat Vy)
	{
		// m_DeltaE shifts the whole CoR curve, and the clamp applies after it.
		return CMath.Clamp(m_CoR.GetCoR(Angle, Vy) + m_DeltaE, CTF.Pc(10), CTF.Pc(95));
	}

	// The ball hits the court at v (spin w)
	private void Bounce(ref SPointTF v, ref SPointTF w)
	{
		// Vz is the downward speed. The CoR formula takes the angle from the court in degrees and
		// Vz in m/s, so 800 cm/s both ways gives 45 degrees and 8 m/s.
		CTooFloat Vz = -v.z, Vh = CMath.Sqrt(v.x * v.x + v.y * v.y);
		CTooFloat e = GetRestitution(CMath.Atan2(Vz, Vh) * 180 / CTF.m_Pi, Vz / 100);
		// Normal impulse per unit mass, in cm/s.
		CTooFloat Jn = (1 + e) * Vz;
		v.z = Vz * e;

		// The normal reaction, ahead of the centre, brakes the rotation
		if (Vh > 0)
		{
			CTooFloat Brake = m_NormalReactionDistanceFromCenterOfMass * Jn / (es_Inertia * CCourt.es_BallRadius * es_RadiusTurn);
			w.x += v.y / Vh * Brake;
			w.y -= v.x / Vh * Brake;
		}

		// Friction at the contact point
		SPointTF Slide = new SPointTF(v.x - es_RadiusTurn * w.y, v.y + es_RadiusTurn * w.x, CTF.m_0);
		CTooFloat n = Slide.Normalize();
		// Already rolling, so there is no friction.
		if (n == 0)
			return;
		// The impulse that would stop the sliding, since the slide changes by J (1 +
		// 1/es_Inertia).
		CTooFloat Stop = n * es_Inertia / (1 + es_Inertia);
		// Half of it on grass, so the ball never rolls out of a bounce.
		if (m_OnGrass)
			Stop /= 2;
		CTooFloat Jf = CMath.Min(m_CoF * Jn, Stop);
		v.x -= Jf * Slide.x;
		v.y -= Jf * Slide.y;
		// The same impulse turned into spin, in rev/s, for a sphere of inertia es_Inertia m r^2.
		CTooFloat Turn = Jf / (es_Inertia * es_RadiusTurn);
		w.x -= Slide.y * Turn;
		w.y += Slide.x * Turn;
	}

	// ---------------------------------------------------------------------------------------------
	// Height of the net tape (top, plus the ball radius is es_Net_*Height) at X; -1: no net there
	internal CTooFloat GetNetHeight(CTooFloat X)
	{
		bool Double = m_pCourt != null && (m_pCourt.m_DoubleTeam[0] || m_pCourt.m_DoubleTeam[1]);
		// If either team plays doubles, the wider net is used.
		CTooFloat Width = Double ? CCourt.es_Net_DoubleWidth : CCourt.es_Net_Width;
		X = CMath.Abs(X);
		if (X > Width + CCourt.es_Net_PoleWidth)
			return -CTF.m_1;
		CTooFloat Mid = CCourt.es_Net_MiddleHeight - CCourt.es_BallRadius, Side = CCourt.es_Net_SideHeight - CCourt.es_BallRadius;
		// Straight from the middle height at X 0 to the side height at Width, then flat up to the
		// posts; halfway at Width / 2.
		return Mid + (Side - Mid) * CMath.Min(CTF.m_1, X / Width);
	}

	// The step from p to np goes through the plane of the net
	private ENet CrossNet(ref SPointTF p, ref SPointTF np, ref SPointTF nv, ref SPointTF nw, out CTooFloat Clearance)
	{
		CTooFloat r = CCourt.es_BallRadius;
		// Share of the step at the plane of the net.
		CTooFloat t = p.y / (p.y - np.y);
		CTooFloat Xc = p.x + (np.x - p.x) * t, Zc = p.z + (np.z - p.z) * t;
		CTooFloat h = GetNetHeight(Xc);
		if (h < 0)
		{
			Clearance = es_NoNet;
			return ENet.e_None;
		}
		CTooFloat d = Zc - h;
		Clearance = d - r;
		// The centre passes at or above the net's height: no touch.
		if (d >= r)
			return ENet.e_None;
		// The centre is more than half a radius below the tape: the ball is stopped.
		if (d <= -r / 2)
		{
			// Into the net: back on the striker's side, with almost no speed
			np.x = Xc;
			// Put back one radius on the striker's side of the plane.
			np.y = p.y > 0 ? r : -r;
			nv.x = nv.x * CTF.Pc(30);
			nv.y = -nv.y * CTF.Pc(10);
			nv.z = CMath.Min(nv.z, CTF.m_0) * CTF.Pc(30);
			nw = nw * CTF.Pc(20);
			return ENet.e_Stopped;
		}
		// On the tape: over it, slowed down and thrown up the lower it touched
		CTooFloat f = (d + r / 2) / (r * 3 / 2);
		nv.x = nv.x * CTF.Pc(90);
		nv.y = nv.y * CMath.Lerp(CTF.Pc(30), CTF.Pc(90), f);
		nv.z = CMath.Max(nv.z, CTF.m_0) * f + (1 - f) * 150;
		nw = nw * CTF.m_Half;
		return ENet.e_Clipped;
	}

	// ---------------------------------------------------------------------------------------------
	// One frame of the ball: it goes to the next predicted step, meeting the net, the court or a wall there
	internal void Curve()
	{
		if (m_InHand != null)
			return;
		// Oldest first, so each entry takes its newer neighbour before that is overwritten.
		for (int i = es_NbPrevious - 1; i >= 0; i--)
		{
			SPrevious Prev = m_Previous[i], From = i == 0 ? null : m_Previous[i - 1];
			Prev.Pos = From == null ? m_Pos : From.Pos;
			Prev.Quat = From == null ? m_Quaternion : From.Quat;
			Prev.SpinAxis = From == null ? m_SpinAxis : From.SpinAxis;
		}
		if (m_NbStepAhead == 0)
			StartFlight();
		// At the end of the prediction, a stopped ball stays. A moving one goes on from its last
		// step as a new origin, past es_MaxStep.
		if (m_CurrentStep + 1 >= m_NbStepAhead)
		{
			CAll Last = m_All[m_NbStepAhead - 1];
			if (Last.Speed == default(SPointTF))
			{
				m_Speed = Last.Speed;
				return;						// resting: at a wall or still on the court
			}
			Restart(Last);
		}
		m_CurrentStep++;
		m_Time = m_CurrentStep * m_StepTime;
		CAll Step = m_All[m_CurrentStep];
		m_Pos = Step.Pos;
		m_Speed = Step.Speed;
		m_Spin = Step.Spin;

		// m_Net changes only when the ball gets to the net, not when the net is predicted. The
		// sound plays only for struck balls.
		if (m_CurrentStep == m_NetStep)
		{
			m_Net = m_NetAhead;
			if (m_pCourt != null && m_NbStrike != 0)
				m_pCourt.PlaySound(-1, false, ESoundTe.e_Snd_net, GetPan());
		}
		// Rebound restarts the prediction from this step, so m_CurrentStep and m_Time go back to 0
		// with m_Origin there.
		if (m_CurrentStep == m_ReboundStep[0])
			Rebound();
		// A stopped ball at the court's limits has met a wall; before any rebound, that is the
		// striker's fault.
		if (!m_HitWall && m_NbStrike != 0 && m_Speed == default(SPointTF)
			&& (CMath.Abs(m_Pos.x) >= CCourt.es_Court_MaxX - CCourt.es_BallRadius || CMath.Abs(m_Pos.y) >= CCourt.es_Court_MaxY - CCourt.es_BallRadius))
		{
			m_HitWall = true;
			if (m_NbRebound == 0)
			{
				m_Fault = EFault.e_InWallBeforeRebound;
				if (m_pCourt != null && !m_pCourt.m_Prediction)
					m_pCourt.LastStrikeOut();
			}
			else if (m_Fault == EFault.e_None)
				m_Fault = EFault.e_InWallAfterRebound;
		}

		// Rendering: the ball turns around its spin
		CTooFloat Turn = m_Spin.Norme();
		if (Turn != 0)
		{
			// Court z is up and Unity y is up, so y and z swap.
			m_SpinAxis = new Vector3(m_Spin.x.GetFloatChecked(), m_Spin.z.GetFloatChecked(), m_Spin.y.GetFloatChecked()) / Turn.GetFloatChecked();
			// Degrees turned this step: 30 rev/s over 0.02 s gives 216.
			m_Quaternion = Quaternion.AngleAxis((Turn * m_StepTime).GetFloatChecked() * 360f, m_SpinAxis) * m_Quaternion;
		}
	}

	// The flight goes on from one of its steps, taken as the new origin
	private void Restart(CAll From)
	{
		// Steps since the strike are kept before m_CurrentStep goes back to 0.
		m_BaseStep += m_CurrentStep;
		m_Origin = From.Pos;
		m_Speed0 = From.Speed;
		m_Spin0 = From.Spin;
		StartFlight();
	}

	// The predicted rebound happens
	private void Rebound()
	{
		CAll Step = m_All[m_CurrentStep];
		if (m_NbStrike != 0)
		{
			m_NbRebound++;
			// Only the first rebound of a struck ball is judged, and not after a wall.
			if (m_NbRebound == 1 && !m_HitWall)
			{
				CheckFault(ref m_AllReboundPos[0], false, false);
				if (m_Fault != EFault.e_None && m_pCourt != null && !m_pCourt.m_Prediction)	// the umpire's call, the striker's error
					m_pCourt.LastStrikeOut();
			}
			if (m_NbRebound == 1 && m_NbStrike == 1 && m_pCourt != null && m_pCourt.m_GameState == EGameState.e_GS_Service)	// the serve lands: the server's serve stats
				m_pCourt.m_Player[m_pCourt.m_Server].SaveStrikeResult(EStrikeStat.e_1stService + m_pCourt.m_ServiceNum, ref m_AllReboundPos[0],
					m_Net == ENet.e_Stopped ? SStrikeResult.EResult.e_InNet : m_Fault != EFault.e_None ? SStrikeResult.EResult.e_Out : SStrikeResult.EResult.e_InPlay);
			if (m_pCourt != null)
				m_pCourt.PlaySound(-1, false, ESoundTe.e_Snd_ground, GetPan(), true, 0, m_pCourt.m_ReboundSound);
		}
		Restart(Step);
	}

	private int GetPan()
	{
		return (int)(m_Pos.x.GetFloatChecked() / 16);
	}

	// ---------------------------------------------------------------------------------------------
	// Is a rebound at Pos a fault? The serve must land in the service box (m_ServiceSide), a rally ball in the half it
	// goes to (m_GoSide), lines included. blInBackPolygon: Pos is where the ball left the court in the air (the ball
	// counts its whole radius, not the radius it squashes to on a rebound). blEvaluateHelperPred: only say it (aiming,
	// helper); else m_Fault gets it.
	internal bool CheckFault(ref SPointTF Pos, bool blInBackPolygon, bool blEvaluateHelperPred)
	{
		int Side = m_GoSide;
		if (Side == 0)
			Side = Pos.y >= 0 ? 1 : -1;
		CTooFloat Margin = blInBackPolygon ? CCourt.es_BallRadius : CCourt.es_BallRadiusInRebound;
		bool Fault;
		// Landed on the striker's own side beyond the margin.
		if (Pos.y * Side < -Margin)
			Fault = true;
		else if (m_pCourt.m_GameState == EGameState.e_GS_Service)
		{
			// X is turned so the box runs from 0 to es_GroundLaneInside whichever box and side.
			CTooFloat BoxX = Pos.x * (-(int)m_ServiceSide * Side);
			Fault = BoxX < -Margin || BoxX > CCourt.es_GroundLaneInside + Margin || CMath.Abs(Pos.y) > CCourt.es_GroundServiceLine + Margin;
		}
		else
		{
			// The doubles alleys count when the team the ball goes to plays doubles.
			CTooFloat Lane = m_pCourt.m_DoubleTeam[m_pCourt.BallGoToTeam()] ? CCourt.es_GroundLaneOutside : CCourt.es_GroundLaneInside;
			Fault = CMath.Abs(Pos.x) > Lane + Margin || CMath.Abs(Pos.y) > CCourt.es_GroundBaseLine + Margin;
		}
		if (!blEvaluateHelperPred)
			m_Fault = Fault ? EFault.e_Out : EFault.e_None;
		return Fault;
	}

	// ---------------------------------------------------------------------------------------------
	// The ball was served and the returner has not struck it yet
	internal bool OnReturnOfServe()
	{
		return m_NbStrike == 1 && m_pCourt.m_Match != 0;
	}

	// The ball no longer bounces
	internal bool IsRolling()
	{
		return m_NbRebound != 0 && m_Speed.z == 0 && m_Pos.z <= CCourt.es_BallRadius && !m_HitWall;
	}

	// ---------------------------------------------------------------------------------------------
	// Step of the prediction (FromCurrent: counted from the current step), within what is predicted
	internal CAll GetStep(int Step, bool FromCurrent = false)
	{
		if (FromCurrent)
			Step += m_CurrentStep;
		// With no prediction, this gives step 0.
		return m_All[Mathf.Clamp(Step, 0, Mathf.Max(0, m_NbStepAhead - 1))];
	}

	// Where the ball will be Time after m_Origin (AfterBounce: after its next rebound); false past the prediction,
	// unless ToLast, which then gives its last step
	internal bool GetPos(CTooFloat Time, out SPointTF Pos, bool AfterBounce, bool ToLast)
	{
		if (AfterBounce)
			Time += m_GroundTime;
		// Time 0.05 s at 0.02 s steps gives step 2.5, halfway from m_All[2] to m_All[3].
		CTooFloat Step = m_StepTime != 0 ? Time / m_StepTime : CTF.m_0;
		int i = Step.GetInt();
		if (m_NbStepAhead == 0 || i < 0 || i + 1 >= m_NbStepAhead)
		{
			Pos = m_NbStepAhead != 0 ? m_All[m_NbStepAhead - 1].Pos : m_Pos;
			// A time before m_Origin, with i negative, is never valid, even with ToLast.
			return ToLast && i >= 0;
		}
		Pos = m_All[i].Pos + (m_All[i + 1].Pos - m_All[i].Pos) * (Step - i);
		return true;
	}

	// ---------------------------------------------------------------------------------------------
	// The helper's mark of the next rebound
	internal void CreateTrace(bool Preview = false)
	{
		m_TracePos = m_ReboundPos;
		m_TraceDir = new SPointTF(m_ReboundSpd.x, m_ReboundSpd.y, CTF.m_0);
		m_TraceDir.Normalize();
		m_TracePreview = Preview;
		m_Trace = es_TraceTime.GetFloatChecked();
		m_MyColor = m_CreatePreview ? new Color(1f, 0f, 0f, 1f) : Color.white;
	}

	// ---------------------------------------------------------------------------------------------
	// Place the 3D ball, between the previous and the current step when the rendering is smooth
	internal void Draw()
	{
		if (m_Transform == null)
			return;
		// With smoothing on, or during a glide from SetNewOrigin, the ball is drawn between the
		// previous and the current step.
		float Coeff = m_Interpolating || CGameTe.m_pSmoothRendering.GetBool() ? CGameTe.m_InterpolationCoeff : 1f;
		m_NextPos = CObject3D.GetWorldPos(m_Pos);
		m_NextQuat = m_Quaternion;
		m_NextSpinAxis = m_SpinAxis;
		m_InterpolatingToNextStep = Coeff < 1f;
		m_InterpolatedPos = m_InterpolatingToNextStep ? Vector3.Lerp(CObject3D.GetWorldPos(m_Previous[0].Pos), m_NextPos, Coeff) : m_NextPos;
		m_InterpolatedQuat = m_InterpolatingToNextStep ? Quaternion.Slerp(m_Previous[0].Quat, m_NextQuat, Coeff) : m_NextQuat;
		// The glide ends once a frame draws the step itself.
		if (Coeff >= 1f)
			m_Interpolating = false;
		// Diameter converted from cm to metres, times half the ScaleSize setting.
		m_Scaling = (CCourt.es_BallRadius * 2).GetFloatChecked() * 0.01f * (m_pScaleSize != null ? m_pScaleSize.GetFloat() * 0.5f : 1f);
		m_Transform.localPosition = m_InterpolatedPos;
		m_Transform.localRotation = m_InterpolatedQuat;
		SetScaling(m_Scaling);
		if (m_Material != null)
			m_Material.color = m_MyColor;
		if (m_MotionBlurRoot != null)
			m_MotionBlurRoot.SetActive(m_pMotionBlur != null && m_pMotionBlur.GetBool() && m_Speed.SquaredNorm() > 1000000);
	}

	// The shadow on the court, below the ball
	internal void DrawOnGround()
	{
		if (m_RealShadow == null)
			return;
		m_RealShadow.SetActive(!m_Hidden && (m_pRealShadow == null || !m_pRealShadow.GetBool()));
		m_RealShadow.transform.localPosition = new Vector3(m_InterpolatedPos.x, CCourt.es_ShadowHeight * 0.01f, m_InterpolatedPos.z);
	}

	// ---------------------------------------------------------------------------------------------
	// Data/BallCurves.Dat, little-endian:
	//		int32 NbHeight, NbSpin, NbPower, NbAngle
	//		int16 Height[NbHeight] (cm), Spin[NbSpin] (topspin, rev/s, slice < 0), Power[NbPower] (km/h),
	//		      Angle[NbAngle] (4096 = one turn)
	//		then for each height, spin, power and angle: int16 TotalDist, TopHeight, TopDist, HiNetDistIn, HiNetDistOut
	//		(cm, -1 for none)
	internal void LoadCurves(string FileName)
	{
		m_StepTime = CGameTe.m_SecondByFrame;
		CTooFile Fp = CTooFile.Open(FileName, System.IO.FileAccess.Read, true);
		CAssert.Check(Fp != null, "Can't open " + FileName);
		if (Fp == null)
			return;
		int NbHeight = Fp.ReadInt(), NbSpin = Fp.ReadInt(), NbPower = Fp.ReadInt(), NbAngle = Fp.ReadInt();
		m_CurveHeight = new int[NbHeight];
		m_CurveSpin = new int[NbSpin];
		m_CurvePower = new int[NbPower];
		m_CurveAngle = new short[NbAngle];
		for (int i = 0; i < NbHeight; i++)	m_CurveHeight[i] = Fp.ReadShort();
		for (int i = 0; i < NbSpin; i++)	m_CurveSpin[i] = Fp.ReadShort();
		for (int i = 0; i < NbPower; i++)	m_CurvePower[i] = Fp.ReadShort();
		for (int i = 0; i < NbAngle; i++)	m_CurveAngle[i] = Fp.ReadShort();
		// Records are read with the angle varying fastest, then power, spin and height. The loops
		// must keep this order.
		m_Curves = CArray.New<SCurve>(NbHeight, NbSpin, NbPower, NbAngle, true);
		for (int h = 0; h < NbHeight; h++)
			for (int s = 0; s < NbSpin; s++)
				for (int p = 0; p < NbPower; p++)
					for (int a = 0; a < NbAngle; a++)
					{
						SCurve c = m_Curves[h][s][p][a];
						c.Angle = m_CurveAngle[a];
						c.Power = m_CurvePower[p] / CCourt.es_BallInAir;
						c.TotalDist = Fp.ReadShort();
						c.TopHeight = Fp.ReadShort();
						c.TopDist = Fp.ReadShort();
						c.HiNetDistIn = Fp.ReadShort();
						c.HiNetDistOut = Fp.ReadShort();
					}
		Fp.Close();
	}
}
