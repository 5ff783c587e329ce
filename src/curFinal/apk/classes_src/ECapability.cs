internal enum ECapability
{
    e_Off,
    e_On
}
