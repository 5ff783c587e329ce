/// <summary>
/// Only negative values, -1 down to -4; no member is zero, so a default value matches no name.
/// </summary>
internal enum EVisualHelper
{
    es_VH_Invisible = -1,
    es_VH_ReadyToShow = -2,
    es_VH_ReadyForNet = -3,
    es_VH_FaultChecked = -4
}
