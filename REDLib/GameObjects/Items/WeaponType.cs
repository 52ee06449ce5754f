namespace REDLib.GameObjects.Items
{
    /// <summary>WeaponAttrib.shn weapon type index.</summary>
    public enum WeaponType : byte
    {
    }
}
