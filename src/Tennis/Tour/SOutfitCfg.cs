// One piece of a player's outfit (skin, hair, shirt...): which bank entry it uses and how it is coloured.
// Preset -1 marks an unassigned piece.
internal class SOutfitCfg
{
    internal string Name = string.Empty;   //!< name of the outfit bank (Tennis.Ini section)
    internal sbyte Preset = -1;            //!< colour preset (0 = none, n = '<Name>Preset<n>' section)
    internal ushort Num;                   //!< type number inside the bank
    internal byte Model = byte.MaxValue;   //!< model (sub bank) number
    internal ushort Hue;                   //!< 4096 = 360 degrees
    internal byte Saturation;              //!< percent
    internal byte Brightness;              //!< percent
    internal byte MinSat;                  //!< percent
    internal bool Invert;

    // -----
    internal bool Unassigned()
    {
        return Preset == -1;
    }

    internal void ClearButKeepName()
    {
        Preset = -1;
        Num = 0;
        Model = byte.MaxValue;
        Hue = 0;
        Saturation = Brightness = MinSat = 0;
        Invert = false;
    }

    internal void Clear()
    {
        Name = string.Empty;
        ClearButKeepName();
    }

    internal void CopyFrom(SOutfitCfg Other)
    {
        Name = Other.Name;
        Preset = Other.Preset;
        Num = Other.Num;
        Model = Other.Model;
        Hue = Other.Hue;
        Saturation = Other.Saturation;
        Brightness = Other.Brightness;
        MinSat = Other.MinSat;
        Invert = Other.Invert;
    }

    // -----
    internal void Save(CTooFile Fp)
    {
        Fp.WriteString(Name);
        Fp.WriteSByte(Preset);
        Fp.WriteUShort(Num);
        Fp.WriteByte(Model);
        Fp.WriteUShort(Hue);
        Fp.WriteByte(Saturation);
        Fp.WriteByte(Brightness);
        Fp.WriteByte(MinSat);
        Fp.WriteBool(Invert);
    }

    internal void Load(CTooFile Fp)
    {
        Name = Fp.ReadString();
        Preset = Fp.ReadSByte();
        Num = Fp.ReadUShort();
        Model = Fp.ReadByte();
        Hue = Fp.ReadUShort();
        Saturation = Fp.ReadByte();
        Brightness = Fp.ReadByte();
        MinSat = Fp.ReadByte();
        Invert = Fp.ReadBool();
    }
}
