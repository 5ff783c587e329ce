// Ini Camera/Mode (default 1). The zooming modes follow e_StaticZoom in growing order (callers test >= e_DynamicLow,
// >= e_Scrolling...); from e_Replay on the modes need a 3d stadium; the two player-bound cameras come last.
internal enum ECameraMode
{
    e_Fixed,
    e_Standard,
    e_Verticale,
    e_Reglette,
    e_StaticZoom,
    e_DynamicLow,
    e_DynamicZoom,
    e_Scrolling,
    e_Ball,
    e_Replay,
    e_Subjective,
    e_3rdPerson
}
