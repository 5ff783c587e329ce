/// <summary>
/// Names eight consecutive values, 0 through 7, in declaration order, none set explicitly.
/// </summary>
internal enum EAiStatValue
{
    e_AI_CV_NumCV,
    e_AI_CV_MaxMalus,
    e_AI_CV_NumRounds,
    e_AI_CV_NumGoodVolleyRounds,
    e_AI_SV_NumServeAndVolley,
    e_AI_SV_NumGoodServeAndVolley,
    e_AI_SV_NumServeAndVolleyRounds,
    e_AI_SV_NumGoodServeAndVolleyRounds
}
