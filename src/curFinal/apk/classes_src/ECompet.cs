// Competitions of a player's career: singles and doubles (CNbJava.e_NbCompetS).
internal enum ECompet
{
    e_WT,
    e_Compet_Double,
    e_Nb,
    e_Compet_Nb = e_Nb,
    e_Compet_Vet = e_WT,
    e_Compet_Senior_Female = e_Compet_Double
}
