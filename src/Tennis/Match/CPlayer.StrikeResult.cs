 internal partial class CPlayer : CSkinEntity {
     /// <summary>
     /// Returns true when a random draw in RandomF exceeds Rate minus Malus, so a larger Malus
     /// makes true more likely. The out values come from the service skills. d is a baseline rate
     /// built from consistency a against power b: when a is at least b, d grows with the gap and
     /// the exponent f grows too; when power leads, d shrinks as the gap widens.
     /// </summary>
     internal bool GetServiceSpeed(CTooFloat Rate, out CTooFloat Speed, out CTooFloat Precision, out CTooFloat pSpeedCoeff, CTooFloat Malus, CTooFloat SpeedBoost) {
         CTooFloat a = this.GetSkillRate(ESkill.e_Service_Consistency, true);
         CTooFloat b = this.GetSkillRate(ESkill.e_Service_Power, true);
         Precision = this.GetSkillRate(ESkill.e_Service_Precision, true);
         CTooFloat c = 95 + 106 * b;
         CTooFloat d;
         CTooFloat f = CTF.Pm(631);
         if (a >= b) {
             d = 1 - CTF.Pc(30) * CMath.Pow(CTF.Pc(90), (a - b) * CTF.Pc(1750));
             f += (a - b) * CTF.Pc(55);
         } else {
             d = CTF.Pc(70) * CMath.Pow(CTF.Pm(875), (b - a) * 10);
         }
         // A negative Rate blends d toward m_1 by its magnitude. A positive Rate is never allowed
         // below d unless SpeedBoost is positive. A zero Rate with a boost takes d directly.
         if (Rate < 0) {
             Rate = CMath.Lerp(d, CTF.m_1, -Rate);
         } else {
             if (SpeedBoost > 0) {
                 if (Rate == 0) {
                     Rate = d;
                 } else {
                     Rate = CMath.Lerp(Rate, d, SpeedBoost);
                     SpeedBoost = (CTooFloat)0;
                 }
             } else {
                 Rate = CMath.Max(d, Rate);
             }
             if (SpeedBoost < 0) {
                 Rate = CMath.Lerp(Rate, CTF.m_1, -SpeedBoost);
             }
         }
         CTooFloat g = CTF.Pm(975) + CTF.Pc(50) * CMath.Pow(1 - d, f);
         CTooFloat h = c / g;
         CTooFloat i = 1 - Rate;
         Speed = h * (1 + CTF.Pc(50) * CMath.Pow(i, f));
         if (SpeedBoost > 0) {
             Speed = Speed * (1 + SpeedBoost * CTF.Pc(15));
             Rate *= 1 - SpeedBoost * CTF.Pc(40);
             i = 1 - Rate;
         }
         a -= b;
         CTooFloat l = CGameTe.GetGaussianNumber((CTooFloat)1, CTF.Pc(30));
         CTooFloat m = CMath.Ln(CMath.Clamp(a, CTF.Pc(-99), CTF.Pc(99)) * CTF.Pc(50) + CTF.Pc(50)) / CMath.Ln(CTF.Pc(50));
         l = 2 * (CMath.Pow(l + 1 >> 1, m) - CTF.Pc(50));
         // b is reused as the power implied by the final speed, inverting c = 95 + 106 * b. For
         // example, a Speed of 201 gives b = 1.
         b = (Speed - 95) / 106;
         // Precision falls off exponentially as the implied power b rises above the precision
         // skill, so serves boosted past the player's power cost accuracy.
         Precision = CMath.Pow((CTooFloat)2, (Precision - b) / CTF.Pc(20) - 1);
         Precision = CMath.Sqrt(Precision >> 1);
         Precision = Precision * CTF.Pc(75);
         Precision = Precision * (1 + m_PrecisionScale >> 1);
         // The Min caps the i term, so n never exceeds Pc(4) + Pc(6) however low Rate is.
         CTooFloat n = CTF.Pc(4) + CTF.Pc(6) * CMath.Min(CTF.m_1, i * CTF.Pc(333));
         pSpeedCoeff = (l + 1) / 2;
         if (l < 0) {
             l *= CTF.Pc(30);
         }
         Speed = Speed * (1 + l * n * CTF.Pc(135));
         // The female and AI multipliers apply after the random variation, so they scale it as
         // well.
         if ((bool)this.m_FemaleSkillSub) {
             Speed = Speed * CPlayer.RemapFeminineScaleFromRate(CPlayer.m_WtaServeSpeedCoeff, b);
         }
         if (this.m_Info.Soul == ESoul.e_AI && (bool)CPlayer.m_AiFasterServer) {
             Speed = Speed * (1 + CPlayer.m_AiFasterServer);
         }
         return CGameTe.RandomF() > Rate - Malus;
     }
 
     /// <summary>
     /// Human players keep the table value for the current service number. AI players move it
     /// according to how the server's power compares with their own return, reflexes and speed. In
     /// both cases the result is mirrored by m_Side.
     /// </summary>
     internal CTooFloat SetReturnY(CPlayer Server) {
         this.m_Good.y = (CTooFloat)this.m_ReturnY[CPlayer.m_pCourt.m_ServiceNum];
         if (this.m_Info.Soul == ESoul.e_AI) {
             CTooFloat a = this.GetSkillRate(ESkill.e_Return, false);
             CTooFloat b = this.GetSkillRate(ESkill.e_Reflexes, false);
             CTooFloat c = this.GetGenderedSkillRate(ESkill.e_Speed, false);
             CTooFloat d = Server.GetGenderedSkillRate(ESkill.e_Service_Power, false);
             CTooFloat f = a + b + c >> 2;
             // For a service number other than 0, the server's power counts for less, so the
             // returner stands further forward.
             if (CPlayer.m_pCourt.m_ServiceNum != 0 && d > 0) {
                 d *= CTF.Pc(70);
             }
             CTooFloat g = d - f;
             if (g < 0) {
                 g >>= 1;
             }
             // h is the lower clamp bound. For a service number other than 0, a slower surface
             // raises it. For example, m_SurfaceSpeed 0.6 gives 1164 + (int)(0.4 * 125) = 1214.
             int h = 1164;
             if (CPlayer.m_pCourt.m_ServiceNum != 0) {
                 h += (int)((1 - CPlayer.m_pCourt.m_SurfaceSpeed) * 125);
             }
             // Adding m_Half before the int cast rounds to the nearest unit. The result is then
             // kept between h and 1800.
             this.m_Good.y = (CTooFloat)UnityEngine.Mathf.Clamp((int)(this.m_Good.y + 450 * g - CPlayer.m_pCourt.m_SurfaceSpeed * 50 + CTF.m_Half), h, 1800);
             // The ReturnDistance coaching value, times m_1percent, is passed to DoubleLerp with
             // two bounds that depend on the service number. On first service these are 1039 and
             // 1800.
             this.m_Good.y = CMath.DoubleLerp(this.m_Good.y, CTF.Fi(1039 - CPlayer.m_pCourt.m_ServiceNum * 100), CTF.Fi(1800 - CPlayer.m_pCourt.m_ServiceNum * 150), this.GetCoaching(ECoachingValue.e_ReturnDistance) * CTF.m_1percent);
         }
         this.m_Good.y *= m_Side;
         return this.m_Good.y;
     }
 
     internal CTooFloat SetReturnX(CPlayer Server, bool SetOnlyIfFar = false) {
         CBall ball = CPlayer.m_pCourt.m_Ball;
         this.m_Good.x = -Server.x * CTF.Pc(66) + (280 - CPlayer.m_pCourt.m_ServiceNum * 64) * Server.m_Side * ball.m_ServiceSide + this.m_RacketReachDiff * m_Side;
         // Both directions start out identical. Then one of them is pushed outward by
         // es_GroundLaneInside, chosen by server side times service side, and one by 15, chosen by
         // Talent[30].
         SPointTF dirA = new SPointTF(-Server.x, -565 * Server.m_Side - Server.y, (CTooFloat)0);
         SPointTF dirB = new SPointTF(-Server.x, dirA.y, (CTooFloat)0);
         if (Server.m_Side * ball.m_ServiceSide > 0) {
             dirB.x += CCourt.es_GroundLaneInside;
         } else {
             dirA.x -= CCourt.es_GroundLaneInside;
         }
         if (Server.m_Side * Server.m_Talent[30] > 0) {
             dirB.x += 15;
         } else {
             dirA.x -= 15;
         }
         dirA.Normalize();
         dirB.Normalize();
         SPointTF dirSum = dirA + dirB;
         CTooFloat returnX = (this.m_Good.y - Server.y) * dirSum.x / dirSum.y + Server.x + this.m_RacketReachDiff * m_Side;
         returnX *= CTF.Pc(99);
         if (!SetOnlyIfFar || CMath.Abs(this.m_Good.x - returnX) > 4) {
             this.m_Good.x = returnX;
         }
         return this.m_Good.x;
     }
 
     internal void ThrowBallTo(SPointTF To, CTooFloat Time) {
         CBall ball = CPlayer.m_pCourt.m_Ball;
         To -= ball.m_Origin;
         // Flight time is rounded up to whole process frames plus one. For example, 0.5 s at 60
         // fps becomes 31 frames times m_SecondByFrame.
         Time = CMath.Ceil(1 + Time * CGameTe.m_ProcessFps) * CGameTe.m_SecondByFrame;
         CTooFloat drag = 1 * ball.m_AirDrag * CCourt.es_BallInAir;
         drag /= Time * 5 + 1;
         ball.m_Speed0.x = To.x / (Time - CTF.Pc(50) * drag * CMath.Squared(Time));
         ball.m_Speed0.y = To.y / (Time - CTF.Pc(50) * drag * CMath.Squared(Time));
         // The vertical axis uses its own drag divisor. The z numerator adds 978 times Pc(50)
         // times Time squared to the height change, so the launch speed grows with the square of
         // the flight time.
         drag = 1 * ball.m_AirDrag * CCourt.es_BallInAir;
         drag /= Time * CTF.Pc(125) + 1;
         ball.m_Speed0.z = (CTF.Pc(50) * 978 * CMath.Squared(Time) + To.z) / (Time - CTF.Pc(50) * drag * CMath.Squared(Time));
     }
 
     /// <summary>
     /// Skipped during prediction. New results go into a 350-entry ring per serve type. With
     /// UpdateLastResult set, only the Result of the most recent entry is rewritten.
     /// </summary>
     internal void SaveStrikeResult(EStrikeStat StrikeType, ref SPointTF Pos, SStrikeResult.EResult Result, bool UpdateLastResult = false) {
         if (CPlayer.m_pCourt.m_InPred) {
             return;
         }
         if (UpdateLastResult && (int)CPlayer.m_pCourt.m_ServicePhase < 5) {
             CAssert.Check(CGameSys.m_DemoMode == (EDemoMode)2, "Updating a strike result that still didn't happen ?");
             return;
         }
         // Every strike type other than e_1stService is stored in slot 1.
         int serveIndex = (StrikeType == EStrikeStat.e_1stService) ? 0 : 1;
         int count = this.m_NbServe[serveIndex];
         if (UpdateLastResult) {
             count--;
         }
         // The modulo wraps the ring, so serve number 350 reuses entry 0.
         SStrikeResult strikeResult = this.m_ServeResult[serveIndex][count % 350];
         if (!UpdateLastResult) {
             // Multiplying by m_Side stores bounces in the player's own frame. The height is never
             // stored below the ball radius.
             strikeResult.Bounce.x = m_Side * Pos.x;
             strikeResult.Bounce.y = m_Side * Pos.y;
             strikeResult.Bounce.z = CMath.Max(CCourt.es_BallRadius, Pos.z);
             this.m_NbServe[serveIndex]++;
             strikeResult.Side.Set((int)CPlayer.m_pCourt.m_Ball.m_ServiceSide);
             if (Result == SStrikeResult.EResult.e_InNet) {
                 // A net ball stores y as 5 on the opposite sign. For example, y 300 becomes -5.
                 strikeResult.Bounce.y = CMath.Sign(strikeResult.Bounce.y) * -5;
             }
         }
         strikeResult.Result = Result;
     }
 
     /// <summary>
     /// Values below 22 fold modulo 11, so 14 maps to 3. Values of 22 and above return unchanged.
     /// </summary>
     internal static EAnimation GetBaseStrike(EAnimation Anim) {
         if ((int)Anim >= 22) {
             return Anim;
         }
         return (EAnimation)((int)Anim % 11);
     }
 
     /// <summary>
     /// Records the last ball speed for forehands and backhands only; any other base strike returns
     /// without recording.
     /// </summary>
     internal void LastStrikeIn() {
         CPlayer.EStrikeAvrType strikeType;
         switch (CPlayer.GetBaseStrike(this.m_LastStrike)) {
         case EAnimation.e_Forehand:
         case EAnimation.e_Forehand_2H:
             strikeType = CPlayer.EStrikeAvrType.e_Forehand;
             break;
         case EAnimation.e_Backhand:
         case EAnimation.e_Backhand_2H:
             strikeType = CPlayer.EStrikeAvrType.e_Backhand;
             break;
         default:
             return;
         }
         CTooFloat ballDepth = CMath.Abs(CPlayer.m_pCourt.m_Ball.y);
         // Depth bands: up to 839 is e_Near, above that up to 889 is e_Medium, and beyond that is
         // e_Far.
         CPlayer.EStrikeAvrDepth depth = (ballDepth <= 889) ? ((ballDepth <= 839) ? CPlayer.EStrikeAvrDepth.e_Near : CPlayer.EStrikeAvrDepth.e_Medium) : CPlayer.EStrikeAvrDepth.e_Far;
         float fIn = CPlayer.m_pCourt.m_LastSpeed.GetFloatChecked();
         // The speed is added to the current depth and then to each lower-numbered depth down to
         // 0. Each time it goes into stats[2], plus stats[1] for acceleration controls or stats[0]
         // otherwise.
         for (int i = 0; i < 3; i++) {
             CPlayer.CStrikeAvrStat[] stats = this.m_StrikeAvrStat[(int)strikeType][(int)depth];
             stats[2].Add(fIn);
             if (this.m_LastStrikeControl == EStrikeControl.e_Acceleration || this.m_LastStrikeControl == EStrikeControl.e_ShortAcceleration) {
                 stats[1].Add(fIn);
             } else {
                 stats[0].Add(fIn);
             }
             if ((int)depth == 0) {
                 break;
             }
             depth = (CPlayer.EStrikeAvrDepth)(depth - 1);
         }
     }
 
     internal void PrintStrikeAvrStat() {
         // Only non-human players are logged, nested by strike type, depth and stat.
         if (this.m_Info.Soul == ESoul.e_Human) {
             return;
         }
         UnityEngine.Debug.LogFormat("=== Strike Stats for {0} ===", new object[] {
             this.m_InfoBnk.Name
         });
         for (int i = 0; i < this.m_StrikeAvrStat.Length; i++) {
             UnityEngine.Debug.LogFormat("\t==> {0}", new object[] {
                 (CPlayer.EStrikeAvrType)i
             });
             for (int j = 0; j < this.m_StrikeAvrStat[i].Length; j++) {
                 UnityEngine.Debug.LogFormat("\t\t==> {0}", new object[] {
                     (CPlayer.EStrikeAvrDepth)j
                 });
                 for (int k = 0; k < this.m_StrikeAvrStat[i][j].Length; k++) {
                     UnityEngine.Debug.LogFormat("\t\t\t==> {0}", new object[] {
                         (CPlayer.EStrikeAvrStat)k
                     });
                     this.m_StrikeAvrStat[i][j][k].Print("\t\t\t\t");
                 }
             }
         }
     }
 }
