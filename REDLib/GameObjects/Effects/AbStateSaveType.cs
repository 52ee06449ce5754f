namespace REDLib.GameObjects.Effects
{
    /// <summary>When a saved abstate is dropped (AbState.shn SaveType).</summary>
    public enum AbStateSaveType : uint
    {
        LoginBegin = 1,
        FieldMove = 2
    }
}
