/*
 * Decides where a computer-controlled tennis player should move after hitting the ball, and
 * whether to use spin or serve-and-volley. AiAfterStrike is the entry point: it fills a strike
 * context from the ball's rebound point, calls ComputeOpponentGoodPos, and then asks AiPlayAtNet
 * whether to approach the net. Next it sets m_Good.y and lets ComputePositioningMediane place
 * m_Good.x between the opponent's passing lanes. In doubles it also writes the partner's m_Good
 * directly. The serve helpers turn per-team AI statistics, surface speed, skills and coaching into
 * a probability and compare it with CGameTe.RandomF().
 */
using UnityEngine;
using System;
internal partial class CPlayer : CSkinEntity
{
	/// <summary>
	/// True when |Sc.Pos.y| is past a threshold that starts at 1389, drops 200 per unit of
	/// TopSpinSk and rises 150 per unit of surface speed; with TopSpinSk 1 and surface speed 0 the
	/// threshold is 1189.
	/// </summary>
	internal bool AiDoTopspin(SStrikeContext Sc)
		=> CMath.Abs(Sc.Pos.y) > (1389 - (Sc.TopSpinSk * 200) + m_pCourt.m_SurfaceSpeed * 150);
	/// <summary>
	/// Builds a signed Threshold from many terms and goes to the net when |y| - Threshold &lt;
	/// 1189, so a larger Threshold lets a deeper player still approach; at |y| &gt;= 1389 the
	/// answer is false at once.
	/// </summary>
	internal bool AiPlayAtNet(SStrikeContext Sc)
	{
		if (CMath.Abs(y) < 1389)
		{
			bool Lobbing = (m_StrikeControl == EStrikeControl.e_DefenseLob) || (m_StrikeControl == EStrikeControl.e_AttackLob);
			// A player already within 690 of y = 0 (490 on a volley) goes to the net unless
			// lobbing, before any random or statistical term is read.
			CTooFloat YTiming = (CTooFloat)690;
			if (Sc.Stance == EStrikeStance.e_SS_Volley)
				YTiming -= 200;
			if ((CMath.Abs(y) < YTiming) && !Lobbing)
				return true;
			// Deep or wide targets rule out the net approach outright.
			if (CMath.Abs(Sc.TargetY) > 1250 || CMath.Abs(Sc.AimX) > 600)
				return false;
			CBall ball = m_pCourt.m_Ball;
			CPlayer opponent = m_pCourt.m_Player[Sc.Opponent];
			SPointTF GoodPos;
			GetInertiaPos(out GoodPos, false);
			SPointTF oppGoodPos;
			opponent.GetInertiaPos(out oppGoodPos, true);
			// Reads Sc.OpponentGood, so ComputeOpponentGoodPos must have filled it first;
			// AiAfterStrike keeps that order.
			CTooFloat distToOpp = (oppGoodPos - Sc.OpponentGood).Norme();
			CTooFloat AccelerationModifier = Sc.UseAcceleration ? CTF.Pc(125) : CTF.Pc(es_BodyRotationSpeed);
			if (Is(EPlayStyle.e_Serveur_BigServe) && Sc.UseAcceleration)
				AccelerationModifier = (CTooFloat)1;
			CTooFloat Threshold = (CTF.Pc(es_BodyRotationSpeed) + CGameTe.RandomF()) * distToOpp * AccelerationModifier;
			CTooFloat speedX = m_Skill[(int)ESkill.e_Speed] * CTF.m_1percent;
			// Penalises depth beyond 1189, divided by the style's net-will scale; with |y| = 1289
			// and scale 2 this subtracts 100.
			Threshold -= CMath.Max(CTF.m_0, (CMath.Abs(y) - 1189) * 2 / m_StyleToNetWillScale[(int)m_InfoBnk.Style]);
			speedX *= m_StyleToOpponentDistScale[(int)m_InfoBnk.Style] - CTF.Pc(75);
			// Against a doubles team the speed factor is halved, which weakens the speed-based
			// terms below.
			if (m_pCourt.m_DoubleTeam[(m_Num & 1) ^ 1])
				speedX /= 2;
			if (m_StrikeControl == EStrikeControl.e_Slice && CMath.Abs(Sc.TargetY) > 939)
				Threshold += (m_Skill[17] + 100) * 2;
			else if (Sc.UseAcceleration)
				speedX *= Is(EPlayStyle.e_Serveur_BigServe) ? CTF.Pc(150) : (CTooFloat)2;
			Threshold *= m_StyleToOpponentDistScale[(int)m_InfoBnk.Style] * (1 + speedX);
			Threshold -= es_MinPassWidth * speedX;
			bool double_ = m_pCourt.m_DoubleTeam[m_Num & 1];
			if (!double_)
			{
				var sfx = 1089 - CMath.Abs(oppGoodPos.y);
				if (CMath.Abs(oppGoodPos.y) < 640)
					sfx *= CTF.Pc(175);
				Threshold -= (1 + CGameTe.RandomF()) * sfx / 4;
			}
			else
				Threshold += 128;
			if (!Sc.UseAcceleration && m_SpriteState.m_Anim != EAnimation.e_NpcAnim_NbJudge && m_NbAcceleration >= 1)
				Threshold -= 150;
			else
			{
				if (Is(EPlayStyle.e_Serveur_BigServe))
					Threshold -= 100;
				else
					Threshold -= 75;
			}
			// Inertia with y * m_Side > 0 cuts the threshold at 25 per unit, while the opposite
			// direction raises it at only 5 per unit.
			if (m_Inertia.y * m_Side > 0)
				Threshold -= m_Inertia.y * m_Side * 25;
			else
				Threshold -= m_Inertia.y * m_Side * 5;
			// Every unit by which the predicted x exceeds 100 in magnitude costs half a unit
			// (right shift by one).
			Threshold -= CMath.Max(CTF.m_0, CMath.Abs(GoodPos.x) - 100) >> 1;

			CTooFloat XOffset = (Sc.AimX - ball.x);
			// SameSide >= 0 when the player-to-ball and ball-to-aim x offsets share a sign; in
			// that case the bonus peaks at es_MinPassWidth when |XOffset| equals es_MinPassWidth
			// and falls off twice as fast on either side.
			CTooFloat SameSide = (ball.x - x) * XOffset;
			if (SameSide >= 0)
				Threshold += es_MinPassWidth - CMath.Max(CTF.m_0, CMath.Abs(CMath.Abs(XOffset) - (CTooFloat)es_MinPassWidth)) * 2;
			else
				Threshold += (100 - CMath.Min((CTooFloat)350, CMath.Abs(XOffset)) * CTF.Pc(es_RacketSize));
			var Stat = m_pCourt.m_AiStat[m_Num & 1].m_Stat;
			// Success feedback in singles: the mean malus per recorded attempt is compared with a
			// wanted ratio, which moves toward the per-round ratio and follows it fully from two
			// rounds on. A surplus equal to 1 - es_WantedSuccessRatio adds +80 through the
			// square-root curve. The result is halved after one attempt and applied fully from
			// two.
			if ((bool)Stat[(int)EAiStatValue.e_AI_CV_NumCV] && !double_)
			{
				CTooFloat temp = (CTooFloat)Stat[(int)EAiStatValue.e_AI_CV_MaxMalus] / (CTooFloat)Stat[(int)EAiStatValue.e_AI_CV_NumCV];
				CTooFloat wantedRatio = es_WantedSuccessRatio;
				if ((bool)Stat[(int)EAiStatValue.e_AI_CV_NumRounds]) {
					CTooFloat n = (CTooFloat)Stat[(int)EAiStatValue.e_AI_CV_NumGoodVolleyRounds] / (CTooFloat)Stat[(int)EAiStatValue.e_AI_CV_NumRounds];
					CTooFloat wrx = CMath.Min(CTF.m_1, (CTooFloat)Stat[(int)EAiStatValue.e_AI_CV_NumRounds] / 2);
					wantedRatio = n * wrx + wantedRatio * (1 - wrx);
				}
				temp -= wantedRatio;
				if (temp >= 0)
					temp = CMath.Sqrt(temp / (1 - es_WantedSuccessRatio)) * 80;
				else
					temp = -CMath.Sqrt(-temp / es_WantedSuccessRatio) * 80;
				Threshold += temp * CMath.Min(CTF.m_1, (CTooFloat)Stat[(int)EAiStatValue.e_AI_CV_NumCV] / 2);
			}
			Threshold *= m_StyleToNetWillScale[(int)m_InfoBnk.Style];
			Threshold -= m_StyleToNetAversionBase[(int)m_InfoBnk.Style] + m_StyleToNetAversionRand[(int)m_InfoBnk.Style] * CGameTe.RandomF();
			Threshold += CMath.DoubleLerp(CTF.m_0, (CTooFloat)(-1500), (CTooFloat)1500, GetCoaching(ECoachingValue.e_NetWill) * CTF.m_1percent);
			if (Lobbing)
				Threshold -= 600;
			// A negative threshold is multiplied by a stance-dependent factor for volleys and
			// smashes, which changes how far it pushes the player back.
			if (Threshold < 0)
			{
				if (Sc.Stance == EStrikeStance.e_SS_Volley)
					Threshold *= CTF.Pc(60);
				else if (Sc.Stance == EStrikeStance.e_SS_Smash)
					Threshold *= CTF.Pc(80);
			}
			if ((CMath.Abs(y) - Threshold) < 1189)
				return true;
		}
		return false;
	}
	/// <summary>
	/// If the opponent stands more than 100 nearer y = 0 than the target, the good point is taken
	/// on the ball's straight path at a reduced depth. Otherwise it starts at the target and is
	/// pushed along the ball's scaled velocity, with a push strength that decreases as surface
	/// speed rises.
	/// </summary>
	internal void ComputeOpponentGoodPos(SStrikeContext Sc)
	{
		CPlayer opponent = m_pCourt.m_Player[Sc.Opponent];
		CBall ball = m_pCourt.m_Ball;
		Sc.OpponentGood.z = (CTooFloat)0;
		if (CMath.Abs(opponent.y) < CMath.Abs(Sc.TargetY) - 100)
		{
			Sc.OpponentGood.y = CMath.Max(CTF.Fi(150), CMath.Abs(Sc.TargetY)-200) * opponent.m_Side;
			// Fraction of the way from the ball's y to TargetY; a good point 90% of the way gets
			// an x 90% of the way from ball.x to AimX.
			CTooFloat Timing = (Sc.OpponentGood.y - ball.y) / (Sc.TargetY - ball.y);
			Sc.OpponentGood.x = Sc.AimX * Timing + ball.x * (1-Timing);
		}
		else
		{
			Sc.OpponentGood.x = Sc.AimX;
			Sc.OpponentGood.y = Sc.TargetY;
			SPointTF Speed = ball.m_Speed0 * CTF.Pc(66);
			SPointTF Ornt = Speed * ball.m_k;
			CTooFloat Strength = CTF.Pc(es_RacketExtraReachWhenRunningToTheSide) - m_pCourt.m_SurfaceSpeed * CTF.Pm(125);
			Sc.OpponentGood = Sc.OpponentGood + Ornt * Strength;
		}
	}
	/// <summary>
	/// Same as the three-argument overload with MinY 150.
	/// </summary>
	internal void ComputePositioningMediane(SStrikeContext Sc, bool Volleying) {
		ComputePositioningMediane(Sc, Volleying, (CTooFloat)150);
	}
	/// <summary>
	/// Callers must set m_Good.y first, because the bisector branch reads it. Mx picks the wider
	/// lanes when the opposing team plays doubles.
	/// </summary>
	internal void ComputePositioningMediane(SStrikeContext Sc, bool Volleying, CTooFloat MinY)
	{
		CTooFloat Mx = (CTooFloat)(m_pCourt.m_DoubleTeam[(m_Num & 1) ^ 1] ? CCourt.es_GroundLaneOutside : CCourt.es_GroundLaneInside);
		CPlayer opponent = m_pCourt.m_Player[Sc.Opponent];
		CTooFloat My = (CTooFloat)(m_Side * (Volleying ? 1039 : 865));
		// Unit vectors from the opponent's good point toward each lane end; their sum, headDest,
		// bisects the passing angle, and m_Good.x is placed on that bisector.
		SPointTF oldDest1 = new SPointTF(-Mx - Sc.OpponentGood.x, (Sc.OpponentGood.x < -Mx ? CTF.Fi(m_Side * 1189) : My) - Sc.OpponentGood.y, (CTooFloat)0);
		SPointTF oldDest2 = new SPointTF(Mx - Sc.OpponentGood.x, (Sc.OpponentGood.x > Mx ? CTF.Fi(m_Side * 1189) : My) - Sc.OpponentGood.y, (CTooFloat)0);
		oldDest1.Normalize();
		oldDest2.Normalize();
		SPointTF headDest = oldDest1 + oldDest2;
		// The bisector at the current m_Good.y serves rally positioning, and volleys by a singles
		// team whose opponent stands well in front of the target.
		if (!Volleying || (CMath.Abs(opponent.y) < CMath.Abs(Sc.TargetY) - 100 && !m_pCourt.m_DoubleTeam[m_Num & 1]))
		{ //Half-Angle vector
			m_Good.x = (m_Good.y - Sc.OpponentGood.y) * headDest.x / headDest.y + Sc.OpponentGood.x;
			m_Good.x += (Volleying ? m_RacketVolleyReachDiff : m_RacketReachDiff) * m_Side;
		}
		else
		{
			SPointTF HandBounce = new SPointTF();
			HandBounce.x = (CTooFloat)0;
			// Blends the current y with MinY on the player's side and never lets the volley point
			// come nearer the net than MinY.
			HandBounce.y = y * CTF.Pc(33) + MinY * CTF.Pc(66) * m_Side;
			if (HandBounce.y * m_Side < MinY) HandBounce.y = MinY * m_Side;
			HandBounce.x = (HandBounce.y - Sc.OpponentGood.y) * headDest.x / headDest.y + Sc.OpponentGood.x;
			// When the new depth differs from m_Good.y by more than 100, HandBounce is passed by
			// ref to TimeLeftToGoThere in reached-position mode, with the time until the ball next
			// touches the ground.
			if (CMath.Abs(HandBounce.y - m_Good.y) > 100)
			{
				CBall Ball = m_pCourt.m_Ball;
				CTooFloat NextStrikeTime = Ball.m_GroundTime - Ball.m_Time;
				CTooFloat TimeToReach; SPointTF myinrt;
				GetInertiaPos(out myinrt, false);
				TimeLeftToGoThere(ref HandBounce, NextStrikeTime, ref myinrt, out TimeToReach, ETimeLeftMode.e_TLM_GetReachedPosInTime);
			}
			// Replaces m_Good entirely, including the y set by the caller.
			m_Good = HandBounce;
			m_Good.x += m_RacketVolleyReachDiff * m_Side;
		}
	}
	/// <summary>
	/// 700 - |opponent y|, clamped between the lower bound and 640, then raised to at least 500
	/// (400 off strike) when an opponent is within 640; an opponent at y 300 on strike gives 400,
	/// then 500.
	/// </summary>
	internal int GetMinDistToNet(CPlayer Opponent, bool OnStrike = true)
	{
		int MinY = Mathf.Clamp(700 - Mathf.Abs((int)Opponent.y), OnStrike ? 150 : es_DoubleGoodX, 640);
		if (CMath.Abs(Opponent.y) < 640 || (m_pCourt.m_DoubleTeam[(m_Num & 1) ^ 1] && CMath.Abs(m_pCourt.m_Player[Opponent.m_Num ^ 2].y) < 640))
		{
			int corr = 500;
			if (!OnStrike)
				corr -= 100;
			MinY = Mathf.Max(MinY, corr);
		}
		return MinY;
	}
	internal void AiAfterStrike()
	{
		CBall Ball = m_pCourt.m_Ball;
		CTooFloat MaxX = (CTooFloat)(m_pCourt.m_DoubleTeam[(m_Num & 1) ^ 1] ? CCourt.es_GroundLaneOutside : CCourt.es_GroundLaneInside);
		// A winner counted for the opponent, a rebound on the player's own side, or a ball more
		// than 125 beyond the lane skips repositioning entirely.
		if (m_ForcedError == EForcedError.e_FE_CountAsWinnerForOpponent || Ball.m_ReboundPos.y * y > 0 || CMath.Abs(Ball.m_ReboundPos.x) > (MaxX + 125))
		{
			AtGoodPos(true);
			return;
		}
		SStrikeContext Sc = m_Sc;
		bool bClearOpp = false;
		m_Dg_StrikeControlId = m_StrikeControlId;
		m_Dg_StrikeControl = m_LastStrikeControl;
		m_KnowGoodPos = EKnowGoodPos.e_KGP_Yes;
		m_RecheckSecond = (CTooFloat)0;
		m_RacketLeft = m_RacketRight = (CTooFloat)75;
		Sc.AimX = Ball.m_ReboundPos.x;
		Sc.TargetY = Ball.m_ReboundPos.y;
		Sc.Opponent = GetClosestOpponent();
		if (m_pCourt.m_Last[1] == 2 || m_pCourt.m_Last[1] == 3)
			Sc.Stance = EStrikeStance.e_SS_Volley;
		else if (m_pCourt.m_Last[1] == 4)
			Sc.Stance = EStrikeStance.e_SS_Smash;
		else
			Sc.Stance = EStrikeStance.e_SS_Rally;
		Sc.UseAcceleration = m_LastStrikeControl == EStrikeControl.e_AttackLob || m_LastStrikeControl == EStrikeControl.e_Acceleration || m_LastStrikeControl == EStrikeControl.e_ShortAcceleration;
		// Must run before AiPlayAtNet, which reads Sc.OpponentGood.
		ComputeOpponentGoodPos(Sc);
		CPlayer Opponent = m_pCourt.m_Player[Sc.Opponent];
		if (AiPlayAtNet(Sc))
		{
			int MinY = GetMinDistToNet(Opponent);
			// Each net step moves 125 nearer from the deeper of y and the last volley depth: last
			// 450 and y 400 give 325, which MinY 500 then raises to 500.
			if (CMath.Abs(y) > 550)
			{
				m_LastGoodVolleyY = (CTooFloat)550;
				m_Good.y = m_LastGoodVolleyY * m_Side;
			}
			else
			{
				if (m_LastGoodVolleyY == 0)
					m_LastGoodVolleyY = CMath.Abs(y);
				m_LastGoodVolleyY = CMath.Max(CMath.Abs(y), m_LastGoodVolleyY) - 125;
				m_Good.y = CMath.Max((CTooFloat)MinY, m_LastGoodVolleyY) * m_Side;
			}
			ComputePositioningMediane(Sc, true, (CTooFloat)MinY);
			if (!m_pCourt.m_DoubleTeam[m_Num & 1])
			{
				if (CMath.Abs(Opponent.y) < (CMath.Abs(Sc.TargetY) - 100))
					m_Good.x = m_Good.x * CTF.Pc(80) + x * CTF.Pc(20);
			}
			else
			{
				// Forces the player to the side of the doubles partner given by their relative x.
				// If that flips the good x across zero, the partner takes the same depth on the
				// other side and bClearOpp skips the partner logic at the end.
				CPlayer HisDoublePartner = m_pCourt.m_Player[m_Num ^ 2];
				CTooFloat OriginalGoodX = m_Good.x;
				if (HisDoublePartner.x < 0)
				{
					if (x < (HisDoublePartner.x + 125))
						m_Good.x = CMath.Min(CTF.Fi(-175), m_Good.x);
					else
						m_Good.x = CMath.Max(CTF.Fi(175), m_Good.x);
				}
				else
				{
					if (x > (HisDoublePartner.x - 125))
						m_Good.x = CMath.Max(CTF.Fi(175), m_Good.x);
					else
						m_Good.x = CMath.Min(CTF.Fi(-175), m_Good.x);
				}
				if (OriginalGoodX * m_Good.x < 0 && CMath.Abs(HisDoublePartner.m_Good.y) < CMath.Abs(m_Good.y) + 200)
				{
					HisDoublePartner.m_Good.y = m_Good.y;
					HisDoublePartner.m_Good.x = (CTooFloat)(m_Good.x < 0 ? es_DoubleGoodX : -256);
					if (CMath.Abs(OriginalGoodX) > CMath.Abs(HisDoublePartner.m_Good.x))
						HisDoublePartner.m_Good.x = OriginalGoodX;
					bClearOpp = true;
				}
			}
		}
		else
		{
			// Clearing this makes the next net approach restart from the current depth.
			m_LastGoodVolleyY = (CTooFloat)0;
			CTooFloat RallyDist = 1189 + m_BaseRallyDist;
			CTooFloat Variation = (CTooFloat)125;
			if (m_StrikeControl == EStrikeControl.e_DefenseLob || m_StrikeControl == EStrikeControl.e_AttackLob)
			{
				RallyDist += 150;
				Variation = (CTooFloat)350;
			}
			else if (m_StrikeControl == EStrikeControl.e_DropShot)
				RallyDist = 1189 + m_BaseRallyDist / 2;
			// Depth is a blend of the current depth and RallyDist, held within ±Variation; lobs go
			// deeper with a wider band, and drop shots use half the base distance.
			m_Good.y = CMath.Clamp(CTF.Pc(35) * y * m_Side + CTF.Pc(65) * RallyDist, RallyDist - Variation, RallyDist + Variation);
			m_Good.y *= m_Side;
			if (!m_pCourt.m_DoubleTeam[m_Num & 1])
			{
				ComputePositioningMediane(Sc, false);
				m_Good.x = CMath.Lerp(x, m_Good.x, CTF.Pm(925));
				CTooFloat FF = m_Skill[(int)ESkill.e_Positioning] * CTF.m_1percent;
				CTooFloat FF2 = CGameTe.RandomF();
				// Random offset whose exponent rises and whose multiplier falls with positioning
				// skill; its sign is flipped when m_Good.x > 0.
				FF2 = CMath.Pow(FF2, CTF.Pc(50) + FF) * 2;
				if (m_Good.x > 0)
					FF2 *= -1;
				m_Good.x += (CTF.Pc(120) - FF * CTF.Pc(40)) * 40 * FF2;
			}
			else
			{
				CPlayer otherPlayer = m_pCourt.m_Player[m_Num ^ 2];
				if (otherPlayer.m_Good.x < 0)
					m_Good.x = (CTooFloat)es_DoubleGoodX;
				else
					m_Good.x = (CTooFloat)(-256);
				// A player already on the other side and further out than the partner swaps to
				// that side.
				if (x * m_Good.x < 0)
					if ((x < 0 && x < otherPlayer.x) || (x > 0 && x > otherPlayer.x))
						m_Good.x *= -1;
			}
		}
		m_Fire = 0;
		if (m_pCourt.m_DoubleTeam[m_Num & 1])
		{
			CPlayer HisDoublePartner = m_pCourt.m_Player[m_Num ^ 2];
			bool Lobbing = m_LastStrikeControl == EStrikeControl.e_AttackLob || m_LastStrikeControl == EStrikeControl.e_DefenseLob;
			// After a lob the partner is sent to depth 1389 at x = ±256, on the side opposite this
			// player's good x.
			if (Lobbing)
			{
				if (m_Good.x < 0)
					HisDoublePartner.m_Good.x = (CTooFloat)256;
				else
					HisDoublePartner.m_Good.x = (CTooFloat)(-256);
				HisDoublePartner.m_Good.y = (CTooFloat)(1389 * m_Side);
			}
			else if (!bClearOpp)
			{
				bool GoUp = true;
				if (CMath.Abs(HisDoublePartner.y) < (1189 + 640) * CTF.Pc(50))
				{
					if (CMath.Abs(y) < 340 + 100)
						GoUp = CMath.Abs(HisDoublePartner.y) < 340;
					else
					{
						CTooFloat p;
						// Projects the shot's x where it crosses the line y = -(1189 + 640)/2 *
						// m_Side; an opponent on that side within 640 of y = 0 keeps the partner
						// back at 540 instead of 256.
						CTooFloat forTargetY = (0 - Ball.y) / (-(1189 + 640) * CTF.Pc(50) * m_Side - Ball.y);
						p = (Sc.AimX - Ball.x) * forTargetY + Ball.x;
						if (CMath.Abs(p) < 50)
							p = (CTooFloat)0;
						// Visits indices (m_Num ^ 1) & 1 and that index + 2, the two slots of the
						// other team.
						int j = (m_Num ^ 1) & 1;
						for (; j < 4; j += 2)
						{
							CPlayer opponent = m_pCourt.m_Player[j];
							if (CMath.SameSign(p, opponent.x) && CMath.Abs(opponent.y) < 640)
							{
								GoUp = false;
								break;
							}
						}
					}
					HisDoublePartner.m_Good.y = (CTooFloat)(Mathf.Max(GetMinDistToNet(m_pCourt.m_Player[(m_Num ^ 1) & 1], false), GoUp ? 256 : 540) * HisDoublePartner.m_Side);
				}
				else
					HisDoublePartner.m_Good.y = (CTooFloat)(1264 * HisDoublePartner.m_Side);
				if (m_Good.x < 0)
					HisDoublePartner.m_Good.x = (CTooFloat)es_DoubleGoodX;
				else
					HisDoublePartner.m_Good.x = (CTooFloat)(-es_DoubleGoodX);
				if (!GoUp)
					HisDoublePartner.m_Good.x *= CTF.Pc(75);
			}
		}
	}
	/// <summary>
	/// On a doubles team, returns the player whose |y| is smaller, with ties going to Opp + 2.
	/// </summary>
	internal int GetClosestOpponent()
	{
		int Opp = (m_Num + 1) & 1;
		if (m_pCourt.m_DoubleTeam[Opp])
		{
			if (CMath.Abs(m_pCourt.m_Player[Opp].y) < CMath.Abs(m_pCourt.m_Player[Opp + 2].y))
				return Opp;
			else
				return Opp + 2;
		}
		return Opp;
	}
	/// <summary>
	/// In singles the success ratio is compared with a 65% target that is blended with the
	/// per-round ratio. A surplus lifts the rate toward 1: surplus 0.2 and rate 0.4 give Lerp 0.52,
	/// and after the first service only half that rise is kept. A deficit scales the rate down. The
	/// change gets full weight from two attempts on.
	/// </summary>
	internal bool BalanceServeVolleyRate(ref CTooFloat ServeVolleyRate)
	{
		var Stat = m_pCourt.m_AiStat[m_Num & 1].m_Stat;
		if (!m_pCourt.m_DoubleTeam[m_Num & 1])
		{
			if ((bool)Stat[(int)EAiStatValue.e_AI_SV_NumServeAndVolley])
			{
				CTooFloat temp = (CTooFloat)Stat[(int)EAiStatValue.e_AI_SV_NumGoodServeAndVolley] / (CTooFloat)Stat[(int)EAiStatValue.e_AI_SV_NumServeAndVolley];
				CTooFloat wantedRatio = CTF.Pc(65);
				if ((bool)Stat[(int)EAiStatValue.e_AI_SV_NumServeAndVolleyRounds])
				{
					CTooFloat n = (CTooFloat)Stat[(int)EAiStatValue.e_AI_SV_NumGoodServeAndVolleyRounds] / (CTooFloat)Stat[(int)EAiStatValue.e_AI_SV_NumServeAndVolleyRounds];
					CTooFloat wrx = CMath.Min(CTF.m_1, (CTooFloat)Stat[(int)EAiStatValue.e_AI_SV_NumServeAndVolleyRounds] / 2);
					wantedRatio = CMath.Lerp(wantedRatio, n, wrx);
				}
				temp -= wantedRatio;
				CTooFloat SVModif;
				if (temp >= 0)
					SVModif = CMath.Min(CTF.m_1, CMath.Lerp(ServeVolleyRate, CTF.m_1, temp));
				else
					SVModif = ServeVolleyRate * CMath.Max(CTF.Pc(25), 1 + temp);
				if (m_pCourt.m_ServiceNum != 0 && temp >= 0)
					SVModif = (SVModif + ServeVolleyRate) / 2;
				CTooFloat FxOk = CMath.Min(CTF.m_1, (CTooFloat)Stat[(int)EAiStatValue.e_AI_SV_NumServeAndVolley] / 2);
				ServeVolleyRate = SVModif * FxOk + ServeVolleyRate * (1 - FxOk);
			}
		}
		else
			ServeVolleyRate = 1 * CTF.Pc(25) + ServeVolleyRate * CTF.Pc(75);
		ServeVolleyRate = CMath.DoubleLerp(ServeVolleyRate, CTF.m_0, CTF.m_1, GetCoaching(ECoachingValue.e_ServeVolleyWill) * CTF.m_1percent);
		return CGameTe.RandomF() < ServeVolleyRate;
	}
	/// <summary>
	/// The probability moves from From toward the surface-dependent target, is scaled by the spin
	/// coefficient when the matching talent is missing, and then moves toward ToOnPower as
	/// m_Skill[6] rises.
	/// </summary>
	internal bool IsSpinningOn1stServe(int From, int ToOnSlowerSurface, int ToOnPower, CTooFloat ServeSpinCoeff, CTooFloat CoeffSurface, bool HaveTalent)
	{
		CTooFloat p1s = CTF.Pc(From);
		CTooFloat p2s = CTF.Pc(ToOnSlowerSurface);
		if (!HaveTalent)
		{
			CTooFloat Sx = CMath.Min(CTF.m_1, CMath.Max(CTF.m_0, ServeSpinCoeff) * 9 + CTF.Pc(10));
			p1s *= Sx;
			p2s *= Sx;
		}
		CTooFloat p1 = CMath.Lerp(p1s, p2s, CMath.Clamp(CoeffSurface, CTF.m_0, CTF.m_1));
		p1 = CMath.Lerp(p1, CTF.Pc(ToOnPower), CMath.Clamp((m_Skill[6] * CTF.m_1percent - CTF.Pc(75)) / CTF.Pc(20), CTF.m_0, CTF.m_1));
		return CGameTe.RandomF() < CMath.DoubleLerp(p1, CTF.m_0, CMath.Max(p1, CTF.Pc(50)), ServeSpinCoeff);
	}
	internal bool IsSclisingOn1stServe(int From, int ToOnSlowerSurface, int ToOnPower, CTooFloat ServeSpinCoeff)
	{
		// CoeffSurface is 0 when m_SurfaceSpeed equals CTF.Pc(75) and 1 when it equals
		// CTF.Pc(-50); it is clamped to that range later.
		CTooFloat CoeffSurface = (m_pCourt.m_SurfaceSpeed - CTF.Pc(75)) / (CTF.Pc(-50) - CTF.Pc(75));
		return IsSpinningOn1stServe(From, ToOnSlowerSurface, ToOnPower, ServeSpinCoeff, CoeffSurface, (bool)m_Talent[(int)ETalent.e_Service_Slice]);
	}
	internal bool IsTopspinOn1stServe(int From, int ToOnFasterSurface, int ToOnPower, CTooFloat ServeSpinCoeff)
	{
		// CoeffSurface is 0 at CTF.Pc(-50) and 1 at CTF.Pc(25).
		CTooFloat CoeffSurface = (m_pCourt.m_SurfaceSpeed - CTF.Pc(-50)) / (CTF.Pc(25) - CTF.Pc(-50));
		return IsSpinningOn1stServe(From, ToOnFasterSurface, ToOnPower, ServeSpinCoeff, CoeffSurface, (bool)m_Talent[(int)ETalent.e_Service_TopSpin]);
	}
	internal bool IsTwistOn1stServe(int From, int ToOnLessAverageSurface, int ToOnPower, CTooFloat ServeSpinCoeff)
	{
		// Uses |m_SurfaceSpeed|, so surfaces of either sign whose speed is further from zero push
		// toward ToOnLessAverageSurface.
		CTooFloat CoeffSurface = (CMath.Abs(m_pCourt.m_SurfaceSpeed) - CTF.Pc(25)) / CTF.Pc(20);
		return IsSpinningOn1stServe(From, ToOnLessAverageSurface, ToOnPower, ServeSpinCoeff, CoeffSurface, (bool)m_Talent[(int)ETalent.e_Service_Twist]);
	}
	/// <summary>
	/// A single random draw against a DoubleLerp from the From and ToPos values, driven by
	/// ServeSpinCoeff.
	/// </summary>
	internal bool IsSpinningOn2ndServe(CTooFloat ServeSpinCoeff, int From, int ToPos = 100)
	{
		return CGameTe.RandomF() < CMath.DoubleLerp(CTF.Pc(From), CTF.m_0, CTF.Pc(ToPos), ServeSpinCoeff);
	}
};
