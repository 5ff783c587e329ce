/// <summary>
/// e_Strike_PowerService and e_Strike_OutOfNet both equal e_Strike_Service (4), so all three
/// compare equal.
/// </summary>
internal enum EStrikeType
{
    e_Strike_Normal,
    e_Strike_DropShot,
    e_Strike_LobAttack,
    e_Strike_LobDefense,
    e_Strike_Service,
    e_Strike_InNet,
    e_Strike_OnSide,
    e_Strike_FromContext,

    // Names other pieces give to the same values
    e_Strike_Default = e_Strike_Normal,
    e_Strike_PowerService = e_Strike_Service,
    e_Strike_OutOfNet = e_Strike_Service
}
