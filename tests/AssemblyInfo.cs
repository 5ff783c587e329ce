// The game keeps its state in statics (CToo.m_Ini, CGameSys...), as Unity runs one game a process: tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
