// One outfit bank (skin, hair, shirt...): how many types, models and colour presets it offers, per sex
// ([0] = male, [1] = female), read from its Tennis.Ini section by CWorldTour.InitOutfitBnk.
internal class SOutfitBnk
{
    internal string Name;
    internal EOutfitBnk m_Type;
    internal int NbPreset;
    internal int[] NbNum = new int[2];
    internal int[] NbModel = new int[2];              //!< < 0: the bank has sub models, see NbNumPerModel
    internal int[][] NbNumPerModel = new int[2][];
    internal bool CanNone;                            //!< type 0 means 'none'
    internal float CanInvert;                         //!< chance to get the inverted colours
    internal float Unsaturate;                        //!< chance to get the colours unsaturated

    internal SOutfitBnk(string Name, float CanInvert = 0f, float Unsaturate = 0f)
    {
        this.Name = Name;
        this.CanInvert = CanInvert;
        this.Unsaturate = Unsaturate;
    }

    // -----
    internal bool HaveSubModel(int Female)
    {
        return NbModel[Female] < 0 && NbNumPerModel[Female] != null;
    }
}
