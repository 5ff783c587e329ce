// The part of an outfit piece that is sent over the network and compared to see if a piece changed
// (everything but the bank name).
internal struct SOutfitCfgNetwork
{
    internal sbyte Preset;
    internal ushort Num;
    internal byte Model;
    internal ushort Hue;
    internal byte Saturation;
    internal byte Brightness;
    internal byte MinSat;
    internal bool Invert;

    public static explicit operator SOutfitCfgNetwork(SOutfitCfg Cfg)
    {
        return new SOutfitCfgNetwork
        {
            Preset = Cfg.Preset, Num = Cfg.Num, Model = Cfg.Model, Hue = Cfg.Hue,
            Saturation = Cfg.Saturation, Brightness = Cfg.Brightness, MinSat = Cfg.MinSat, Invert = Cfg.Invert,
        };
    }

    public static bool operator ==(SOutfitCfgNetwork A, SOutfitCfgNetwork B)
    {
        return A.Preset == B.Preset && A.Num == B.Num && A.Model == B.Model && A.Hue == B.Hue
            && A.Saturation == B.Saturation && A.Brightness == B.Brightness && A.MinSat == B.MinSat && A.Invert == B.Invert;
    }

    public static bool operator !=(SOutfitCfgNetwork A, SOutfitCfgNetwork B)
    {
        return !(A == B);
    }

    public override bool Equals(object Other) { return Other is SOutfitCfgNetwork && this == (SOutfitCfgNetwork)Other; }
    public override int GetHashCode() { return (Preset << 24) ^ (Num << 8) ^ Model ^ (Hue << 12); }
}
