// Trainer slots of a coach's team.
internal enum ESlot
{
    e_AgingSpecialist,
    e_NbTrainer
}
