/*
 * Unit checks for the fixed-point number CTooFloat, the CMath helpers built on it, CSide's sign
 * flips, the restitution curve fitted by CFormulaCoR and the cubic a player's run solves to find
 * when a distance is reached. Each expected value is worked by hand from the inputs shown.
 */
using Xunit;

public class NumbersTests
{
    [Fact]
    public void FixedPointArithmeticRoundsAndConvertsTheSameWayEverywhere()
    {
        CTooFloat a = CTooFloat.Pc(150), b = -CTooFloat.Pm(250);          // 1.5 and -0.25
        Assert.Equal(1.25f, (a + b).GetFloatChecked());
        Assert.Equal(-0.375f, (a * b).GetFloatChecked());
        // 1.5 divided by -0.25 is exactly -6, so division keeps no rounding error for these
        // values.
        Assert.Equal(-6f, (a / b).GetFloatChecked());
        Assert.Equal(-2, ((CTooFloat)(-2.75f)).GetInt());                 // towards zero, as a cast
        // The rounded form goes to -3, the nearest whole number, unlike the truncating GetInt
        // above.
        Assert.Equal(-3.0, ((CTooFloat)(-2.75f)).GetIntRounded());
        Assert.Equal(0.5f, new CTooFloat("0.5").GetFloatChecked());
        // Pc counts hundredths and Pm thousandths, so one hundredth equals ten thousandths.
        Assert.Equal(CTooFloat.Pc(1), CTooFloat.Pm(10));
        CTooFloat third = (CTooFloat)1 / 3;
        Assert.Equal(third, new CTooFloat(third.m_f));                     // the long a demo stores
        // A third is stored truncated, so three of them fall short of 1, but by less than one
        // thousandth.
        Assert.True(third * 3 < 1 && third * 3 > 1 - CTooFloat.Pm(1));
        // A zero value converts to false and the smallest step, m_Epsilon, to true.
        Assert.True((CTooFloat)0 == CTooFloat.m_0 && !CTooFloat.m_0 && CTooFloat.m_Epsilon);
        Assert.True((a ^ b) < 0);                                          // signs differ
    }

    [Fact]
    public void MathOnFixedPointKeepsItsPrecision()
    {
        Assert.Equal(1.41421354f, CMath.Sqrt(2).GetFloatChecked(), 5);
        Assert.Equal(8f, CMath.Pow(2, 3).GetFloatChecked(), 3);
        Assert.Equal(0.6931472f, CMath.Ln(2).GetFloatChecked(), 5);
        Assert.Equal(System.MathF.PI / 4, CMath.Atan2(1, 1).GetFloatChecked(), 5);
        // 1024 units make a quarter turn, so a full turn is 4096 units; the acos check below gives
        // half of that, 2048, for -1.
        Assert.Equal(1f, CMath.GetPreciseSin(1024).GetFloatChecked(), 5);   // a quarter turn
        Assert.Equal(2048f, CMath.PreciseAcos(-1).GetFloatChecked(), 2);
        // The result stays non-negative: -49 wraps to 3 in a range of 52, where the % operator
        // would give -49.
        Assert.Equal(3, CMath.Modulo(-49, 52));
        // A fraction of -50 hundredths gives -5, half of the way from 0 to -10.
        Assert.Equal(-5f, CMath.DoubleLerp(0, -10, 10, CTooFloat.Pc(-50)).GetFloatChecked());
    }

    [Fact]
    public void SideFlipsSignsOfEachNumberKind()
    {
        CSide Side = new CSide().Set(-1);
        Assert.Equal(-5, 5 * Side);
        Assert.Equal(-2.5f, 2.5f * Side);
        Assert.Equal(-CTooFloat.m_Half, CTooFloat.m_Half * Side);
        Assert.Equal(-1, Side * new CSide().Set(1));
        // Swap turns -1 into +1, so the next products keep their sign.
        Side.Swap();
        Assert.Equal(7, Side * 7);
        Assert.Equal(CTooFloat.m_1, (CTooFloat)Side);
    }

    [Fact]
    public void CoefficientOfRestitutionFitsItsFourPoints()
    {
        CFormulaCoR.SPoint[] p = new CFormulaCoR.SPoint[4];
        float[][] v = { new[] { 0.80f, 10f, 300f }, new[] { 0.75f, 20f, 500f }, new[] { 0.70f, 40f, 800f }, new[] { 0.60f, 70f, 1200f } };
        for (int i = 0; i < 4; i++)
            p[i] = new CFormulaCoR.SPoint { CoR = v[i][0], Angle = v[i][1], Vy = v[i][2] };
        // The fit must log no Unity error, so the error count is compared before and after Init.
        int Errors = UnityEngine.Debug.errorCount;
        CFormulaCoR f = new CFormulaCoR();
        f.Init(p);
        Assert.Equal(Errors, UnityEngine.Debug.errorCount);
        for (int i = 0; i < 4; i++)
            Assert.Equal(v[i][0], f.GetCoR(p[i].Angle, p[i].Vy).GetFloatChecked(), 2);
    }

    [Fact]
    public void RunTimeToADistanceInvertsTheRunInEachOfItsForms()
    {
        // a player's run (CPlayer.SRun, set up as CPlayer.LastReset does it): SolveCubic is given the cubic's constant
        // term, the distance negated, as its callers give it; at constant speed, at constant acceleration, and accelerating more
        foreach (float[] r in new[] { new[] { 0f, 0f, 1000f }, new[] { 2f, 2f, 1400f }, new[] { 2f, 4f, 1533.3f } })
        {
            CPlayer.SRun Run = new CPlayer.SRun();
            Run.Speed0 = 5;
            Run.AccStart = r[0];
            Run.Time = 2;
            Run.Dist = r[2];
            Run.ComputeDeltaAcc(r[1], r[1]);
            CTooFloat Time = Run.SolveCubic(-r[2] / 2);
            Assert.InRange(Time.GetFloatChecked(), 0f, 2f);
            // The time found must reach half the run's distance, within one unit.
            Assert.InRange(Run.GetDist(Time).GetFloatChecked(), r[2] / 2 - 1, r[2] / 2 + 1);
        }
    }
}
