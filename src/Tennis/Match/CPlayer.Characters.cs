/*
 * Holds the static lookup tables and tuning numbers that every CPlayer instance reads. These map
 * an animation index to a skill, a stat and a name, and give per-style and per-level coefficients,
 * input and strike-control tables, bone settings and racket reference data. There are no methods,
 * so the tables are linked only by shared index orders: style tables have nine entries in the
 * order eaGeneric to eaPushingPlayer, and level tables have seven entries for levels 1 to 7.
 * Because every field is static, each scratch object (strike contexts, sprite-state backups,
 * racket buffers, ball curves) is one copy shared by all players, and its contents last only until
 * the next write. Static initializers in one file run in textual order, and the derived
 * round-stress and preparation-remap values depend on that order.
 */
using UnityEngine;

partial class CPlayer : CSkinEntity
{

	#region Animation2Skill
	/// <summary>
	/// Maps an animation index to its base skill, using the order of the first twelve names in
	/// m_AllAnimName. Index 11 (Forehand_Acc) folds back to e_Forehand. With twelve entries, only
	/// indexes 0 to 11 can be looked up here.
	/// </summary>
	internal static EBaseSkill[] m_Anim2sk = {
		EBaseSkill.e_Forehand,		// 0 - Forehand
		EBaseSkill.e_Forehand,		// 1 - Forehand-2H
		EBaseSkill.e_Forehand,		// 2 - Forehand-Slice
		EBaseSkill.e_Backhand,		// 3 - Backhand-1H
		EBaseSkill.e_Backhand,		// 4 - Backhand-2H
		EBaseSkill.e_Backhand,		// 5 - Backhand-Slice
		EBaseSkill.e_Smash,			// 6 - Smash
		EBaseSkill.e_Smash,			// 7 - SmashBH
		EBaseSkill.e_Service,		// 8 - Service
		EBaseSkill.e_VolleyFH,		// 9 - VolleyFH
		EBaseSkill.e_VolleyBH,		// 10 - VolleyBH
		EBaseSkill.e_Forehand,		// 11 - Forehand_Acc
	};
	#endregion

	#region Animation2Shot
	/// <summary>
	/// Same index order as m_Anim2sk, but with a thirteenth entry. Index 8 (Service) gives
	/// e_1stService, and index 12, the Forehand-2H_Acc slot, is reused to return e_2ndService, so
	/// the two serves map to different stats.
	/// </summary>
	internal static EStrikeStat[] m_Anim2stat = {
		EStrikeStat.e_ForeHand,			// 0 - Forehand
		EStrikeStat.e_ForeHand,			// 1 - Forehand-2H
		EStrikeStat.e_ForeHand,			// 2 - Forehand-Slice
		EStrikeStat.e_Backhand,			// 3 - Backhand-1H
		EStrikeStat.e_Backhand,			// 4 - Backhand-2H
		EStrikeStat.e_Backhand,			// 5 - Backhand-Slice
		EStrikeStat.e_Smash,			// 6 - Smash
		EStrikeStat.e_Smash,			// 7 - SmashBH
		EStrikeStat.e_1stService,		// 8 - Service
		EStrikeStat.e_VolleyFH,			// 9 - VolleyFH
		EStrikeStat.e_VolleyBH,			// 10 - VolleyBH
		EStrikeStat.e_ForeHand,			// 11 - Forehand_Acc
		EStrikeStat.e_2ndService,		// 12 - Forehand-2H_Acc -> 2nd Service
	};
	#endregion

	#region SkillName
	/// <summary>
	/// Display strings in the EBaseSkill order given by the trailing tags, seven in all.
	/// m_SkillToSimpleSkill and m_SimpleScale also have seven rows in this same order, ending with
	/// the "Form" group.
	/// </summary>
	internal static string[] m_SkillName = {
		"Forehand",			// e_Forehand
		"Backhand",			// e_Backhand
		"VolleyFH",			// e_VolleyFH
		"VolleyBH",			// e_VolleyBH
		"Service",			// e_Service
		"Smash",			// e_Smash
		"Form",				// e_OverallForm
	};
	#endregion

	#region StyleDependencies
	/// <summary>
	/// Base net-aversion value for each of the nine styles, looked up by style index. Tactician and
	/// fighter have the lowest value here (50), and generic and serve-volleyer the highest (250).
	/// </summary>
	internal static int[] m_StyleToNetAversionBase = {
		250,     //eaGeneric
		250,	//eaServeVolleyer
		150,	//eaStickToBaseline
		100,	//eaAllrounder
		50,		//eaTactician
		50,		//eaFighter
		200,	//eaOneAndAHalfHander
		125,	//eaCounterPuncher
		225,	//eaPushingPlayer
	};

	/// <summary>
	/// Companion per-style values to m_StyleToNetAversionBase, with the same nine-style order. The
	/// fighter pairs the lowest base (50) with the highest value here (250). Both arrays are
	/// internal and not readonly, so code elsewhere in the assembly can overwrite entries at run
	/// time.
	/// </summary>
	internal static int[] m_StyleToNetAversionRand = {
		200,		//eaGeneric
		175,		//eaServeVolleyer
		150,	//eaStickToBaseline
		100,	//eaAllrounder
		50,		//eaTactician
		250,	//eaFighter
		200,	//eaOneAndAHalfHander
		125,	//eaCounterPuncher
		200,	//eaPushingPlayer
	};
	#endregion

	/// <summary>
	/// Pc(n) reads as n hundredths, as this trailing comment shows: 250 gives 2.5 m, so Pc(100) is
	/// one unit.
	/// </summary>
	internal static CTooFloat m_SweetSpotRadius = CTF.Pc(250);    // Sweet spot is 2.5m from the player
	/// <summary>
	/// Scale of 0.05, against 1.0 for the elite variant on the next line.
	/// </summary>
	internal static CTooFloat m_SweetSpotScale = CTF.Pc(5);
	internal static CTooFloat m_EliteSweetSpotScale = CTF.Pc(100);
	internal static CTooFloat m_BallDifficultyScaleForVolley = CTF.Pc(100);
	/// <summary>
	/// A factor of 0.85. Being static and not readonly, it can be reassigned at run time.
	/// </summary>
	internal static CTooFloat m_WtaServeSpeedCoeff = CTF.Pc(85);
	/// <summary>
	/// The CPU-simulation ball difficulty is scaled up (1.25), while precision on the next line is
	/// scaled down (0.90).
	/// </summary>
	internal static CTooFloat m_CpuSimuBallDifficultyScale = CTF.Pc(125);
	internal static CTooFloat m_CpuSimuPrecisionScale = CTF.Pc(90);
	/// <summary>
	/// Default of 0.25.
	/// </summary>
	internal static CTooFloat m_DefaultTiredBreath = CTF.Pc(25);


	#region Masteries
	/// <summary>
	/// Ten elements that start at CTooFloat's default value. Nothing in this file assigns them.
	/// </summary>
	internal static CTooFloat[] m_VolleyTrainingBonus = new CTooFloat[10];
	#endregion

	#region Geometry
	/// <summary>
	/// Forty-three elements, left at the default value by this file.
	/// </summary>
	internal static CTooFloat[] m_BonusGround = new CTooFloat[43];
	#endregion

	#region Stress
	/// <summary>
	/// Per base-stat coefficient with 42 entries; only the first 18 carry stat tags. The three
	/// power stats (forehand, backhand, service) get Pc(30) = 0.3, while consistency, precision and
	/// the physical stats get 1. The untagged tail mixes 0 and 1.
	/// </summary>
	internal static CTooFloat[] m_SkillToStress = {
		CTF.Pc( 30 ),			// eBaseStat_Forehand_Power,
		(CTooFloat)1,			// eBaseStat_Forehand_Consistency,
		(CTooFloat)1,			// eBaseStat_Forehand_Precision,
		CTF.Pc( 30 ),			// eBaseStat_Backhand_Power,
		(CTooFloat)1,			// eBaseStat_Backhand_Consistency,
		(CTooFloat)1,			// eBaseStat_Backhand_Precision,
		CTF.Pc( 30 ),			// eBaseStat_Service_Power,
		(CTooFloat)1,			// eBaseStat_Service_Consistency,
		(CTooFloat)1,			// eBaseStat_Service_Precision,
		(CTooFloat)1,			// eBaseStat_Speed,
		(CTooFloat)1,			// eBaseStat_Tonicity,
		(CTooFloat)1,			// eBaseStat_Stamina,
		(CTooFloat)1,			// eBaseStat_Focus,
		(CTooFloat)1,			// eBaseStat_NetPresence,
		(CTooFloat)1,			// eBaseStat_Reflexes,
		(CTooFloat)1,			// eBaseStat_ForehandVolley,
		(CTooFloat)1,			// eBaseStat_BackhandVolley,
		(CTooFloat)1,			// eBaseStat_Smash,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
	};
	#endregion

	#region Surface
	/// <summary>
	/// Same 42-entry base-stat layout as m_SkillToStress. Here forehand and backhand power are 0.5,
	/// and all three service stats are 0, where the stress table gives them 0.3, 1 and 1. Several
	/// untagged tail entries are 0.5 rather than 0 or 1.
	/// </summary>
	internal static CTooFloat[] m_SkillToSurface = {
		CTF.Pc( 50 ),			// eBaseStat_Forehand_Power,
		(CTooFloat)1,			// eBaseStat_Forehand_Consistency,
		(CTooFloat)1,			// eBaseStat_Forehand_Precision,
		CTF.Pc( 50 ),			// eBaseStat_Backhand_Power,
		(CTooFloat)1,			// eBaseStat_Backhand_Consistency,
		(CTooFloat)1,			// eBaseStat_Backhand_Precision,
		(CTooFloat)0,			// eBaseStat_Service_Power,
		(CTooFloat)0,			// eBaseStat_Service_Consistency,
		(CTooFloat)0,			// eBaseStat_Service_Precision,
		(CTooFloat)1,			// eBaseStat_Speed,
		(CTooFloat)1,			// eBaseStat_Tonicity,
		(CTooFloat)1,			// eBaseStat_Stamina,
		(CTooFloat)1,			// eBaseStat_Focus,
		(CTooFloat)1,			// eBaseStat_NetPresence,
		(CTooFloat)1,			// eBaseStat_Reflexes,
		(CTooFloat)1,			// eBaseStat_ForehandVolley,
		(CTooFloat)1,			// eBaseStat_BackhandVolley,
		(CTooFloat)1,			// eBaseStat_Smash,
		(CTooFloat)0,
		CTF.Pc( 50 ),
		(CTooFloat)0,
		CTF.Pc( 50 ),
		CTF.Pc( 50 ),
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		CTF.Pc( 50 ),
		CTF.Pc( 50 ),
		(CTooFloat)0,
		CTF.Pc( 50 ),
		CTF.Pc( 50 ),
		CTF.Pc( 50 ),
		CTF.Pc( 50 ),
		CTF.Pc( 50 ),
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
	};
	#endregion

	#region Injury
	/// <summary>
	/// Same 42-entry layout. Forehand and backhand power are 0.5, and every service stat is 1,
	/// unlike m_SkillToSurface. The untagged tail holds one 0.5 among its 0 and 1 values.
	/// </summary>
	internal static CTooFloat[] m_SkillToInjury = {
		CTF.Pc( 50 ),			// eBaseStat_Forehand_Power,
		(CTooFloat)1,			// eBaseStat_Forehand_Consistency,
		(CTooFloat)1,			// eBaseStat_Forehand_Precision,
		CTF.Pc( 50 ),			// eBaseStat_Backhand_Power,
		(CTooFloat)1,			// eBaseStat_Backhand_Consistency,
		(CTooFloat)1,			// eBaseStat_Backhand_Precision,
		(CTooFloat)1,			// eBaseStat_Service_Power,
		(CTooFloat)1,			// eBaseStat_Service_Consistency,
		(CTooFloat)1,			// eBaseStat_Service_Precision,
		(CTooFloat)1,			// eBaseStat_Speed,
		(CTooFloat)1,			// eBaseStat_Tonicity,
		(CTooFloat)1,			// eBaseStat_Stamina,
		(CTooFloat)1,			// eBaseStat_Focus,
		(CTooFloat)1,			// eBaseStat_NetPresence,
		(CTooFloat)1,			// eBaseStat_Reflexes,
		(CTooFloat)1,			// eBaseStat_ForehandVolley,
		(CTooFloat)1,			// eBaseStat_BackhandVolley,
		(CTooFloat)1,			// eBaseStat_Smash,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		CTF.Pc( 50 ),
		(CTooFloat)0,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)1,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
		(CTooFloat)0,
	};
	#endregion
	#region BaseSkillDescription
	/// <summary>
	/// One strike context shared by every player because it is static. Any code that fills it
	/// overwrites what the previous caller left. m_TrySc is a separate instance.
	/// </summary>
	internal static SStrikeContext m_Sc = new SStrikeContext();

	/// <summary>
	/// Shared position object, default-constructed.
	/// </summary>
	internal static CPositionF m_Dg_Origin = new CPositionF();

	/// <summary>
	/// Twelve label strings. Positions 0 to 9 line up with the ten-entry strike tables further down
	/// (m_StrikeToJy, m_StrikeToFire and the safer-strike maps). Positions 10 and 11 are "--Max--"
	/// and "None".
	/// </summary>
	internal static string[] m_Dg_StrikeName = {
		"ShortStrike",	//EStrikeControl::e_ShortStrike
		"Normal",	//EStrikeControl::e_Normal
		"TopSpin",	//EStrikeControl::e_Normal
		"ShortAcceleration",	//EStrikeControl::e_ShortAcceleration
		"Acceleration",	//EStrikeControl::e_Acceleration
		"AttackLob",	//EStrikeControl::e_Acceleration
		"DropShot",		//EStrikeControl::e_Slice
		"Slice",		//EStrikeControl::e_Broken
		"DefenseLob",	//EStrikeControl::e_DefenseLob
		"SafeStrike",	//EStrikeControl::e_SafeStrike
		"--Max--",	//EStrikeControl::e_Max
		"None"
	};
	#endregion
	#region DefaultInputStrike
	// Direction of the stick with a strike button (m_Jy = -Axe * Side: forward is topspin, backward slice)
	internal static class gpAxee
	{
		/// <summary>
		/// Right and Back share the value -1, so an Axe value alone cannot tell them apart. Worked
		/// with the formula above: Axe = Back (-1) and Side = 1 give m_Jy = -(-1)*1 = 1, while Axe
		/// = Left (1) with the same side gives -1.
		/// </summary>
		internal const int None = 0, Left = 1, Right = -1, Back = -1;
	}
	/// <summary>
	/// Ten default bindings: indexes 0 to 2 are Power with no axis, Left and Right, 3 to 5 are
	/// Consistency, 6 to 8 are Precision, and 9 has no button with Back. The count of ten matches
	/// the ten-entry strike-control tables.
	/// </summary>
	internal static SInputStrike[] m_DefaultInputStrike = {
		new SInputStrike() { Button=EInputButton.Power, Axe=gpAxee.None },
		new SInputStrike() { Button=EInputButton.Power, Axe=gpAxee.Left },
		new SInputStrike() { Button=EInputButton.Power, Axe=gpAxee.Right },

		new SInputStrike() { Button=EInputButton.Consistency, Axe=gpAxee.None },
		new SInputStrike() { Button=EInputButton.Consistency, Axe=gpAxee.Left },
		new SInputStrike() { Button=EInputButton.Consistency, Axe=gpAxee.Right },

		new SInputStrike() { Button=EInputButton.Precision, Axe=gpAxee.None },
		new SInputStrike() { Button=EInputButton.Precision, Axe=gpAxee.Left },
		new SInputStrike() { Button=EInputButton.Precision, Axe=gpAxee.Right },

		new SInputStrike() { Button=EInputButton.None, Axe=gpAxee.Back }
	};
	#endregion
	#region MemberVariable
	/// <summary>
	/// Eleven rows of three numbers kept as strings, so they must be parsed before use. Rows 9 and
	/// 10 are tagged Brake and HighBackhand. Each row must keep exactly three strings, since the
	/// direction and max tables use the same row and component layout.
	/// </summary>
	private static readonly string[][] m_RacketHitBase = {	// Layout is a little twisted to help typo detection
		new string[] {
			"-65.7803",
			"-34.6453",
			"131.73",
		},
		new string[] {
			"-44.5788",
			"-17.8224",
			"99.9885",
		},
		new string[] {
			"-65.0118",
			"-31.2201",
			"100.098",
		},
		new string[] {
			"42.4627",
			"-49.0964",
			"114.626",
		},
		new string[] {
			"24.263",
			"-60.2925",
			"101.994",
		},
		new string[] {
			"46.1488",
			"-41.8517",
			"96.7927",
		},
		new string[] {
			"-1.04392",
			"12.3253",
			"248.186",
		},
		new string[] {
			"42.3808",
			"14.7707",
			"236.759",
		},
		new string[] {
			"-11.0298",
			"11.3529",
			"248.402",
		},
		new string[] {	// Brake
			"-80.7914",
			"-17.2079",
			"102.715",
		},
		new string[] {	// HighBackhand
			"61.9981",
			"-29.1293",
			"83.9115",
		},
	};
	/// <summary>
	/// Same eleven-row, three-component layout as m_RacketHitBase, with rows in the same order.
	/// Each triple has a length of about 1; row 0 gives 0.9238 + 0.0004 + 0.0758 ≈ 1.0000.
	/// </summary>
	private static readonly string[][] m_RacketHitDir = {	// Layout is a little twisted to help typo detection
		new string[] {
			"-0.961159",
			"-0.0204926",
			"0.275238",
		},
		new string[] {
			"-0.980362",
			"-0.0191536",
			"0.196266",
		},
		new string[] {
			"-0.99181",
			"0.0531197",
			"0.116158",
		},
		new string[] {
			"0.931271",
			"-0.0514946",
			"0.360672",
		},
		new string[] {
			"0.996029",
			"0.00434113",
			"0.0889435",
		},
		new string[] {
			"0.963271",
			"0.0155144",
			"0.268081",
		},
		new string[] {
			"0.195465",
			"-0.0546627",
			"0.979187",
		}, new string[] {
			"0.0566559",
			"0.0160561",
			"0.99826",
		},
		new string[] {
			"0.436414",
			"0.0193796",
			"0.899536",
		},
		new string[] {	// Brake
			"-0.995956",
			"-0.0708599",
			"0.0552521",
		},
		new string[] {	// HighBackhand
			"0.997765",
			"0.00580597",
			"0.0665436",
		},
	};

	/// <summary>
	/// Identical to m_RacketHitBase except for row 9 (Brake), so an edit to any other row must be
	/// made in both tables to keep them equal.
	/// </summary>
	private static readonly string[][] m_RacketMaxBase = {	// Layout is a little twisted to help typo detection
		new string[] {
			"-65.7803",
			"-34.6453",
			"131.73",
		},
		new string[] {
			"-44.5788",
			"-17.8224",
			"99.9885",
		},
		new string[] {
			"-65.0118",
			"-31.2201",
			"100.098",
		},
		new string[] {
			"42.4627",
			"-49.0964",
			"114.626",
		},
		new string[] {
			"24.263",
			"-60.2925",
			"101.994",
		},
		new string[] {
			"46.1488",
			"-41.8517",
			"96.7927",
		},
		new string[] {
			"-1.04392",
			"12.3253",
			"248.186",
		},
		new string[] {
			"42.3808",
			"14.7707",
			"236.759",
		},
		new string[] {
			"-11.0298",
			"11.3529",
			"248.402",
		},
		new string[] {	// Brake
			"-82.8796",
			"-9.50742",
			"103.421",
		},
		new string[] {	// HighBackhand
			"61.9981",
			"-29.1293",
			"83.9115",
		},
	};
	/// <summary>
	/// Identical to m_RacketHitDir except for row 9 (Brake); the other ten rows repeat that table
	/// exactly.
	/// </summary>
	private static readonly string[][] m_RacketMaxDir = {	// Layout is a little twisted to help typo detection
		new string[] {
			"-0.961159",
			"-0.0204926",
			"0.275238",
		},
		new string[] {
			"-0.980362",
			"-0.0191536",
			"0.196266",
		},
		new string[] {
			"-0.99181",
			"0.0531197",
			"0.116158",
		},
		new string[] {
			"0.931271",
			"-0.0514946",
			"0.360672",
		},
		new string[] {
			"0.996029",
			"0.00434113",
			"0.0889435",
		},
		new string[] {
			"0.963271",
			"0.0155144",
			"0.268081",
		},
		new string[] {
			"0.195465",
			"-0.0546627",
			"0.979187",
		}, new string[] {
			"0.0566559",
			"0.0160561",
			"0.99826",
		},
		new string[] {
			"0.436414",
			"0.0193796",
			"0.899536",
		},
		new string[] {	// Brake
			"-0.991364",
			"0.0716486",
			"0.109856",
		},
		new string[] {	// HighBackhand
			"0.997765",
			"0.00580597",
			"0.0665436",
		},
	};

	/// <summary>
	/// Static, so one backup sprite state serves every player, and a second save overwrites the
	/// first before it is restored.
	/// </summary>
	private static CSpriteState m_AnimStateBak = new CSpriteState();
	/// <summary>
	/// Shared leg-animation counterpart to m_AnimStateBak, with the same single-copy behaviour.
	/// </summary>
	private static CSpriteState m_LegAnimStateBak = new CSpriteState();
	#endregion

	#region Animation
	/// <summary>
	/// Fifty-four animation names in eLa order. Indexes 13, 16 and 19 (the two accelerate clones
	/// and ServeAccelerate) hold null, so a lookup there yields no name. Only indexes 0 to 40
	/// (Forehand to VictoryGreat) have matching rows in m_AnimToCustom and m_AnimList; the judge
	/// and crowd names at 41 to 53 have none.
	/// </summary>
	internal static readonly string[] m_AllAnimName = {
		"Forehand",						//eLa_Forehand
		"Forehand-2H",					//eLa_Forehand2H
		"Forehand-Slice",				//eLa_ForehandSlice
		"Backhand-1H",					//eLa_Backhand
		"Backhand-2H",					//eLa_Backhand2H
		"Backhand-Slice",				//eLa_BackhandSlice
		"Smash",						//eLa_Smash
		"SmashBH",						//eLa_SmashBackHand
		"Service",						//eLa_Service
		"VolleyFH",						//eLa_ForehandVolley
		"VolleyBH",						//eLa_BackhandVolley
		"Forehand_Acc",					//eLa_ForehandAccelerate
		"Forehand-2H_Acc",				//eLa_Forehand2HAccelerate
		null,							//eLa_ForehandAccClone4
		"Backhand-1H_Acc",				//eLa_BackhandAccelerate
		"Backhand-2H_Acc",				//eLa_Backhand2HAccelerate
		null,							//eLa_BackhandAccClone8
		"Smash_Acc",					//eLa_SmashAccelerate
		"SmashBH_Acc",					//eLa_SmashBackHandAccelerate
		null,							//eLa_ServeAccelerate
		"VolleyFH_Acc",					//eLa_ForehandVolleyAccelerate
		"VolleyBH_Acc",					//eLa_BackhandVolleyAccelerate
		"Waiting",						//eLa_Waiting,
		"ServiceWaiting",				//eLa_ServiceWaiting
		"ReturnWaiting",				//eLa_ReturnWaiting
		"ReturnWaiting&FlipR",			//eLa_ReturnWaitingFlip
		"MoveLeft",						//eLa_MoveLeft
		"MoveRight",					//eLa_MoveRight
		"MoveForward",					//eLa_MoveForward
		"MoveBackward",					//eLa_MoveBackward
		"Idle",							//eLa_Idle
		"ThrowRacquet",					//eLa_ThrowRacquet,
		"HitRacket",					//eLa_HitRacket,
		"Stupid",						//eLa_Stupid,
		"Applause",						//eLa_Applause,
		"RagingFist",					//eLa_RagingFist,
		"CheerFist",					//eLa_CheerFist
		"CheerJump",					//eLa_CheerJump,
		"Sorry",						//eLa_Sorry,
		"Victory",						//eLa_Victory,
		"VictoryGreat",					//eLa_VictoryGreat
		"JudgeDown",					//eLa_JudgeDown,
		"JudgeGoDown",					//eLa_JudgeGoDown,
		"JudgeGoUp",					//eLa_JudgeGoUp,
		"JudgeIn",						//eLa_JudgeIn,
		"JudgeOutLeft",					//eLa_JudgeOutLeft,
		"JudgeOutRight",				//eLa_JudgeOutRight,
		"JudgeChairGoDown",				//eLa_JudgeChairGoDown,
		"JudgeChairGoUp",				//eLa_JudgeChairGoUp,
		"JudgeChairIn",					//eLa_JudgeChairIn,
		"JudgeChairOutLeft",			//eLa_JudgeChairOutLeft,
		"JudgeChairOutRight",			//eLa_JudgeChairOutRight,
		"CrowdApplause",				//eLa_CrowdApplause,
		"CrowdIdle",					//eLa_CrowdIdle,
	};

	// LayoutMatch:AnimName:InxName
	internal static SAnimToCustom[] m_AnimToCustom = {
		new SAnimToCustom() { Index = ECustomAnim.e_Forehand,		pMaxEntry = "MaxForehand" },				//eLa_Forehand
		new SAnimToCustom() { Index = ECustomAnim.e_Forehand,		pMaxEntry = "MaxForehand_2H" },				//eLa_Forehand2H
		new SAnimToCustom() { Index = ECustomAnim.e_SliceFH,		pMaxEntry = "MaxForehand_Slice" },				//eLa_ForehandSlice
		new SAnimToCustom() { Index = ECustomAnim.e_Backhand,		pMaxEntry = "MaxBackhand" },				//eLa_Backhand
		new SAnimToCustom() { Index = ECustomAnim.e_Backhand,		pMaxEntry = "MaxBackhand_2H" },				//eLa_Backhand2H
		new SAnimToCustom() { Index = ECustomAnim.e_SliceBH,		pMaxEntry = "MaxBackhand_Slice" },				//eLa_BackhandSlice
		new SAnimToCustom() { Index = ECustomAnim.e_SmashFH,		pMaxEntry = "MaxSmashFH" },				//eLa_Smash
		new SAnimToCustom() { Index = ECustomAnim.e_SmashBH,		pMaxEntry = "MaxSmashBH" },				//eLa_SmashBackHand
		new SAnimToCustom() { Index = ECustomAnim.e_Service,		pMaxEntry = "MaxServe" },				//eLa_Service
		new SAnimToCustom() { Index = ECustomAnim.e_VolleyFH,		pMaxEntry = "MaxVolleyFH" },				//eLa_ForehandVolley
		new SAnimToCustom() { Index = ECustomAnim.e_VolleyBH,		pMaxEntry = "MaxVolleyBH" },				//eLa_BackhandVolley
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_ForehandAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_Forehand2HAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_ForehandAccClone4
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_BackhandAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_Backhand2HAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_BackhandAccClone8
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_SmashAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_SmashBackHandAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_ServeAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_ForehandVolleyAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_BackhandVolleyAccelerate
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_Waiting,
		new SAnimToCustom() { Index = ECustomAnim.e_Service,		pMaxEntry = "MaxServe" },				//eLa_ServiceWaiting
		new SAnimToCustom() { Index = ECustomAnim.e_ReturnWaiting,		pMaxEntry = "MaxReturn" },				//eLa_ReturnWaiting
		new SAnimToCustom() { Index = ECustomAnim.e_ReturnWaiting,		pMaxEntry = "MaxReturn" },				//eLa_ReturnWaitingFlip
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_MoveLeft
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_MoveRight
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_MoveForward
		new SAnimToCustom() { Index = ECustomAnim.e_Auto,		pMaxEntry = null },				//eLa_MoveBackward
		new SAnimToCustom() { Index = ECustomAnim.e_Idle,		pMaxEntry = "MaxIdle" },				//eLa_Idle
		new SAnimToCustom() { Index = ECustomAnim.e_ThrowRacquet,		pMaxEntry = null },				//eLa_ThrowRacquet,
		new SAnimToCustom() { Index = ECustomAnim.e_HitRacquet,		pMaxEntry = null },				//eLa_HitRacket,
		new SAnimToCustom() { Index = ECustomAnim.e_Stupid,		pMaxEntry = null },				//eLa_Stupid,
		new SAnimToCustom() { Index = ECustomAnim.e_Applause,		pMaxEntry = null },				//eLa_Applause,
		new SAnimToCustom() { Index = ECustomAnim.e_RagingFist,		pMaxEntry = null },				//eLa_RagingFist,
		new SAnimToCustom() { Index = ECustomAnim.e_CheerFist,		pMaxEntry = null },				//eLa_CheerFist
		new SAnimToCustom() { Index = ECustomAnim.e_CheerJump,		pMaxEntry = null },				//eLa_CheerJump,
		new SAnimToCustom() { Index = ECustomAnim.e_Sorry,		pMaxEntry = null },				//eLa_Sorry,
		new SAnimToCustom() { Index = ECustomAnim.e_Victory,		pMaxEntry = null },				//eLa_Victory,
		new SAnimToCustom() { Index = ECustomAnim.e_VictoryGreat		,pMaxEntry = null },			//eLa_VictoryGreat,

	};

	/// <summary>
	/// Forty-one row slots, one per player animation from eLa_Forehand to eLa_VictoryGreat, the
	/// same count as m_AnimToCustom. Each inner array is null until something assigns it.
	/// </summary>
	internal static CAnimList[][] m_AnimList = new CAnimList[41][];
	#endregion

	#region BoneWeightScale
	/// <summary>
	/// Twenty-two bone entries, each with NotOnAxis 0, 1 or 2 and a float Coeff between 0 and 1.
	/// Only the two clavicles set CancelTranslationFromParentScale; every other entry leaves it at
	/// its default.
	/// </summary>
	internal static SBoneWeightScale[] m_BoneConfig ={
		new SBoneWeightScale() { pName = "Base"			, NotOnAxis = 2, Coeff = 1f },
		new SBoneWeightScale() { pName = "Pelvis"		, NotOnAxis = 0, Coeff = 0f },
		new SBoneWeightScale() { pName = "HandL"		, NotOnAxis = 0, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "HandR"		, NotOnAxis = 0, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "Racket"		, NotOnAxis = 1, Coeff = 0f },
		new SBoneWeightScale() { pName = "RacketMesh"		, NotOnAxis = 2, Coeff = 0f },
		new SBoneWeightScale() { pName = "RacketVisible"		, NotOnAxis = 2, Coeff = 0f },
		new SBoneWeightScale() { pName = "RacketVisiMesh"		, NotOnAxis = 2, Coeff = 0f },
		new SBoneWeightScale() { pName = "Neck"			, NotOnAxis = 0, Coeff = 0.8f },
		new SBoneWeightScale() { pName = "Head"		, NotOnAxis = 0, Coeff = 0.4f },
		new SBoneWeightScale() { pName = "Finger0L"	, NotOnAxis = 0, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "Finger1L"	, NotOnAxis = 0, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "Finger0R"	, NotOnAxis = 0, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "Finger1R"	, NotOnAxis = 0, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "FootL"		, NotOnAxis = 1, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "FootR"		, NotOnAxis = 1, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "ToeL"		, NotOnAxis = 1, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "ToeR"		, NotOnAxis = 1, Coeff = 0.5f },
		new SBoneWeightScale() { pName = "UpperArmL"	, NotOnAxis = 0, Coeff = 0f },
		new SBoneWeightScale() { pName = "UpperArmR"	, NotOnAxis = 0, Coeff = 0f },
		new SBoneWeightScale() { pName = "ClavicleL" , NotOnAxis = 2, Coeff = 0f, CancelTranslationFromParentScale = true },
		new SBoneWeightScale() { pName = "ClavicleR" , NotOnAxis = 2, Coeff = 0f, CancelTranslationFromParentScale = true },
	};
	#endregion

	#region PlayerTexture
	/// <summary>
	/// Shared across all players and null until something assigns a bundle.
	/// </summary>
	internal static UnityEngine.AssetBundle m_PlayerTexture = null;
	#endregion

	/// <summary>
	/// Threshold of 0.8, readonly.
	/// </summary>
	private static readonly CTooFloat m_EnergyLevelAtThreshold = CTF.Pc(80);

	/// <summary>
	/// One row per entry of m_SkillName, listing the ESkill stats behind each simple skill. Row
	/// lengths are 3, 3, 2, 2, 3, 2 and 4. Both volleys and the smash include e_NetPresence, and
	/// the last (Form) row gathers speed, tonicity, stamina and focus.
	/// </summary>
	private static readonly ESkill[][] m_SkillToSimpleSkill = {
		new ESkill[]{ ESkill.e_Forehand_Power	, ESkill.e_Forehand_Consistency, ESkill.e_Forehand_Precision   },
		new ESkill[]{ ESkill.e_Backhand_Power	, ESkill.e_Backhand_Consistency, ESkill.e_Backhand_Precision   },
		new ESkill[]{ ESkill.e_ForehandVolley	, ESkill.e_NetPresence   },
		new ESkill[]{ ESkill.e_BackhandVolley	, ESkill.e_NetPresence   },
		new ESkill[]{ ESkill.e_Service_Power	, ESkill.e_Service_Consistency, ESkill.e_Service_Precision   },
		new ESkill[]{ ESkill.e_Smash 			, ESkill.e_NetPresence	},
		new ESkill[]{ ESkill.e_Speed			, ESkill.e_Tonicity    , ESkill.e_Stamina    , ESkill.e_Focus      }
	};

	/// <summary>
	/// One float per row of m_SkillToSimpleSkill: 3 for forehand, backhand and service, and 1.5 for
	/// the volleys, smash and Form.
	/// </summary>
	private static readonly float[] m_SimpleScale = { 3f, 3f, 1.5f, 1.5f, 3f, 1.5f, 1.5f };

	/// <summary>
	/// Must stay above es_MaxRoundStress in this file, because that initializer reads this field
	/// and static fields initialize in textual order.
	/// </summary>
	private static CTooFloat es_BaseRoundStress = CTF.Pc(5);
	/// <summary>
	/// Evaluates to 0.25 - 0.05 = 0.20. It is computed once at type initialization, so reassigning
	/// es_BaseRoundStress later does not change it.
	/// </summary>
	private static CTooFloat es_MaxRoundStress = CTF.Pc(25) - es_BaseRoundStress;

	#region Level
	/// <summary>
	/// Entry i belongs to level i+1, per the tags. Scale falls from 1.2 at level 1 through 1.0,
	/// 1.0, 0.75, 0.5 and 0.33 to 0.25 at level 7.
	/// </summary>
	private static readonly CTooFloat[] m_LevelToSkillScale = {
	CTF.Pc(120) ,	//1
	CTF.Pc(100) ,	//2
	CTF.Pc(100) ,	//3
	CTF.Pc(75)  ,	//4
	CTF.Pc(50)  ,	//5
	CTF.Pc(33)  ,	//6
	CTF.Pc(25)  ,	//7
	};

	/// <summary>
	/// Seven per-level values, rising steadily from 0.15 at level 1 to 3.0 at level 7.
	/// </summary>
	private static readonly CTooFloat[] m_LevelToRallyDistributionPow = {
		CTF.Pc(15),
		CTF.Pc(35),
		CTF.Pc(50),
		CTF.Pc(100),
		CTF.Pc(150),
		CTF.Pc(200),
		CTF.Pc(300)
	};

	/// <summary>
	/// Smallest at level 4 (0.70) and larger on either side: 1.40 at level 1 and 0.85 at level 7.
	/// </summary>
	private static readonly CTooFloat[] m_LevelToPreparationScale = {	// Transform the base point value into a time
		CTF.Pc(140) , //1
		CTF.Pc(90)  , //2
		CTF.Pc(75)  , //3
		CTF.Pc(70)  , //4 pro
		CTF.Pc(75)  , //5
		CTF.Pc(80)  , //6
		CTF.Pc(85)  ,  //7
	};

	/// <summary>
	/// Volley counterpart to m_LevelToPreparationScale. It peaks at level 3 (1.80) and falls to
	/// 1.05 at level 7.
	/// </summary>
	private static readonly CTooFloat[] m_LevelToPreparationScaleToVolley = {	// Transform the base point value into a time
		CTF.Pc(120) , //1
		CTF.Pc(175)  , //2
		CTF.Pc(180)  , //3
		CTF.Pc(150)  , //4 pro
		CTF.Pc(125)  , //5
		CTF.Pc(115)  , //6
		CTF.Pc(105) ,  //7
	};
	#endregion

	#region StyleDependancies

	/// <summary>
	/// Two rows of four values in the column order named below. The first row uses Pc values and an
	/// offset of CTF.Fi(1)/3000. The second row is written entirely with Pm values and has a zero
	/// offset.
	/// </summary>
	private static readonly CTooFloat[][] m_RestRate = {
		// EnergyAtStart / RestIfOnBench / RestIfOnField / RestOffset	cf CTournament::c_SetBetweenEnergyLoss
		new CTooFloat[] { CTF.Pc( 35 ), CTF.Pc( 70 ), CTF.Pc( 50 ), CTF.Fi(  1 ) / 3000 },	//TUT_AND_BIG_OPEN
		new CTooFloat[] { CTF.Pm( 17 ), CTF.Pm(100 ), CTF.Pm( 50 ), CTF.Pm(  0 ) },	//QUICK_OPEN
	};

	#endregion

	#region StartPosition
	/// <summary>
	/// Negative starting value, -0.10.
	/// </summary>
	private static CTooFloat es_BaseTired = CTF.Pc(-10);
	#endregion
	#region Freeze
	/// <summary>
	/// Readonly fixes only the reference, so the sprite state object it points to can still be
	/// modified in place.
	/// </summary>
	private static readonly CSpriteState m_InitialSpriteState = new CSpriteState();
	#endregion

	#region Movement
	private static readonly CTooFloat es_StopToRunThreshold = CTF.Pc(350);	// Value under which the player runs instead of walking
	#endregion

	#region StyleDependancies
	/// <summary>
	/// Integer per style, from 1 to 3; only the tactician has 3.
	/// </summary>
	private static readonly int[] m_StyleToVolleyReflex	= { 1, 1, 2, 2, 3, 2, 1, 2, 1	};

	/// <summary>
	/// Per-style values, nine entries in the style order. The tactician has the lowest value here
	/// (2) and the highest before-rebound value on the next line (8).
	/// </summary>
	private static readonly int[] m_StyleToLateFaultGuessAfterRebound	= { 8, 8, 6, 5, 2, 8, 8, 6, 8 };
	private static readonly int[] m_StyleToLateFaultGuessBeforeRebound	= { 2, 2, 4, 5, 8, 8, 2, 4, 2 };

	/// <summary>
	/// Per-style base distance. Generic and pushing player are highest (225), and the tactician is
	/// lowest (140).
	/// </summary>
	private static readonly int[] m_StyleToBaseRallyDist			= { 225, 175, 160, 150, 140, 150, 200, 170, 225 };
	#endregion

	#region Consommation
	/// <summary>
	/// Seven stats in a fixed order: the two power stats, speed, tonicity, focus, then the two
	/// precision stats.
	/// </summary>
	private static readonly ESkill[] m_EnergySpendingSkill = {
		ESkill.e_Forehand_Power,
		ESkill.e_Backhand_Power,
		ESkill.e_Speed,
		ESkill.e_Tonicity,
		ESkill.e_Focus,
		ESkill.e_Forehand_Precision,
		ESkill.e_Backhand_Precision
	};

	/// <summary>
	/// Eight rates: 1 for the first four, then 0.75, then 0.5 for the last three.
	/// </summary>
	private static readonly CTooFloat[] m_EnergySpendingRate = {
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		(CTooFloat)1,
		CTF.Pc(75),
		CTF.Pc(50),
		CTF.Pc(50),
		CTF.Pc(50)
	};
	#endregion

	#region CoachingValue
	internal static CTooFloat es_CV_TemporaryMalusPerChange = CTF.Pc(10);	// -10% coaching value per change of coaching value
	/// <summary>
	/// Internal and not readonly, like the line above, so other classes in the assembly can read or
	/// change both coaching constants.
	/// </summary>
	internal static CTooFloat es_CV_TemporaryMalusDropPerPoint = CTF.Pc(20);	// -20% coaching value per unit
	#endregion

	#region MyCoachingValue
	/// <summary>
	/// Built by CArray.New with 2 and 18. Readonly fixes only the outer reference, so the inner int
	/// values can still be written.
	/// </summary>
	private static readonly int[][] m_MyCoachingValue = CArray.New<int>(2, 18, true);// Base stat (18 includes the empty no stat)
	#endregion
	
	#region StyleDependancies
	/// <summary>
	/// Per-style integer, ranging from 5 for the generic style to 140 for the serve-volleyer.
	/// </summary>
	internal static int[] m_StyleToAccelerationWill =
	{
		  5,//eaGeneric
		140,//eaServeVolleyer
		 90,//eaStickToBaseline
		 80,//eaAllrounder
		 60,//eaTactician
		 30,//eaFighter
		 95,//eaOneAndAHalfHander
		 70,//eaCounterPuncher
		 20,//eaPushingPlayer
	};
	#endregion

	#region Reflexes
	/// <summary>
	/// Per-level value, from 0 at level 1 rising to 250 at level 7, with levels 3 and 4 equal.
	/// </summary>
	private static readonly CTooFloat[] m_LevelToReflexes =
	{
		CTF.Pm(0),
		CTF.Pm(100),
		CTF.Pm(175),
		CTF.Pm(175),
		CTF.Pm(200),
		CTF.Pm(225),
		CTF.Pm(250)
	};
	#endregion

	#region StyleDependancies
	/// <summary>
	/// Per-style values, higher than the late variant m_StyleToLateFaultGuessAfterRebound for most
	/// styles; for example, the tactician has 4 here against 2 there.
	/// </summary>
	private static readonly int[] m_StyleToFaultGuessAfterRebound =
	{
		10,//eaGeneric
		10,//eaServeVolleyer
		 8,//eaStickToBaseline
		 6,//eaAllrounder
		 4,//eaTactician
		 4,//eaFighter
		10,//eaOneAndAHalfHander
		 6,//eaCounterPuncher
		10,//eaPushingPlayer
	};

	/// <summary>
	/// Before-rebound counterpart, nine entries. Tactician and fighter are highest (8), and
	/// generic, serve-volleyer, one-and-a-half hander and pushing player are lowest (2).
	/// </summary>
	private static readonly int[] m_StyleToFaultGuessBeforeRebound =
	{
		 2,//eaGeneric
		 2,//eaServeVolleyer
		 4,//eaStickToBaseline
		 4,//eaAllrounder
		 8,//eaTactician
		 8,//eaFighter
		 2,//eaOneAndAHalfHander
		 6,//eaCounterPuncher
		 2,//eaPushingPlayer
	};
	#endregion

	#region LegacyAI
	/// <summary>
	/// Threshold of 0.25.
	/// </summary>
	private static readonly CTooFloat es_EnergyAiThreshold = CTF.Pc(25); // Adjust the change of tactic depending on the energy level
	#endregion

	#region Jump
	/// <summary>
	/// Consistent with the radius scale above: Pc(500) is 5 units, here 5 m/s.
	/// </summary>
	private static readonly CTooFloat es_BaseJumpSpeed = CTF.Pc(500); // speed 5m/s
	#endregion

	#region CommandToStrike
	/// <summary>
	/// Ten entries indexed by strike control, paired with m_StrikeToFire. Jy cycles -1, 0, 1 across
	/// each group of three, and the last entry (safe strike) is 0. A (fire, jy) pair therefore
	/// picks out one index; for example, fire 3 with jy -1 is index 3.
	/// </summary>
	internal static int[] m_StrikeToJy = {	// Used for the jx/jy synthesis
		-1,			//EStrikeControl::e_ShortStrike
		0,			//EStrikeControl::e_Normal
		1,			//EStrikeControl::e_Normal
		-1,			//EStrikeControl::e_ShortAcceleration
		0,			//EStrikeControl::e_Acceleration
		1,			//EStrikeControl::e_Acceleration
		-1,			//EStrikeControl::e_Slice
		0,			//EStrikeControl::e_Broken
		1,			//EStrikeControl::e_DefenseLob
		0,			//EStrikeControl::e_SafeStrike
	};

	/// <summary>
	/// Fire value per strike-control index: 1 for indexes 0 to 2, 3 for 3 to 5, 2 for 6 to 8, and 0
	/// for 9. Combined with m_StrikeToJy, each of the ten indexes gets a different pair.
	/// </summary>
	internal static byte[] m_StrikeToFire = {
		1,			//EStrikeControl::e_ShortStrike
		1,			//EStrikeControl::e_Normal
		1,			//EStrikeControl::e_Normal
		3,			//EStrikeControl::e_ShortAcceleration
		3,			//EStrikeControl::e_Acceleration
		3,			//EStrikeControl::e_Acceleration
		2,			//EStrikeControl::e_Slice
		2,			//EStrikeControl::e_Broken
		2,			//EStrikeControl::e_DefenseLob
		0,			//EStrikeControl::e_SafeStrike
	};
	#endregion

	/// <summary>
	/// For each strike-control index, the strike to fall back to. Indexes 8 and 9 give e_None, so
	/// those two strikes have no safer variant.
	/// </summary>
	private static readonly EStrikeControl[] m_StrikeToSaferStrike = {	// Strike to the safer strike variant
		EStrikeControl.e_Normal,		//EStrikeControl::e_ShortStrike
		EStrikeControl.e_Slice,			//EStrikeControl::e_Normal
		EStrikeControl.e_Normal,		//EStrikeControl::e_Normal
		EStrikeControl.e_Acceleration,	//EStrikeControl::e_ShortAcceleration
		EStrikeControl.e_Normal,		//EStrikeControl::e_Acceleration
		EStrikeControl.e_DefenseLob,	//EStrikeControl::e_Acceleration
		EStrikeControl.e_Slice,			//EStrikeControl::e_Slice
		EStrikeControl.e_SafeStrike,	//EStrikeControl::e_Broken
		EStrikeControl.e_None,			//EStrikeControl::e_DefenseLob
		EStrikeControl.e_None,			//EStrikeControl::e_SafeStrike
	};

	/// <summary>
	/// Same as m_StrikeToSaferStrike except at two indexes: 0 maps to e_Acceleration instead of
	/// e_Normal, and 3 maps to e_ShortStrike instead of e_Acceleration.
	/// </summary>
	private static readonly EStrikeControl[] m_PassingToSaferStrike = {	// Passing strike to the safer strike variant
		EStrikeControl.e_Acceleration,	//EStrikeControl::e_ShortStrike
		EStrikeControl.e_Slice,			//EStrikeControl::e_Normal
		EStrikeControl.e_Normal,		//EStrikeControl::e_Normal
		EStrikeControl.e_ShortStrike,	//EStrikeControl::e_ShortAcceleration
		EStrikeControl.e_Normal,		//EStrikeControl::e_Acceleration
		EStrikeControl.e_DefenseLob,	//EStrikeControl::e_Acceleration
		EStrikeControl.e_Slice,			//EStrikeControl::e_Slice
		EStrikeControl.e_SafeStrike,	//EStrikeControl::e_Broken
		EStrikeControl.e_None,			//EStrikeControl::e_DefenseLob
		EStrikeControl.e_None,			//EStrikeControl::e_SafeStrike
	};

	/// <summary>
	/// Per-style integer, from 1 to 3; serve-volleyer and one-and-a-half hander have 3.
	/// </summary>
	private static readonly int[] m_StyleToLobAversion = {
		1,//eaGeneric
		3,//eaServeVolleyer
		2,//eaStickToBaseline
		2,//eaAllrounder
		2,//eaTactician
		1,//eaFighter
		3,//eaOneAndAHalfHander
		2,//eaCounterPuncher
		1,//eaPushingPlayer
	};

	#region Tactics
	/// <summary>
	/// Per-style values from 2.5 (generic) to 8.0 (tactician).
	/// </summary>
	private static readonly CTooFloat[] m_StyleToCenterAversionOnVolley	= {
		CTF.Pc( 250 ),//eaGeneric
		CTF.Pc( 300 ),//eaServeVolleyer
		CTF.Pc( 500 ),//eaStickToBaseline
		CTF.Pc( 600 ),//eaAllrounder
		CTF.Pc( 800 ),//eaTactician
		CTF.Pc( 500 ),//eaFighter
		CTF.Pc( 300 ),//eaOneAndAHalfHander
		CTF.Pc( 550 ),//eaCounterPuncher
		CTF.Pc( 275 ),//eaPushingPlayer
	};
	#endregion

	#region Level
	/// <summary>
	/// Indexed first by row (very low, low, high, very high) and then by level minus one, giving
	/// four rows of seven. Values can be negative: the very-low and high rows both hold -0.10 at
	/// level 1.
	/// </summary>
	private static readonly CTooFloat[][] m_LevelToOutThreshold = {
		new CTooFloat[] {			// Very Low	recall CStrikeGenerator::CalculateFairDirection
			CTF.Pc(-10) , //1
			CTF.Pc(10)  , //2
			CTF.Pc(20)  , //3
			CTF.Pc(25)  , //4 pro
			CTF.Pc(25)  , //5
			CTF.Pc(20)  , //6
			CTF.Pc( 15)  ,  //7
		},
		new CTooFloat[] {				// Low
			CTF.Pc( 10) , //1
			CTF.Pc( 20) , //2
			CTF.Pc( 30) , //3
			CTF.Pc( 35) , //4 pro
			CTF.Pc( 35) , //5
			CTF.Pc( 40) , //6
			CTF.Pc( 45) ,  //7
		},
		new CTooFloat[] {				// High
			CTF.Pc(-10) , //1
			CTF.Pc(  0) , //2
			CTF.Pc( 15) , //3
			CTF.Pc( 30) , //4 pro
			CTF.Pc( 50) , //5
			CTF.Pc( 55) , //6
			CTF.Pc( 60) ,  //7
		},
		new CTooFloat[] 	{			// Very high
			CTF.Pc(  0) , //1
			CTF.Pc( 10) , //2
			CTF.Pc( 15) , //3
			CTF.Pc( 15) , //4 pro
			CTF.Pc( 20) , //5
			CTF.Pc( 15) , //6
			CTF.Pc( 10) ,  //7
		},
	};
	#endregion

	/// <summary>
	/// Per-style integer, used together with the base and max tables that follow, all in the same
	/// nine-style order.
	/// </summary>
	internal static int[] m_StyleToAccWillPerRallyLength = {	// Acc will per rally length
		 7,//eaGeneric
		 9,//eaServeVolleyer
		 7,//eaStickToBaseline
		 6,//eaAllrounder
		 5,//eaTactician
		 4,//eaFighter
		 8,//eaOneAndAHalfHander
		 8,//eaCounterPuncher
		 8,//eaPushingPlayer
	};

	/// <summary>
	/// Zero or negative for every style, from -4 (generic) to 0.
	/// </summary>
	internal static int[] m_StyleToBaseAccWillPerRallyLength = {	// Base Acc will per rally length
		-4,//eaGeneric
		 0,//eaServeVolleyer
		 0,//eaStickToBaseline
		-2,//eaAllrounder
		-1,//eaTactician
		 0,//eaFighter
		-2,//eaOneAndAHalfHander
		-1,//eaCounterPuncher
		-3,//eaPushingPlayer
	};

	/// <summary>
	/// Per-style cap, from 20 (fighter) to 75 (pushing player).
	/// </summary>
	internal static int[] m_StyleToMaxAccWillPerRallyLength = {	// Max Acc will per rally length
		50,//eaGeneric
		60,//eaServeVolleyer
		50,//eaStickToBaseline
		40,//eaAllrounder
		30,//eaTactician
		20,//eaFighter
		50,//eaOneAndAHalfHander
		50,//eaCounterPuncher
		75,//eaPushingPlayer
	};

	/// <summary>
	/// Per-style integer from -1 to 3; only the generic style is negative.
	/// </summary>
	internal static int[] m_StyleToAccelerationBonus = {
		-1,//eaGeneric
		 3,//eaServeVolleyer
		 2,//eaStickToBaseline
		 1,//eaAllrounder
		 0,//eaTactician
		 0,//eaFighter
		 2,//eaOneAndAHalfHander
		 1,//eaCounterPuncher
		 1,//eaPushingPlayer
	};

	/// <summary>
	/// A second shared scratch context, separate from m_Sc, so the two can hold different strikes
	/// at the same time. Each is still one copy shared by every player.
	/// </summary>
	private static readonly SStrikeContext m_TrySc = new SStrikeContext();

	/// <summary>
	/// Per-style scale, from 0.90 (generic) to 2.00 (tactician).
	/// </summary>
	private static readonly CTooFloat[] m_StyleToOpponentDistScale = {
		CTF.Pc( 90 ),//eaGeneric
		CTF.Pc( 110 ),//eaServeVolleyer
		CTF.Pc( 120 ),//eaStickToBaseline
		CTF.Pc( 160 ),//eaAllrounder
		CTF.Pc( 200 ),//eaTactician
		CTF.Pc( 115 ),//eaFighter
		CTF.Pc( 105 ),//eaOneAndAHalfHander
		CTF.Pc( 140 ),//eaCounterPuncher
		CTF.Pc( 100 ),//eaPushingPlayer
	};

	/// <summary>
	/// Per-style scale, from 0.35 (generic) to 1.20 (tactician).
	/// </summary>
	private static readonly CTooFloat[] m_StyleToNetWillScale = {
		CTF.Pc( 35 ),//eaGeneric
		CTF.Pc( 50 ),//eaServeVolleyer
		CTF.Pc( 75 ),//eaStickToBaseline
		CTF.Pc( 90 ),//eaAllrounder
		CTF.Pc( 120 ),//eaTactician
		CTF.Pc( 70 ),//eaFighter
		CTF.Pc( 45 ),//eaOneAndAHalfHander
		CTF.Pc( 80 ),//eaCounterPuncher
		CTF.Pc( 40 ),//eaPushingPlayer
	};

	/// <summary>
	/// Target of 0.65; static and not readonly.
	/// </summary>
	private static CTooFloat es_WantedSuccessRatio = CTF.Pc(65);

	#region ServeVolley
	/// <summary>
	/// Nine style rows of three values, each row non-decreasing from the first value to the last.
	/// </summary>
	private static readonly CTooFloat[][] m_StyleTo2ndServeVolleyRate = {
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(0), CTF.Pm(20) },//eaGeneric
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(10), CTF.Pm(50) },//eaServeVolleyer
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(30), CTF.Pm(100) },//eaStickToBaseline
		new CTooFloat[] { CTF.Pm(50), CTF.Pm(100), CTF.Pm(250) },//eaAllrounder
		new CTooFloat[] { CTF.Pm(100), CTF.Pm(205), CTF.Pm(750) },//eaTactician
		new CTooFloat[] { CTF.Pm(25), CTF.Pm(50), CTF.Pm(200) },//eaFighter
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(5), CTF.Pm(40) },//eaOneAndAHalfHander
		new CTooFloat[] { CTF.Pm(25), CTF.Pm(70), CTF.Pm(200) },//eaCounterPuncher
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(0), CTF.Pm(30) },//eaPushingPlayer
	};

	/// <summary>
	/// Same nine-by-three shape as m_StyleTo2ndServeVolleyRate. Each value here is at least the
	/// matching second-serve value; for example, the allrounder has 250 against 100 in the middle
	/// column. The tactician row reaches Pm(1000) in its last two columns.
	/// </summary>
	private static readonly CTooFloat[][] m_StyleTo1stServeVolleyRate = {
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(5), CTF.Pm(40) },//eaGeneric
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(30), CTF.Pm(100) },//eaServeVolleyer
		new CTooFloat[] { CTF.Pm(25), CTF.Pm(75), CTF.Pm(150) },//eaStickToBaseline
		new CTooFloat[] { CTF.Pm(50), CTF.Pm(250), CTF.Pm(750) },//eaAllrounder
		new CTooFloat[] { CTF.Pm(100), CTF.Pm(1000), CTF.Pm(1000) },//eaTactician
		new CTooFloat[] { CTF.Pm(25), CTF.Pm(150), CTF.Pm(300) },//eaFighter
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(20), CTF.Pm(75) },//eaOneAndAHalfHander
		new CTooFloat[] { CTF.Pm(35), CTF.Pm(150), CTF.Pm(300) },//eaCounterPuncher
		new CTooFloat[] { CTF.Pm(0), CTF.Pm(10), CTF.Pm(60) },//eaPushingPlayer
	};
	#endregion

	#region ServicePower
	/// <summary>
	/// Two rows, tagged kids and pros, of seven per-level values. At every level the pros value is
	/// higher than the kids value, for example 150 against 100 at level 4.
	/// </summary>
	private static readonly CTooFloat[][]m_LevelToServiceDistributionPow = {
		new CTooFloat[] { CTF.Pc(5), CTF.Pc(20), CTF.Pc( 35 ), CTF.Pc(100), CTF.Pc(200), CTF.Pc(300), CTF.Pc(400) },      //Kids
		new CTooFloat[] { CTF.Pc(10), CTF.Pc(30), CTF.Pc(45), CTF.Pc(150), CTF.Pc(250), CTF.Pc(350), CTF.Pc(500) },        //Pros
	};

	#region ServeSpin
	/// <summary>
	/// Three entries left at the default value of SServeSpinSort; static, so one array serves all
	/// players.
	/// </summary>
	private static SServeSpinSort[] m_ServeSpinSort = new SServeSpinSort[3];
	#endregion
	#endregion

	#region Animation
	/// <summary>
	/// Readonly default direction (0, 1, 0), the +Y axis in Unity's Vector3.
	/// </summary>
	private static readonly UnityEngine.Vector3 m_DefaultNeckHeadFrontDir = new UnityEngine.Vector3(0, 1, 0);
	#endregion

	#region Impact
	/// <summary>
	/// Eight bone names, internal and not readonly, so the array and its entries can be replaced.
	/// </summary>
	internal static string[] m_BoneOnImpactName = new string[] { "Pelvis-AHR-SweetSpot", "Spine", "Spine1", "Spine2", "Forearm", "Hand", "Racket", "SweetSpot" };
	#endregion

	#region IK
	/// <summary>
	/// Static, so once set to true it stays true for every player for the rest of the run unless
	/// code clears it.
	/// </summary>
	private static bool m_IkAnimWarned = false;// Show warning if anim doesn't match expectation
	#endregion

	/// <summary>
	/// Per-style bonus. It is 0 for generic, serve-volleyer, one-and-a-half hander and pushing
	/// player, and 1.00 for the tactician.
	/// </summary>
	private static readonly CTooFloat[] m_StyleToJumpBonus	= {
		CTF.Pc(  0 ),//eaGeneric
		CTF.Pc(  0 ),//eaServeVolleyer
		CTF.Pc( 55 ),//eaStickToBaseline
		CTF.Pc( 80 ),//eaAllrounder
		CTF.Pc(100 ),//eaTactician
		CTF.Pc( 65 ),//eaFighter
		CTF.Pc(  0 ),//eaOneAndAHalfHander
		CTF.Pc( 60 ),//eaCounterPuncher
		CTF.Pc(  0 ),//eaPushingPlayer
	};

	#region WayPointMarkers
	/// <summary>
	/// Three speed tiers. Each one is exactly 0.5 above the matching entry in
	/// m_AutoMoveSpeedLateral (1.4 against 0.9, 1.8 against 1.3, 2.2 against 1.7).
	/// </summary>
	private static readonly CTooFloat[] m_AutoMoveSpeedFrontal	= {
		CTF.Pc( 140 ),
		CTF.Pc( 180 ),
		CTF.Pc( 220 ),
	};
	private static readonly CTooFloat[] m_AutoMoveSpeedLateral	= {
		CTF.Pc( 90 ),
		CTF.Pc( 130 ),
		CTF.Pc( 170 ),
	};
	#endregion

	#region Combo
	/// <summary>
	/// Three rows (topspin, flat, slice) of three phases each. Topspin uses Fire 1 throughout with
	/// Jy 0, 1, -1. Flat and slice use Fire 2 and differ only in the middle phase, where Jy is 1
	/// for flat and -1 for slice.
	/// </summary>
	internal static SComboPhase[][] m_ComboStep = {	// jy for a rebound and fire for an impact flag
		new SComboPhase[] {	// Topspin
			new SComboPhase() { Fire = 1, Jy = 0 },
			new SComboPhase() { Fire = 1, Jy = 1 },
			new SComboPhase() { Fire = 1, Jy =-1 },
		},
		new SComboPhase[] {	// Flat
			new SComboPhase() { Fire = 2, Jy = 0 },
			new SComboPhase() { Fire = 2, Jy = 1 },
			new SComboPhase() { Fire = 2, Jy = 0 },
		},
		new SComboPhase[] {	// Slice
			new SComboPhase() { Fire = 2, Jy = 0 },
			new SComboPhase() { Fire = 2, Jy =-1 },
			new SComboPhase() { Fire = 2, Jy = 0 },
		}
	};
	#endregion

	/// <summary>
	/// Boost of 1.5; static and not readonly.
	/// </summary>
	private static CTooFloat m_HumanAutoDecelBoost = CTF.Pc(150);

	#region Preparation
	/// <summary>
	/// Must come before the three remap fields, whose initializers read it in textual order.
	/// </summary>
	private static CTooFloat es_NormalPreparationTime = CTF.Pc(60);					// Length of the preparation time from 0
	/// <summary>
	/// 0.60 / 15 gives 0.04.
	/// </summary>
	private static CTooFloat es_MinRemap = es_NormalPreparationTime / 15;
	/// <summary>
	/// 0.60 * 2 gives 1.20.
	/// </summary>
	private static CTooFloat es_MaxRemap = es_NormalPreparationTime * 2;
	/// <summary>
	/// 1.20 - 0.04 gives 1.16. All three remap values are fixed at type initialization, so changing
	/// es_NormalPreparationTime afterwards leaves them stale.
	/// </summary>
	private static CTooFloat es_RemapRange = es_MaxRemap - es_MinRemap;
	#endregion

	#region Power
	/// <summary>
	/// Three triples of floats between 0 and 1: (0, 1, 0), (1, 0.627451, 0) and (1, 0, 0). Readonly
	/// fixes only the outer reference, not the values.
	/// </summary>
	private static readonly float[][] m_DangerColor	= {
		new float[] {
			0f,
			1f,
			0f
		},
		new float[] {
			1f,
			0.627451f,
			0f
		},
		new float[] {
			1f,
			0f,
			0f
		},
	};

	/// <summary>
	/// Per-style values. Serve-volleyer and baseliner are 0, and the fighter is highest at 1.50.
	/// </summary>
	private static readonly CTooFloat[] m_StyleToDivShoulderAccSpeed	= {
		CTF.Pc( 125 ),//eaGeneric
		CTF.Pc( 0 ),//eaServeVolleyer
		CTF.Pc( 0 ),//eaStickToBaseline
		CTF.Pc( 25 ),//eaAllrounder
		CTF.Pc( 50 ),//eaTactician
		CTF.Pc( 150 ),//eaFighter
		CTF.Pc( 50 ),//eaOneAndAHalfHander
		CTF.Pc( 25 ),//eaCounterPuncher
		CTF.Pc( 125 ),//eaPushingPlayer
	};
	#endregion

	#region Energy
	private static readonly CTooFloat es_TirednessThreshold = CTF.Pc(20);
	/// <summary>
	/// Pc(33) is 0.33.
	/// </summary>
	private static readonly CTooFloat es_DropShotMinLowerRatio = CTF.Pc(33);			// Minimal lower component to consider a drop shot a lob
	#endregion

	#region WeaponModel
	/// <summary>
	/// Fixed-size scratch buffers: four rectangle points here, four directions, two ball positions,
	/// two clip flags, two results and one matrix below. Readonly fixes only the references, so
	/// every player writes into the same storage.
	/// </summary>
	private static readonly SPointTF[] m_RacketRect = new SPointTF[4];
	private static readonly SPointTF[] m_RacketRectDir = new SPointTF[4];
	private static readonly SPointTF[] m_RacketBallPos = new SPointTF[2];
	private static readonly int[] m_RacketClipFlag = new int[2];
	private static readonly CTooFloat[] m_RacketRes = new CTooFloat[2];
	private static readonly CMatTF m_PhysicalMat = new CMatTF();
	#endregion

	#region BallComputation
	/// <summary>
	/// Two shared curves each for height, spin and power, built by CArray.New with 2 and true.
	/// </summary>
	private static readonly CBall.SCurve[] m_HeightCurve = CArray.New<CBall.SCurve>(2, true);
	private static readonly CBall.SCurve[] m_SpinCurve = CArray.New<CBall.SCurve>(2, true);
	private static readonly CBall.SCurve[] m_PowerCurve = CArray.New<CBall.SCurve>(2, true);
	#endregion

	#region Debug
	/// <summary>
	/// Single shared curve objects for the current, last good and previous curve, one copy across
	/// all players.
	/// </summary>
	private static readonly CBall.SCurve m_CurrentCurve = new CBall.SCurve();
	private static readonly CBall.SCurve m_LastGoodCurve = new CBall.SCurve();
	private static readonly CBall.SCurve m_PrevCurve = new CBall.SCurve();
	#endregion
	/// <summary>
	/// Threshold of 0.25; static and not readonly, unlike es_EnergyAiThreshold, which has the same
	/// value.
	/// </summary>
	private static CTooFloat es_EnergyServeThreshold = CTF.Pc(25);
}
