// Aliases that the game's files use without declaring them: one for the whole assembly.
global using CTF = CTooFloat;
global using EAnimation = CPlayer.EAnimation;
global using ELevel = CCoach.CPlayerCaract.ELevel;
