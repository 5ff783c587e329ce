// Chunk ids of the World Tour save, in the order the save writes them (the id is stored in the file).
internal enum EChunk
{
    e_Chunk_Header = 18688,             // 0x4900: the save code reads the ids from 18688 to 18710
    e_Chunk_TrnCrc,
    e_Chunk_Global,
    e_Chunk_DoRound,
    e_Chunk_PlayerTour,
    e_Chunk_TeamRace,
    e_Chunk_Davis,
    e_Chunk_TournamentOfWeek,
    e_Chunk_TournamentOfNextWeek,
    e_Chunk_MasterFinalResult,
    e_Chunk_WasHuman,
    e_Chunk_Coach,
    e_Chunk_Random,
    e_Chunk_TournamentResult,
    e_Chunk_MiscTourData,
    e_Chunk_ActivePlayer,
    e_Chunk_ActivePlayerDb,
    e_Chunk_EvolveBasePlayer,
    e_Chunk_NewPlayer,
    e_Chunk_PlayerSkills,
    e_Chunk_CountryInfo,
    e_Chunk_HumanPlayer,
    e_Chunk_HumanPlayerCurrentCareer
}
