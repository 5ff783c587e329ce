/*
 * Simulates a tennis career week by week: junior training, potential growth, scheduled adult
 * training, saving schedule progress to the ini, handing out training hours, rounding amounts,
 * prize and sponsor income, and weekly expenses. TrainJunior walks the requested hours one
 * six-hour day at a time and runs four sessions per day. Each session picks a rest or training
 * path and calls TrainJuniorSkill or TrainJuniorPractice, and TrainJuniorSkill caps growth with
 * GetTheoreticalPotential. TrainSchedule runs the steps of a coach schedule while the player has
 * training hours, which GiveTrainingHourForDay grants. PlayerEarntMoney and UpdateAccounting book
 * money through Pay into the player's Accounting rows, which UpdateAccounting then rolls into
 * history.
 */
using UnityEngine;

// le mode strategy rend le joueur plus smart: il progresse plus rapidement dans le positionement et la tactique

internal partial class CWorldTour
{
    // -------------------------------------------------------------------------
    //  Gestion de l'entrainement
    // -------------------------------------------------------------------------
    internal void TrainJunior( int PlayerNum, int NbHour )
    {
        // Runs NbHour hours of junior training for one player. Every full block of 6 hours is one
        // day of four sessions, followed by six fatigue ticks. Hours left over after the last full
        // day are spent resting.
        CPlayerBnk pb = CGame.m_Tour.GetPlayerBnk( PlayerNum );
        SPlayerTour p = GetPlayerTour( PlayerNum );
        CCoach.SHumanExtra e = GetHumanExtra( p );
        // Snapshot of the injury counter. If m_GotInjuredCount grows during this call, later
        // sessions are forced to rest, unless the ini setting read after the injury menu allows
        // training on.
        int InjuredCount = m_GotInjuredCount;
        CCoach c = m_Coach[p.CoachNum];
        bool TrainWhenInjured = false;

        // Integer division truncates, so this is minus the number of days rounded up. For example,
        // NbHour 18 gives -(23)/6 = -3, and the value grows by one each day. IsSchoolSession
        // receives this day index.
        int CurrentHour = -( NbHour + 6 - 1 ) / 6;
        while( NbHour >= 6 )
        {
            // True when floor(restDays * trainedDays / 7) steps up on this day, which spreads the
            // rest days evenly. For example, with 2 rest days the values for trained-day counts
            // 0..7 are 0,0,0,0,1,1,1,2, so the days with index 3 and 6 are rest days.
            bool RestDay = ( ( e.NbRestDayPerWeek * e.NbTrainedDayThisWeek ) / 7
                != ( e.NbRestDayPerWeek * ( e.NbTrainedDayThisWeek + 1 ) ) / 7 );
            float TotalSchoolScale = 0f;
            float TotalSportScale = 0f;

            // Four sessions per day. Each adds its school and sport load to the day totals, and a
            // tennis session may also add surface training.
            for( int h = 0; h < 4; ++h )
            {
                CCoach.SHumanExtra.SJuniorTrainingSession s = e.TrainingSession[h];

                float SchoolScale = 1f;
                float SportScale = 1f;
                EJuniorActivity JuniorActivity = s.Activity; // default is s.Activity

                ETrainerSkill TrainerSkill = ETrainerSkill.e_TS_None;
                ECoachCenterEquipement Equipment1 = ECoachCenterEquipement.e_None;
                ECoachCenterEquipement Equipment2 = ECoachCenterEquipement.e_None;
                float ExtraTennisCoeff = 0f;
                bool forceDefaultEquipment = false;

                // A school session trains nothing. It costs no school scale and counts half a unit
                // of sport load.
                if( IsSchoolSession( h, CurrentHour ) )
                {
                    SchoolScale = 0f;
                    SportScale = 1f / 2f;
                }
                else
                {
                    // A forced rest session runs on a rest day, when Physical skill is zero, or
                    // after a new injury in this call when training while injured is not enabled.
                    if( RestDay || pb.Skill[(int)ESkill.e_Physical] == 0f || ( m_GotInjuredCount > InjuredCount && !TrainWhenInjured ) )
                    {
                        forceDefaultEquipment = true;
                        TrainerSkill = ETrainerSkill.e_TS_Physiotherapist;
                        Equipment1 = ECoachCenterEquipement.e_SpaCenter;
                    }
                    else
                    {
                        // This first switch only picks the trainer, the equipment and special
                        // scales. The actual skill training happens in the second switch below.
                        switch( s.Activity )
                        {
                        default:
                        {
                            break;
                        }

                        case EJuniorActivity.e_JA_Rest:
                        {
                            TrainerSkill = ETrainerSkill.e_TS_Physiotherapist;
                            forceDefaultEquipment = true;
                            Equipment1 = ECoachCenterEquipement.e_SpaCenter;
                            Equipment2 = ECoachCenterEquipement.e_SpaUpgrade_Luxuary;
                            break;
                        }

                        case EJuniorActivity.e_JA_BodyBuilding:
                        {
                            TrainerSkill = ETrainerSkill.e_TS_Physical;
                            Equipment1 = ECoachCenterEquipement.e_FitnessCenter;
                            break;
                        }

                        case EJuniorActivity.e_JA_PlaySoccer:
                        {
                            // Mathf.Lerp clamps its factor, so soccer weighs 2 at age 14 or
                            // younger and 1 from age 18. For example, age 16 gives 1.5.
                            SchoolScale = Mathf.Lerp( 2f, 1f, ( pb.GetCurrentAge( false ) - 14f ) / 4f );
                            SportScale = 1f / 2f;
                            break;
                        }
                        }
                    }

                    // The trainer multiplier applies only when a trainer skill was chosen above.
                    // Plain training sessions keep 1.
                    float TrainerBonus = TrainerSkill != ETrainerSkill.e_TS_None //
                        ? GetTrainerBonus( pb, TrainerSkill, EBasePoint.e_Scale ) //
                        : 1f;

                    // The bonuses of owned equipment are added together and then applied once as
                    // (1 + sum). For example, bonuses 0.2 and 0.1 multiply TrainerBonus by 1.3.
                    // Equipment the coach does not own adds nothing.
                    if( Equipment1 != ECoachCenterEquipement.e_None || Equipment2 != ECoachCenterEquipement.e_None )
                    {
                        float ExtraBonus = 0f;
                        if( c.Have( Equipment1 ) )
                        {
                            ExtraBonus = c.GetBonus( Equipment1, 0 );
                        }

                        if( c.Have( Equipment2 ) )
                        {
                            ExtraBonus += c.GetBonus( Equipment2, 0 );
                        }

                        TrainerBonus *= 1f + ExtraBonus;
                    }

                    // Rest path, reached by forced rest or by the Rest activity. It records 1.5
                    // rest and holiday hours, recovers 4.5 times the trainer bonus, and sets a
                    // small school load that the luxury spa can raise.
                    if( forceDefaultEquipment )
                    {
                        SportScale = 0f;
                        e.NbRestHourInLastDay += 1.5f;
                        e.NbHolidayHourThisWeek += 1.5f;
                        Rest( pb, 3f * 1.5f * TrainerBonus );

                        SchoolScale = 0.1f;
                        if( c.Have( ECoachCenterEquipement.e_SpaUpgrade_Luxuary ) )
                        {
                            SchoolScale *= 1f + c.GetBonus( ECoachCenterEquipement.e_SpaUpgrade_Luxuary, 1 );
                        }
                    }
                    else
                    {
                        // Runs only when the session is not a rest. A true flag on a call makes
                        // TrainJuniorSkill apply the matching trainer's bonus, and the last number
                        // is that skill's share of the session.
                        switch( JuniorActivity )
                        {
                        default:
                        {
                            break;
                        }

                        case EJuniorActivity.e_JA_Jogging:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Power, false, 0.10f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Consistency, false, 0.10f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Power, false, 0.10f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Consistency, false, 0.10f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Speed, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Stamina, true, 1.25f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Tonicity, true, 0.75f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Concentration, false, 0.10f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Focus, false, 0.05f );
                            break;
                        }

                        case EJuniorActivity.e_JA_BodyBuilding:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Power, false, 0.25f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Power, false, 0.25f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Strength, true, 1.00f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Reflexes, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Stamina, true, 0.20f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Tonicity, true, 0.25f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Concentration, false, 0.10f );
                            break;
                        }

                        case EJuniorActivity.e_JA_HitDrill_Serve:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Service_Power, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Service_Consistency, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Service_Precision, true, 0.50f );
                            break;
                        }

                        case EJuniorActivity.e_JA_HitDrill_Forehand:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Power, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Consistency, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Precision, true, 0.50f );
                            // A non-zero ExtraTennisCoeff later adds surface training of 5 times
                            // this value for the session.
                            ExtraTennisCoeff = 1.00f;
                            break;
                        }

                        case EJuniorActivity.e_JA_HitDrill_Backhand:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Power, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Consistency, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Precision, true, 0.50f );
                            ExtraTennisCoeff = 1.00f;
                            break;
                        }

                        case EJuniorActivity.e_JA_HitDrill_Rallies:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Power, true, 0.30f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Consistency, true, 0.30f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Forehand_Precision, true, 0.30f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Power, true, 0.30f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Consistency, true, 0.30f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Backhand_Precision, true, 0.30f );
                            ExtraTennisCoeff = 1.00f;
                            break;
                        }

                        case EJuniorActivity.e_JA_HitDrill_NetPlay:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_ForehandVolley, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_BackhandVolley, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_NetPresence, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Smash, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Reflexes, false, 0.15f );
                            ExtraTennisCoeff = 0.35f;
                            break;
                        }

                        case EJuniorActivity.e_JA_HitDrill_Special:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Return, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Lob, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Passing, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Dropshot, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Counter, true, 0.50f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Focus, true, 0.20f );
                            ExtraTennisCoeff = 1.25f;
                            break;
                        }

                        case EJuniorActivity.e_JA_PracticeMatch:
                        {
                            ExtraTennisCoeff = 1.00f;
                            // A practice match trains 10 skills drawn at random, weighted by the
                            // player's style.
                            TrainJuniorPractice( pb.TourNum, s );
                            break;
                        }

                        case EJuniorActivity.e_JA_Strategy:
                        {
                            // Strategy and MindShaping use up 1 point of the Strategy skill per
                            // session. With less than 1 point, nothing is used up and the session
                            // trains at half rate.
                            float Scale = 1f;
                            if( pb.Skill[(int)ESkill.e_Strategy] >= 1f )
                            {
                                pb.Skill[(int)ESkill.e_Strategy] -= 1f;
                            }
                            else
                            {
                                Scale *= 0.5f;
                            }

                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Tactic, true, Scale * 1.25f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Positioning, true, Scale * 0.75f );
                            break;
                        }

                        case EJuniorActivity.e_JA_MindShaping:
                        {
                            float Scale = 1f;
                            if( pb.Skill[(int)ESkill.e_Strategy] >= 1f )
                            {
                                pb.Skill[(int)ESkill.e_Strategy] -= 1f;
                            }
                            else
                            {
                                Scale *= 0.5f;
                            }

                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Concentration, true, Scale * 0.75f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Focus, true, Scale * 0.25f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_ColdBlood, true, Scale * 0.75f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Constancy, true, Scale * 0.75f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_SelfEsteem, true, Scale * 0.50f );
                            break;
                        }

                        case EJuniorActivity.e_JA_PlaySoccer:
                        {
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Stamina, false, 0.25f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Tonicity, false, 0.15f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Speed, false, 0.15f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Reflexes, false, 0.10f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_DoubleSpirit, false, 0.05f );
                            TrainJuniorSkill( pb.TourNum, s, ESkill.e_Focus, true, 0.10f );
                            break;
                        }
                        }
                    }
                }

                // School sessions and rest sessions also add here, so the day total always sums
                // four session loads.
                TotalSchoolScale += SchoolScale;
                TotalSportScale += SportScale;

                if( ExtraTennisCoeff != 0f )
                {
                    TrainSurface( pb, ExtraTennisCoeff * 5f, 1f );
                }
            }

            // The loads are spread over the six hours of the day. For example, four sessions at
            // sport 1 give 4/6 ≈ 0.667.
            TotalSportScale /= 6f;
            TotalSchoolScale /= 6f;

            float YearProportion = CGame.m_Tour.m_Global.DayOfYear / 365f;
            // Younger juniors tire more. The sport load is doubled at 14 and falls to normal at
            // 18, with the fraction of the current year added to the age. For example, age 15 half
            // way through the year gives t = 1.5/4 = 0.375, a multiplier of 1.625, and 0.667 ×
            // 1.625 ≈ 1.08.
            float HalfIndex = Mathf.Min( 1f, ( pb.GetCurrentAge( false ) - 14 + YearProportion ) / ( 18 - 14 ) );
            TotalSportScale *= Mathf.Lerp( 2f, 1f, HalfIndex );

            for( int hv = 0; hv < 6; ++hv )
            {
                // One fatigue tick per hour of the day. When a tick reports true and the injury is
                // not fully disabling, the injured menu is queued.
                if( TrainTiredNess( pb, TotalSportScale, TotalSchoolScale ) && NbHour >= 6 && e.InjuryMaxIncapicity < 1f )
                {
                    WaitForMenu( EMenu.e_Menu_Injured, -1, -1, pb.TourNum, 2f, 0f );
                    // Read again each time the menu is queued. When true, the forced rest after a
                    // new injury is skipped for the rest of this call.
                    TrainWhenInjured = CToo.m_Ini.GetBool( "WT_Intern", "TrainWhenInjured", false );
                }
            }

            ++e.NbTrainedDayThisWeek;
            NbHour -= 6; // check finished training hours
            ++CurrentHour;
        }

        // Each leftover hour below a full day becomes a rest hour with physiotherapist-scaled
        // recovery and a fatigue tick with zero load.
        for( int hv = 0; hv < NbHour; ++hv )
        {
            e.NbRestHourInLastDay += 1.0f;
            e.NbHolidayHourThisWeek += 1.0f;
            Rest( pb, 3f * GetTrainerBonus( pb, ETrainerSkill.e_TS_Physiotherapist, EBasePoint.e_Scale ) );
            TrainTiredNess( pb, 0f, 0f );
        }
    }

    // --
    internal float GetTheoreticalPotential( CPlayerBnk pb, ESkill SkillNum )
    {
        // Starts from the player's maximum potential for the skill and caps it with a curve that
        // rises with age from m_MaxPotentialAt14 to 100.
        float ResValue = pb.GetPotential( SkillNum, CPlayerBnk.EPotentialMode.e_PM_MaxPotential );

        // Early bloomers reach the full cap sooner. For example, EarlyBloomer 100 gives MaxAge 16,
        // and talent 0 gives 18.
        int MaxAge = 18 - Mathf.RoundToInt( 2 * pb.Talent[(int)ETalent.e_FE_EarlyBloomer] * 0.01f );
        float YearProportion = m_Global.DayOfYear / 365f;
        // The cap reaches 100 half a year before MaxAge. For example, MaxAge 18 at age 15 on day 0
        // gives 1/3.5 ≈ 0.29 of the way from m_MaxPotentialAt14 to 100. Lerp clamps negative
        // factors for ages below 14.
        float HalfIndex = Mathf.Min( 1f, ( pb.GetCurrentAge( false ) - 14 + YearProportion ) / ( MaxAge - 14 - 0.5f ) );

        ResValue = Mathf.Min( ResValue, Mathf.Lerp( m_MaxPotentialAt14, 100f, HalfIndex ) );

        return ResValue;
    }

    // --
    internal void TrainJuniorSkill( int PlayerNum, CCoach.SHumanExtra.SJuniorTrainingSession Session, ESkill SkillNum, bool HandleTrainerBonus, float Scale )
    {
        // Builds a scale from several multipliers and then makes two moves. It moves the skill
        // toward a target above its current potential, and it moves the trained potential toward
        // the age-capped theoretical potential. Forehand and backhand work also shift TopSpin
        // toward its goal.
        SPlayerTour p = GetPlayerTour( PlayerNum );
        CPlayerBnk pb = CGame.m_Tour.GetPlayerBnk( PlayerNum );
        float ExtraReflexScale = 0f;
        CCoach.SHumanExtra e = GetHumanExtra( p );

        // train SkilLGroup force to also train the group leader skill (more effective)
        switch( SkillNum )
        {
        default:
        {
            break;
        }

        // These three skills also train Reflexes at half their final scale through the recursive
        // call at the end. Reflexes itself gets no extra scale, so the recursion is one level
        // deep.
        case ESkill.e_Return:
        case ESkill.e_Passing:
        case ESkill.e_NetPresence:
        {
            ExtraReflexScale = 0.50f;
            break;
        }
        }

        // Skills in this enum range keep their full rate while the player is injured.
        if( SkillNum >= ESkill.e_Declic && SkillNum <= ESkill.e_BackhandVolley )
        {
            // do nothing
        }
        else if( e.IsInjured() )
        {
            Scale *= e.GetInjuryTrainScaling();
        }

        // Skills from Forehand_Power to TopSpin in enum order lose rate with the player's old-age
        // coefficient.
        if( SkillNum >= ESkill.e_Forehand_Power && SkillNum <= ESkill.e_TopSpin )
        {
            Scale *= 1f - m_TrainTechnicSkillOldAgeDrop * pb.OldAgeCoeff;
        }

        if( HandleTrainerBonus )
        {
            Scale *= GetTrainerBonus( pb, PlayerSkillToTrainerSkill( SkillNum ), EBasePoint.e_Scale );
        }

        // With a power, consistency or precision goal, the matching stroke attributes train at
        // double rate and the other two at half rate. Skills outside these nine are not affected.
        if( Session.SkillGoal != EJuniorSkillGoal.e_JSG_Equilibrium )
        {
            switch( SkillNum )
            {
            default:
            {
                break;
            }

            case ESkill.e_Forehand_Power:
            case ESkill.e_Backhand_Power:
            case ESkill.e_Service_Power:
            {
                Scale *= Session.SkillGoal == EJuniorSkillGoal.e_JSG_Power ? 2f : 0.5f;
                break;
            }

            case ESkill.e_Forehand_Consistency:
            case ESkill.e_Backhand_Consistency:
            case ESkill.e_Service_Consistency:
            {
                Scale *= Session.SkillGoal == EJuniorSkillGoal.e_JSG_Consistency ? 2f : 0.5f;
                break;
            }

            case ESkill.e_Forehand_Precision:
            case ESkill.e_Backhand_Precision:
            case ESkill.e_Service_Precision:
            {
                Scale *= Session.SkillGoal == EJuniorSkillGoal.e_JSG_Precision ? 2f : 0.5f;
                break;
            }
            }
        }

        // Self-esteem scales the rate from 0.95 at 0 to 1.10 at 100. For example, 50 gives 1.025.
        Scale *= Mathf.Lerp( 0.95f, 1.10f, pb.Skill[(int)ESkill.e_SelfEsteem] * 0.01f );

        // The target is the normal potential plus AddTalent, capped at 105. The gap therefore
        // stays positive even when the skill is at its potential.
        float CstVal = pb.GetPotential( SkillNum, CPlayerBnk.EPotentialMode.e_PM_Normal );

        float PowSkill = CToo.m_Ini.GetFloat( "WT_JuniorTraining", "PowSkill", 0.25f );
        float AddTalent = CToo.m_Ini.GetFloat( "WT_JuniorTraining", "AddTalent", 25f );
        // The ini key depends on the difficulty level through m_MulSkillDiff. The default rate is
        // 0.35 before scaling.
        float SpeedTraining = CToo.m_Ini.GetFloat( "WT_JuniorTraining", m_MulSkillDiff[m_Global.Difficulty], 0.35f ) * Scale;

        float NormPowSkill = PowSkill;
        // Technical talent raises the exponent for the skill step only. For example, talent 100
        // gives ×1.05. NormPowSkill keeps the plain exponent for the potential step.
        PowSkill *= 1f + pb.Talent[(int)ETalent.e_FE_Technical] / 2000f;
        CstVal = Mathf.Min( 105f, CstVal + AddTalent );

        float InvTrainScale = SpeedTraining;
        // The training goal trades one kind of growth for the other. A skill goal gives 1.5× skill
        // and 0.5× potential speed, and a potential goal gives the reverse. Any other goal leaves
        // both equal.
        switch( Session.TrainingGoal )
        {
        default:
        {
            break;
        }

        case EJuniorTrainingGoal.e_JTG_Skill:
        {
            SpeedTraining *= 1.50f;
            InvTrainScale *= 0.50f;
            break;
        }

        case EJuniorTrainingGoal.e_JTG_Potential:
        {
            SpeedTraining *= 0.50f;
            InvTrainScale *= 1.50f;
            break;
        }
        }

        float DiffStep = CstVal - pb.Skill[(int)SkillNum];
        // The step comes from the gap to the target through CMath.PowMin, times the training
        // speed. The skill never goes above 100.
        float UpStep = CMath.PowMin( DiffStep, PowSkill, 0.10f ) * SpeedTraining;
        pb.Skill[(int)SkillNum] = Mathf.Min( pb.Skill[(int)SkillNum] + UpStep, 100f );

        CstVal = GetTheoreticalPotential( pb, SkillNum );

        // The trained potential may rise to halfway between the theoretical potential and 100, not
        // just to the theoretical potential. For example, a cap of 80 allows up to 90.
        float MinCstVal = Mathf.Lerp( CstVal, 100f, 1 / 2f );
        DiffStep = CstVal - e.TrainedPotential[(int)SkillNum];
        UpStep = CMath.PowMin( DiffStep, NormPowSkill, 0.5f ) * InvTrainScale * m_JuniorPotentialScale;

        e.TrainedPotential[(int)SkillNum] = Mathf.Min( e.TrainedPotential[(int)SkillNum] + UpStep, MinCstVal );

        // Forehand and backhand skills also move TopSpin toward the player's TopSpinGoal at 15% of
        // the speed. An upward move uses the gap to TopSpin's potential and stops at 100. A
        // downward move uses the current TopSpin value and stops at 0.
        if( SkillNum >= ESkill.e_Forehand_Power && SkillNum <= ESkill.e_Backhand_Precision )
        {
            if( e.TopSpinGoal > pb.Skill[(int)ESkill.e_TopSpin] )
            {
                CstVal = pb.GetPotential( ESkill.e_TopSpin, CPlayerBnk.EPotentialMode.e_PM_Normal );
                DiffStep = CstVal - pb.Skill[(int)ESkill.e_TopSpin];
                UpStep = CMath.PowMin( DiffStep, PowSkill, 0.10f ) * SpeedTraining * 0.15f;
                pb.Skill[(int)ESkill.e_TopSpin] = Mathf.Min( pb.Skill[(int)ESkill.e_TopSpin] + UpStep, 100f );
            }
            else if( e.TopSpinGoal < pb.Skill[(int)ESkill.e_TopSpin] )
            {
                DiffStep = pb.Skill[(int)ESkill.e_TopSpin];
                UpStep = CMath.PowMin( DiffStep, PowSkill, 0.10f ) * SpeedTraining * 0.15f;
                pb.Skill[(int)ESkill.e_TopSpin] = Mathf.Max( pb.Skill[(int)ESkill.e_TopSpin] - UpStep, 0f );
            }
        }

        if( ExtraReflexScale != 0f )
        {
            TrainJuniorSkill( pb.TourNum, Session, ESkill.e_Reflexes, false, Scale * ExtraReflexScale );
        }
    }

    // --
    internal void TrainJuniorPractice( int PlayerNum, CCoach.SHumanExtra.SJuniorTrainingSession Session, float Scale = 1f )
    {
        CPlayerBnk pb = CGame.m_Tour.GetPlayerBnk( PlayerNum );

        // Total weight over all skills that may be trained in a practice match. The weight of each
        // skill is the absolute style bonus.
        int SpreadBonus = 0;
        int i;
        for( i = 0; i < 42; ++i )
        {
            if( m_CanTrainInPracticeMatch[i] )
            {
                SpreadBonus += Mathf.Abs( m_BonusSkill[(int)pb.Style, i] );
            }
        }

        for( int Num = 0; Num < 10; ++Num )
        {
            // Weighted draw. The weights are subtracted in skill order until the value reaches
            // zero or below. For example, with weights 3 and 5 and a draw of 4, the first skill
            // leaves 1 and the second is chosen.
            int RandVal = TemRandom( SpreadBonus );

            for( i = 0; i < 42; ++i )
            {
                if( m_CanTrainInPracticeMatch[i] && m_BonusSkill[(int)pb.Style, i] != 0 )
                {
                    RandVal -= Mathf.Abs( m_BonusSkill[(int)pb.Style, i] );
                    if( RandVal <= 0 )
                    {
                        break;
                    }
                }
            }

            // The loop index is the skill number, so reaching 42 means no skill was chosen.
            CAssert.Check( i < 42, string.Empty );

            // Each of the 10 draws trains one skill without trainer bonus, scaled by 2.5 over the
            // base rest rate.
            TrainJuniorSkill( PlayerNum, Session, (ESkill)i, false, Scale * 2.5f / es_RestBaseRate );
        }
    }

    // --
    internal void TrainSchedule( int PlayerNum, int ScheduleNum, bool PartnerChosen )
    {
        // Runs the coach schedule that is stored in the human's extra data. Progress is kept as
        // step and hour-in-step, so an interrupted call resumes where it stopped.
        SPlayerTour p = GetPlayerTour( PlayerNum );

        if( p.Human == false )
        {
            return;
        }

        CCoach.SHumanExtra e = GetHumanExtra( p );

        // A non-negative number starts that schedule from its first step. A negative number
        // resumes the current schedule.
        if( ScheduleNum >= 0 )
        {
            e.CurrentSchedule = (sbyte)ScheduleNum;
            e.CurrentScheduleStep = e.CurrentScheduleHour = 0;
        }

        if( e.CurrentSchedule < 0 )
        {
            return;
        }

        CCoach c = m_Coach[p.CoachNum];
        CSchedule s = c.m_TrainingSchedule[e.CurrentSchedule];
        if( e.CurrentScheduleStep >= s.m_NbStep )
        {
            e.CurrentSchedule = -1;
            return;
        }

        // Keeps going while the player has training hours, or until the schedule ends.
        while( p.NbTrainingHour > 0 )
        {
            CSchedule.SStep st = s.m_Step[e.CurrentScheduleStep];
            // Hours for this pass are the available hours, limited to what remains of the step.
            // For example, a 4-hour step with 1 hour done and 10 available gives 3.
            int NbHour = Mathf.Min( p.NbTrainingHour, st.NbHour - e.CurrentScheduleHour );

            if( st.Mode == ETrainingKind.e_Practice )
            {
                int PartnerNum = -1;
                if( PartnerChosen == false )
                {
                    // The step and hour are not advanced before returning, so calling again after
                    // the partner choice reruns this same practice step.
                    CMenu Menu = SetMenu( "TrainPartner", false );
                    if( Menu != null )
                    {
                        Menu.m_ParamSet.SetValue( 0, 1 );
                        return; // wait for choice...
                    }
                }
                else
                {
                    // The chosen partner is read from the ini. A value of -1 means no partner.
                    PartnerNum = CToo.m_Ini.GetInt( "WT_Intern", "Partner", 0, true );
                }

                if( PartnerNum != -1 )
                {
                    // A non-negative PartnerHour caps the practice hours.
                    int PartnerHour = CToo.m_Ini.GetInt( "WT_Intern", "PartnerHour", 0, true );
                    if( PartnerHour >= 0 )
                    {
                        NbHour = Mathf.Min( PartnerHour, NbHour );
                    }

                    TrainPractise( PlayerNum, PartnerNum, NbHour ); // train practise this day
                }
                else
                {
                    // With no partner, the rest of the practice step counts as done without
                    // training.
                    NbHour = st.NbHour - e.CurrentScheduleHour;
                }
            }
            else
            {
                // When no trainer is available, nothing is trained, but the hours still count
                // toward the step below.
                if( TrainerAvailable( PlayerNum, st.Mode, (short)st.Num ) )
                {
                    if( st.Mode == ETrainingKind.e_Normal )
                    {
                        TrainSkill( PlayerNum, (ESkill)st.Num, NbHour, 1f, ETrainingMode.e_Normal );
                    }
                    else if( st.Mode == ETrainingKind.e_Body )
                    {
                        TrainBody( PlayerNum, (ETraining)st.Num, NbHour );
                    }
                    else if( st.Mode == ETrainingKind.e_Mental )
                    {
                        TrainMental( PlayerNum, (ESkill)st.Num, NbHour );
                    }
                    else if( st.Mode == ETrainingKind.e_Bundle )
                    {
                        TrainBundle( PlayerNum, (ETraining)st.Num, NbHour );
                    }
                }
            }

            // A completed step resets the hour counter and moves to the next step. After the last
            // step the schedule is cleared to -1 and the loop stops.
            e.CurrentScheduleHour += (sbyte)NbHour;
            if( e.CurrentScheduleHour >= st.NbHour )
            {
                e.CurrentScheduleHour = 0;
                ++e.CurrentScheduleStep;
                if( e.CurrentScheduleStep >= s.m_NbStep )
                {
                    e.CurrentSchedule = -1;
                    break;
                }
            }
        }
    }

    // --
    internal void SetScheduleIni( SPlayerTour p, CTooIni.CSection pSection = null )
    {
        // Writes the current schedule's progress, as hours done and hours left, plus the schedule
        // number into the player's ini section. An out-of-range step clears the schedule first.
        CCoach.SHumanExtra e = GetHumanExtra( p );

        if( pSection == null )
        {
            // The default section is numbered from 1 for each human player.
            string SectionName = "WorldTour_p" + ( p.HumanNum + 1 );
            pSection = CToo.m_Ini.FindSection( SectionName, true, true );
        }

        if( e.CurrentSchedule != -1 )
        {
            CCoach c = m_Coach[p.CoachNum];
            CSchedule s = c.m_TrainingSchedule[e.CurrentSchedule];

            if( e.CurrentScheduleStep < s.m_NbStep )
            {
                // Hours done are all earlier steps plus the hours of the current step. For
                // example, steps of 4, 6 and 2 hours at step 1, hour 2 give 4 + 2 = 6.
                int CurrentHour = 0;
                for( int Num = 0; Num < e.CurrentScheduleStep; ++Num )
                {
                    CurrentHour += s.m_Step[Num].NbHour;
                }

                CurrentHour += e.CurrentScheduleHour;

                pSection.SetValue( "ScheduleNbHourDone", CurrentHour, CToo.m_Ini );

                // Hours left are all remaining steps minus the hours already done in the current
                // step. For the same example, -2 + 6 + 2 = 6.
                CurrentHour = -e.CurrentScheduleHour;
                for( int Num = e.CurrentScheduleStep; Num < s.m_NbStep; ++Num )
                {
                    CurrentHour += s.m_Step[Num].NbHour;
                }

                pSection.SetValue( "ScheduleNbHourLeft", CurrentHour, CToo.m_Ini );
            }
            else
            {
                e.CurrentSchedule = -1;
            }
        }

        pSection.SetValue( "SchedulePlaying", e.CurrentSchedule, CToo.m_Ini );
    }

    // --
    internal void GiveTrainingHourForDay( SPlayerTour p, int NbDay, bool Reset = false )
    {
        // Each day grants 6 training hours, stored in an sbyte. Reset drops the hours left from
        // before.
        if( Reset )
        {
            p.NbTrainingHour = 0;
        }

        p.NbTrainingHour += (sbyte)( NbDay * 6 );

        if( p.Human )
        {
            CPlayerBnk pb = GetPlayerBnk( p.TourNum );
            // Human players aged 22 or less with the DeterminedOld talent take two fatigue ticks
            // of half a sport load for each granted day.
            if( pb.Talent[(int)ETalent.e_FE_DeterminedOld] != 0f && pb.GetCurrentAge( false ) <= 22 )
            {
                for( int Num = 0; Num < ( NbDay * 2 ); ++Num )
                {
                    TrainTiredNess( pb, .5f, 0f );
                }
            }
        }
    }

    // --
    internal static int BeautifulNumber( int Num, int NbDigit = 2, int Mod = 1 )
    {
        // Rounds Num up to NbDigit significant digits and then up to a multiple of Mod at that
        // magnitude. For example, 12345 has 5 digits, so Div is 1000 and the result is 13 × 1000 =
        // 13000. With Mod 5 the result is 3 × 5000 = 15000. Numbers with NbDigit digits or fewer
        // are unchanged when Mod is 1.
        int NewDigit = (int)Mathf.Log10( Num ) + 1;
        NewDigit = Mathf.Max( 0, NewDigit - NbDigit );
        int Div = (int)Mathf.Pow( 10f, NewDigit );
        Num = ( Num + Div - 1 ) / Div;
        Num = ( Num + Mod - 1 ) / Mod;
        Num *= Div * Mod;
        return Num;
    }

    // --
    internal void PlayerEarntMoney( SPlayerTour p, int Money, int TrnCategory = -1, bool Qualif = true )
    {
        // Splits income for humans only. Tax comes from the gross amount, the coach's percentage
        // comes from what is left after tax, and the rest is added to the player's cash as profit.
        // For example, 1000 with 20% tax and a 10% coach share gives 200 tax, 80 to the coach and
        // 720 to the player.
        if( p.Human == false )
        {
            return;
        }

        CCoach.SHumanExtra e = GetHumanExtra( p );
        CCoach c = m_Coach[p.CoachNum];

        int Cash;
        if( TrnCategory != -1 ) // taxes dependent upon category for tournament
        {
            SCategory Ctg = m_Category[TrnCategory];
            // Tournament tax uses the category's rate, picked by index 1 when Qualif is true and 0
            // otherwise. Without a category, the sponsor tax rate is used.
            Cash = (int)( Money * Ctg.Taxes[Qualif ? 1 : 0] / 100f );
            e.Accounting[0, (int)EMoney.e_MA_PlayEarning] += Money;
        }
        else // sponsor
        {
            Cash = (int)( Money * e.SponsorTaxes / 100f );
            e.Accounting[0, (int)EMoney.e_MA_SponsorEarning] += Money;
        }

        e.Accounting[0, (int)EMoney.e_MA_Taxes] -= Cash;
        Money -= Cash;
        Cash = Mathf.RoundToInt( Money * e.PercentForCoach / 100f );
        e.Accounting[0, (int)EMoney.e_MA_PayCoach] -= Cash;
        c.m_Cash += Cash;
        Money -= Cash;

        // Pay takes a cost, so a negative price adds the net income to cash.
        Pay( e, EMoney.e_MA_Profit, -Money );
    }

    // --
    internal void Pay( CCoach.SHumanExtra Extra, EMoney Entry, int Price )
    {
        // Positive prices are costs and negative prices are gains. Profit bookings stay out of the
        // Total entry.
        Extra.Cash -= Price;
        Extra.Accounting[0, (int)Entry] -= Price; // -Price becasue Price has a minus

        if( Entry != EMoney.e_MA_Profit )
        {
            Extra.Accounting[0, (int)EMoney.e_MA_Total] -= Price;
        }
    }

    // --
    internal void UpdateAccounting( int PlayerNum )
    {
        SPlayerTour p = GetPlayerTour( PlayerNum );
        CPlayerBnk pb = GetPlayerBnk( PlayerNum );
        CCoach.SHumanExtra e = GetHumanExtra( p );

        int Cash;
        // Rate is the better of the position in the first competition and 1.5 × the second
        // position + 100. For example, 300 and 50 give min(300, 175) = 175. The costs below divide
        // by Rate, so better-ranked players pay more.
        int Rate = Mathf.Min( p.Compet[0].Rank[0][0].Pos, (int)( p.Compet[1].Rank[0][0].Pos * 1.5f ) + 100 );

        float Scale = pb.IsJunior() ? m_JuniorExpenseMul : 1f;

        // Equipment is charged unless an active sponsor deal gives free equipment. The amount is
        // rounded up to two significant digits.
        if( e.Sponsor == -1 || e.SponsorNbWeek == 0
            || m_Sponsor[(int)e.Sponsor].Advantage != SSponsor.EAdvantage.e_Advantage_FreeEquipment )
        {
            Cash = (int)( m_EquipmentMul / ( Rate + m_EquipmentAdd ) );
            Pay( e, EMoney.e_MA_Equipment, BeautifulNumber( Cash, 2, 1 ) );
        }

        Cash = (int)( Scale * m_BasicNeedsMul / ( Rate + m_BasicNeedsAdd ) );
        Pay( e, EMoney.e_MA_BasicNeeds, Cash );

        // An overdraft costs a fee proportional to the debt, plus a fixed minimum.
        if( e.Cash < 0 )
        {
            Pay( e, EMoney.e_MA_BankAgio, (int)( -e.Cash * m_BankAgio + es_MinSat ) );
        }

        // leisure money
        Cash = (int)( Scale * m_LeisureMul / ( Rate + m_LeisureAdd ) );

        // le leisure est plafonné
        if( Cash != 0 && Cash > e.Cash )
        {
            // Leisure spending is capped when it is more than the cash on hand. Juniors spend half
            // the amount.
            if( pb.IsJunior() )
            {
                Cash /= 2;
            }
            else
            {
                int AvailableCash = Mathf.Max( e.Cash, 0 );
                // Adults spend only the non-negative cash left, and the unpaid share adds to the
                // poverty count. For example, 1000 wanted and 250 held gives 0.75.
                float PoorIndex = 1 - AvailableCash / (float)Cash;
                Cash = AvailableCash;
                e.NbPoorWeek += PoorIndex;
            }
        }
        else
        {
            // Otherwise at least 1% of this period's Total is spent, but never more than the cash.
            Cash = Mathf.Min( e.Cash, Mathf.Max( Cash, (int)( e.Accounting[0, (int)EMoney.e_MA_Total] * 0.01f ) ) );
        }

        Pay( e, EMoney.e_MA_Leisure, Cash );

        // Row 0 holds the current period, row 1 a copy of the last period, row 2 the running sum
        // and row 3 plus the year index the sum for each year. Row 0 is emptied for the next
        // period.
        for( int Num = 0; Num < 13; ++Num )
        {
            int PrevOp = e.Accounting[0, Num];
            e.Accounting[2, Num] += PrevOp;
            e.Accounting[3 + m_Global.YearIndex, Num] += PrevOp;
            e.Accounting[1, Num] = PrevOp;
            e.Accounting[0, Num] = 0;
        }
    }
}
