/*
 * Generates and serializes a player's look: outfit pieces, stroke animations and grunts.
 * LoadOutfitBnk draws each outfit slot from the random source Rd, biased by the country's zone
 * colours, birth year, racket and rank, then picks animations and grunt settings the same way and
 * finally lets an ini entry override the result through SetOutfitCfg. SetOutfitCfg parses a
 * compact text format of shortcuts with letter-number codes, "a" animation lists and "Gr" grunt
 * codes, and CopyOutfitCfg writes a player back in that format to the log and clipboard.
 * GetWeekFlag turns a week list into a bit mask, and IsModded with VersionnedBankName choose
 * between modded and versioned bank ini paths.
 */
using System;
using UnityEngine;

internal partial class CWorldTour
{
    /// <summary>
    /// Fills every outfit type but the last in enum order, then the animations and grunt; the wrist
    /// band rule reads pb.Outfit[e_Racket] as it stands at that moment. How many values are taken
    /// from Rd depends on the rejection loops and branches met.
    /// </summary>
    internal void LoadOutfitBnk(            CPlayerBnk pb,
            CRandom Rd,
            CTooIni.CSection pOutfitShortcut = null,
            CTooIni.CSection pSection = null,
            string[] pOutfitEntry = null,
            bool CheckOutfitTEM2 = false)
    {
        // The country's zone selects the m_ColorPerZone row used to filter colour presets.
        int zone =
                m_Country[(int)pb.Country].Zone;

        for (int outfit_id = 0; outfit_id < (int)EOutfit.e_NbOutfitType - 1; outfit_id++)
        {
            SOutfitCfg Cfg = pb.Outfit[outfit_id];
            SOutfitBnk OutfitBnk = CPlayerBnk.m_OutfitBnk[outfit_id];

            Cfg.Name =
                    OutfitBnk.Name;
            Cfg.Hue =
                    0;
            // Invert is on with probability CanInvert.
            Cfg.Invert =
                    Rd.Get() < OutfitBnk.CanInvert;

            // Presets are drawn 0-based and stored 1-based further down, so 0 means no preset.
            if (OutfitBnk.NbPreset ==
                    0)
            {
                Cfg.Preset =
                        0;
            }
            else if (outfit_id ==
                    (int)EOutfit.e_ShirtColor)
            {
                // Shirt colours are redrawn until the zone allows the preset, which requires the
                // zone row to allow at least one preset.
                do
                {
                    Cfg.Preset =
                            (sbyte)Rd.Get(OutfitBnk.NbPreset);
                }
                while (m_ColorPerZone[zone, Cfg.Preset] == 0);
            }
            else if (outfit_id ==
                    (int)EOutfit.e_PantColor)
            {
                // When the zone's column 0 is zero, pant presets 0-2 are rejected; otherwise the
                // first draw stands.
                do
                {
                    Cfg.Preset =
                            (sbyte)Rd.Get(OutfitBnk.NbPreset);
                }
                while (Cfg.Preset < 3 &&
                        m_ColorPerZone[zone, 0] ==
                        0);
            }
            else if (outfit_id ==
                    (int)EOutfit.e_ShoeColor)
            {
                // When the zone's column 0 is zero, shoe presets 4 and above are rejected; a
                // result of 4 is then redrawn once with no restriction.
                do
                {
                    Cfg.Preset =
                            (sbyte)Rd.Get(OutfitBnk.NbPreset);
                }
                while (Cfg.Preset >=
                        4 &&
                        m_ColorPerZone[zone, 0] ==
                        0);

                if (Cfg.Preset ==
                        4)
                {
                    Cfg.Preset =
                            (sbyte)Rd.Get(OutfitBnk.NbPreset);
                }
            }
            else
            {
                Cfg.Preset =
                        (sbyte)Rd.Get(OutfitBnk.NbPreset);
            }

            if (OutfitBnk.NbPreset != 0)
            {
                Cfg.Preset++;
            }

            // Outfits with sub-models pick a model and then a number within it; the others pick
            // from one flat list.
            bool have_submodel = OutfitBnk.HaveSubModel(m_Wind);

            if (OutfitBnk.NbModel[m_Wind] !=
                    0)
            {
                float r = Rd.Get();

                // Hair depends on birth year through thresholds a and b. For a year value of 1990,
                // a = 0.5 and b ≈ 0.82, giving 50% bun, 32% long and 18% short; for 2000, a ≈ 0.13
                // and b = 0.5, giving 13%, 37% and 50%.
                if (outfit_id == (int)EOutfit.e_Hair)
                {
                    float a = .5f * Mathf.Min(1.5f,
                            3.5f /
                            Mathf.Max(.5f,
                                    Mathf.Max(0, pb.Date[(int)EQuickDate.e_Year] -
                                            1990) +
                                    3.5f));
                    float b = 1f - .5f * Mathf.Min(1.5f,
                            5.5f /
                            Mathf.Clamp(2000 - pb.Date[(int)EQuickDate.e_Year] +
                                    5.5f,
                                    .5f,
                                    20f));

                    if (r < a)
                    {
                        Cfg.Model =
                                (int)CPlayerBnk.EHairModel.e_PlayerBaseHead_Hair_Girly_Bun;
                    }
                    else if (r < b)
                    {
                        Cfg.Model =
                                (int)CPlayerBnk.EHairModel.e_PlayerBaseHead_Hair_Girly_Long;
                    }
                    else
                    {
                        Cfg.Model =
                                (int)CPlayerBnk.EHairModel.e_PlayerNew_Hair_ShortLeft;
                    }
                }
                else
                {
                    int nb_model = have_submodel ?
                            OutfitBnk.NbNum[m_Wind] :
                            OutfitBnk.NbModel[m_Wind];

                    Cfg.Model =
                            (byte)(r * nb_model);
                }
            }

            // nr survives this block because the skin rule further down reuses it.
            float nr = 0;
            int nb = have_submodel ?
                    OutfitBnk.NbNumPerModel[m_Wind][Cfg.Model] :
                    OutfitBnk.NbNum[m_Wind];

            if (nb !=
                    0)
            {
                nr =
                        Rd.Get();

                // Half of the shoe colour draws land in the first 6 numbers: nr 0.25 gives 3,
                // while nr 0.75 with nb 20 gives 6 + 0.5*14 = 13.
                if (outfit_id ==
                        (int)EOutfit.e_ShoeColor) // sly to make it definitely less spread
                {
                    if (nr <
                            .5f)
                    {
                        Cfg.Num =
                                (ushort)(nr * 2 * 6);
                    }
                    else
                    {
                        Cfg.Num =
                                (ushort)((nr - .5f) * 2 * (nb - 6) + 6);
                    }
                }
                else if (outfit_id ==
                        (int)EOutfit.e_Shoe) // sly to make it random choice favoring default setting first
                {
                    // Shoes take number 0 whenever nr is at least 0.1; below that the number
                    // scales by es_RestBaseRate and nb.
                    if (nr >=
                            .1f)
                    {
                        Cfg.Num =
                                0;  // For the 0.9 first, we pick the default one, then rerandomize to all values
                                    // in [0, 0.1[
                    }
                    else
                    {
                        Cfg.Num =
                                (ushort)(nr * es_RestBaseRate *
                                        nb);
                    }
                }
                else
                {
                    Cfg.Num =
                            (ushort)(nr * nb);
                }
            }
            else
            {
                Cfg.Num =
                        0;
            }

            // When m_WTA is false, a shoe number flagged in m_ShoesDefaultHueIsForGirl gets a hue
            // of -120 degrees in 4096-per-turn units, about -1365, stored through the ushort cast.
            if (outfit_id ==
                    (int)EOutfit.e_Shoe &&
                    !m_WTA &&
                    Cfg.Num <
                    m_ShoesDefaultHueIsForGirl.Length &&
                    m_ShoesDefaultHueIsForGirl[Cfg.Num])
            {
                Cfg.Hue =
                        (ushort)Mathf.RoundToInt(120 * 4096f / 360 * -1);
            }

            // Where an outfit cannot be absent, index 0 is moved past by adding one to the model
            // or number; where it can, hats are dropped 94% of the time and wrist bands follow the
            // racket and colour rules.
            if (!OutfitBnk.CanNone)
            {
                if (have_submodel)
                {
                    Cfg.Model++;
                }
                else
                {
                    Cfg.Num++;
                }
            }
            else if (outfit_id ==
                    (int)EOutfit.e_Hat)
            {
                if (Cfg.Num !=
                        0)
                {
                    if (Rd.Get() <
                            .94f)
                    {
                        Cfg.Num =
                                0;
                    }
                }
            }
            else if (outfit_id ==
                    (int)EOutfit.e_WristBand)
            {
                // Rackets at or beyond e_CarbonShaft drop the wrist band; e_Sponsor4 and
                // e_CarbonBlack survive only 20% of draws, and e_Marron turns into e_Black 35% of
                // the time.
                if (pb.Outfit[(int)EOutfit.e_Racket].Num >=
                        (int)CPlayerBnk.ERacketNum.e_CarbonShaft)
                {
                    Cfg.Num =
                            0;
                }
                else if (Cfg.Num ==
                        (int)CPlayerBnk.EWristbandBand.e_Sponsor4 ||
                        Cfg.Num ==
                        (int)CPlayerBnk.EWristbandBand.e_CarbonBlack)
                {
                    if (Rd.Get() >
                            .2f)
                    {
                        Cfg.Num =
                                0;
                    }
                }
                else if (Cfg.Num ==
                        (int)CPlayerBnk.EWristbandBand.e_Marron &&
                        Rd.Get() <
                        .35f)
                {
                    Cfg.Num =
                            (int)CPlayerBnk.EWristbandBand.e_Black;
                }
            }

            // When m_WTA is false, skins from e_Skin18 to e_SkinMagicMan stay only when
            // (int)(nr*100) is a multiple of Denom, which falls from 5 to 3 as the year value
            // rises; others become nr*17, plus one when absence is not allowed. With Denom 5 and
            // nr 0.42, 42 % 5 = 2, so the skin becomes 7, or 8.
            if (outfit_id ==
                    (int)EOutfit.e_Skin &&
                    !m_WTA &&
                    Cfg.Num >= (int)CPlayerBnk.ESkinColor.e_Skin18 &&
                    Cfg.Num <= (int)CPlayerBnk.ESkinColor.e_SkinMagicMan)
            {
                int Denom = 5 - Mathf.Min(2, (int)((pb.Date[(int)EQuickDate.e_Year] - 90) / 8f));

                if ((int)(nr * 100) %
                        Denom !=
                        0)
                {
                    Cfg.Num =
                            (byte)(nr * 17);
                    if (!OutfitBnk.CanNone)
                    {
                        Cfg.Num++;
                    }
                }
            }

            // With probability Unsaturate the saturation is 10 instead of 100; brightness and
            // minimum saturation take the same defaults SetOutfitCfg restores when clearing.
            float u = Rd.Get() <
                    OutfitBnk.Unsaturate ?
                    .1f :
                    1;

            Cfg.Saturation =
                    (byte)(u * 100);
            Cfg.Brightness =
                    100;
            Cfg.MinSat =
                    25;
        }

        // Every animation slot from e_RAnim on is reset to automatic first; the four draws Pf, Pb,
        // Psb and Pr then drive the choices, so one draw can affect several animations.
        for (int i = (int)EAnim.e_RAnim; i < (int)EAnim.e_CustomAnims; i++)
        {
            pb.CustomAnim[i] =
                    CPlayerBnk.es_CustomAnimAuto;
        }

        float
                Pf = Rd.Get(),
                Pb = Rd.Get(),
                Psb = Rd.Get(),
                Pr = Rd.Get();

        pb.CustomAnim[(int)EAnim.e_SvcAnim] =
                ((int)(Pf * m_NbService)).ToString("D2");

        // Rx is 1 for the lowest step and at least 4 otherwise, so with m_NbForehand 10 and Pb
        // 0.5, Rx is 3 + 1 + 2 = 6 and the name "07"; the names "03" and "04" are left to the
        // skill rule below.
        int Rx = (int)(Pb * (m_NbForehand - 3)) + 1;

        if (Rx >
                1)
        {
            Rx +=
                    2;
        }

        // Players with a best rank above 100 get service "03" when (int)(Pf*16) is a multiple of
        // 4, a quarter of the Pf range.
        if (pb.BestRank >
                100 &&
                ((int)(Pf * 16) & 0x03) ==
                0)
        {
            pb.CustomAnim[(int)EAnim.e_SvcAnim] =
                    "03"; // to keep some variety
        }

        pb.CustomAnim[(int)EAnim.e_FHAnim] =
                (Rx + 1).ToString("D2");

        // A non-zero Talent[31] picks the two-handed backhand table; names start at "02".
        if (pb.Talent[31] !=
                0)
        {
            pb.CustomAnim[(int)EAnim.e_BHAnim] =
                    ((int)(Psb * (m_NbBackhand2H - 1) +
                            2)).
                    ToString("D2");
        }
        else
        {
            pb.CustomAnim[(int)EAnim.e_BHAnim] =
                    ((int)(Psb * (m_NbBackhand - 1) +
                            2)).
                    ToString("D2");
        }

        // Strong forehands get "03" with chance (ForeHand - 65)/50, reduced when best rank is
        // above 100; ForeHand 90 at best rank 50 gives 0.5. One in eight of those take "19" for
        // best rank above 50, "04" otherwise.
        if (Pb <
                (pb.Skill[(int)ESkill.e_ForeHand] -
                65f) / 50 *
                Mathf.Min(1,
                        101f /
                        (pb.BestRank + 1f)))
        {
            pb.CustomAnim[(int)EAnim.e_FHAnim] =
                    "03";

            if (((int)(Pb * 256) & 0x07) ==
                    0)
            {
                if (pb.BestRank >
                        50)
                {
                    pb.CustomAnim[(int)EAnim.e_FHAnim] =
                            "19";
                }
                else
                {
                    pb.CustomAnim[(int)EAnim.e_FHAnim] =
                            "04";
                }
            }
        }

        // A double-handed forehand talent overrides every earlier forehand choice.
        if (pb.Talent[(int)ETalent.e_DoubleHandForehand] !=
                0)
        {
            pb.CustomAnim[(int)EAnim.e_FHAnim] =
                    ((int)(Pb * m_NbForehand2H) +
                            1).
                    ToString("D2");
        }

        pb.CustomAnim[(int)EAnim.e_SBHAnim] =
                ((int)(Pr * m_NbSliceBH) +
                        1).
                ToString("D2");
        // The return uses the fractional part of Pr*es_RestBaseRate, so it does not step along
        // with the slice chosen from the same Pr.
        pb.CustomAnim[(int)EAnim.e_RSAnim] =
                ((int)(Pr * es_RestBaseRate % 1f *
                        m_NbReturn) +
                        1).
                ToString("D2");

        // When the low three bits of (int)(Pr*256) are all set, one case in eight, e_RAnim becomes
        // "04".
        if (((int)(Pr * 256) & 0x07) ==
                0x07)
        {
            pb.CustomAnim[(int)EAnim.e_RAnim] =
                    "04";
        }

        float g =
                Rd.Get();

        float l =
                Rd.Get();

        pb.GruntFrequency =
                0;

        float mt;

        // Grunts: g below the threshold mt means no grunt, otherwise g is rescaled over [mt, 1) to
        // pick a grunt index, and the frequency is l raised to a power that falls with the year
        // value, times 4. With m_WTA and a year value of 90, mt is 0.5 and g 0.75 picks index 0.5
        // * g_NbGruntFemale.
        if (m_WTA)
        {
            mt = .5f - .3f * Mathf.Clamp01((pb.Date[(int)EQuickDate.e_Year] - 90) / 15f);

            if (g <
                    mt)
            {
                pb.Grunt =
                        0;
            }
            else
            {
                pb.Grunt =
                        (byte)((g -
                                        mt) /
                                (1 -
                                        mt) *
                                g_NbGruntFemale);

                mt =
                        Mathf.Clamp01((pb.Date[(int)EQuickDate.e_Year] -
                                90) / 15f);
                pb.GruntFrequency =
                        (byte)(Mathf.Pow(l,
                                1.5f -
                                .75f *
                                mt) *
                        4);
            }
        }
        else
        {
            // This branch starts the threshold from es_Coach_MaxLuckBonus instead of 0.5 and uses
            // a steeper exponent, 2.5 falling to 1.5.
            mt = es_Coach_MaxLuckBonus -
                    .3f * Mathf.Clamp01((pb.Date[(int)EQuickDate.e_Year] -
                            90) / 15f);

            if (g <
                    mt)
            {
                pb.Grunt =
                        0;
            }
            else
            {
                pb.Grunt =
                        (byte)((g -
                                        mt) /
                                (1 -
                                        mt) *
                                g_NbGruntMale);

                mt =
                        Mathf.Clamp01((pb.Date[(int)EQuickDate.e_Year] -
                                90) / 15f);
                pb.GruntFrequency =
                        (byte)(Mathf.Pow(l,
                                2.5f -
                                1f *
                                mt) *
                        4);
            }
        }

        // An ini section can override the random look: the first name of the null-terminated
        // pOutfitEntry list found in pSection is applied with clearing, and later names are
        // ignored.
        if (pOutfitShortcut != null)
        {
            string Custom = null;

            for (int i = 0; pOutfitEntry[i] != null; i++)
            {
                if ((Custom =
                        pSection.GetString(pOutfitEntry[i],
                                null)) !=
                        null)
                {
                    SetOutfitCfg(pb,
                            Custom,
                            pOutfitShortcut,
                            true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Parses a configuration string, optionally prefixed by "name =", as tokens read by
    /// CToo.GetString. Each token is "a" with an animation list, "Gr" with grunt codes, or an
    /// outfit shortcut followed by letter-number codes; code lists end at the first token whose
    /// second character is neither a digit nor '-', which is left for the next pass. Unknown items
    /// only log warnings.
    /// </summary>
    internal void SetOutfitCfg(CPlayerBnk pb,
            string pCustomCfg,
            CTooIni.CSection pOutfitShortcut,
            bool ClearBeforeSet = false,
            bool OnlyBaseStuff = false)
    {
        int begin_at =
                pCustomCfg.IndexOf('=');

        // Only an '=' after the first character counts as the name separator.
        if (begin_at >
                0)
        {
            pCustomCfg =
                    pCustomCfg.Substring(begin_at + 1);
        }

        begin_at =
                0;

        string ord;
        int oi,
                i;
        bool hit;
        string[] anims;
        int begin_at2;
        string g;
        int value;
        CTooIni.CEntry pn;
        SOutfitCfg d;
        int begin_at3;
        float value2 = 0;

        // begin_at is advanced by CToo.GetString; the loop stops when it goes negative or a token
        // comes back empty.
        while (begin_at >=
                0)
        {
            ord =
                    CToo.GetString(pCustomCfg,
                            ref begin_at,
                            true);

            if (ord.Length ==
                    0)
            {
                break;
            }

            if (ord.Equals("a",
                    StringComparison.OrdinalIgnoreCase))
            {
                oi =
                        begin_at;
                ord =
                        CToo.GetString(pCustomCfg,
                                ref oi,
                                true);

                // The animation list must be at least two characters and start with a digit or
                // '.'; otherwise a warning is logged and, unless the token was empty, it is read
                // again as a normal item on the next pass.
                if (ord.Length <
                        2 ||
                        (ord[0] <
                        '0' ||
                        ord[0] >
                        '9') &&
                        ord[0] !=
                        '.')
                {
                    Debug.LogWarningFormat("Warning: no Strike Anim number after 'a' code (got '{0}')\n",
                            ord);

                    if (ord.Length ==
                            0)
                    {
                        break;
                    }
                }
                else
                {
                    begin_at =
                            oi;

                    // With '-' separators entries are 0-based numbers stored one higher as two
                    // digits, so "2-5" gives "03" and "06"; with '~' they are copied as written. A
                    // '.' entry means automatic, and entries missing from the list become
                    // automatic from e_RAnim on and "01" before it.
                    hit =
                            ord.IndexOf('-') >=
                            0;
                    if (hit ||
                            ord.IndexOf('~') >=
                            0)
                    {
                        anims =
                            CToo.GetToken(ord,
                                    hit ?
                                        '-' :
                                        '~');

                        for (i =
                                        0;
                                i <
                                        (int)EAnim.e_CustomAnims;
                                i++)
                        {
                            g =
                                    i <
                                            anims.Length ?
                                    anims[i] :
                                    string.Empty;

                            if (g.Length >
                                    0)
                            {
                                if (g[0] ==
                                        '.') //skip
                                {
                                    pb.CustomAnim[i] =
                                            CPlayerBnk.es_CustomAnimAuto;
                                }
                                else
                                {
                                    pb.CustomAnim[i] =
                                            hit ?
                                                    (CToo.ParseInt(g,
                                                            0) +
                                     1).
                                            ToString("D2") :
                                            g;
                                }
                            }
                            else if (i >= (int)EAnim.e_RAnim)
                            {
                                pb.CustomAnim[i] =
                                        CPlayerBnk.es_CustomAnimAuto;
                            }
                            else
                            {
                                pb.CustomAnim[i] =
                                        "01";
                            }
                        }
                    }
                }
            }
            else if (ord.Equals("Gr",
                    StringComparison.OrdinalIgnoreCase))
            {
                // Grunt settings are reset first, so "Gr" with no codes means no grunt. 'n' sets
                // the grunt index, at least 0, and 'f' the frequency clamped to 0-4; a token is
                // consumed only after it passes the code test through the lookahead in begin_at2.
                pb.Grunt =
                        0;
                pb.GruntFrequency =
                        0;

                while (true)
                {
                    begin_at2 =
                            begin_at;
                    ord =
                            CToo.GetString(pCustomCfg,
                                    ref begin_at2,
                                    true);

                    if (ord.Length <
                            2 ||
                            (ord[1] <
                            '0' ||
                            ord[1] >
                            '9') &&
                            ord[1] !=
                            '-')
                    {
                        break;
                    }

                    begin_at =
                            begin_at2;
                    int.TryParse(ord.Substring(1),
                            out value);

                    switch (CToo.ToLower(ord[0]))
                    {
                        case 'n':
                            pb.Grunt =
                                    (byte)Mathf.Max(0,
                                            value);
                            break;
                        case 'f':
                            pb.GruntFrequency =
                                    (byte)Mathf.Clamp(value,
                                            0,
                                            4);
                            break;
                        default:
                            Debug.LogWarningFormat("Warning: '{0}' isn't a recognized code for Grunt config\n",
                                    ord);
                            break;
                    }
                }
            }
            else
            {
                // Any other token is a shortcut name whose entry value must match the Name of an
                // outfit slot, compared without case.
                pn =
                        pOutfitShortcut.FindEntry(ord);

                if (pn !=
                        null)
                {
                    for (oi =
                                    0;
                            oi <
                                    (int)EOutfit.e_NbOutfitType;
                            oi++)
                    {
                        d =
                                pb.Outfit[oi];

                        if (!d.Name.Equals(pn.m_Value,
                                StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }

                        // With OnlyBaseStuff, slots other than Skin, Hair and Eyes write into
                        // m_FakeCfg, so their codes are still consumed without changing the
                        // player.
                        if (OnlyBaseStuff &&
                                d.Name !=
                                "Skin" &&
                                d.Name !=
                                "Hair" &&
                                d.Name !=
                                "Eyes")
                        {
                            d =
                                    m_FakeCfg; // scrap
                        }

                        // Clearing restores the defaults CopyOutfitCfg leaves out: number 1,
                        // saturation and brightness 100, minimum saturation 25, everything else 0.
                        if (ClearBeforeSet)
                        {
                            d.Preset =
                                    0;
                            d.Num =
                                    1;
                            d.Model =
                                    0;
                            d.Hue =
                                    0;
                            d.Invert =
                                    false;
                            d.Saturation =
                                    100;
                            d.Brightness =
                                    100;
                            d.MinSat =
                                    25;
                        }

                        while (true)
                        {
                            begin_at3 =
                                    begin_at;
                            ord =
                                    CToo.GetString(pCustomCfg,
                                            ref begin_at3,
                                            true);

                            if (ord.Length <
                                    2 ||
                                    (ord[1] <
                                    '0' ||
                                    ord[1] >
                                    '9') &&
                                    ord[1] !=
                                    '-')
                            {
                                break;
                            }

                            begin_at =
                                    begin_at3;
                            CMath.ParseFloat(ord.Substring(1),
                                    ref value2);

                            switch (CToo.ToLower(ord[0]))
                            {
                                // Hue is given in degrees and stored in 4096 units per turn,
                                // wrapped by the mask: h90 gives 1024 and h-90 gives 3072.
                                case 'h':
                                    d.Hue =
                                            (ushort)((int)(value2 *
                                                            4096 /
                                                            360) &
                                             4095);
                                    break;
                                case 'i':
                                    d.Invert =
                                            value2 !=
                                            0;
                                    break;
                                case 'p':
                                    d.Preset =
                                            (sbyte)Mathf.Max(-1,
                                                    (int)value2);
                                    break;
                                case 'n':
                                    d.Num =
                                            (ushort)Mathf.Max(0,
                                                    value2);
                                    break;
                                case 'd':
                                    d.Model =
                                            (byte)value2;
                                    break;
                                case 's':
                                    // s, b and m take fractions stored as percentages capped at
                                    // 255, so s0.5 gives 50.
                                    d.Saturation =
                                            (byte)Mathf.Clamp(100f *
                                                    value2,
                                                    0,
                                                    0xff);
                                    break;
                                case 'b':
                                    d.Brightness =
                                            (byte)Mathf.Clamp(100f *
                                                    value2,
                                                    0,
                                                    0xff);
                                    break;
                                case 'm':
                                    d.MinSat =
                                            (byte)Mathf.Clamp(100f *
                                                    value2,
                                                    0,
                                                    0xff);
                                    break;
                                default:
                                    Debug.LogWarningFormat("Warning: '{0}' isn't a recognized code for Outfit config\n",
                                            ord);
                                    break;
                            }
                        }

                        // Only the first slot with a matching name is configured.
                        break;
                    }

                    // Reaching the end of the slots means no slot carries the shortcut's name.
                    if (oi ==
                            (int)EOutfit.e_NbOutfitType)
                    {
                        Debug.LogWarningFormat("Warning: shortcut '{0}' isn't a recognized Outfit entry name\n",
                                ord);
                    }
                }
                else
                {
                    Debug.LogWarningFormat("Warning: '{0}' isn't a shortcut for an Outfit entry name\n",
                            ord);
                }
            }
        }
    }

    /// <summary>
    /// Writes the player's look as one "Outfit = ..." line in the format SetOutfitCfg reads, logs
    /// it and places it on the system clipboard. Unassigned slots are skipped; for each other slot
    /// the shortcut is found by a linear search of the Outfit_Shortcut entries for one whose value
    /// matches its Name.
    /// </summary>
    internal void CopyOutfitCfg(CPlayerBnk pb)
    {
        CTooIni.CSection Shortcut =
                CToo.m_Ini.FindSection("Outfit_Shortcut",
                        false);
        string Custom =
                "Outfit\t\t\t=\t";

        for (int i =
                        0;
                i <
                        (int)EOutfit.e_NbOutfitType;
                i++)
        {
            SOutfitCfg d =
                    pb.Outfit[i];

            if (d.Unassigned())
            {
                continue;
            }

            CTooIni.CEntry pn =
                    Shortcut.m_Entry;

            while (pn !=
                    null)
            {
                if (pn.m_Value.Equals(d.Name,
                        StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                pn =
                        pn.m_Next as CTooIni.CEntry;
            }

            if (pn !=
                    null)
            {
                Custom +=
                        string.Format("{0} ",
                                pn.m_Name);

                // A slot with a preset writes only p among the colour codes; without one, colour
                // codes are written when Num is non-zero and they differ from the clear defaults.
                // Hue is written only when saturation and brightness are also non-zero, converted
                // back to whole degrees, so 1024 gives 90.
                if (d.Preset !=
                        0)
                {
                    Custom +=
                            string.Format("p{0:D} ",
                                    d.Preset);
                }
                else if (d.Num !=
                        0)
                {
                    if (d.Hue !=
                            0 &&
                            d.Saturation !=
                            0 &&
                            d.Brightness !=
                            0)
                    {
                        Custom +=
                                string.Format("h{0:D} ",
                                        Mathf.FloorToInt(d.Hue *
                                                360 /
                                        4096f +
                                                .5f));
                    }

                    if (d.Invert)
                    {
                        Custom +=
                                string.Format("i{0:D} ",
                                        CToo.Index(d.Invert));
                    }

                    if (d.Saturation !=
                            100)
                    {
                        Custom +=
                                string.Format("s{0:g} ",
                                d.Saturation / 100f);
                    }

                    if (d.Brightness !=
                            100)
                    {
                        Custom +=
                                string.Format("b{0:g} ",
                                d.Brightness / 100f);
                    }

                    if (d.MinSat !=
                            25)
                    {
                        Custom +=
                                string.Format("m{0:g} ",
                                d.MinSat / 100f);
                    }
                }

                // n and d are written whenever they differ from the clear defaults 1 and 0, preset
                // or not.
                if (d.Num !=
                        1)
                {
                    Custom +=
                            string.Format("n{0:D} ",
                                    d.Num);
                }

                if (d.Model !=
                    0)
                    {
                    Custom +=
                            string.Format("d{0:D} ",
                                    d.Model);
                }
            }
            else
            {
                Debug.LogWarningFormat("Warning: cannot find Outfit shortcut for '{0}'\n",
                        d.Name);
            }
        }

        int last;

        // Finds the last non-automatic animation so trailing automatic slots are left out; when
        // all are automatic no "a" item is written.
        for (last =
                        (int)EAnim.e_CustomAnims -
                        1;
                last >
                        -1;
                last--)
        {
            if (pb.CustomAnim[last] !=
                    CPlayerBnk.es_CustomAnimAuto)
            {
                break;
            }
        }

        bool spaces =
                false;

        // If any written animation contains a space, the whole list is quoted so it stays one
        // token.
        for (int i =
                        0;
                i <=
                        last;
                i++)
        {
            if (pb.CustomAnim[i] !=
                    CPlayerBnk.es_CustomAnimAuto &&
                    pb.CustomAnim[i].IndexOf(' ') >=
                    0)
            {
                spaces =
                        true;
            }
        }

        if (last >=
                0)
        {
            Custom +=
                    "a ";

            if (spaces)
            {
                Custom +=
                        '"';
            }

            // Entries are joined with '~', so SetOutfitCfg copies them back as written, and
            // automatic slots appear as '.'; the last entry is followed by a space. Slots "02",
            // automatic and "05" give "02~.~05 ".
            for (int i =
                            0;
                    i <=
                            last;
                    i++)
            {
                if (pb.CustomAnim[i] ==
                        CPlayerBnk.es_CustomAnimAuto)
                {
                    Custom +=
                            string.Format(".{0}",
                                    i <
                                            last ?
                                    '~' :
                                    ' ');
                }
                else
                {
                    Custom +=
                            string.Format("{0}{1}",
                                    pb.CustomAnim[i],
                                    i <
                                            last ?
                                    '~' :
                                    ' ');
                }
            }

            if (spaces)
            {
                Custom +=
                        '"';
            }
        }

        // The grunt item is always written, with n and f only when non-zero, matching the reset
        // "Gr" performs when read back.
        Custom +=
                "Gr ";

        if (pb.Grunt !=
                0)
        {
            Custom +=
                    string.Format("n{0:D} ",
                            pb.Grunt);
        }

        if (pb.GruntFrequency !=
                0)
        {
            Custom +=
                    string.Format("f{0:D} ",
                            pb.GruntFrequency);
        }

        Debug.LogFormat("==> Oufit :\n{0}\n",
                Custom);
        GUIUtility.systemCopyBuffer =
                Custom;
    }

    /// <summary>
    /// Builds a mask with bit n set for each week n listed. Numbers are separated by '.' or '-',
    /// where '-' forms a range: "3-6" sets 3 to 6, a leading "-6" sets 1 to 6, a trailing "48-"
    /// sets 48 to 52, and "3.7" sets 3 and 7. Parsing stops at the first ',' and an empty string
    /// gives 0.
    /// </summary>
    internal ulong GetWeekFlag(string Ptr)
    {
        if (Ptr.Length ==
                0)
        {
            return 0;
        }

        int i = 0;
        int all_last = -1;

        if (Ptr[0] == '-')
        {
            all_last = 0;
            i =
                    1;
        }

        ulong or = 0;

        while (true)
        {
            // CToo.ParseInt reads the number at i, and the loop below moves i to the next
            // separator.
            int num = CToo.ParseInt(Ptr,
                    i);

            for (; i < Ptr.Length; i++)
            {
                char c1 = Ptr[i];
                if (c1 == '.' ||
                        c1 ==
                        '-' ||
                        c1 ==
                        ',')
                {
                    break;
                }
            }

            // A pending range sets every bit after its start up to num; the start itself was set
            // when read, except week 0 for a leading '-'.
            if (all_last >=
                    0)
            {
                for (int j = all_last + 1;
                        j <=
                                num;
                        j++)
                {
                    or |=
                            1UL << j;
                }

                all_last =
                        -1;
            }
            else
            {
                or |=
                        1UL << num;
            }

            if (i >=
                    Ptr.Length ||
                    Ptr[i] ==
                    ',')
            {
                break;
            }

            if (Ptr[i] ==
                    '-')
            {
                all_last =
                        num;
            }

            i++;

            // A '-' at the end of the text or before ',' opens a range up to week 52.
            if (i >=
                    Ptr.Length ||
                    Ptr[i] ==
                    ',')
            {
                if (all_last !=
                        0)
                {
                    for (int k = all_last + 1;
                            k <=
                                    52;
                            k++)
                    {
                        or |=
                                1UL << k;
                    }
                }

                break;
            }
        }

        return or;
    }

    /// <summary>
    /// Caches whether a modded copy of Filename exists: the file search runs only while Status is
    /// e_Undecided, and the answer stays in the caller's variable for later calls.
    /// </summary>
    internal bool IsModded(ref EModdingStatus Status,
            string Filename)
    {
        if (Status ==
                EModdingStatus.e_Undecided)
    {
            Status =
                    CTooFile.FindModdedFile(Filename) !=
                    null ?
                        EModdingStatus.e_Modded :
                        EModdingStatus.e_NotModded;
        }

        return Status ==
                EModdingStatus.e_Modded;
    }

    /// <summary>
    /// Returns the bank path to load: a modded bank keeps its name, as does the e_LIVE2502 version;
    /// any other version has every "Ini/" replaced by "Ini/v&lt;version&gt;/", so version 7 turns
    /// "Ini/Bank.ini" into "Ini/v7/Bank.ini".
    /// </summary>
    internal string VersionnedBankName(string Name,
            EBank Bank)
    {
        if (IsModded(ref m_BankModStatus[m_Wind][(int)Bank],
                Name))
        {
            return Name;
        }

        return m_BankVersion[m_Wind] ==
                (int)EVersion.e_LIVE2502 ?
                Name :
                Name.Replace("Ini/",
                        string.Format("Ini/v{0}/",
                                m_BankVersion[m_Wind]));
    }
}
