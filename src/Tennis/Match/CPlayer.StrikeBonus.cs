using UnityEngine;

internal partial class CPlayer : CSkinEntity {
	/// <summary>
	/// Volleys add es_RacketLenghtAfterSweetSpot on top of the scaled speed. Other stances add 5
	/// only on a return of serve.
	/// </summary>
	internal CTooFloat GetAbsordedSpeed(SStrikeContext Sc, CTooFloat SpeedOutInKmh) {
		CBall pBall = m_pCourt.m_Ball;
		CTooFloat fSpeed;
		CTooFloat fAddSpeedSens;

		CTooFloat fRacketAdd = CTF.m_1 + Sc.Consistency * CTF.Pc(es_RacketLenghtAfterSweetSpot);

		if (Sc.Stance == EStrikeStance.e_SS_Volley) {
			fRacketAdd = CTF.m_1 + Sc.Consistency * CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);// Un peu plus de puissance sur les Volley.
			fSpeed = SpeedOutInKmh * fRacketAdd + es_RacketLenghtAfterSweetSpot;
			fAddSpeedSens = 40;
		} else {
			fRacketAdd = CTF.m_1 + Sc.Consistency * CTF.Pc(es_RacketLenghtAfterSweetSpot);// Si + de réserie, plus de puissance. Sinon, moins.
			fSpeed = SpeedOutInKmh * fRacketAdd;
			fAddSpeedSens = es_RacketLenghtAfterSweetSpot;
			if (pBall.OnReturnOfServe()) {// Un peu plus de puissance sur les réceptions de service.
				fSpeed += 5;
			}
		}

		// Plus il y a de la vitesse, plus les faibles différences en pourcentage rapportent gros.
		fSpeed += CMath.Lerp(fAddSpeedSens, 5, CMath.Min(1, SpeedOutInKmh / 100)) * m_Talent[1] * CTF.m_1percent;

		// Bonus de dribble.
		fSpeed *= Sc.AbsorbSpeedRate;

		// Division de la puissance en fonction de la difficulté de la balle.
		fSpeed *= 2 / CMath.Max(CTF.Pc(es_AimRunGoodDist), this.m_BallDifficultyScale + 1);

		// The last divisor is the larger of CTF.Pc(es_AimRunGoodDist) and m_BallDifficultyScale +
		// 1, so at a scale of 1 the speed is kept (2 / 2) unless that floor is higher.
		return fSpeed;
	}

	// Un bonus spécial en fonction de la hauteur de la frappe, par l'accélération des épaules.
	internal int ShoulderHeightBonus(SStrikeContext Sc) {
		// Above fMaxSpeedZ the bonus fades out, and at twice it the bonus is gone unless the ball
		// still rises at least as fast as |BallSpeed.y|.
		CTooFloat fMaxSpeedZ = Sc.Consistency * 60 + es_CV_MaxMalus;
		// Higher consistency shortens the time that must pass since the last strike before the
		// bonus applies.
		CTooFloat fSafeSecond = CTF.Pc(120) - Sc.Consistency * CTF.Pc(es_SafeStrikeHeight);

		if (Sc.BallSpeed.z <= fMaxSpeedZ * 2 || Sc.BallSpeed.z >= CMath.Abs(Sc.BallSpeed.y)) {
			if (Sc.SecondSinceLastStrike > fSafeSecond && m_PerfectPositionSecond > 0) {
				int iShoulderOffset = 5;
				if (Sc.BaseAnim == EAnimation.e_Backhand) {
					iShoulderOffset -= es_RacketLenghtAfterSweetSpot;
				} else if (Sc.BaseAnim == EAnimation.e_Backhand_2H) {
					iShoulderOffset -= es_AimRunGoodDist;
				} else if (Sc.BaseAnim == EAnimation.e_Forehand_2H) {
					iShoulderOffset -= 5;
				}

				CTooFloat fDistZ = CMath.Abs(GetShoulderHeight(iShoulderOffset) - Sc.BallPos.z);
				CTooFloat fMaxDistZ = es_SafeStrikeHeight * m_ScaleFromBaseHeight;
				if (Sc.BaseAnim == EAnimation.e_Backhand) {
					fMaxDistZ *= CTF.Pc(es_SafeStrikeHeight);
				} else if (Sc.BaseAnim == EAnimation.e_Backhand_2H || Sc.BaseAnim == EAnimation.e_Forehand_2H) {
					fMaxDistZ *= CTF.Pc(40);
				} else {
					fMaxDistZ *= CTF.Pc(es_BodyRotationSpeed);
				}

				if (fDistZ < fMaxDistZ) {
					// fDistZ < fMaxDistZ here, so the ratio stays below 1.
					fDistZ /= fMaxDistZ;
					// 0 quand 0.4, 1 quand 1.
					fDistZ = CMath.Max(CTF.m_0, fDistZ - CTF.Pc(40)) / (1 - CTF.Pc(40));
					// Full bonus up to a ratio of 0.4, none at 1. For example, a ratio of 0.7
					// gives (0.7 - 0.4) / 0.6 = 0.5, so the final factor is half.
					fDistZ = (5 + es_CV_MaxMalus * Sc.Consistency + es_AimRunGoodDist * CMath.Max(CTF.m_1, Sc.PrecisionFromPreparation * CTF.Pc(40))) * (1 - fDistZ) * CMath.Min(CTF.Pc(110), CMath.Squared(m_ScaleFromBaseHeight));
					if ((int)Sc.SkillNum != 0) {
						fDistZ >>= 1;
					}
					if (Sc.BallSpeed.z > fMaxSpeedZ) {
						fDistZ *= (fMaxSpeedZ * 2 - Sc.BallSpeed.z) / fMaxSpeedZ;
					}
					if (Sc.SecondSinceLastStrike < fSafeSecond + CTF.Pc(40)) {
						// This ramps the bonus from 0 at fSafeSecond to full 0.4 later.
						fDistZ *= (Sc.SecondSinceLastStrike - fSafeSecond) / CTF.Pc(40);
					}
					if (m_StrikeControl == EStrikeControl.e_ShortAcceleration) {
						fDistZ *= CTF.Pc(es_HandBounceThrow_FrameAdvancePercent);
					}
					// Le malus à ne pas être au bon endroit à la seconde de frappe.
					fDistZ *= CTF.Pc(CMath.Lerp(CTF.m_0, 100, CMath.Min(CTF.m_1, m_PerfectPositionSecond / CTF.Pc(60))));

					CTooFloat fStyleDiv = m_StyleToDivShoulderAccSpeed[(int)m_InfoBnk.Style];
					CTooFloat fAnimDiv = CTF.m_0;
					if (Is(EPlayStyleFlag.e_Defender | EPlayStyleFlag.e_Bulldog)) {
						fStyleDiv = CMath.Lerp(fStyleDiv, CTF.Pc(es_BodyRotationSpeed), CMath.Min(CTF.m_1, Sc.PrecisionFromPreparation / CTF.Pc(120)));
					}
					if (Sc.BaseAnim == EAnimation.e_Backhand) {
						fAnimDiv = CTF.Pc(300);
					} else if (Sc.BaseAnim == EAnimation.e_Backhand_2H) {
						fAnimDiv = CTF.Pc(200);
					} else if (Sc.BaseAnim == EAnimation.e_Forehand_2H) {
						fAnimDiv = CTF.Pc(es_RacketSize);
					}

					// Ajout de la vitesse, divisée par l'accélération du dos.
					Sc.Speed += fDistZ / (1 + fStyleDiv + fAnimDiv);
					Sc.ShoulderHeightAcceleration = true;
					return (int)(6 * fDistZ);
				}
			}
		}
		// 0 means no bonus was applied and Sc is left untouched.
		return 0;
	}
}
