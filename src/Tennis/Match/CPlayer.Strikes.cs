/*
 * Computes the parameters of one strike by rewriting fields of the SStrikeContext given to
 * SetStrike, and returns an integer energy malus. Precision is first reduced for tiredness, for
 * spin on the incoming ball and for acceleration counters. One branch is then picked from m_Fire
 * (3, 1, 2 or anything else) and from the sign of m_Jy * m_Side. That branch sets m_StrikeControl,
 * the malus base, CrowdAttitude, TargetY, the Wx/Wz pair, Speed per stance and BallDifficulty.
 * Shared steps then derive BallDiffCoeff, cap spin and speed for low balls, adjust lobs and
 * accelerations from the opponent's position read through m_pCourt, and finally hand the context
 * to GetPrecisionZone.
 */
using System;
using UnityEngine;
using TooInt = System.Int32;

partial class CPlayer : CSkinEntity {
    /// <summary>
    /// Sc is both input and output. Branches read fields such as Power, Precision, Consistency,
    /// Stance and BallPos, and overwrite others, and later statements read values that earlier ones
    /// rewrote, so reordering lines changes results. The returned malus starts from a per-branch
    /// base, and some paths add ShoulderHeightBonus(Sc) or speed-based terms to it.
    /// </summary>
    internal TooInt SetStrike( SStrikeContext Sc ) {
		// rFatigueRateWithoutTalent is reused as a scratch factor throughout the method. Each
		// section assigns it before reading it, so its name says nothing about the value at a
		// given point.
		CTooFloat rFatigueRateWithoutTalent, PowerRatetmp, HRatetmp, PostImpactRatetmp;
		// FMin and FMax mostly hold the two TargetY endpoints of a branch. Near the end they are
		// reused as a ball-height threshold and a speed cap.
		CTooFloat FMin, FMax;
		// Ratio of |Pos.y| to 1189. For example, |Pos.y| 594.5 gives 0.5 and 2378 gives 2. Several
		// branches shift targets and speeds with it.
		CTooFloat FAveragePoint_Modif1 = CMath.Abs( Sc.Pos.y ) / 1189;
		// Only the part of |Pos.y| beyond 1189 counts, divided by 611. So 1189 or less gives 0,
		// and 1800 gives 1.
		CTooFloat FAveragePoint_Modif2 = CMath.Max( CTF.m_0, CMath.Abs( Sc.Pos.y ) - 1189 ) / 611;
		// Integer malus returned at the end. Each strike branch assigns its base value, and some
		// paths add to it.
		TooInt FEnergyMalus = 0;

		// Runs only for fatiguable players with a nonzero m_Tiredness. It builds a divisor for
		// both precision fields, so a larger result lowers precision more.
		if( m_Info.Fatiguable && m_Tiredness ) {
			// Below the threshold, the divisor grows linearly from 1 with m_Tiredness /
			// es_TirednessThreshold.
			if( m_Tiredness < es_TirednessThreshold ) {
				rFatigueRateWithoutTalent = 1 + CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) * m_Tiredness / es_TirednessThreshold;
			}else{
				// At or above the threshold, the excess is normalised by (1 - threshold). With a
				// threshold of 0.5 and m_Tiredness 0.75 this gives 0.5, and that value is then
				// turned into a divisor.
				rFatigueRateWithoutTalent = (m_Tiredness - es_TirednessThreshold) / (1 - es_TirednessThreshold);
				// With m_Fire 3, Power itself is also pulled toward a power-dependent lower bound
				// FMin, by a weight proportional to the excess. The excess then enters the divisor
				// with coefficient 1 rather than Pc(45).
				if( m_Fire == 3 ) {
					FMin = CMath.Lerp( CTF.Pc( -10 ),
									   CTF.Pc( 70 ),
									   Sc.Power );

					Sc.Power = CMath.Lerp( Sc.Power,
										   FMin,
										   rFatigueRateWithoutTalent * CTF.Pc( 85 ) );

					rFatigueRateWithoutTalent = CTF.Pc( 125 ) + 1 * rFatigueRateWithoutTalent;
				}else{
					rFatigueRateWithoutTalent = CTF.Pc( 125 ) + CTF.Pc( 45 ) * rFatigueRateWithoutTalent;
				}
			}

			// Low m_Energy multiplies the divisor further. Because of the Max with m_0 the
			// multiplier is at least 1, so higher energy only leaves the divisor unchanged.
			rFatigueRateWithoutTalent *= (1 + CMath.Max(CTF.m_0,
														CTF.Pc( es_AimRunGoodDist ) * 
														(CTF.Pc( es_BodyRotationSpeed ) - m_Energy) / 
														CTF.Pc( es_BodyRotationSpeed )));

			// Volleys interpolate the divisor toward 1 by Pc(35).
			if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
				rFatigueRateWithoutTalent = CMath.Lerp( rFatigueRateWithoutTalent,
														1,
														CTF.Pc( 35 ) );

			}

			// Both precision fields get the same divisor. PrecisionFromPreparation later
			// multiplies Precision in several branches, so the penalty carries through there too.
			Sc.Precision /= rFatigueRateWithoutTalent;
			Sc.PrecisionFromPreparation /= rFatigueRateWithoutTalent;
		}
		
		// Spin on the incoming ball lowers precision. A coefficient is picked from BaseAnim and
		// raised when m_Fire is 3, then 1 - coefficient * min(1, |spin.z| / es_BehindStrikeDist)
		// multiplies both precision fields. The loss therefore stops growing once |spin.z| reaches
		// es_BehindStrikeDist.
		if( Sc.BallSpin.z ) {
			if( Sc.BaseAnim == EAnimation.e_Backhand ) {
				rFatigueRateWithoutTalent = CTF.Pc( 22 );

			}else if( Sc.BaseAnim == EAnimation.e_Backhand_2H ) {
				rFatigueRateWithoutTalent = CTF.Pc( 18 );

			}else{
				rFatigueRateWithoutTalent = CTF.Pc( 14 );

			}

			if( m_Fire == 3 ) {
				rFatigueRateWithoutTalent *= CTF.Pc( 115 );
			}

			rFatigueRateWithoutTalent = 1 - 
										rFatigueRateWithoutTalent * 
										CMath.Min( CTF.m_1,
												   CMath.Abs( Sc.BallSpin.z ) /
												   es_BehindStrikeDist );

			Sc.Precision *= rFatigueRateWithoutTalent;
			Sc.PrecisionFromPreparation *= rFatigueRateWithoutTalent;
		}

		// Every m_Fire 3 strike passes here. It first applies the acceleration-counter penalty,
		// then chooses lob, short acceleration or acceleration from the sign of m_Jy * m_Side.
		if( m_Fire == 3 ) {
			// Applies only to non-fatiguable players whose m_NbAcceleration has not passed
			// m_AccelerationHalfLife. HRatetmp is the count minus one and selects one of three
			// divisor formulas. Two of those also scale Power, with the inner term floored at
			// Pc(-50).
			if( !m_Info.Fatiguable && 
				m_NbAcceleration <= m_AccelerationHalfLife ) {

				HRatetmp = m_NbAcceleration - 1;
				// A zero half-life gets its own formula, so the divisions by
				// m_AccelerationHalfLife in the other two cases never see zero.
				if( !m_AccelerationHalfLife ) {
					rFatigueRateWithoutTalent = CTF.Pc( 125 ) - HRatetmp * CTF.Pc( 125 );

					Sc.Power *= (1 + CMath.Max(CTF.Pc( -50 ), HRatetmp *
									CTF.Pc( es_BodyRotationSpeed )));

				}else if( HRatetmp >= 0 ) {
					// For HRatetmp of zero or more, the extra term shrinks linearly as HRatetmp
					// approaches the half-life. With half-life 4 and HRatetmp 2 it is weighted by
					// 2/4, and at HRatetmp equal to the half-life the divisor is 1.
					rFatigueRateWithoutTalent = 1 + 
												CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) *
												(m_AccelerationHalfLife - HRatetmp) / 
												m_AccelerationHalfLife;
				}else{
					// A negative HRatetmp makes the divisor grow with |HRatetmp| / half-life.
					// Power changes in proportion to HRatetmp / half-life.
					rFatigueRateWithoutTalent = CTF.Pc( 125 ) - HRatetmp * 
												CTF.Pc( 125 ) / m_AccelerationHalfLife;

					Sc.Power *= (1 + CMath.Max(CTF.Pc( -50 ),CTF.Pc( es_BodyRotationSpeed ) * 
									HRatetmp / m_AccelerationHalfLife));
				} 

				Sc.Precision /= rFatigueRateWithoutTalent;
				Sc.PrecisionFromPreparation /= rFatigueRateWithoutTalent;
			}

			if( m_Jy * m_Side < 0 ) {// Lob
				// Negative m_Jy * m_Side with m_Fire 3 is the attacking lob, whose malus base is
				// 125.
				m_StrikeControl = EStrikeControl.e_AttackLob;
				FEnergyMalus = 125;

				// Defensive play style leaves UseAcceleration as it came in; every other style
				// forces it on.
				if( !Is( EPlayStyle.e_PS_Defensive ) ) {
					Sc.UseAcceleration = true;
				}

				// The lob skill rate feeds three steps in order. Consistency is blended with it,
				// then Power is blended with it using the previous Power, and Precision is derived
				// from the new Power.
				PostImpactRatetmp = GetGenderedSkillRate( ESkill.e_Lob,
														  false );

				Sc.Consistency = PostImpactRatetmp * CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ) +
								 Sc.Consistency * CTF.Pc( es_RacketExtraReachWhenRunningToTheSide );

				Sc.Power = PostImpactRatetmp * CTF.Pc( es_BodyRotationSpeed ) +
						   Sc.Power * CTF.Pc( es_BodyRotationSpeed );

				// Precision grows exponentially with the margin of the scaled (PrecisionBase + lob
				// rate) over the new Power. Each further Pc(es_RacketLenghtAfterSweetSpot) of
				// margin doubles it, before PrecisionFromPreparation multiplies it.
				Sc.Precision = CMath.Pow( 2,
										  ((Sc.PrecisionBase + PostImpactRatetmp) * CTF.Pc( es_BodyRotationSpeed ) -
										  Sc.Power ) / CTF.Pc( es_RacketLenghtAfterSweetSpot ) - 1);
				Sc.Precision *= Sc.PrecisionFromPreparation;
				Sc.CrowdAttitude = es_RacketLenghtAfterSweetSpot;

				FMin = (-640 * m_Side);
				FMax = (-1189 * m_Side);
				// The weight rises with Consistency + Precision (capped at 2) and moves TargetY
				// from FMin toward FMax. With m_Side 1, a weight of 0 gives -640, 1 gives -1189
				// and 0.5 gives -914.5.
				rFatigueRateWithoutTalent = CMath.Min(Sc.Consistency + Sc.Precision,2) * CTF.Pc( es_BodyRotationSpeed ) *
											CTF.Pc( 35 ) + CTF.Pc( 55 );

				Sc.TargetY = FMin * (1 - rFatigueRateWithoutTalent) + FMax * rFatigueRateWithoutTalent;

				// Lob height grows with the same weight and with TopSpinSk, and Wx is cleared so
				// the lob has no sidespin term.
				Sc.Wz = rFatigueRateWithoutTalent * es_SafeStrikeHeight +
						Sc.TopSpinSk * es_RacketExtraReachWhenRunningToTheSide + 40;

				Sc.Wx = 0;
				// Speed depends on stance. Outside smash and volley, FAveragePoint_Modif2 adds
				// speed only when |Pos.y| exceeds 1189.
				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					Sc.Speed = 60 + Sc.Power * es_RacketExtraReachWhenRunningToTheSide;

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.Speed = 65 + Sc.Power * es_RacketExtraReachWhenRunningToTheSide;
					// Volley lobs also derive AbsorbSpeedRate from Consistency and m_Skill[17].
					Sc.AbsorbSpeedRate = CTF.Pc( 86 ) +
										 (Sc.Consistency + m_Skill[17] * CTF.m_1percent) *
										 CTF.Pc( 4 );

				}else{
					Sc.Speed = 70 + Sc.Power * 33 + FAveragePoint_Modif2 * 
								(es_RacketLenghtAfterSweetSpot + Sc.Power * 5);
				}

				// StrikeType LobAttack is one of the two types the inertia and opponent-depth
				// corrections near the end test for.
				Sc.StrikeType = EStrikeType.e_Strike_LobAttack;

				// Difficulty is scaled first and the sweet-spot term weighted by ConsistencyB is
				// added afterwards, so the added part escapes the scaling.
				Sc.BallDifficulty *= CTF.Pc( es_RacketSize );
				Sc.BallDifficulty += Sc.SweetSpotCoeff * Sc.ConsistencyB;
				
			}else if( m_Jy * m_Side > 0 ) {
				// Positive m_Jy * m_Side with m_Fire 3 is the short acceleration. UseAcceleration
				// is forced on regardless of play style.
				m_StrikeControl = EStrikeControl.e_ShortAcceleration;
				FEnergyMalus = 175;

				Sc.UseAcceleration = true;
				Sc.CrowdAttitude = es_RacketExtraReachWhenRunningToTheSide;

				FMin = -(470 + CMath.Min(CTF.m_Half, Sc.Power) * 200) * m_Side;
				FMax = (-660 * m_Side);
				// |FMin| grows with Power up to the m_Half cap. The weight Clamp01(Precision -
				// SweetSpotCoeff) runs from FMax at 0 to FMin at 1, the reverse of the lob
				// ordering. Whatever the weight falls short of 1 is added to BadChoice.
				rFatigueRateWithoutTalent = CMath.Clamp01( Sc.Precision - 
															Sc.SweetSpotCoeff );

				Sc.TargetY = FMax * (1 - rFatigueRateWithoutTalent) + FMin * rFatigueRateWithoutTalent;

				Sc.BadChoice += (CTF.m_1 - rFatigueRateWithoutTalent) * 
								CTF.Pc( es_BodyRotationSpeed );

				Sc.Wx = 0;
				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					Sc.Wz = es_RacketLenghtAfterSweetSpot;

					if( Sc.BaseAnim == EAnimation.e_SmashBH ) {
						Sc.Speed = 80 + Sc.Power * 60;

					}else{
						Sc.Speed = 90 + Sc.Power * 65;
					}

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					// Volleys switch to Wx instead of Wz, reduce SweetSpotCoeff and raise
					// BallDifficulty.
					Sc.Wz = 0;
					Sc.Wx = es_AimRunGoodDist;
					Sc.Speed = 70 + Sc.Power * es_RacketLenghtAfterSweetSpot;
					Sc.SweetSpotCoeff *= CTF.Pc( 90 );
					Sc.BallDifficulty *= CTF.Pc( 140 );


				}else{
					// Wz keeps the incoming value when that exceeds the computed topspin, but
					// never exceeds 90 * Pc(80).
					Sc.Wz = CMath.Min(90 * CTF.Pc( 80 ), CMath.Max(rFatigueRateWithoutTalent * es_SafeStrikeHeight +
							es_SafeStrikeHeight + Sc.TopSpinSk * es_SafeStrikeHeight, Sc.Wz));

					// Speed combines Power, height above es_SafeStrikeHeight (which lowers the
					// Power gain), and the PrecisionBase - Power margin clamped to [Pc(-20),
					// Pc(es_RacketLenghtAfterSweetSpot)] and normalised. Consistency * 5 is added
					// on top.
					Sc.Speed = 90 + Sc.Power * (40 - 5 * 
								CMath.Max(Sc.Wz - es_SafeStrikeHeight, CTF.m_0) / 60) +  
								CTF.Pc( 750 ) * CMath.Clamp(Sc.PrecisionBase - Sc.Power,
													CTF.Pc( -20 ),
													CTF.Pc( es_RacketLenghtAfterSweetSpot )) / 
													CTF.Pc( es_RacketLenghtAfterSweetSpot) + Sc.Consistency * 5;

					// Offensive style uses its own sensitivity. PostImpactRatetmp is the
					// difficulty left after Consistency absorbs part of it, never negative. Its
					// square root cuts Speed and its linear value adds to BadChoice.
					HRatetmp = Is( EPlayStyle.e_PS_Offensive ) 
								? CTF.Pc( 5 )
								: CTF.Pm( es_RacketExtraReachWhenRunningToTheSide );

					PostImpactRatetmp = CMath.Max(CTF.m_0,
										Sc.BallDifficulty - CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) *
										Sc.Consistency);

					Sc.Speed *= 1 - HRatetmp * CMath.Sqrt( PostImpactRatetmp );
					Sc.BadChoice += PostImpactRatetmp * CTF.Pc( es_RacketLenghtAfterSweetSpot );

					// Strikes from |Pos.y| beyond 1439 gain speed in proportion to the excess over
					// 611, so |Pos.y| 2050 gives a ratio of 1.
					rFatigueRateWithoutTalent = CMath.Max(CTF.m_0, 
												CMath.Abs( Sc.Pos.y ) - 1439) / 611;

					Sc.Speed += es_CV_MaxMalus * Sc.PrecisionBase * rFatigueRateWithoutTalent;
					// In the short acceleration, the shoulder-height bonus reaches the malus only
					// on this non-smash, non-volley path.
					FEnergyMalus += ShoulderHeightBonus( Sc );
				}

				// A sweet-spot miss trims speed by its square root, for every stance of this
				// branch.
				Sc.Speed *= 1 - CMath.Sqrt( Sc.SweetSpotCoeff ) * 
							CTF.Pc( 5 );

				Sc.Precision *= CTF.Pc( 80 );
				// For non-volley strikes, BallDifficulty is multiplied by a factor from
				// PowerMinusConcentration. A positive ratio r gives 2 + r / 5 (r = 5 gives 3).
				// Otherwise it gives 1 + 1 / (1 - r / 3) (r = -3 gives 1.5). Both formulas give 2
				// at r = 0.
				if( Sc.Stance != EStrikeStance.e_SS_Volley ){
					rFatigueRateWithoutTalent = Sc.PowerMinusConcentration / CTF.Pc( es_RacketLenghtAfterSweetSpot );
					if( rFatigueRateWithoutTalent > 0 ){
						rFatigueRateWithoutTalent = 2 + rFatigueRateWithoutTalent / 5;
			
					}else{
						rFatigueRateWithoutTalent = 1 + 1 / (1 - rFatigueRateWithoutTalent / 3);
					}
				
					Sc.BallDifficulty *= rFatigueRateWithoutTalent;
				}

				
				// (s + 1)^2 - 1 equals s^2 + 2s, so SweetSpotCoeff 1 adds 3 * ConsistencyB and a
				// coefficient of 0 adds nothing.
				Sc.BallDifficulty += ((CMath.Squared(Sc.SweetSpotCoeff + 1) - 1) * Sc.ConsistencyB);

			}else{
				// A neutral m_Jy * m_Side with m_Fire 3 is the plain acceleration. Its malus base
				// of 200 is the highest of the three m_Fire 3 paths.
				m_StrikeControl = EStrikeControl.e_Acceleration;
				FEnergyMalus = 200;
				Sc.UseAcceleration = true;
				Sc.CrowdAttitude = es_RacketLenghtAfterSweetSpot;

				FMin = (-640 * m_Side);
				// Clamp01((1439 - |Pos.y|) / 799) is 0 at |Pos.y| 1439 or beyond and 1 at 640 or
				// closer. That ramp sets the weight FMax uses between 640 and 1189, times -m_Side.
				rFatigueRateWithoutTalent = CTF.Pc( 40 ) + CTF.Pc( 55 ) * CMath.Clamp01( (1439 -
							 CMath.Abs( Sc.Pos.y ) )/799 );

				FMax = -CMath.Lerp( CTF.Fi( 640 ), CTF.Fi( 1189 ), rFatigueRateWithoutTalent ) * m_Side;

				// Volley and smash take the weight from Precision. Other stances take it from
				// sweet-spot and difficulty penalties floored at zero, times a Precision term.
				switch ( Sc.Stance ) {
					case EStrikeStance.e_SS_Volley:
					case EStrikeStance.e_SS_Smash:
						rFatigueRateWithoutTalent = CMath.Min( CTF.m_1, CMath.Sqrt( Sc.Precision ) ) * 
													CTF.Pc( es_RacketLenghtAfterSweetSpot ) + 
													CTF.Pc( es_AimRunGoodDist );

						break;

					default:
						rFatigueRateWithoutTalent = CMath.Max(CTF.m_0,
													CTF.Pc( 40 ) - CTF.Pc( es_CV_MaxMalus ) *
													Sc.SweetSpotCoeff - 
													CTF.Pc( es_AimRunGoodDist ) * Sc.BallDifficulty /
													Sc.ConsistencyB) * 
													(CMath.Min( CTF.m_1, 
													CMath.Sqrt( Sc.Precision << 1 ) ) * CTF.Pc( 34 ) +
													CTF.Pc( 66 ));
						break;
				}

				// The weight is then scaled by Consistency + sqrt(Precision) (capped at 2) and
				// topped up by a Precision term whose coefficient differs for non-rally stances.
				rFatigueRateWithoutTalent *= (CTF.Pc( es_SafeStrikeHeight ) + CMath.Min(Sc.Consistency + 
											  CMath.Sqrt( Sc.Precision ),2) * CTF.Pc( 85 ));

				rFatigueRateWithoutTalent += CMath.Min( CTF.m_1, 
											 CMath.Sqrt( Sc.Precision ) ) * (Sc.Stance != EStrikeStance.e_SS_Rally 
											 ? CTF.Pc( es_RacketLenghtAfterSweetSpot ) 
											 : CTF.Pc( es_AimRunGoodDist ) );

				Sc.TargetY = CMath.Lerp( FMin, FMax, rFatigueRateWithoutTalent );

				Sc.Wx = 0;
				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					Sc.Wz = es_RacketLenghtAfterSweetSpot;

					if( Sc.BaseAnim == EAnimation.e_SmashBH ) {
						Sc.Speed = 90 + Sc.Power * 60;

					}else{
						Sc.Speed = 100 + Sc.Power * 65;
					}

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.Wz = 0;
					Sc.Wx = es_AimRunGoodDist;
					Sc.Speed = 80 + Sc.Power * 35;
					// The volley target is moved by 100 * m_Side after the interpolation.
					Sc.TargetY -= 100 * m_Side;
					Sc.SweetSpotCoeff *= CTF.Pc( 90 );
					Sc.BallDifficulty *= CTF.Pc( 120 );
				
				}else{
					// Rally acceleration moves the target with FAveragePoint_Modif2 and with
					// TopSpinSk relative to TopSpinMax.
					Sc.TargetY += 100 * FAveragePoint_Modif2 * m_Side;
					Sc.TargetY += es_BodyRotationSpeed * Sc.TopSpinSk / Sc.TopSpinMax * m_Side;

					// Offensive style turns UseAcceleration back off, overriding the value set at
					// the top of this branch. It derives Speed from HorizontalSpeedIn, capped
					// through CounterSk.
					if( Is( EPlayStyle.e_PS_Offensive ) ) {
						Sc.UseAcceleration = false;
						Sc.Wz = Sc.TopSpinSk * es_RacketLenghtAfterSweetSpot + es_SafeStrikeHeight;
						Sc.Speed = CMath.Pow( CMath.Min( Sc.HorizontalSpeedIn,
													es_BodyRotationSpeed + Sc.CounterSk * es_AimRunGoodDist ) / (44 + 
													Sc.CounterSk * es_AimRunGoodDist ),
													CTF.Pc( 65 ) ) * 45 * (CTF.Pc( 60 ) + Sc.CounterSk * CTF.Pc( 40 )) +
										Sc.Power * es_RacketExtraReachWhenRunningToTheSide + es_HandBounceThrow_FrameAdvancePercent -
										Sc.TopSpinSk * 5;

						// Speed is floored at 90 + Power * (35 - 5 * TopSpinSk). Each unit of
						// speed above 90 adds 2 to the malus, so a speed of 110 adds 40.
						Sc.Speed = CMath.Max( Sc.Speed, 90 + Sc.Power * (35 - 5 * Sc.TopSpinSk) );
						FEnergyMalus += (TooInt)CMath.Max( CTF.m_0, (Sc.Speed - 90) * 2);
					}else{
						// Other styles pick a speed-rate range per animation: backhand 35 to 46,
						// two-handed backhand 37 to 44, two-handed forehand 39 to 49, otherwise 42
						// to 60. A timing weight interpolates inside that range.
						int MinSpeedRatetmp, MaxSpeedRatetmp;
					
						if( Sc.BaseAnim == EAnimation.e_Backhand ) {
							MinSpeedRatetmp = 35;
							MaxSpeedRatetmp = 46;

						}else if( Sc.BaseAnim == EAnimation.e_Backhand_2H ) {
							MinSpeedRatetmp = 37;
							MaxSpeedRatetmp = 44;

						}else if( Sc.BaseAnim == EAnimation.e_Forehand_2H ) {
							MinSpeedRatetmp = 39;
							MaxSpeedRatetmp = 49;

						}else{
							MinSpeedRatetmp = 42;
							MaxSpeedRatetmp = 60;
						}

						// The timing weight starts from the ball's vertical speed. A rising ball
						// is amplified by 2 minus the EarlyBall talent rate. The clamp only
						// penalises |speed| beyond 60. m_PerfectPositionSecond then scales the
						// weight, which is capped at 1.
						rFatigueRateWithoutTalent = Sc.BallSpeed.z;

						if( rFatigueRateWithoutTalent > 0 ){
							rFatigueRateWithoutTalent *= 2 - GetTalentRate( ETalent.e_EarlyBall, false );
						}

						rFatigueRateWithoutTalent = 1 - CMath.Clamp((CMath.Abs(rFatigueRateWithoutTalent) - 60) *
													CTF.Pm( 5 ), CTF.m_0,CTF.m_Half);

						rFatigueRateWithoutTalent = CMath.Min( CTF.m_1,
													rFatigueRateWithoutTalent *
													m_PerfectPositionSecond /
													CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) );

						// The same weight also sets AccelerationTiringScale between Pc(66) and
						// m_1, and the power-dependent part of Wz.
						PostImpactRatetmp = CMath.Lerp( MinSpeedRatetmp, MaxSpeedRatetmp, rFatigueRateWithoutTalent );

						Sc.AccelerationTiringScale = CMath.Lerp( CTF.Pc( 66 ),
																  CTF.m_1,
																  rFatigueRateWithoutTalent );

						Sc.Wz = Sc.TopSpinSk * (Sc.TopSpinMax - 45) + es_CV_MaxMalus + es_SafeStrikeHeight *
								Sc.Power * rFatigueRateWithoutTalent;

						// Speed uses PowerBase rather than Power, and topspin subtracts from the
						// interpolated rate.
						Sc.Speed = 100 + Sc.PowerBase * (PostImpactRatetmp - Sc.TopSpinSk * MaxSpeedRatetmp * es_AimRunGoodDist / 60);
						// 110 - 70 is a constant 40, so the malus grows by twice (Power *
						// es_BodyRotationSpeed + 40), floored at zero.
						FEnergyMalus += CMath.Max(CTF.m_0, 
										(Sc.Power * es_BodyRotationSpeed + 
										110 - 70) * 2).GetInt();
					}
					
					// Only speed above 90 is reduced. A factor from PowerMinusConcentration scales
					// BallDifficulty: 1 + r / 5 when r is positive, otherwise 1 / (1 - r), both 1
					// at r = 0 (r = -2 gives 1/3). The square root of what remains after the fixed
					// and Consistency deductions then cuts the excess.
					if( Sc.Speed > 90 ) {
						rFatigueRateWithoutTalent = Sc.PowerMinusConcentration / CTF.Pc( es_RacketLenghtAfterSweetSpot );
						if( rFatigueRateWithoutTalent > 0 ) {
							rFatigueRateWithoutTalent = 1 + rFatigueRateWithoutTalent / 5;
						}else{
							rFatigueRateWithoutTalent = 1 / (1 - rFatigueRateWithoutTalent);
						}

						FMin = Sc.BallDifficulty * rFatigueRateWithoutTalent - CTF.Pc( es_BodyRotationSpeed ) -
							   CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) * Sc.Consistency;

						Sc.Speed -= (Sc.Speed - 90) * CMath.Sqrt( CMath.Max( CTF.m_0, FMin ) ) * CTF.Pc( 12 );
					}

					FEnergyMalus += ShoulderHeightBonus( Sc );

					// Precision is divided by 1 + (Speed - 80) / base, so a speed of 80 leaves it
					// unchanged and faster strikes divide it more. A nonzero m_FemaleSkillSub
					// rescales the base through RemapFeminineScaleFromRate.
					rFatigueRateWithoutTalent = (CTF.Fi( 120 ));

					if( m_FemaleSkillSub ) {
						rFatigueRateWithoutTalent *= RemapFeminineScaleFromRate( 1 - m_FemaleSkillSub, 
																			     Sc.PowerBase );
					}

					rFatigueRateWithoutTalent = 1 + (Sc.Speed - 80)/rFatigueRateWithoutTalent;

					Sc.Precision /= rFatigueRateWithoutTalent;
					// Above the threshold, Precision becomes 1 - a / (Precision / threshold)^2.
					// That is 1 - a at the threshold and approaches 1 as Precision grows.
					if( Sc.Precision > CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ) ) {
						Sc.Precision = 1 - CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) / 
										CMath.Squared(Sc.Precision /
										CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ));
					}
				}

				// Volleys are skipped here because their stance block already changed
				// SweetSpotCoeff and BallDifficulty.
				if( Sc.Stance != EStrikeStance.e_SS_Volley ) {
					Sc.Speed *= 1 - CMath.Sqrt( Sc.SweetSpotCoeff ) * CTF.Pc( 5 );
					Sc.BallDifficulty *= CTF.Pc( es_RacketSize );
				}

				Sc.BallDifficulty += (Sc.SweetSpotCoeff * Sc.ConsistencyB);
			}

		}else if( m_Fire == 1 ){// Frappe ou Coup bas
			// Positive m_Jy * m_Side with m_Fire 1 is the short strike, with malus base 125.
			if( m_Jy * m_Side > 0 ) {
				m_StrikeControl = EStrikeControl.e_ShortStrike;
				FEnergyMalus = 125;
				Sc.CrowdAttitude = es_AimRunGoodDist;

				// |FMin| shrinks with TopSpinSk and grows with Power. Rally strikes add a weight
				// from (1 - Power)^2. The clamped weight runs from FMax at 0 to FMin at 1.
				FMin = -(440 - Sc.TopSpinSk * es_BodyRotationSpeed + Sc.Power * 100) * m_Side;
				FMax = (-665 * m_Side);
				rFatigueRateWithoutTalent = ((Sc.Stance != EStrikeStance.e_SS_Rally) ? CTF.m_0 :
									 CMath.Squared( 1 - Sc.Power ) * CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ));

				rFatigueRateWithoutTalent = CMath.Clamp( Sc.Precision - Sc.SweetSpotCoeff +
										    rFatigueRateWithoutTalent,CTF.m_0,CTF.m_1);

				Sc.TargetY = CMath.Lerp( FMax, FMin, rFatigueRateWithoutTalent );

				// Difficulty relative to ConsistencyB beyond Pc(es_BodyRotationSpeed), clamped to
				// 0..2, moves the target by up to twice es_HandBounceThrow_FrameAdvancePercent
				// times m_Side.
				Sc.TargetY -= es_HandBounceThrow_FrameAdvancePercent * 
							  CMath.Clamp( Sc.BallDifficulty / Sc.ConsistencyB - 
							  CTF.Pc( es_BodyRotationSpeed ),CTF.m_0,2) * m_Side;

				Sc.Wx = 0;

				// Wz is clamped between the incoming Sc.Wz and a ceiling that PowerBase
				// interpolates from es_RacketLenghtAfterSweetSpot to TopSpinMax.
				Sc.Wz = CMath.Clamp(rFatigueRateWithoutTalent * (es_CV_MaxMalus + Sc.TopSpinSk * es_SafeStrikeHeight) +
						es_RacketExtraReachWhenRunningToTheSide + Sc.TopSpinSk * es_RacketLenghtAfterSweetSpot,
						Sc.Wz, 
						CMath.Lerp( es_RacketLenghtAfterSweetSpot, 
								   Sc.TopSpinMax, 
								   Sc.PowerBase ) );

				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					if( Sc.BaseAnim == EAnimation.e_SmashBH ) {
						Sc.Speed = es_HandBounceThrow_FrameAdvancePercent + Sc.Power * 35;

					}else{
						Sc.Speed = 80 + Sc.Power * 35;
					}
				
				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.Wz = 0;
					Sc.Wx = es_CV_MaxMalus;
					Sc.Speed = 65 + Sc.Power * es_RacketLenghtAfterSweetSpot;

					Sc.BallDifficulty *= CTF.Pc( 140 );
					Sc.BallDifficulty += (Sc.SweetSpotCoeff * Sc.ConsistencyB * CTF.Pc( 125 ));
					Sc.Precision *= CTF.Pc( 80 );
				

				}else{
					// In the rally short strike, the normalised PrecisionBase - Power margin adds
					// speed. Topspin removes up to 8 * TopSpinSk, because its clamp tops out at 2
					// and is multiplied by 4.
					rFatigueRateWithoutTalent = CMath.Clamp(Sc.PrecisionBase - Sc.Power, 
														   CTF.Pc( -20 ),
														   CTF.Pc( es_RacketLenghtAfterSweetSpot )) / 
														   CTF.Pc( es_RacketLenghtAfterSweetSpot );

					Sc.Speed = 80 + Sc.Power * 14 + Sc.Consistency * 16 +
							    rFatigueRateWithoutTalent * es_AimRunGoodDist +
							    Sc.SpeedBonus * CTF.Pc( es_MinPassWidth );

					Sc.Speed -= Sc.TopSpinSk * CMath.Clamp(Sc.Power + rFatigueRateWithoutTalent,
									CTF.m_0,2) * 4;

					// The same |Pos.y| beyond 1439 bonus as in the short acceleration, here
					// weighted by es_AimRunGoodDist.
					rFatigueRateWithoutTalent = CMath.Max(CTF.m_0, 
												CMath.Abs( Sc.Pos.y ) - 1439) / 611;

					Sc.Speed += es_AimRunGoodDist * Sc.PrecisionBase * rFatigueRateWithoutTalent;
					Sc.Speed *= 1 - CMath.Sqrt( Sc.SweetSpotCoeff ) *
								CTF.Pc( 5 );

					Sc.BallDifficulty += Sc.SweetSpotCoeff * Sc.ConsistencyB * 
										 CTF.Pc( es_BodyRotationSpeed );
				}

			}else{
				// Otherwise m_Fire 1 is a topspin strike when m_Jy is nonzero and a normal strike
				// when it is zero, with malus base 100.
				m_StrikeControl = m_Jy != 0 ? EStrikeControl.e_TopSpin : EStrikeControl.e_Normal;
				FEnergyMalus = 100;

				Sc.CrowdAttitude = 2;

				// Wx survives only when a combo shot is activated and m_ComboShot is e_CBS_None.
				// In every other case it is reset to 0.
				if( !m_ComboShotActivated || m_ComboShot != EComboShot.e_CBS_None ) {
					Sc.Wx = 0;
				}

				// IsWzZero records whether Wx (after that reset) and Wz were both zero. Later
				// steps test the flag rather than Sc.Wz, which is rewritten before they run.
				bool IsWzZero = false;

				// HRatetmp holds the base topspin for TopSpinSk until it is reused for the
				// shoulder height. It serves as the spinless rally default and as the low end of
				// the Consistency blend.
				HRatetmp = GetTopSpinBase( Sc.TopSpinSk );

				// Without sidespin, defensive and counter styles amplify an incoming Wz. With
				// sidespin, both spins are capped instead.
				if( !Sc.Wx ) {
					if( !Sc.Wz ) {
						IsWzZero = true;

					}else if( Is( EPlayStyle.e_PS_Defensive ) ) {
						Sc.Wz *= CTF.Pc( 140 );

					}else if( Is( EPlayStyle.e_PS_Counter ) ) {
						Sc.Wz *= CTF.Pc( 130 );

					}

				}else{
					Sc.Wz = CMath.Min(Sc.Wz, 90 * CTF.Pc( 40 ));
					Sc.Wx = CMath.Min(Sc.Wx, es_BodyRotationSpeed * CTF.Pc( 60 ));
				}


				FMin = (-640 * m_Side);
				CTooFloat CrowdAttitudePower = CTF.Pc( 65 );

				// Weight for FMax: a base plus CrowdAttitudePower times Clamp01((1489 - |Pos.y|) /
				// 699), which is 1 at |Pos.y| 790 or closer and 0 at 1489 or beyond. A spinless
				// rally moves Pc(es_AimRunGoodDist) of that power into the base.
				rFatigueRateWithoutTalent = CTF.Pc( es_RacketExtraReachWhenRunningToTheSide );

				if( IsWzZero && Sc.Stance == EStrikeStance.e_SS_Rally ) {
					rFatigueRateWithoutTalent += CTF.Pc( es_AimRunGoodDist );
					CrowdAttitudePower -= CTF.Pc( es_AimRunGoodDist );
				}

				rFatigueRateWithoutTalent += CrowdAttitudePower * CMath.Clamp01( (1489 - 
											 CMath.Abs( Sc.Pos.y ) )/ 699);

				FMax = -CMath.Lerp( CTF.Fi( 640 ), CTF.Fi( 1189 ), rFatigueRateWithoutTalent ) * m_Side;

				switch ( Sc.Stance ) {
					case EStrikeStance.e_SS_Volley:
					case EStrikeStance.e_SS_Smash:
						rFatigueRateWithoutTalent = CMath.Min( CTF.m_1, CMath.Sqrt( Sc.Precision ) )
													* CTF.Pc( es_RacketLenghtAfterSweetSpot ) + 
													CTF.Pc( es_AimRunGoodDist );

						break;

					default:
						rFatigueRateWithoutTalent = CMath.Max(CTF.m_0,
													CTF.Pc( 40 ) - CTF.Pc( es_CV_MaxMalus ) *
													Sc.SweetSpotCoeff -
													CTF.Pc( es_AimRunGoodDist ) * Sc.BallDifficulty /
													Sc.ConsistencyB);
																								
						break;
				}

				// FoncePlayer is zero outside rallies and grows as Power drops. It is subtracted
				// from the Consistency + sqrt(Precision) term that scales the weight.
				CTooFloat FoncePlayer = Sc.Stance != EStrikeStance.e_SS_Rally ? CTF.m_0 :
									 CMath.Squared( 1 - Sc.Power ) * CTF.Pc( es_BodyRotationSpeed );

				// Consistency can only go down here. When it exceeds PowerBase, it moves toward
				// PowerBase as Wz rises from the base topspin (no change) to 90 (fully PowerBase).
				if( Sc.Consistency > Sc.PowerBase ) {
					Sc.Consistency = CMath.Lerp( Sc.Consistency, 
												 Sc.PowerBase,
												 CMath.Clamp01( (Sc.Wz - HRatetmp)/(90 - HRatetmp) ));
				}

				rFatigueRateWithoutTalent = CMath.Min(Sc.Consistency + CMath.Sqrt( Sc.Precision ) - FoncePlayer,CTF.Fi( 2 )) * rFatigueRateWithoutTalent;

				// Volley and smash add a capped Precision bonus. Spinless rally strikes add
				// Pc(es_AimRunGoodDist), and the total is capped at m_1.
				switch ( Sc.Stance ) {
					case EStrikeStance.e_SS_Volley:
					case EStrikeStance.e_SS_Smash:
						rFatigueRateWithoutTalent += CMath.Min( CTF.m_1, CMath.Sqrt( Sc.Precision ) )
													* CTF.Pc( es_RacketLenghtAfterSweetSpot );

						// Below CCourt.es_Net_SideHeight an extra bonus applies, shaped by ball
						// height, sweet spot, preparation and (Consistency + Precision) / Pc(160).
						// The weight is then capped at Pc(es_HandBounceThrow_FrameAdvancePercent).
						if( Sc.BallPos.z < CCourt.es_Net_SideHeight ) {
							rFatigueRateWithoutTalent += CMath.Lerp( CTF.m_1, 
																	 CTF.m_0, 
																	 CMath.Max( CTF.m_0, 
																	 Sc.BallPos.z / 
																	 CCourt.es_Net_SideHeight - 
																	 CTF.Pc( es_BodyRotationSpeed ) << 1 )) * 
																	 CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) *
																	 CMath.Max(CTF.m_0,1 - Sc.SweetSpotCoeff * 
																	 CTF.Pc( es_BodyRotationSpeed )) * CMath.Clamp( Sc.PrecisionFromPreparation << 1, 
																										CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ), 
																										CTF.m_1 ) *
																										CMath.Min(CTF.m_1,(Sc.Consistency + 
																										Sc.Precision)/CTF.Pc( 160 ));
					
							rFatigueRateWithoutTalent = CMath.Min(rFatigueRateWithoutTalent,
												CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ));
						}
			
						break;
					
					default:
						if( IsWzZero ) {
							rFatigueRateWithoutTalent = CMath.Min(CTF.m_1,
															   rFatigueRateWithoutTalent + 
															   CTF.Pc( es_AimRunGoodDist ));
						}

						break;
				}

				Sc.TargetY = CMath.Lerp( FMin, 
										 FMax, 
										 rFatigueRateWithoutTalent );

				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					if( Sc.BaseAnim == EAnimation.e_SmashBH ) {
						Sc.Speed = 80 + Sc.Power * 40;

					}else{
						Sc.Speed = 90 + Sc.Power * 40;
					}
					
					// The smash caps topspin after setting its speed.
					Sc.Wz = CMath.Min( Sc.Wz,90 * CTF.Pc( es_BodyRotationSpeed ) );

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.Wz = 0;
					Sc.Wx = CTF.Fi( es_AimRunGoodDist );
					Sc.Speed = 70 + Sc.Power * es_RacketExtraReachWhenRunningToTheSide;
					Sc.BallDifficulty += Sc.SweetSpotCoeff * ((Sc.ConsistencyB + 1) >> 1) *
										 CTF.Pc( es_BodyRotationSpeed );
					Sc.AbsorbSpeedRate = CTF.Pc( 125 );
					Sc.TargetY -= es_BodyRotationSpeed * m_Side;
						
				}else{
					// A spinless rally strike takes the base topspin computed from TopSpinSk.
					if( IsWzZero ) {
					    Sc.Wz = HRatetmp;
					}	

				
					// Low power removes topspin. The reductor grows as Power falls below the
					// threshold, is subtracted from Wz, and the rest is stretched by TopSpinMax /
					// (TopSpinMax - reductor), so TopSpinMax maps back to itself. With TopSpinMax
					// 90, reductor 10 and Wz 50 the result is 40 * 90 / 80 = 45.
					if( Sc.Power < CTF.Pc( es_RacketLenghtAfterSweetSpot ) ) {
						CTooFloat TopSpinReductor = es_RacketLenghtAfterSweetSpot * 
												 (CTF.Pc( es_RacketLenghtAfterSweetSpot ) - Sc.Power) / 
												 CTF.Pc( es_RacketLenghtAfterSweetSpot );

										Sc.Wz = CMath.Max( CTF.m_0,Sc.Wz - TopSpinReductor );										 
										Sc.Wz *= Sc.TopSpinMax/(Sc.TopSpinMax - TopSpinReductor);
					}

					// A sweet-spot miss caps Wz at a fraction of TopSpinMax. The fraction falls
					// with SweetSpotCoeff / (70 * SweetSpotScale) and stops falling once that
					// ratio reaches 1.
					if( Sc.SweetSpotCoeff ) {
						rFatigueRateWithoutTalent = 1 - 
												  CTF.Pc( 40 ) * 
												  CMath.Min( CTF.m_1, Sc.SweetSpotCoeff /
												  (70 * Sc.SweetSpotScale)) ;

						Sc.Wz = CMath.Min( Sc.Wz, Sc.TopSpinMax * rFatigueRateWithoutTalent );
					}

					// With sidespin, the target moves by a product of Wx and Wz terms times 200 *
					// m_Side.
					if( Sc.Wx ) {
						Sc.TargetY += 200 * ((Sc.Wx >> 1) / CTF.Fi( es_BodyRotationSpeed ) + 
									 CTF.Pc( es_BodyRotationSpeed )) * 
									 ((Sc.Wz >> 1) / CTF.Fi( 90 ) + 
									 CTF.Pc( es_BodyRotationSpeed )) * m_Side;
					}

					// Player inertia, |x| + |y| beyond Pc(225), cuts topspin by up to the Pc(40)
					// share.
					Sc.Wz *= 1 - CTF.Pc( 40 ) * CMath.Clamp01( (CMath.Abs( Sc.Inertia.x ) +
								CMath.Abs( Sc.Inertia.y ) - CTF.Pc( 225 )) * CTF.Pc( 9 ));

					// HRatetmp is reused for shoulder height. Balls above it cap Wz, and because
					// of the factor 2 the cap reaches its lowest fraction halfway between shoulder
					// height and m_OverHeadHeight.
					HRatetmp = GetShoulderHeight( 5 );
					if( Sc.BallPos.z > HRatetmp ) {
						rFatigueRateWithoutTalent = CMath.Lerp( CTF.m_1, 
															    CTF.Pc( es_SafeStrikeHeight ),
															    CMath.Min( CTF.m_1, 
															    2 * (Sc.BallPos.z - HRatetmp) / 
															    (m_OverHeadHeight - HRatetmp) ));

						Sc.Wz = CMath.Min( Sc.Wz, Sc.TopSpinMax * rFatigueRateWithoutTalent );
					}

					

					// A rising ball caps Wz between TopSpinMax and TopSpinMax / 2 + TopSpinSk *
					// es_CV_MaxMalus. The cap reaches the second value once BallSpeed.z * Pm(7)
					// reaches 1.
					if( Sc.BallSpeed.z > 0 ) {				
						rFatigueRateWithoutTalent = CMath.Min( CTF.m_1, Sc.BallSpeed.z 
													* CTF.Pm( 7 ) );

						PowerRatetmp = CMath.Lerp( Sc.TopSpinMax, Sc.TopSpinMax / 2 + 
										Sc.TopSpinSk * es_CV_MaxMalus, 
										rFatigueRateWithoutTalent );

						Sc.Wz = CMath.Min( Sc.Wz, PowerRatetmp );
					}


					// BoundSpin receives locals rather than the context fields. BoundWz drives the
					// TargetY shift and the speed weight below, while the malus reads Sc.Wz.
					PowerRatetmp = Sc.Wz;
					CTooFloat BoundWx = Sc.Wx;
					BoundSpin(ref BoundWx, ref PowerRatetmp, Sc.SkillNum);
					CTooFloat BoundWz = PowerRatetmp;

					FEnergyMalus += (TooInt)(es_BodyRotationSpeed * Sc.Wz / Sc.TopSpinMax);

					if( !Sc.Wx ) {
						if( Is( EPlayStyle.e_PS_Defensive ) ) {
							BoundWz *= CTF.Pc( es_RacketExtraReachWhenRunningToTheSide );

						}else if( Is( EPlayStyle.e_PS_Counter ) ) {
							BoundWz *= CTF.Pc( 40 );
						}
					}

					Sc.TargetY += es_BodyRotationSpeed * m_Side * BoundWz / Sc.TopSpinMax ;

					// The target is then shifted back by the smaller of 1154 - |TargetY| and a
					// topspin-dependent amount. That shift is weighted by preparation time beyond
					// Pc(es_RacketExtraReachWhenRunningToTheSide) over 2, capped at 1.
					rFatigueRateWithoutTalent = CMath.Min( 1154 - CMath.Abs( Sc.TargetY ), 65 - Sc.TopSpinSk *
												es_RacketLenghtAfterSweetSpot );

					Sc.TargetY -= rFatigueRateWithoutTalent * m_Side * CMath.Min(CTF.m_1,(Sc.PreparationTime -
								  CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ))/2);


					// Bounded topspin between es_SafeStrikeHeight and TopSpinMax sets a 0..1
					// weight. A weight of 0 gives Speed 87 + 35 * Power and 1 gives 85 + 33 *
					// Power, so at Power 1 full topspin costs 4 units.
					rFatigueRateWithoutTalent = CMath.Clamp01( (BoundWz - 
											       es_SafeStrikeHeight)/(Sc.TopSpinMax - es_SafeStrikeHeight) );

					Sc.Speed = CMath.Lerp( 87, 85, rFatigueRateWithoutTalent ) +
							   Sc.Power * CMath.Lerp( 35, 33, rFatigueRateWithoutTalent );

					// Difficulty plus the weighted sweet-spot miss beyond 1 reduces speed by its
					// square root times Pm(21). Below 1 nothing changes.
					Sc.Speed *= 1 - CMath.Sqrt( CMath.Max(CTF.m_0, Sc.BallDifficulty + 
								Sc.SweetSpotCoeff * es_AimRunGoodDist - 1 )) * CTF.Pm( 21 );

					Sc.Speed += (Sc.SpeedBonus * 5 + (1 - Sc.TopSpinSk) * CTF.Pc( 200 ));

					// Balls below 80 * m_ScaleFromBaseHeight lose speed, interpolated toward
					// Pc(85) of it. Precision below Pc(es_HandBounceThrow_FrameAdvancePercent)
					// enlarges the weight.
					PowerRatetmp = 80 * m_ScaleFromBaseHeight;

					if( Sc.BallPos.z < PowerRatetmp ) {
						rFatigueRateWithoutTalent = CMath.Max(CTF.m_0,(PowerRatetmp - 
													Sc.BallPos.z) / (es_BodyRotationSpeed * 
													m_ScaleFromBaseHeight));

						rFatigueRateWithoutTalent *= 1 + CMath.Max(CTF.m_0,(CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ) -
													Sc.Precision) /CTF.Pc( es_BodyRotationSpeed ));

						Sc.Speed *= CMath.Lerp( CTF.m_1, CTF.Pc( 85 ),
											    CMath.Min( CTF.m_1,rFatigueRateWithoutTalent));
					}

					// Vertical ball speed, amplified when rising, lowers TopSpinMax to 90 - 12 *
					// weight, so between 78 and 90 before the Min with the current value. The
					// weight is 0 at |speed| 45 or below.
					rFatigueRateWithoutTalent = Sc.BallSpeed.z;
					if( rFatigueRateWithoutTalent > 0 ) {
						rFatigueRateWithoutTalent *= 2 - GetTalentRate( ETalent.e_EarlyBall, 
																		false );
					}

					rFatigueRateWithoutTalent = CMath.Clamp01( (CMath.Abs(rFatigueRateWithoutTalent) -
												45)* CTF.Pm( 4 ) );

					Sc.TopSpinMax = CMath.Min(90 - rFatigueRateWithoutTalent * 12,Sc.TopSpinMax);

					// Final Wz cap: TopSpinMax once Power is 1/3 or more, and TopSpinMax / 3 +
					// TopSpinSk * es_AimRunGoodDist at Power 0.
					Sc.Wz = CMath.Min( Sc.Wz, CMath.Lerp( Sc.TopSpinMax/3 + Sc.TopSpinSk * 
							es_AimRunGoodDist, 
							Sc.TopSpinMax, CMath.Min( CTF.m_1, Sc.Power * 3 )) );
				}
			}

		}else if( m_Fire == 2 ) {
			// m_Fire 2 strikes zero PowerMinusStaminaAndStrength, then choose between defensive
			// lob, drop shot, sliced lob combo and slice.
			Sc.PowerMinusStaminaAndStrength = 0;

			if( m_Jy * m_Side < 0 ) {// Lob défense
				FEnergyMalus = 125;
				m_StrikeControl = EStrikeControl.e_DefenseLob; 
				PostImpactRatetmp = GetGenderedSkillRate( ESkill.e_Lob, 
														  false ); 
				Sc.Consistency = PostImpactRatetmp * CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ) + 
								 Sc.Consistency * CTF.Pc( es_RacketExtraReachWhenRunningToTheSide );


				// Unlike the attacking lob, Power here blends the lob rate with the new
				// Consistency, not the previous Power. Precision and target then follow the
				// attacking-lob formulas, with the same -640 to -1189 range.
				Sc.Power = PostImpactRatetmp * CTF.Pc( es_BodyRotationSpeed ) +
						   Sc.Consistency * CTF.Pc( es_BodyRotationSpeed );

				Sc.Precision = CMath.Pow( 2, ((Sc.PrecisionBase + PostImpactRatetmp) * CTF.Pc( es_BodyRotationSpeed ) - 
							   Sc.Power ) / CTF.Pc( es_RacketLenghtAfterSweetSpot ) - 1 );

				Sc.Precision *= Sc.PrecisionFromPreparation;
				Sc.CrowdAttitude = es_RacketLenghtAfterSweetSpot;

				FMin = (-640 * m_Side);
				FMax = (-1189 * m_Side);
				rFatigueRateWithoutTalent = CMath.Min(Sc.Consistency + Sc.Precision,2) * 
											CTF.Pc( es_BodyRotationSpeed ) * CTF.Pc( 35 ) + CTF.Pc( 55 );

				Sc.TargetY = FMin * (1 - rFatigueRateWithoutTalent) + FMax * rFatigueRateWithoutTalent;

				// Lob height uses es_CV_MaxMalus as both slope and floor, and defensive style adds
				// one more es_CV_MaxMalus.
				Sc.Wz = rFatigueRateWithoutTalent * es_CV_MaxMalus + es_CV_MaxMalus;
				Sc.Wx = 0;
				if( Is( EPlayStyle.e_PS_Defensive ) ) {
					Sc.Wz += es_CV_MaxMalus;
				}

				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					Sc.Speed = 55 + Sc.Power * es_RacketExtraReachWhenRunningToTheSide;

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.Speed = 60 + Sc.Power * es_RacketExtraReachWhenRunningToTheSide;
					Sc.BallDifficulty += Sc.SweetSpotCoeff * Sc.ConsistencyB >> 1;
					Sc.AbsorbSpeedRate = CTF.Pc( 86 ) + (Sc.Consistency + m_Skill[17] * CTF.m_1percent) *
										 CTF.Pc( 3 );


				}else{
					Sc.Speed = 65 + Sc.Power * es_RacketExtraReachWhenRunningToTheSide + FAveragePoint_Modif2 * es_RacketLenghtAfterSweetSpot;
				}

				// StrikeType LobDefense is the other type that triggers the inertia and
				// opponent-depth corrections near the end.
				Sc.StrikeType = EStrikeType.e_Strike_LobDefense;

				Sc.BallDifficulty *= CTF.Pc( 66 );

			}else if( m_Jy * m_Side > 0 ) {// DropShot
				m_StrikeControl = EStrikeControl.e_DropShot;
				FEnergyMalus = 175;

				Sc.CrowdAttitude = es_RacketExtraReachWhenRunningToTheSide;

				// The drop-shot rate comes from m_Skill[12], and non-rally stances blend it with
				// m_Skill[17].
				PostImpactRatetmp = m_Skill[12] * CTF.m_1percent;

				if( Sc.Stance != EStrikeStance.e_SS_Rally ) {
					PostImpactRatetmp = PostImpactRatetmp * CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ) + 
										m_Skill[17] * CTF.m_1percent * CTF.Pc( es_RacketExtraReachWhenRunningToTheSide );
				}

				// Precision is computed from the rate before FeminizeRate changes it. Consistency,
				// FMin and the inertia term below use the changed rate.
				Sc.Precision = ((CMath.Pow( 2,(PostImpactRatetmp << 1)  ) >> 2) * CTF.Pc( es_HandBounceThrow_FrameAdvancePercent )) + 
							   (CMath.Min(Sc.PrecisionBase,2) * CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ));

				FeminizeRate(ref PostImpactRatetmp);

				Sc.Consistency = PostImpactRatetmp * CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ) + Sc.Consistency * 
					CTF.Pc( es_RacketExtraReachWhenRunningToTheSide );

				Sc.Precision *= Sc.PrecisionFromPreparation >> 1;

				// When FAveragePoint_Modif1 exceeds Pc(110), precision is divided by the squared
				// difference from Pc(es_AimRunGoodDist).
				if( FAveragePoint_Modif1 > CTF.Pc( 110 ) ) {
					Sc.Precision /= CMath.Squared(FAveragePoint_Modif1 - CTF.Pc( es_AimRunGoodDist ));
				}

				Sc.Wz = 0;
				Sc.Wx = CMath.Min(Sc.Consistency + Sc.Precision,2) * es_RacketLenghtAfterSweetSpot + es_RacketLenghtAfterSweetSpot;

				// |FMin| shrinks with the rate and with FAveragePoint_Modif1 up to 1. The weight
				// from Consistency + Precision, capped at 2, runs from FMax at 0 to FMin at 1.
				FMin = -(235 - PostImpactRatetmp * 45 * CMath.Min(CTF.m_1,FAveragePoint_Modif1) ) * m_Side;
				FMax = (-510 * m_Side);

				rFatigueRateWithoutTalent = CMath.Min(Sc.Consistency + Sc.Precision,CTF.Fi( 2 ))>>1;

				Sc.TargetY = FMax * (1 - rFatigueRateWithoutTalent) + FMin * rFatigueRateWithoutTalent;

				// Strikes with |Pos.y| under 1189 move the target. Above es_DropShotMinLowerRatio
				// the shift is (1 - ratio) * 100 * m_Side, so a ratio of 0.5 adds 50 * m_Side. At
				// or below it, a separate formula grows with the ratio.
				if( FAveragePoint_Modif1 < 1 ) {
					if( FAveragePoint_Modif1 > es_DropShotMinLowerRatio ) {
						Sc.TargetY += (1-FAveragePoint_Modif1) * 100 * m_Side;

					}else{
						Sc.TargetY += (1-es_DropShotMinLowerRatio * 8 + FAveragePoint_Modif1 * 7) * 100 * m_Side;
					}
				}

				Sc.AbsorbSpeedRate = CTF.Pc( 90 );

				// Smash and volley each adjust Precision or SweetSpotCoeff. The rally path lowers
				// AbsorbSpeedRate and adds difficulty from vertical ball speed beyond a floor that
				// rises as BallPos.z drops below 70.
				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					Sc.Precision >>= 2;

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.SweetSpotCoeff <<= 2;

				}else{
					Sc.AbsorbSpeedRate = CTF.Pc( 83 );
					Sc.SweetSpotCoeff *= CTF.Pc( 125 );

					Sc.BallDifficulty += (CMath.Max(CTF.m_0,(Sc.BallSpeed.z * CTF.m_1percent -
							 CMath.Max(CTF.Pc( 35 ),(70 - Sc.BallPos.z) * 
							 CTF.m_1percent * es_AimRunGoodDist)) * 
							CTF.Pc( es_HandBounceThrow_FrameAdvancePercent )));
				}

				// Speed grows with FAveragePoint_Modif1 and with a lower weight.
				Sc.Speed = es_SafeStrikeHeight + FAveragePoint_Modif1 * es_CV_MaxMalus + (1 - rFatigueRateWithoutTalent) * es_AimRunGoodDist;

				Sc.BallDifficulty <<= 1;
				Sc.BallDifficulty += Sc.SweetSpotCoeff * Sc.ConsistencyB * CTF.Pc( es_HandBounceThrow_FrameAdvancePercent );

				// Player inertia beyond a rate-based allowance, scaled by FAveragePoint_Modif1 +
				// 1, adds difficulty. Values above 1 are reduced to their square root.
				rFatigueRateWithoutTalent = CMath.Max(CTF.m_0,CMath.Abs( Sc.Inertia.x ) + CMath.Abs( Sc.Inertia.y ) -
											PostImpactRatetmp * CTF.Pc( es_RacketSize ) ) * (FAveragePoint_Modif1 + 1) >> 1;

				if( rFatigueRateWithoutTalent > 1 ) {
					rFatigueRateWithoutTalent = CMath.Sqrt( rFatigueRateWithoutTalent );
				}

				Sc.BallDifficulty += rFatigueRateWithoutTalent;
				
				Sc.StrikeType = EStrikeType.e_Strike_DropShot;
			
			
			}else if( m_ComboShotActivated && m_ComboShot == EComboShot.e_CBS_SlicedLob ) {
				// Reached only when m_Jy * m_Side is zero and the SlicedLob combo is active. The
				// malus is 90 plus a term from the incoming Wx.
				FEnergyMalus = 90 + (int)(es_BodyRotationSpeed * Sc.Wx / es_BodyRotationSpeed);
				m_StrikeControl = EStrikeControl.e_Slice;

				PostImpactRatetmp = GetGenderedSkillRate( ESkill.e_Lob, false );
				Sc.Consistency = PostImpactRatetmp * CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ) + 
								 Sc.Consistency * CTF.Pc( es_RacketExtraReachWhenRunningToTheSide );

				Sc.Power = PostImpactRatetmp * CTF.Pc( es_BodyRotationSpeed ) +
						   Sc.Power * CTF.Pc( es_BodyRotationSpeed );

				// Precision follows the lob formula, but after PrecisionFromPreparation and Pc(65)
				// it is capped at Pc(es_BodyRotationSpeed).
				Sc.Precision = CMath.Pow( 2, ((Sc.PrecisionBase + PostImpactRatetmp) * CTF.Pc( es_BodyRotationSpeed ) -
							   Sc.Power) / CTF.Pc( es_RacketLenghtAfterSweetSpot ) - 1 );

				Sc.Precision = CMath.Min( CTF.Pc( es_BodyRotationSpeed ),
										  Sc.Precision *
										  Sc.PrecisionFromPreparation * CTF.Pc( 65 ) );

				Sc.CrowdAttitude = 5;

				FMin = (-640 * m_Side);
				FMax = (-1064 * m_Side);

				// The m_Talent[7] rate interpolates the three coefficients below.
				CTooFloat PostImpactRatePwdtmp = m_Talent[7] * CTF.m_1percent;

				// Once FAveragePoint_Modif2 exceeds Pc(es_SafeStrikeHeight), both endpoints shift
				// by the excess times es_RacketSize and m_Side, with FMin taking only a
				// Pc(es_RacketLenghtAfterSweetSpot) share.
				rFatigueRateWithoutTalent = CMath.Max(CTF.m_0,FAveragePoint_Modif2 - CTF.Pc( es_SafeStrikeHeight )) 
											* es_RacketSize * m_Side;

				FMin += rFatigueRateWithoutTalent * CTF.Pc( es_RacketLenghtAfterSweetSpot );
				FMax += rFatigueRateWithoutTalent;

				CTooFloat PostImpactRatePostImpactidTurninWaituntilkeepToOnX = CMath.Lerp( CTF.Pc( es_BodyRotationSpeed ),
																				 CTF.Pc( 40 ),
																				 PostImpactRatePwdtmp );

				CTooFloat tmp = CMath.Lerp( CTF.Pc( es_MinPassWidth ),
										   CTF.Pc( 180 ),
										   PostImpactRatePwdtmp );

				CTooFloat OnlyAccelerationAndTrampoline = CMath.Lerp( CTF.Pc( 40 ),
															 CTF.Pc( 47 ),
															 PostImpactRatePwdtmp );

				// Weight is the incoming Wx share times one coefficient, plus Consistency +
				// Precision capped at tmp and divided by tmp, times another. Wx is then rebuilt
				// from this weight, replacing the value used in its own formula.
				rFatigueRateWithoutTalent = Sc.Wx / es_BodyRotationSpeed *
											PostImpactRatePostImpactidTurninWaituntilkeepToOnX + CMath.Min(Sc.Consistency + Sc.Precision,tmp)
											/ tmp * OnlyAccelerationAndTrampoline;


				Sc.TargetY = CMath.Lerp( FMin, FMax, rFatigueRateWithoutTalent );

				Sc.Wz = 0;
				Sc.Wx = rFatigueRateWithoutTalent * es_SafeStrikeHeight + es_RacketLenghtAfterSweetSpot;

				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					Sc.Speed = 40;

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.Speed = 45;
					Sc.BallDifficulty += Sc.SweetSpotCoeff * Sc.ConsistencyB >> 1;


				}else{
					Sc.Speed = 65 - (1 - FAveragePoint_Modif1) * es_RacketLenghtAfterSweetSpot;

				}

				Sc.BallDifficulty *= CTF.Pc( es_HandBounceThrow_FrameAdvancePercent );
				Sc.AbsorbSpeedRate = CTF.Pc( 55 ) + Sc.Consistency * CTF.Pc( es_RacketLenghtAfterSweetSpot );
	
			}else{// Coupé
				m_StrikeControl = EStrikeControl.e_Slice;

				Sc.CrowdAttitude = 5;

				CTooFloat FMin_Modif, FMax_Modif;
				CTooFloat PostImpactRatePwd_Modif = CTF.m_0;
				CTooFloat DifficultySweetSpotRate_Modif = CTF.m_0;
				// The m_Talent[7] rate is cut to Pc(33) of itself on forehand slices.
				CTooFloat PostImpactRatePwdtmp = m_Talent[7] * CTF.m_1percent;

				bool FlagForehand = Sc.SkillNum == EBaseSkill.e_Forehand;
				if( FlagForehand ) {
					PostImpactRatePwdtmp *= CTF.Pc( 33 );
				}

				Sc.Wz = 0;
				// Wx is amplified by the talent rate and clamped between a floor from Consistency
				// + Precision and Fi(es_BodyRotationSpeed).
				Sc.Wx = CMath.Clamp(Sc.Wx * (1 + PostImpactRatePwdtmp),
								   CMath.Min(Sc.Consistency + Sc.Precision,CTF.Fi( 2 )) * es_CV_MaxMalus,
								   CTF.Fi( es_BodyRotationSpeed ));

				// The ShortSlice combo uses its own endpoints. Their magnitude grows with
				// SweetSpotCoeff, shrinks with the talent rate, and gets an extra offset on
				// forehands when m_Talent[32] is zero. PostImpactRatePwd_Modif and
				// DifficultySweetSpotRate_Modif stay zero here, so their terms drop out of the
				// rally speed.
				if( m_ComboShotActivated && m_ComboShot == EComboShot.e_CBS_ShortSlice ) {
					int ShortSliceOffsetRate = 0;
					if( FlagForehand && !m_Talent[32] ) {
						ShortSliceOffsetRate = es_SafeStrikeHeight;
					}
						
					FMin_Modif = -(840 + ShortSliceOffsetRate + Sc.SweetSpotCoeff * es_RacketExtraReachWhenRunningToTheSide 
									   - PostImpactRatePwdtmp * es_RacketExtraReachWhenRunningToTheSide ) * m_Side;

					FMax_Modif = -(630 + ShortSliceOffsetRate + Sc.SweetSpotCoeff * 
						es_HandBounceThrow_FrameAdvancePercent - PostImpactRatePwdtmp * es_CV_MaxMalus) * m_Side;

					Sc.BallDifficulty <<= 1;

					Sc.AbsorbSpeedRate = CTF.Pc( 90 );
					Sc.SweetSpotCoeff *= CTF.Pc( 115 );

					FEnergyMalus = 90 + (int)(es_BodyRotationSpeed * Sc.Wx / es_BodyRotationSpeed);

				
				}else{
					// PostImpactRatePwd_Modif becomes zero once PrecisionFromPreparation reaches
					// twice Pc(es_RacketExtraReachWhenRunningToTheSide).
					// DifficultySweetSpotRate_Modif is a 0..1 ramp above
					// Pc(es_HandBounceThrow_FrameAdvancePercent).
					PostImpactRatePwd_Modif = CMath.Max(CTF.m_0, (CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) - 
								(Sc.PrecisionFromPreparation - CTF.Pc( es_RacketExtraReachWhenRunningToTheSide )))/CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ));

					DifficultySweetSpotRate_Modif = CMath.Clamp01((Sc.PrecisionFromPreparation - 
								 CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ))/CTF.Pc( es_BodyRotationSpeed ));

					PostImpactRatePwd_Modif *= CTF.m_1 - PostImpactRatePwdtmp * CTF.Pc( 66 );

					FMin_Modif = (-540 * m_Side);
					FMax_Modif = (-1114 * m_Side);

					rFatigueRateWithoutTalent = CMath.Max(CTF.m_0,FAveragePoint_Modif2 - 
								 CTF.Pc( es_SafeStrikeHeight )) * es_RacketSize * m_Side;

					FMin_Modif += rFatigueRateWithoutTalent * CTF.Pc( es_RacketLenghtAfterSweetSpot );
					FMax_Modif += rFatigueRateWithoutTalent;

					FEnergyMalus = es_HandBounceThrow_FrameAdvancePercent + (int)(40 * Sc.Wx / es_BodyRotationSpeed);
				}
				
				CTooFloat tmp = CMath.Lerp( CTF.Pc( 45 ),
										   CTF.Pc( 55 ),
										   PostImpactRatePwdtmp );

				CTooFloat OnlyAccelerationAndTrampoline = CMath.Lerp( CTF.Pc( 210 ),
										   CTF.Pc( 280 ),
										   PostImpactRatePwdtmp );

				CTooFloat tmp2 = CMath.Lerp( CTF.Pc( 45 ),
											CTF.Pc( 37 ),
											PostImpactRatePwdtmp );

				// Same weight structure as the sliced lob, with slice-specific coefficients.
				// TargetY runs from FMin_Modif at weight 0 to FMax_Modif at 1.
				rFatigueRateWithoutTalent = Sc.Wx / es_BodyRotationSpeed *
											tmp + CMath.Min(Sc.Consistency + Sc.Precision,OnlyAccelerationAndTrampoline)/OnlyAccelerationAndTrampoline * 
											tmp2;


				Sc.TargetY = FMin_Modif * (1 - rFatigueRateWithoutTalent) + FMax_Modif * rFatigueRateWithoutTalent;

				if( Sc.Stance == EStrikeStance.e_SS_Smash ) {
					Sc.Speed = 80 + Sc.Power * 35;

				}else if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
					Sc.Speed = 65 + Sc.Power * es_RacketExtraReachWhenRunningToTheSide;
					Sc.TargetY -= (Sc.Power * 80) * m_Side;
					Sc.BallDifficulty += Sc.SweetSpotCoeff * ((Sc.ConsistencyB + 1) * CTF.Pc( 35 )) >> 1;
					Sc.AbsorbSpeedRate = CTF.Pc( 140 );


				}else{
					// Rally slice speed uses forehand or backhand constants, then subtracts a
					// capped sweet-spot term and PostImpactRatePwd_Modif * 17.
					Sc.Speed = (FlagForehand ? 76 : 82) + Sc.Consistency * (FlagForehand ? 18 : es_RacketLenghtAfterSweetSpot) + 
						    DifficultySweetSpotRate_Modif * (FlagForehand ? 5 : 8) + 
							PostImpactRatePwdtmp * (FlagForehand ? 2 : 3) -
							CMath.Min(CTF.m_1,Sc.SweetSpotCoeff * CTF.Pc( es_RacketExtraReachWhenRunningToTheSide )) * es_RacketExtraReachWhenRunningToTheSide -
							PostImpactRatePwd_Modif * 17;

				}

				Sc.BallDifficulty *= CTF.Pc( 66 );

				// The talent rate raises Precision at the end of every slice path.
				Sc.Precision *= 1 + PostImpactRatePwdtmp * CTF.Pc( es_BodyRotationSpeed );
			}

		}else{// Frappe
			// Any other m_Fire value is the safe strike, which also zeroes
			// PowerMinusStaminaAndStrength.
			Sc.PowerMinusStaminaAndStrength = 0;
			m_StrikeControl = EStrikeControl.e_SafeStrike;
			FEnergyMalus = es_RacketExtraReachWhenRunningToTheSide;
			Sc.CrowdAttitude = es_AimRunGoodDist;

			FMin = (-640 * m_Side);
			FMax = (-790 * m_Side);

			// Weight from Consistency + Precision capped at 2. The clamp acts on
			// FAveragePoint_Modif1 - 1, so a strike from |Pos.y| 1189 adds no offset. Other values
			// add the clamped amount times 200 * m_Side.
			rFatigueRateWithoutTalent = CMath.Min(Sc.Consistency + Sc.Precision,2)>>1;

			Sc.TargetY = CMath.Lerp( FMin,FMax, rFatigueRateWithoutTalent ) +
				CMath.Clamp( FAveragePoint_Modif1 - 1, -CTF.Pc( es_HandBounceThrow_FrameAdvancePercent ), 
				CTF.Pc( es_BodyRotationSpeed ) ) * 200 * m_Side;

			Sc.AimX *= CTF.Pc( 35 );

			if( Sc.Stance == EStrikeStance.e_SS_Volley ) {
				Sc.Speed = 60 + Sc.Power * 5 + rFatigueRateWithoutTalent * 5;
				Sc.TargetY -= 125 * m_Side;
			}else{
				// A strike with no spin at all gets a default Wz proportional to the weight.
				if( !Sc.Wz && !Sc.Wx ) {
					Sc.Wz = rFatigueRateWithoutTalent * es_CV_MaxMalus;
				}
			
				// Speed is scaled by an interpolation on min(FAveragePoint_Modif1^2, 1), which
				// reaches its Pc(100) end once |Pos.y| is 1189 or more.
				Sc.Speed = (70 + Sc.Power * es_RacketLenghtAfterSweetSpot + rFatigueRateWithoutTalent * 5) *
			   	CMath.Lerp( CTF.Pc( es_BodyRotationSpeed ), CTF.Pc( 100 ),CMath.Min(CMath.Squared(FAveragePoint_Modif1),1) );

				// Positive Wx trims speed by up to 5 and shifts the target by up to es_RacketSize
				// * m_Side, ramping with FAveragePoint_Modif1.
				if( Sc.Wx > 0 ) {
					rFatigueRateWithoutTalent = CMath.Clamp01( (FAveragePoint_Modif1 - 
								CTF.Pc( es_BodyRotationSpeed )) * 3 );
					Sc.Speed -= 5 * rFatigueRateWithoutTalent;
					Sc.TargetY -= es_RacketSize * m_Side * rFatigueRateWithoutTalent;
				}
			}

			Sc.Precision = CMath.Sqrt( Sc.Precision >> 1 );
			Sc.Precision >>= 1;
			// BallDifficulty drops by the smaller of a proportional share and a ConsistencyB-based
			// cap, so the reduction never exceeds that cap.
			Sc.BallDifficulty -= CMath.Min(Sc.BallDifficulty * ((Sc.Stance != EStrikeStance.e_SS_Volley) 
								 ? CTF.Pc( 60 )
							     : CTF.Pc( 40 )),Sc.ConsistencyB *
							     ((Sc.Stance != EStrikeStance.e_SS_Volley)
							     ? CTF.Fi( 2 ) : CTF.Pc( es_RacketSize )));

			// Only a negative Inertia.y * m_Side survives the Min with m_0 and changes
			// AbsorbSpeedRate. The outer Max floors the result at m_0.
			Sc.AbsorbSpeedRate = CMath.Max(CTF.m_0,CTF.Pc( es_RacketSize ) + CTF.Pc( es_RacketExtraReachWhenRunningToTheSide ) * 
								CMath.Min(CTF.m_1,FAveragePoint_Modif1 + CTF.Pc( es_SafeStrikeHeight )) * 
								CMath.Min(CTF.m_0,Sc.Inertia.y * m_Side));
		}

		// From here every branch shares the same steps: the player's difficulty scale, plus an
		// extra scale for volleys and smashes.
		Sc.BallDifficulty *= m_BallDifficultyScale;

		if( Sc.Stance == EStrikeStance.e_SS_Volley || Sc.Stance == EStrikeStance.e_SS_Smash ) {
			Sc.BallDifficulty *= m_BallDifficultyScaleForVolley * CTF.Pc( 95 );
		}


		// BallDiffCoeff stays -1 unless difficulty exceeds ConsistencyB by at least three times
		// ConsistencyB; below that, the excess lowers Precision instead. With ConsistencyB 1,
		// difficulty 2 divides Precision by 1 + Pc(es_BodyRotationSpeed) and gives -1. Difficulty
		// 5 leaves Precision alone and gives (4 - 3) / 1 = 1.
		if( Sc.BallDifficulty >= Sc.ConsistencyB ) {
			Sc.BallDiffCoeff = Sc.BallDifficulty - Sc.ConsistencyB;
			if( Sc.BallDiffCoeff < Sc.ConsistencyB * 3 ) {
				Sc.Precision *= 1 / (Sc.BallDiffCoeff * CTF.Pc( es_BodyRotationSpeed ) + 1);
				Sc.BallDiffCoeff = -1;
			}else{
				Sc.BallDiffCoeff = (Sc.BallDiffCoeff - Sc.ConsistencyB * 3)/Sc.ConsistencyB;
			}
		}else{
			Sc.BallDiffCoeff = -1;
		}


		// With topspin set, sidespin is rescaled. Balls below Pc(66) of GetMinSafeHeight cap Wz at
		// TopSpinMax times the height ratio, which Consistency moves toward 1.
		if( Sc.Wz ) {
			if( Sc.Wx ) {
				Sc.Wx *= CTF.Pc( -40 );
			}

			CTooFloat MinSafeHeight = GetMinSafeHeight() * CTF.Pc( 66 );
			if( Sc.BallPos.z < MinSafeHeight ) {
				rFatigueRateWithoutTalent = CMath.Lerp( Sc.BallPos.z / MinSafeHeight,
													    CTF.m_1,
													    Sc.Consistency >> 1 );

				Sc.Wz = CMath.Min( Sc.Wz, Sc.TopSpinMax * rFatigueRateWithoutTalent );
			}
		}
		

		// FMin and FMax are reused here. Below 100 * m_ScaleFromBaseHeight, Speed is capped by a
		// value interpolated between 70 and 140, each raised when PowerBase exceeds
		// Pc(es_BodyRotationSpeed), on a power of the height ratio. A nonzero m_FemaleSkillSub
		// rescales the cap.
		FMin = 100 * m_ScaleFromBaseHeight;
		if( Sc.BallPos.z < FMin ) {
			rFatigueRateWithoutTalent = CMath.Max(CTF.m_0,Sc.PowerBase - CTF.Pc( es_BodyRotationSpeed ))/CTF.Pc( es_BodyRotationSpeed );

			FMax = CMath.Lerp( 70 + es_AimRunGoodDist * rFatigueRateWithoutTalent,
							   140 + es_CV_MaxMalus * rFatigueRateWithoutTalent,
							   CMath.Pow( Sc.BallPos.z/FMin,CTF.Pc( es_SafeStrikeHeight ) ));

			if( m_FemaleSkillSub ) {
				FMax *= RemapFeminineScaleFromRate( 1 - m_FemaleSkillSub * CTF.Pc( es_SafeStrikeHeight ), 
												    Sc.PowerBase );
			}

			Sc.Speed = CMath.Min( Sc.Speed, FMax );
		}

		// The opponent's |y|, read from m_pCourt.m_Player at index Sc.Opponent, drives the two
		// corrections below.
		CTooFloat MyOpponentY = CMath.Abs( m_pCourt.m_Player[Sc.Opponent].y );

		if( Sc.StrikeType == EStrikeType.e_Strike_LobAttack || 
		    Sc.StrikeType == EStrikeType.e_Strike_LobDefense ) {

			// Lobs follow player inertia beyond a dead zone of 1 + Consistency. On y, the excess
			// moves TargetY with weight Pc(66) when Inertia.y * m_Side is negative and Pc(33) when
			// positive. On x, it moves AimX with weight Pc(90).
			rFatigueRateWithoutTalent = 1 + Sc.Consistency;
			if( Sc.Inertia.y * m_Side < -rFatigueRateWithoutTalent ) {
				Sc.TargetY += (Sc.Inertia.y + rFatigueRateWithoutTalent * m_Side) * 100 * 
							   CTF.Pc( 66 );
			}else if( Sc.Inertia.y * m_Side > rFatigueRateWithoutTalent ){
				Sc.TargetY += (Sc.Inertia.y - rFatigueRateWithoutTalent * m_Side) * 100 * 
							   CTF.Pc( 33 );
			}

			if( Sc.Inertia.x > rFatigueRateWithoutTalent ) {
				Sc.AimX += (Sc.Inertia.x - rFatigueRateWithoutTalent) * 100 * 
							   CTF.Pc( 90 );
			}else if( Sc.Inertia.x < -rFatigueRateWithoutTalent ){
				Sc.AimX += (Sc.Inertia.x + rFatigueRateWithoutTalent) * 100 * 
							   CTF.Pc( 90 );
			}

			// An opponent at |y| 715 or more shifts the lob target by 70 * m_Side times (|y| -
			// 715) / 474, floored at Pc(es_RacketSize). For example, |y| 952 gives a ratio of 0.5
			// unless the floor is higher.
			TooInt HighLineY = 715;
			if( MyOpponentY >= HighLineY ) {
				rFatigueRateWithoutTalent = CMath.Max(CTF.Pc( es_RacketSize ),(MyOpponentY - HighLineY)/(1189 - HighLineY));
				Sc.TargetY += 70 * rFatigueRateWithoutTalent * m_Side ;
			}
		}


		// Only the Acceleration and ShortAcceleration controls benefit when the opponent's |y| is
		// below 640.
		if( MyOpponentY < 640 ) {
			if( m_StrikeControl == EStrikeControl.e_Acceleration || m_StrikeControl == EStrikeControl.e_ShortAcceleration ) {
				Sc.Precision *= CTF.Pc( 130 );
				Sc.BadChoice *= CTF.Pc( es_HandBounceThrow_FrameAdvancePercent );
			}
		}

		// GetPrecisionZone receives the context only after every branch and shared step has
		// finished changing it.
		GetPrecisionZone( Sc );

	    // The malus is the branch base plus whatever that branch added.
	    return FEnergyMalus;
    }
}
