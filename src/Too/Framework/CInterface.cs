// A player's input as the network sends it: the stick (Jx, Jy), the buttons and whether it is a special command.
internal class CInterface
{
    internal int Button;
    internal bool Special;
    internal sbyte Jx, Jy;                      // the stick, -100..100

    internal void GetAxis(out CTooFloat X, out CTooFloat Y)
    {
        X = CTooFloat.Pc(Jx);
        Y = CTooFloat.Pc(Jy);
    }
}
