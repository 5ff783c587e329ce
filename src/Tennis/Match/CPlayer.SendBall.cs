
/*
 * Turns a player's skills and controller state into a ball launch. GetSkillAttributes fills a
 * strike context with power, consistency and precision. SendBallToSub starts from the ball-curve
 * tables (through GetCurve and LerpCurve), then simulates the flight and corrects elevation and
 * side angle until the landing matches the aim. SendBallTo wraps that search, records its inputs
 * in the m_Dg_ fields, and hands the result to PhysicalPrecision and the ball spin. Serve runs
 * once on the throw frame and once on the hit frame of the service animation, advancing
 * m_ServicePhase each time. ServiceHuman and PutBallInHand drive the human pre-serve wait,
 * placement and ball bounce.
 */
#pragma warning disable 414

internal partial class CPlayer : CSkinEntity
{
	#region Skill
	//inverse skill rate if necessary
	internal void GetSkillAttributes(EBaseSkill SkillNum, SStrikeContext Sc)
	{
		// Stays 1 for every skill except forehand and backhand, and at 1 the power reduction at
		// the later racket step is zero.
		CTF StrongRackMalus = 1;
		// There is no default case, so any other skill number keeps whatever Power, Consistency
		// and PrecisionBase the context already held, and those values are still scaled below.
		switch (SkillNum)
		{
			case EBaseSkill.e_Forehand:
				Sc.Power = m_Skill[(int)ESkill.e_FHPower];
				Sc.Consistency = m_Skill[(int)ESkill.e_FHConsistency];
				Sc.PrecisionBase = m_Skill[(int)ESkill.e_FHPrecision];
				if (m_Talent[(int)ETalent.e_Disengage_FH])
					StrongRackMalus = CTF.Pc(90);
				break;
			case EBaseSkill.e_Backhand:
				Sc.Power = m_Skill[(int)ESkill.e_BHPower];
				Sc.Consistency = m_Skill[(int)ESkill.e_BHConsistency];
				Sc.PrecisionBase = m_Skill[(int)ESkill.e_BHPrecision];
				if (m_Talent[(int)ETalent.e_Disengage_BH])
					StrongRackMalus = CTF.Pc(90);
				else
					StrongRackMalus = CTF.Pm(975);
				break;
			case EBaseSkill.e_Smash:
				Sc.Power = m_Skill[(int)ESkill.e_SmashPower];
				// Smash consistency is the mean of the power and consistency skills, since >> 1
				// halves the sum: skills 80 and 60 give 70.
				Sc.Consistency = (m_Skill[(int)ESkill.e_SmashPower] + m_Skill[(int)ESkill.e_SmashConsistency]) >> 1;
				Sc.PrecisionBase = Sc.Consistency * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
				break;
			case EBaseSkill.e_Service:
				Sc.Power = m_Skill[(int)ESkill.e_ServicePower];
				Sc.Consistency = m_Skill[(int)ESkill.e_ServiceConsistency];
				Sc.PrecisionBase = m_Skill[(int)ESkill.e_Precision];
				break;
			case EBaseSkill.e_VolleyFH:
				Sc.Power = m_Skill[(int)ESkill.e_FHVPower];
				// Both volleys borrow the smash consistency skill and average it with their own
				// power.
				Sc.Consistency = (m_Skill[(int)ESkill.e_FHVPower] + m_Skill[(int)ESkill.e_SmashConsistency]) >> 1;
				Sc.PrecisionBase = Sc.Consistency * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
				break;
			case EBaseSkill.e_VolleyBH:
				Sc.Power = m_Skill[(int)ESkill.e_BHVPower];
				Sc.Consistency = (m_Skill[(int)ESkill.e_BHVPower] + m_Skill[(int)ESkill.e_SmashConsistency]) >> 1;
				Sc.PrecisionBase = Sc.Consistency * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
				break;
		}
		// PowerBase is captured right after this scaling, so it keeps the power before the
		// stamina, precision and racket adjustments made below.
		Sc.Power *= CTF.m_1percent;
		Sc.PowerBase = Sc.Power;
		Sc.Consistency *= CTF.m_1percent;
		Sc.PrecisionBase *= CTF.m_1percent;
		// Power minus half the sum of the energy consumption and strength skills, on the same
		// CTF.m_1percent scale.
		Sc.PowerMinusStaminaAndStrength = Sc.Power - (m_Skill[(int)ESkill.e_EnergyConsumption] + m_Skill[(int)ESkill.e_Strength]) * CTF.m_Half * CTF.m_1percent;
		Sc.PowerMinusConcentration = Sc.Power - GetSkillRate(ESkill.e_Concentration);
		// Precision is 2^((PrecisionBase - Power) / CTF.Pc(es_RacketLenghtAfterSweetSpot) - 1),
		// then the square root of half of it. With PrecisionBase equal to Power, 2^-1 = 0.5, half
		// is 0.25 and the root is 0.5; more precision than power raises it.
		Sc.Precision = CMath.Pow(2, (Sc.PrecisionBase - Sc.Power) / CTF.Pc(es_RacketLenghtAfterSweetSpot) - 1);
		Sc.Precision = CMath.Sqrt(Sc.Precision >> 1);
		// Precision was derived above from the unreduced power, so this reduction for the
		// StrongRackMalus factor does not feed back into it.
		Sc.Power -= (1 - StrongRackMalus) * (1 + Sc.Power) * CTF.Pc(es_BodyRotationSpeed);
		// m_LevelSkillScale reaches the four base values only; Precision and the two "Minus"
		// values keep their unscaled power.
		Sc.Power *= m_LevelSkillScale;
		Sc.PowerBase *= m_LevelSkillScale;
		Sc.Consistency *= m_LevelSkillScale;
		Sc.PrecisionBase *= m_LevelSkillScale;
		// Non-service strikes first get CTF.Pm(1075) on power, then power and consistency pass
		// through FeminizeRate; precision is untouched.
		if (m_FemaleSkillSub)
		{
			if(SkillNum != EBaseSkill.e_Service)
				Sc.Power *= CTF.Pm(1075);
			FeminizeRate(ref Sc.Power);
			FeminizeRate(ref Sc.Consistency);
		}
	}
	#endregion Skill

	/// <summary>
	/// Blends two curves by Coeff clamped to 0..1. A HiNetDistIn of -1 marks a curve without net
	/// distances. When only one side has them, the blend switches at the Coeff where the top height
	/// crosses CTF.Percent(10700) + CTF.Percent(335).
	/// </summary>
	internal static void Lerp(CBall.SCurve Out, CBall.SCurve From, CBall.SCurve To, CTF Coeff, EStrikeType StrikeType)
	{
		Coeff = CMath.Clamp(Coeff, CTF.m_0, CTF.m_1);
		CTF OneMinus = 1 - Coeff;

		Out.Angle = (short)(From.Angle * OneMinus + To.Angle * Coeff);
		Out.Power = From.Power * OneMinus + To.Power * Coeff; 
		Out.AngleSlice = (short)(From.AngleSlice * OneMinus + To.AngleSlice * Coeff);
		Out.TotalDist = From.TotalDist * OneMinus + To.TotalDist * Coeff;
		Out.TopHeight = From.TopHeight * OneMinus + To.TopHeight * Coeff;
		Out.TopDist = From.TopDist * OneMinus + To.TopDist * Coeff;
		if (From.HiNetDistIn == -1)
		{
			// Fraction of the way from From.TopHeight to To.TopHeight at which the top reaches the
			// threshold. If the threshold lies a quarter of the way up, NextCoeff is 0.25.
			CTF NextCoeff = (CTF.Percent(10700) + CTF.Percent(335) - From.TopHeight) / (To.TopHeight - From.TopHeight);
			// Below NextCoeff the output keeps -1. Above it, the net distances grow out of a
			// midpoint that starts near From.TopDist.
			if (To.HiNetDistIn != -1 && Coeff >= NextCoeff)
			{
				CAssert.Check(NextCoeff >= 0 || StrikeType == EStrikeType.e_Strike_OnSide);
				CTF MidHiNetDist = (To.HiNetDistIn + To.HiNetDistOut) >> 1;
				MidHiNetDist = From.TopDist * (1 - Coeff) + MidHiNetDist * Coeff;
				// Rescales Coeff so it runs from 0 at NextCoeff to 1 at Coeff 1. With NextCoeff
				// 0.25 and Coeff 0.625 it gives 0.375 / 0.75 = 0.5. The guard gives 0 when
				// NextCoeff is 1 or more, so there is no division by zero.
				Coeff = NextCoeff < 1 ? (Coeff - NextCoeff) / (1 - NextCoeff) : CTF.m_0;
				OneMinus = 1 - Coeff;
				Out.HiNetDistIn = MidHiNetDist * OneMinus + To.HiNetDistIn * Coeff;
				Out.HiNetDistOut = MidHiNetDist * OneMinus + To.HiNetDistOut * Coeff;
			}
			else
				Out.HiNetDistIn = Out.HiNetDistOut = CTF.Fi(-1);
		}
		else if (To.HiNetDistIn == -1)
		{
			// Mirror case: net distances fade out as Coeff rises to NextCoeff. With NextCoeff 0.8
			// and Coeff 0.4, the rescaled Coeff is 0.5.
			CTF NextCoeff = 1 - (CTF.Percent(10700) + CTF.Percent(335) - To.TopHeight) / (From.TopHeight - To.TopHeight);
			if (From.HiNetDistIn != -1 && Coeff <= NextCoeff)
			{
				CAssert.Check(NextCoeff >= 0);
				CTF MidHiNetDist = (From.HiNetDistIn + From.HiNetDistOut) >> 1;
				MidHiNetDist = MidHiNetDist * (1 - Coeff) + To.TopDist * Coeff;
				Coeff = NextCoeff != 0 ? Coeff / NextCoeff : CTF.m_0;
				OneMinus = 1 - Coeff;
				Out.HiNetDistIn = From.HiNetDistIn * OneMinus + MidHiNetDist * Coeff;
				Out.HiNetDistOut = From.HiNetDistOut * OneMinus + MidHiNetDist * Coeff;
			}
			else
				Out.HiNetDistIn = Out.HiNetDistOut = CTF.Fi(-1);
		}
		else
		{
			// Reached only when both curves have net distances, so a plain blend keeps them
			// consistent.
			Out.HiNetDistIn = From.HiNetDistIn * OneMinus + To.HiNetDistIn * Coeff;
			Out.HiNetDistOut = From.HiNetDistOut * OneMinus + To.HiNetDistOut * Coeff;
		}
		// Checks that the blended power is at least 800 * CTF.Percent(es_BodyRotationSpeed). A
		// curve topping at or above the threshold must carry net distances unless the strike is
		// e_Strike_OnSide.
		CAssert.Check(Out.Power >= 800 * CTF.Percent(es_BodyRotationSpeed));
		if (Out.TopHeight >= CTF.Percent(10700) + CTF.Percent(335))
			CAssert.Check((Out.HiNetDistIn != -1 && Out.HiNetDistOut != -1) || StrikeType == EStrikeType.e_Strike_OnSide);
	}

	/// <summary>
	/// With the default e_Strike_FromContext, the context's strike type is used. Any explicit type
	/// is written back into Sc, so later code sees the one actually played.
	/// </summary>
	internal CBall.SCurve SendBallTo(SStrikeContext Sc, CTF Kmh, CTF Wz, CTF Wx, EStrikeType StrikeType = EStrikeType.e_Strike_FromContext)
	{
		CBall Ball = m_pCourt.m_Ball;
		if (StrikeType == EStrikeType.e_Strike_FromContext)
			StrikeType = Sc.StrikeType;
		else
			Sc.StrikeType = StrikeType;

		// These m_Dg_ values are taken before SendBallToSub, which rewrites AimX, TargetY, Wz and
		// Wx by ref.
		m_Dg_x = Sc.AimX.GetFloatChecked();
		m_Dg_y = Sc.TargetY.GetFloatChecked();
		m_Dg_Kmh = Kmh.GetFloatChecked();
		m_Dg_Wz = Wz.GetFloatChecked();
		m_Dg_Wx = Wx.GetFloatChecked();
		m_Dg_Precision = Sc.Precision.GetFloatChecked();
		m_Dg_SkillNum = Sc.SkillNum;
		m_Dg_StrikeType = StrikeType;
		m_Dg_Origin = CTooFloat.GetPosF(ref Ball.m_Origin);
		// Writes the launch velocity straight into Ball.m_Speed0 and moves Sc.AimX and Sc.TargetY
		// to where the simulated ball lands.
		CBall.SCurve Curve = SendBallToSub(Ball.m_Origin, out Ball.m_Speed0, ref Sc.AimX, ref Sc.TargetY, Kmh, ref Wz, ref Wx, Sc.SkillNum, Sc.Precision, StrikeType, Sc.CurvedSlice, Ball.m_NbRebound != 0);
		// PhysicalPrecision receives the clamped spins and launch speed by ref, so any change it
		// makes is what SetSpin and the ball keep.
		PhysicalPrecision(Sc, ref Ball.m_Speed0, ref Wz, ref Wx);
		// CurvedSlice selects e_Spin_CurvedSlice here, while the search in SendBallToSub simulated
		// with e_Spin_Curved.
		Ball.SetSpin(Wz, Wx, true, Sc.CurvedSlice ? ESpinMode.e_Spin_CurvedSlice : ESpinMode.e_Spin_Normal);

		return Curve;
	}

	// Speed to send the ball from Origin to (AimX, TargetY) at Kmh with the topspin Wz and the slice Wx: the ball
	// curves give the launch angle for the height, spin and power, then the flight is simulated and the aim corrected
	// until it lands there. AimX, TargetY get where it lands.
	internal CBall.SCurve SendBallToSub(SPointTF Origin, out SPointTF Speed0, ref CTF AimX, ref CTF TargetY, CTF Kmh, ref CTF Wz, ref CTF Wx, EBaseSkill SkillNum, CTF Precision, EStrikeType StrikeType, bool CurvedSlice, bool AfterRebound, bool Simulation = false)
	{
		CBall Ball = m_pCourt.m_Ball;
		// Both spins are clamped to 0..CBall.es_MaxSpin, and the clamped values go back to the
		// caller.
		Wz = CMath.Clamp(Wz, CTF.m_0, CBall.es_MaxSpin);
		Wx = CMath.Clamp(Wx, CTF.m_0, CBall.es_MaxSpin);
		// Kmh is floored at CTF.Fi(1) so the launch speed is never zero or negative. GetCurve
		// multiplies by es_BallInAir again to get back the table's power.
		CTF Speed = CMath.Max(CTF.Fi(1), Kmh) / CCourt.es_BallInAir;
		SPointTF Dir = new SPointTF(AimX - Origin.x, TargetY - Origin.y, CTF.m_0);
		// Normalize returns the length. If the aim equals the origin, the direction falls back to
		// straight along y toward -m_Side.
		CTF Dist = Dir.Normalize();
		if (Dist == 0)
			Dir = new SPointTF(CTF.m_0, -(CTF)m_Side, CTF.m_0);
		// Dir turned a quarter turn in the ground plane. Landings are measured as Along (on Dir)
		// and Lateral (on Left).
		SPointTF Left = new SPointTF(-Dir.y, Dir.x, CTF.m_0);
		CBall.SCurve Curve = new CBall.SCurve();
		// The tables take one signed spin, topspin minus slice, so Wz 30 and Wx 10 look up spin
		// 20.
		GetCurve(Curve, Origin.z, Wz - Wx, Speed, Dist, StrikeType);

		// Elevation (4096 = one turn) and side angle (radians) corrected on the simulated landing: the elevation is
		// bracketed on the rising side of the range (past the farthest angle the ball lands shorter again)
		ESpinMode SpinMode = CurvedSlice ? ESpinMode.e_Spin_Curved : ESpinMode.e_Spin_Normal;
		// Lo -301 and Hi 801 sit one step outside the -300..800 clamp below and mean "no bound
		// yet". Step starts at 16 and doubles while the elevation is unbracketed.
		int Angle = Curve.Angle, Lo = -301, Hi = 801, Step = 16, Best = Angle;
		// A negative BestErr marks that no shot has been scored yet.
		CTF SideAngle = CTF.m_0, BestSide = CTF.m_0, BestErr = -CTF.m_1, AlongLo = CTF.m_0, AlongHi = CTF.m_0, Along = CTF.m_0, Lateral = CTF.m_0;
		SPointTF Land = new SPointTF(), Spin = new SPointTF();
		Speed0 = new SPointTF();
		for (int i = 0; i < 12; i++)
		{
			// SideAngle is in radians; * 2048 / π converts it to the 4096-per-turn unit that Angle
			// uses. Aim is Dir rotated by it.
			SPointTF Aim = Dir * CMath.GetPreciseCos(SideAngle * 2048 / CTF.m_Pi) + Left * CMath.GetPreciseSin(SideAngle * 2048 / CTF.m_Pi);
			Speed0 = Aim * (Speed * CTF.Cos(Angle));
			Speed0.z = Speed * CTF.Sin(Angle);
			Ball.SetSpin(Wz, Wx, true, SpinMode, ref Origin, ref Speed0, ref Spin);
			Ball.ComputeStepAhead(0, ref Land, ref Origin, ref Speed0, ref Spin, false, true);
			SPointTF Moved = Land - Origin;
			Moved.z = CTF.m_0;
			Along = Moved * Dir;
			Lateral = Moved * Left;
			// Error is the sum of the along and lateral misses. A ball landing 3 short and 2 to
			// the side scores 5, which misses the < 4 acceptance.
			CTF Err = CMath.Abs(Along - Dist) + CMath.Abs(Lateral);
			if (BestErr < 0 || Err < BestErr)
			{
				Best = Angle;
				BestSide = SideAngle;
				BestErr = Err;
			}
			if (Err < 4 || i == 11)
				break;
			// Small-angle correction: a lateral miss of 10 at distance 500 turns the aim back by
			// 0.02 rad.
			if (Dist != 0)
				SideAngle -= Lateral / Dist;
			// A long landing caps the elevation from above. A short landing that lands no farther
			// than the current low bound, though steeper, means the angle is past the farthest
			// one, so it also becomes Hi. Other short landings raise Lo.
			if (Along >= Dist)
			{
				Hi = System.Math.Min(Hi, Angle);
				AlongHi = Along;
			}
			else if (Lo > -301 && Angle > Lo && Along <= AlongLo)
				Hi = Angle;
			else
			{
				Lo = System.Math.Max(Lo, Angle);
				AlongLo = Along;
			}
			int Next;
			// Until both bounds exist, the angle moves up when short and down when long, by 16,
			// 32, 64 and so on.
			if (Lo == -301 || Hi == 801)
			{
				Next = Angle + (Along < Dist ? Step : -Step);
				Step *= 2;
			}
			else if (Hi - Lo <= 1)
				Next = Best;
			else
				Next = AlongHi > AlongLo ? Lo + ((Dist - AlongLo) * (Hi - Lo) / (AlongHi - AlongLo)).GetInt() : (Lo + Hi) >> 1;
			// Keeps Next strictly between the bounds while they are at least 2 apart. When a bound
			// is still a sentinel, the later clamp to -300..800 limits it.
			Next = System.Math.Clamp(Next, System.Math.Min(Lo + 1, Hi - 1), System.Math.Max(Hi - 1, Lo + 1));
			// Stops early once the elevation no longer changes and the side miss is under 2.
			if (Next == Angle && CMath.Abs(Lateral) < 2)
				break;
			Angle = System.Math.Clamp(Next, -300, 800);
			// Going back to the best elevation restarts the side angle from its best value,
			// corrected by the latest lateral miss.
			if (Angle == Best)
				SideAngle = BestSide - (Dist != 0 ? Lateral / Dist : CTF.m_0);
		}
		// The last shot tried may not be the best one, so the best is simulated again so that
		// Speed0, Along and Lateral match what is returned.
		if (Angle != Best || SideAngle != BestSide)
		{
			Angle = Best;
			SideAngle = BestSide;
			SPointTF Aim = Dir * CMath.GetPreciseCos(SideAngle * 2048 / CTF.m_Pi) + Left * CMath.GetPreciseSin(SideAngle * 2048 / CTF.m_Pi);
			Speed0 = Aim * (Speed * CTF.Cos(Angle));
			Speed0.z = Speed * CTF.Sin(Angle);
			Ball.SetSpin(Wz, Wx, true, SpinMode, ref Origin, ref Speed0, ref Spin);
			Ball.ComputeStepAhead(0, ref Land, ref Origin, ref Speed0, ref Spin, false, true);
			SPointTF Moved = Land - Origin;
			Along = Moved * Dir;
			Lateral = Moved * Left;
		}
		Curve.Angle = (short)Angle;
		Curve.AngleSlice = (short)(SideAngle * 2048 / CTF.m_Pi).GetInt();
		// AimX and TargetY become the actual simulated landing point, rebuilt from the Along and
		// Lateral offsets.
		AimX = Origin.x + Dir.x * Along + Left.x * Lateral;
		TargetY = Origin.y + Dir.y * Along + Left.y * Lateral;
		return Curve;
	}

	// The ball curve of Data/BallCurves.Dat that goes Dist far from the height Height with the spin Spin (topspin
	// rev/s, slice < 0) at Power (cm/s), interpolated between the curves around it
	internal static void GetCurve(CBall.SCurve Out, CTF Height, CTF Spin, CTF Power, CTF Dist, EStrikeType StrikeType)
	{
		// Trilinear interpolation: for each of the 2 x 2 x 2 surrounding height, spin and power
		// grid curves, the distance is first matched along the angle entries, then the results
		// collapse power, then spin, then height.
		int h0, s0, p0;
		CTF ch = GetCurveIndex(CBall.m_CurveHeight, Height, out h0);
		CTF cs = GetCurveIndex(CBall.m_CurveSpin, Spin, out s0);
		CTF cp = GetCurveIndex(CBall.m_CurvePower, Power * CCourt.es_BallInAir, out p0);
		for (int h = 0; h < 2; h++)
		{
			for (int s = 0; s < 2; s++)
			{
				for (int p = 0; p < 2; p++)
				{
					// m_PowerCurve, m_SpinCurve and m_HeightCurve are shared static two-entry
					// scratch arrays, overwritten on every call.
					CBall.SCurve[] ByAngle = CBall.m_Curves[h0 + h][s0 + s][p0 + p];
					int a = 0;
					// Finds the pair of angle entries around Dist. It stops at the last pair or
					// where TotalDist stops growing. Beyond the reach of the pair, Lerp's clamp
					// keeps the upper entry.
					while (a + 2 < ByAngle.Length && ByAngle[a + 1].TotalDist < Dist && ByAngle[a + 1].TotalDist >= ByAngle[a].TotalDist)
						a++;
					CTF d = ByAngle[a + 1].TotalDist - ByAngle[a].TotalDist;
					// Equal distances in a pair give Coeff 0, taking the lower entry instead of
					// dividing by zero.
					LerpCurve(m_PowerCurve[p], ByAngle[a], ByAngle[a + 1], d != 0 ? (Dist - ByAngle[a].TotalDist) / d : CTF.m_0, StrikeType);
				}
				LerpCurve(m_SpinCurve[s], m_PowerCurve[0], m_PowerCurve[1], cp, StrikeType);
			}
			LerpCurve(m_HeightCurve[h], m_SpinCurve[0], m_SpinCurve[1], cs, StrikeType);
		}
		LerpCurve(Out, m_HeightCurve[0], m_HeightCurve[1], ch, StrikeType);
	}

	// Index of the grid value at or below Value (the last but one at most) and where Value stands to the next one
	private static CTF GetCurveIndex(int[] Grid, CTF Value, out int Index)
	{
		Index = 0;
		// With Grid {0, 10, 20}, the value 15 gives Index 1 and 0.5; 25 gives Index 1 and 1 after
		// Clamp01; -5 gives Index 0 and 0. The grid needs at least two entries.
		while (Index + 2 < Grid.Length && Grid[Index + 1] <= Value)
			Index++;
		return CMath.Clamp01((Value - Grid[Index]) / (Grid[Index + 1] - Grid[Index]));
	}

	// Lerp, but two curves of the same top can't share the net heights
	private static void LerpCurve(CBall.SCurve Out, CBall.SCurve From, CBall.SCurve To, CTF Coeff, EStrikeType StrikeType)
	{
		// Equal tops would make Lerp divide by zero in its NextCoeff, so the nearer curve is
		// copied whole. Coeff 0.5 already picks To.
		if (From.TopHeight != To.TopHeight)
		{
			Lerp(Out, From, To, Coeff, StrikeType);
			return;
		}
		CBall.SCurve Near = Coeff < CTF.m_Half ? From : To;
		Out.Angle = Near.Angle;
		Out.AngleSlice = Near.AngleSlice;
		Out.Power = Near.Power;
		Out.TotalDist = Near.TotalDist;
		Out.TopHeight = Near.TopHeight;
		Out.TopDist = Near.TopDist;
		Out.HiNetDistIn = Near.HiNetDistIn;
		Out.HiNetDistOut = Near.HiNetDistOut;
	}

	internal void SetPositionOnStrike()
	{
		// Stores the player position and inertia position at the strike; Serve calls this on the
		// returner.
		m_PositionOnLastStrike = m_Pos;
		GetInertiaPos(out m_InertiaPositionOnLastStrike);
	}

	// The serve is a 3 pass vector computing, finer each time: get speed (beeing able to ace), get stable accurancy (ace again ?), get error margin
	// Input : HandThrowBall + Fire (& VolleyX)
	internal void Serve(SStrikeContext Sc)
	{
		// The hit branch runs from half a frame before m_Anim[8].m_InfoSup[0], the throw branch
		// from m_InfoSup[2]. Each moves m_ServicePhase forward, so each runs once per serve.
		CTF CurrentTime = m_SpriteState.m_CurrentTime;
		CBall Ball = m_pCourt.m_Ball;
		CPlayer Returner = m_pCourt.m_Player[m_pCourt.m_Returner];
		//FrameAdvancePercent is an extra time to make easier beat on lag
		if (m_SpriteState.m_Anim == EAnimation.e_Service && CurrentTime >= m_Anim[8].m_InfoSup[0] - (CGameTe.m_SecondByFrame >> 1) && m_pCourt.m_ServicePhase < EServicePhase.e_SP_Hit)
		{
			bool SaveRestureInput = false;
			CTF Rate;
			CTF WantedSpeed;
			CTF ServiceEnergyBonusUp = 0;
			CTF CoachingServeSpeed = GetCoaching(ECoachingValue.e_ServeSpeed) * CTF.m_1percent;
			CTF ExtraEnergyUsage = CTF.m_0;
			if (m_pCourt.m_NetworkGame)
				Ball.m_Pos = GetStrikeSweetSpot(EAnimation.e_Service);
			// For a human under lag, the saved input replaces the current one until the end of the
			// hit. The spin for the ignored frames is added now: stick along m_Side adds slice,
			// against it adds topspin floored at GetTopSpinBase.
			if (m_pCourt.m_NbLagFrame != 0 && m_Info.Soul == ESoul.e_Human)
			{
				SaveInput(true);
				RestoreInput(false);
				SaveRestureInput = true;
				if (m_Fire != 0)
				{
					if (m_Jy * m_Side > 0)
						m_Wjx += GetSliceSpinRate(CGameTe.m_SecondByFrame * m_NbFrameIgnoredForStrike);
					else if (m_Jy * m_Side < 0)
					{
						CTF TopSpinRate = m_Skill[(int)ESkill.e_Topspin] * CTF.m_1percent;
						m_Wjz = CMath.Max(m_Wjz + GetTopSpinRate(TopSpinRate, CGameTe.m_SecondByFrame * m_NbFrameIgnoredForStrike), GetTopSpinBase(TopSpinRate));
					}
				}
			}
			// Top-spin cap, lowered per fire button and service power below, then scaled by
			// talent.
			CTF MaxWz = 90;
			// Only 1 and 3 have their own cases; every other value, including 0 and 2, takes the
			// default.
			switch (m_Fire)
			{
				case 1:
					m_LastStrikeControl = EStrikeControl.e_Normal;
					Rate = CTF.Pc(-50);
					if (m_Info.Soul == ESoul.e_AI)
					{
						// AI coaching moves the rate between CTF.Pc(-80) and CTF.Pc(-20), and
						// positive coaching costs energy.
						Rate = CMath.DoubleLerp(Rate, CTF.Pc(-80), CTF.Pc(-20), CoachingServeSpeed);
						if (CoachingServeSpeed > 0)
							Tiring(ETiredness.e_TN_Acceleration, CTF.Pc(es_BodyRotationSpeed) * CoachingServeSpeed);
					}
					if (m_pCourt.m_ServiceNum != 0)//first serve dont give bonus to energy (to avoid meta where it become better to miss one serve)
					{
						m_NbAcceleration -= CTF.Pc(es_BodyRotationSpeed);
						Tiring(ETiredness.e_TN_Acceleration, CTF.Pc(es_BodyRotationSpeed));
						ServiceEnergyBonusUp = CTF.Pc(4);
					}
					m_Wjz *= CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
					MaxWz -= 5 + m_Skill[(int)ESkill.e_ServicePower] * (CTF.m_1percent * 5);
					break;
				default:
					m_LastStrikeControl = EStrikeControl.e_SafeStrike;
					if (m_Info.Soul == ESoul.e_AI)
					{
						// The AI rate rises with service consistency. Negative coaching pulls it
						// toward 1, and positive coaching spends energy and raises the energy
						// bonus.
						Rate = CTF.Pc(93) + CTF.Pc(5) * m_Skill[(int)ESkill.e_ServiceConsistency] * CTF.m_1percent;
						if (CoachingServeSpeed < 0)
							Rate = CMath.Lerp(Rate, CTF.m_1, -CoachingServeSpeed * CTF.m_1percent);
						else
						{
							ExtraEnergyUsage = CoachingServeSpeed;
							ServiceEnergyBonusUp = CTF.Pc(es_AimRunGoodDist) * CoachingServeSpeed;
							Tiring(ETiredness.e_TN_Acceleration, CoachingServeSpeed);
						}
					}
					else
						Rate = 1;
					{
						CTF TopSpinRate = m_Skill[(int)ESkill.e_Topspin] * CTF.m_1percent;
						CTF SubExtraMaxWz = CTF.Pc(140) - TopSpinRate * CTF.Pc(es_BodyRotationSpeed);
						if (m_Wjx != 0)
							SubExtraMaxWz = (SubExtraMaxWz + 1) >> 1;
						m_Wjz *= SubExtraMaxWz;
					}
					break;
				case 3:
					m_LastStrikeControl = EStrikeControl.e_Acceleration;
					// On a second serve this costs a whole acceleration, where case 1 costs only
					// CTF.Pc(es_BodyRotationSpeed) of one.
					Rate = 0;
					if (m_pCourt.m_ServiceNum != 0)
					{
						--m_NbAcceleration;
						Tiring(ETiredness.e_TN_Acceleration);
						ServiceEnergyBonusUp = CTF.Pc(es_AimRunGoodDist);
					}
					else if (m_Info.Soul == ESoul.e_AI && CoachingServeSpeed > 0)
						Tiring(ETiredness.e_TN_Acceleration, CoachingServeSpeed);
					m_Wjz *= CTF.Pc(60);
					MaxWz -= es_CV_MaxMalus + m_Skill[(int)ESkill.e_ServicePower] * (CTF.m_1percent * es_AimRunGoodDist);
					ExtraEnergyUsage = CoachingServeSpeed;
					break;
			}

			// The phase is set to e_SP_Hit before anything else, which keeps this branch from
			// running again on the next frame.
			m_pCourt.m_ServicePhase = EServicePhase.e_SP_Hit;
			m_pCourt.LastStrike(this, m_pCourt.m_ServiceNum != 0 ? 6 : 5, m_LastStrikeControl);
			m_BlockTime = CGameTe.m_CurrentTime + es_HandBounceThrow_FrameAdvancePercent;

			// If fire == 0 and the ball is hit with the palm instead of the racket, the result is totally different
			CTF RateRes;
			// ForceY is the flag GetServiceSpeed returns; it switches the serve to the forced
			// paths below.
			bool ForceY = GetServiceSpeed(Rate, out WantedSpeed, out Sc.Precision, out RateRes, ServiceEnergyBonusUp, ExtraEnergyUsage);
			if (m_Fire == 0)
			{
				// A palm serve loses 15 % of its speed and all lateral aim.
				WantedSpeed *= CTF.Pc(85);
                m_Vjx = 0;
            }
			if (m_Info.Soul == ESoul.e_AI && m_Fire == 2 && CoachingServeSpeed < 0)
				WantedSpeed *= 1 + CoachingServeSpeed * CTF.Pc(es_RacketLenghtAfterSweetSpot);

			Ball.m_Origin.x = Ball.x;
			Ball.m_Origin.y = Ball.y;
			Ball.m_Origin.z = Ball.z = GetStrikeSweetSpot(EAnimation.e_Service).z;
			// Picks one of three sounds from es_Service_Fast onward by (speed - 120) /
			// es_SafeStrikeHeight clamped to 0..2.
			ESoundTe ServiceSound = (ESoundTe)((int)ESoundTe.es_Service_Fast + UnityEngine.Mathf.Clamp(((int)WantedSpeed - 120) / es_SafeStrikeHeight, 0, 2));
			bool SoundPlayed = m_pCourt.PlaySound(m_Num, true, ServiceSound, (int)(Ball.x.GetFloatChecked() / 16), true) != ESoundTe.es_None;
			if (m_Grunt != -1 && SoundPlayed)
			{
				if (m_Fire >= 1 || m_InfoBnk.GruntFrequency == 3)
					m_pCourt.EnqueueGrunt(m_Grunt, (int)(x.GetFloatChecked() / 16));
			}

			Sc.AimX = m_Vjx;
			// The base target is 640 toward -m_Side, pulled back toward the server below unless
			// ForceY.
			Sc.TargetY = -640 * m_Side;
			if (!ForceY)
			{
				if (m_Fire == 0)
					Sc.TargetY += 125 * m_Side;
				else
				{
					// The margin is the larger of the imprecision term and how far the speed is
					// under 200, plus a random depth. That random part lerps between PartB and
					// PartA by RateRes, and x maps speed 90..210 onto 0..1.
					Sc.TargetY += (es_CV_MaxMalus + CMath.Max(es_AimRunGoodDist / Sc.Precision, CMath.Max(CTF.m_0, 200 - WantedSpeed))) * m_Side;
					CTF x = CMath.Clamp01((WantedSpeed - 90) / 120);
					CTF PartA = 90 - x * es_CV_MaxMalus;
					CTF PartB = 165 - x * 40;
					Sc.TargetY += CGameTe.RandomF() * CMath.Lerp(PartB, PartA, RateRes) * m_Side;
				}
			}
			// Halves the lateral aim and adds half of es_GroundLaneInside toward the service side:
			// m_Vjx 100 gives 50 plus that offset.
			Sc.AimX >>= 1;
			Sc.AimX += CCourt.es_GroundLaneInside * Ball.m_ServiceSide * m_Side >> 1;
			if (m_Wjx == 0)
				m_Wjz = CMath.Max(m_Wjz, es_RacketLenghtAfterSweetSpot);
			else if (m_Wjz != 0)
				m_Wjx *= CTF.Pc(90);
			else
				m_Wjx *= CTF.Pc(66);
			if (m_Wjx != 0)
				MaxWz *= CMath.Lerp(CTF.Pc(es_BodyRotationSpeed), CTF.Pc(70), m_Talent[(int)ETalent.e_Diversity_BH] * CTF.m_1percent); //Easiest curved services than topspin && power 2nd service
			else
				MaxWz *= CMath.Lerp(CTF.Pc(es_HandBounceThrow_FrameAdvancePercent), CTF.m_1, m_Talent[(int)ETalent.e_Diversity_FH] * CTF.m_1percent);
			m_Wjz = CMath.Min(m_Wjz, MaxWz);
			// r is the topspin share above es_RacketLenghtAfterSweetSpot, up to CTF.Pc(7). f is
			// capped topspin, and h is capped slice. All three lower the speed, and f and h also
			// lower it together.
			CTF r = CMath.Max(CTF.m_0, m_Wjz - es_RacketLenghtAfterSweetSpot) * CTF.Pc(7) / (MaxWz - es_RacketLenghtAfterSweetSpot);
			CTF f = CMath.Min(m_Wjz, CTF.Fi(90) >> 1) * CTF.Pc(3) / MaxWz;
			CTF h = CMath.Min(m_Wjx, CTF.Fi(es_BodyRotationSpeed)) * CTF.Pc(es_AimRunGoodDist) / es_BodyRotationSpeed;
			WantedSpeed *= 1 - r * CTF.Pc(70) - h * CTF.Pc(70) - es_CV_MaxMalus * f * h;
			// The slice cap falls with speed above 100: at 200 it is half of es_BodyRotationSpeed,
			// before the talent factor.
			CTF NewMaxWx = CTF.Fi(es_BodyRotationSpeed) / CMath.Max(CTF.m_1, WantedSpeed / 100);
			NewMaxWx *= CMath.Lerp(CTF.Pc(70), CTF.Pc(85), m_Talent[m_Wjz != 0 ? (int)ETalent.e_Diversity_BH : (int)ETalent.e_Diversity_Flat] * CTF.m_1percent);
			m_Wjx = CMath.Min(m_Wjx, NewMaxWx);
			// At high speed, each unit of slice lowers the top-spin cap by a third of a unit.
			m_Wjz = CMath.Min(m_Wjz, MaxWz - CMath.Clamp((WantedSpeed - 120) / es_SafeStrikeHeight, CTF.m_0, CTF.m_1) * m_Wjx / 3);
			Sc.Precision *= CMath.Lerp(CTF.m_1, m_Fire == 2 ? CTF.Pc(90) : CTF.Pc(es_HandBounceThrow_FrameAdvancePercent), m_Wjx / NewMaxWx);
			// A 4 % chance of a perfect serve, never for a human on fire 2.
			bool PerfectStrike = (m_Fire != 2 || m_Info.Soul != ESoul.e_Human) && CGameTe.RandomF() < CTF.Pc(4);
			// Half of the forced serves go into the net: launched as e_Strike_InNet, then the
			// vertical speed is cut in proportion to the forward speed.
			if (ForceY && !PerfectStrike && CGameTe.Random(2) == 0)
			{
				Sc.Precision = 2;
				SendBallTo(Sc, WantedSpeed, m_Wjz, m_Wjx, EStrikeType.e_Strike_InNet);
				Ball.m_Speed0.z -= (CTF.Pc(2600) + CGameTe.GetGaussianNumberAbs(es_CV_MaxMalus, 6)) * CMath.Abs(Ball.m_Speed0.y) / 4000;
				m_Dg_LastService = 0;
			}
			else
			{
				// A flat, sliced human serve shifts the aim toward the corner by slice times the
				// e_Incurvate_BH talent, doubled.
				bool testB = 0 == m_Wjz && 0 != m_Wjx && !ForceY && !PerfectStrike && m_Info.Soul == ESoul.e_Human;
				if (testB)
					Sc.AimX += m_Wjx * m_Talent[(int)ETalent.e_Incurvate_BH] * m_Side << 1;//Flat serve on the left/right corner

				else if (m_Wjz != 0 && m_Wjx != 0 && m_Fire == 2)
					Sc.TargetY += es_BodyRotationSpeed * m_Side;
				if (m_Info.Fatiguable && m_Energy < es_EnergyServeThreshold)
				{
					// R goes from 0 at the threshold to 1 at no energy. Half the threshold gives
					// 0.5, dividing precision by 1 + CTF.Pc(es_CV_MaxMalus) * 0.5.
					CTF R = (1 - (m_Energy / es_EnergyServeThreshold));
					Sc.Precision /= 1 + CTF.Pc(es_CV_MaxMalus) * R;
					if (m_Fire == 3)
						WantedSpeed /= 1 + CTF.Pc(es_CV_MaxMalus) * R;
					else if (m_Fire == 1)
						WantedSpeed /= 1 + CTF.Pc(5) * R;
				}
				// With enough topspin, a perfect serve is first launched as an ordinary service
				// only to keep its vertical speed for the blend below.
				bool WithSmash = PerfectStrike && m_Wjz > es_CV_MaxMalus;

				CTF PerfectStrikeSpeedForceDist = CTF.m_0;
				if (WithSmash)
				{
					SendBallTo(Sc, WantedSpeed, m_Wjz, m_Wjx, EStrikeType.e_Strike_Service);
					PerfectStrikeSpeedForceDist = Ball.m_Speed0.z;
				}

				SendBallTo(Sc, WantedSpeed, m_Wjz, m_Wjx, PerfectStrike ? EStrikeType.e_Strike_PowerService : EStrikeType.e_Strike_OutOfNet);

				if (PerfectStrike)
				{
					SPointTF TestPos = new SPointTF();
					SPointTF TestSpeed0 = Ball.m_Speed0;
					CTF MinZ0 = Ball.m_Speed0.z - es_HandBounceThrow_FrameAdvancePercent;
					CTF MaxZ0 = Ball.m_Speed0.z + 175;
					int i = 0;
					// Bisects the vertical speed over eight tries until the simulated TestPos.z
					// ends between -es_BallRadius and 0. The assert flags a search that never got
					// there.
					for (; i < 8; ++i)
					{
						TestSpeed0.z = (MinZ0 + MaxZ0) >> 1;
						Ball.ComputeStepAhead(0, ref TestPos, ref Ball.m_Origin, ref TestSpeed0, ref Ball.m_Spin0, true);
						if (TestPos.z >= 0)
							MaxZ0 = TestSpeed0.z;
						else if (TestPos.z <= -CCourt.es_BallRadius)
							MinZ0 = TestSpeed0.z;
						else
							break;
					}
					CAssert.Check(i < 8);
					if (i < 8)
					{
						Ball.m_Speed0.z = WithSmash ? CMath.Lerp(TestSpeed0.z, PerfectStrikeSpeedForceDist, CGameTe.GetGaussianNumberAbs(CTF.m_1, m_Wjz / 90)) : TestSpeed0.z;
						m_Dg_LastService = 4;
						m_Dg_ExtraInfo2 = i;
					}
				}
				else if (ForceY)
				{
					// A forced serve that is not sent into the net leaves higher by 40 plus a
					// random amount.
					Ball.m_Speed0.z += 40 + CGameTe.GetGaussianNumberAbs(40, es_CV_MaxMalus);
					m_Dg_LastService = 1;
				}
				else
				{
					m_Dg_LastService = 3;
					SPointTF TestPos = new SPointTF();
					SPointTF TestSpeed0 = Ball.m_Speed0;
					// The bounds start 125 below and 100 above the speed. The first try tests the
					// current speed as is. A z below 0 moves MaxZ0, and a landing past 640 +
					// es_BallRadiusInRebound moves MinZ0. The last value tried is kept even if
					// none fit.
					CTF MaxZ0 = Ball.m_Speed0.z - 125;
					CTF MinZ0 = Ball.m_Speed0.z + 100;
					int i = 0;
					for (; i < 6; ++i)
					{
						if (i != 0)
							TestSpeed0.z = (MaxZ0 + MinZ0) >> 1;
						Ball.ComputeStepAhead(0, ref TestPos, ref Ball.m_Origin, ref TestSpeed0, ref Ball.m_Spin0, false);
						if (TestPos.z < 0)
							MaxZ0 = TestSpeed0.z;
						else
						{
							if (-TestPos.y * m_Side > 640 + CCourt.es_BallRadiusInRebound)
								MinZ0 = TestSpeed0.z;
							else
								break;
						}
					}
					CAssert.Check(i < 6);
					Ball.m_Speed0.z = TestSpeed0.z;
				}
			}
			m_pCourt.ServiceSpeed(this);
			CGameTe.m_pStrikeCount.SetValue(1);
			// Clears both players' spins and the server's lateral aim so they do not carry into
			// the rally.
			Returner.m_Wjz = m_Wjx = m_Wjz = m_Vjx = Returner.m_Wjx = 0;
			Returner.SetPositionOnStrike();
			Ball.m_GoSide.Set(-m_Side);
			Returner.ClearKnowGoodPos();
			Ball.PreRebound();
			if (Returner.m_Info.Soul == ESoul.e_AI)
				Returner.SetAiThinkDelay(EAiThinkDelay.e_AITD_Returner);
			m_Striking = EStrikePhase.e_After;
			// Recoil follows the launch: the square root of each speed component, over 35 or 55,
			// with its sign.
			m_Inertia.y = CMath.Sqrt(CMath.Abs(Ball.m_Speed0.y)) / 35;
			m_Inertia.x = CMath.Sqrt(CMath.Abs(Ball.m_Speed0.x)) / 55;
			if (Ball.m_Speed0.y < 0)
				m_Inertia.y *= -1;
			if (Ball.m_Speed0.x < 0)
				m_Inertia.x *= -1;
			// Index combines service side (+1) and serve number; the x is stored in the server's
			// own side sign.
			m_ServX[(int)Ball.m_ServiceSide + 1 + m_pCourt.m_ServiceNum] = (x * m_Side).GetInt();
			m_pCourt.SetReturnerY(false);
			if (Returner.m_Info.Soul != ESoul.e_Human)
			{
				if (m_pCourt.m_DoubleTeam[Returner.m_Num & 1])
				{
					// Sc.Opponent ^ 2 flips bit 1 of the index to reach the other player of that
					// pair.
					int Partner = Sc.Opponent ^ 2;
					if (m_pCourt.m_Player[Partner].m_Info.Soul == ESoul.e_Human && m_pCourt.m_Player[Partner].m_Info.Level >= 2)
						Ball.CreateTrace();
				}
				else if (m_Info.Soul == ESoul.e_Human && m_Info.Level >= 2)
					Ball.CreateTrace();
			}
			else if (Returner.m_Info.Level >= 2)
			{
				if (!m_pCourt.m_Prediction || m_AlwaysSurePred)
					Ball.CreateTrace();
			}
			Ball.m_NbStrike++;
			if (SaveRestureInput)
				RestoreInput(true);
		}
		else if (CurrentTime >= m_Anim[8].m_InfoSup[2] && m_pCourt.m_ServicePhase < EServicePhase.e_SP_BallThrown)
		{
			// Throw: the ball starts at the hand offset mirrored by m_Side and the replay
			// restarts.
			m_pCourt.m_OverallPointTime = m_pCourt.m_OverallPointTime + 10;
			m_pCourt.m_ServicePhase = EServicePhase.e_SP_BallThrown;
			CGameTe.m_Replay.Reset();
			Ball.SetNewOrigin(m_HandThrowBall.x * m_Side + x, m_HandThrowBall.y * m_Side + y, m_HandThrowBall.z, !m_pCourt.m_NetworkGame);
			if (m_pBoneRacket != null)
				ThrowBallTo(GetStrikeSweetSpot(EAnimation.e_Service), m_Anim[8].m_InfoSup[0] - CurrentTime);
			else
			{
				Ball.m_Speed0.z = 13 * 35 * CMath.Sqrt(m_ScaleFromBaseHeight);
				Ball.m_Speed0.x = 100 * m_Side * m_Talent[(int)ETalent.e_Incurvate_BH] * CMath.Squared(m_ScaleFromBaseHeight);
				Ball.m_Speed0.y = 0;
			}
			Ball.PreRebound();
			Returner.m_Vjx = Returner.m_Wjx = Returner.m_Wjz = 0;
		}
	}

	// ServicePhase (replace m_ServiceByTheBack (1 player) :
	//		0 : throw ball, not after service aim
	//		2 : ball to hand, next frame after service aim
	//		3 : serve is hitting, starting position on strike frame !
	//		4 : ball in the air, but the aim key isn't released (first serve not tiring AF, tiring AF aim released)
	//		5 : (same as 3) : service is hitting and aim key is pressed (tiring AF aim key is pressed, 'hit' fire is tiring AF 0 too)
	//		6 : point done

	internal void ServiceHuman()
	{
		CTF CurrentTime = m_SpriteState.m_CurrentTime;
		CBall Ball = m_pCourt.m_Ball;
		// Once started, the fire button aims and a released fire after the hit lets the player
		// walk. The context is rebuilt from m_Sc every frame, and Serve acts only on its frames.
		if (m_pCourt.m_ServicePhase >= EServicePhase.e_SP_Started)
		{
			if (m_Fire != 0)
				AimHuman();
			else if (m_pCourt.m_ServicePhase >= EServicePhase.e_SP_Hit)
			{
				ClearKnowGoodPos();
				m_Vjx = 0;
				MoveHuman(EMoveMode.e_Normal);
			}
			SStrikeContext ctx = m_Sc;
			InitStrikeContext(ctx, EStrikeContext.e_Serving);
			Serve(ctx);
		}
		else
		{
			CTF PreServiceThrowTime = m_pCourt.m_NetworkGame ? 12 : es_RacketLenghtAfterSweetSpot;
			m_SpriteState.m_PendingAnim = EAnimation.e_ServiceWaiting;
			Ball.m_Speed0.y = 0;
			if (m_pCourt.m_ServicePhase != EServicePhase.e_SP_InProgress)
			{
				if (m_pCourt.m_PointTime > PreServiceThrowTime)
				{
					// The serve starts only at the waiting animation's loop edge, near its end or
					// before InfoSup[0].
					if (CurrentTime + CGameTe.m_SecondByFrame > m_Anim[23].m_TotalTimeTF || CurrentTime <= m_Anim[23].m_InfoSup[0])
					{
						m_pCourt.m_ServicePhase = EServicePhase.e_SP_Started;
						m_SpriteState.m_PendingAnim = EAnimation.es_None;
						m_SpriteState.SetAnim3d(EAnimation.e_Service, false, 0, EAnimation.e_Forehand);
						m_Wjz = m_Wjx = 0;
					}
				}
				// Pressing fire after part of the wait pushes m_PointTime past the threshold, so
				// the serve starts at the next loop edge.
				if (m_Fire != 0 && m_pCourt.m_PointTime >= m_Anim[23].m_InfoSup[0] * CTF.Pc(es_BodyRotationSpeed) / 60)
				{
					if (!m_pCourt.m_NetworkGame || m_pCourt.m_PointTime >= 1)
					{
						m_pCourt.m_PointTime = PreServiceThrowTime + 1;
						m_Wjz = m_Wjx = m_Vjx = 0;
					}
				}
			}
			// Two times in three, the wait loop jumps back by InfoSup[1] instead of going on.
			if (m_pCourt.m_PointTime < PreServiceThrowTime && CurrentTime >= m_Anim[23].m_InfoSup[2] && CurrentTime < m_Anim[23].m_InfoSup[2] + CGameTe.m_SecondByFrame && CGameTe.Random(3) != 0)
				m_SpriteState.SetAnim3d(EAnimation.e_ServiceWaiting, false, -m_Anim[23].m_InfoSup[1], EAnimation.e_Forehand);
			if (m_Fire == 0 && m_Jx != 0)
			{
				CTF MaxScreenWidth = 360;
				// The stick slides the server 3 per unit, kept on the service side's half between
				// 40 and 360 from the centre.
				x += 3 * m_Jx;
				if (m_Side * Ball.m_ServiceSide > 0)
					x = CMath.Clamp(x, -MaxScreenWidth, -40);
				else
					x = CMath.Clamp(x, 40, MaxScreenWidth);
				PutBallInHand(true);
				m_pCourt.m_Player[m_pCourt.m_Returner].SetReturnX(this, true);
			}
		}
	}

	internal void PutBallInHand(bool ForceInHand = false)
	{
		CBall Ball = m_pCourt.m_Ball;
		// Cleared first, so each early return leaves the ball out of the hand.
		Ball.m_InHand = null;
		if (m_pCourt.m_ServicePhase >= EServicePhase.e_SP_BallThrown || m_pBoneHandL == null)
			return;
		if (!ForceInHand && m_SpriteState.m_Anim == EAnimation.e_ServiceWaiting && m_SpriteState.m_CurrentTime > m_Anim[23].m_InfoSup[3] - CGameTe.m_SecondByFrame && m_SpriteState.m_CurrentTime < m_Anim[23].m_InfoSup[2])
		{
			// On the bounce frame the ball drops from the hand. Its vertical speed is solved with
			// drag so that it comes back by InfoSup[2], then scaled by a factor lerped on
			// Ball.m_e.
			if (m_SpriteState.m_CurrentTime > m_Anim[23].m_InfoSup[3] - CGameTe.m_SecondByFrame && m_SpriteState.m_CurrentTime <= m_Anim[23].m_InfoSup[3])
			{
				Ball.SetNewOrigin(m_HandBounceBall.x * m_HandBounceScale * m_Side + x, m_HandBounceBall.y * m_Side + y, m_HandBounceBall.z - CCourt.es_BallRadius / 2);
				Ball.m_Speed0.x = Ball.m_Speed0.y = 0;
				CTF TimeToHit = m_Anim[23].m_InfoSup[2] - m_Anim[23].m_InfoSup[3];
				CTF Drag = 1 * Ball.m_AirDrag * CCourt.es_BallInAir;
				Drag /= TimeToHit * CTF.Pc(es_RacketSize) + 1;
				TimeToHit /= 1 + 1 / Ball.m_e;
				Ball.m_Speed0.z = (CTF.Pc(es_BodyRotationSpeed) * 978 * CMath.Squared(TimeToHit) - m_HandBounceBall.z) / (TimeToHit - CTF.Pc(es_BodyRotationSpeed) * Drag * CMath.Squared(TimeToHit));
				Ball.m_Speed0.z *= CMath.Lerp(CTF.Pc(165), CTF.Pc(es_RacketSize), (Ball.m_e - CTF.Pc(65)) / CTF.Pc(es_AimRunGoodDist));
				Ball.SetSpin(0, 0);
				Ball.PreRebound();
				Ball.Curve();
				return;
			}
			// While a bounce is under way, the ball keeps flying as long as it falls or is below
			// hand height; otherwise it is caught below.
			if (Ball.m_Time != 0 || Ball.z < m_HandBounceBall.z * CTF.Pc(es_BodyRotationSpeed))
			{
				if (Ball.m_Speed.z < 0 || Ball.z < m_HandBounceBall.z)
				{
					Ball.Curve();
					return;
				}
			}
		}
		if (m_pCourt.m_RenderResult)
		{
			Ball.m_InHand = this;
			// Smoothing is skipped under prediction, when forced, and on the first frames.
			Ball.m_SmoothInHand = !m_pCourt.m_Prediction && !ForceInHand && m_pCourt.m_Frame > 1;
		}
		Ball.m_Time = 0;
		Ball.m_CurrentStep = 0;
	}

	// Return the socket of the hand where beginning the trajectory
	internal CBone GetMainHandBone() { return m_pBoneHandR; }
	// Return the socket to throw the ball
	internal CBone GetOffHandBone() { return m_pBoneHandL; }
	// Return the socket of the racket to use its position as for the contact point
	internal CBone GetRacketBone() { return m_pBoneRacket; }

	// Return the socket of the hand on the ball with curve animation
	internal CBone GetOffHandCenterBone() { return m_pBoneHandCenterL; }

	internal void PutBallInHandAfterAnim()
	{
		SPointTF o;
		CBall Ball = m_pCourt.m_Ball;
		// Puts the ball at its local offset inside the off-hand bone, keeping the current
		// smoothing choice.
		GetPointInBone(GetOffHandBone(), m_BallLocalPosInHandCenter, out o);
		Ball.SetNewOrigin(o.x, o.y, o.z, Ball.m_SmoothInHand);
	}

	internal bool GetServiceSpeed(CTF Rate, out CTF Speed, out CTF Precision)
	{
		// Discards RateRes and passes no energy bonus or extra usage.
		CTF _;
		return GetServiceSpeed(Rate, out Speed, out Precision, out _, 0, 0);
	}
}
