/*
 * Describes one abstate as loaded data; GameObject.IsAbStateSet and ResetStateBit read its Index,
 * and GameObject.AddKeepTime walks its SubAbStates.
 */
using REDLib.Collections;

namespace REDLib.GameObjects.Effects
{
    /// <summary>An abstate (buff or debuff) as AbState.shn describes it; its strengths are the SubAbState.shn rows.</summary>
    public class AbState
    {
        public ushort ID { get; set; }
        public string IndxName { get; set; }
        public ABSTATEINDEX Index { get; set; }
        public uint KeepTimeRatio { get; set; }
        public byte KeepTimePower { get; set; }
        public byte Grade { get; set; }
        public uint PartyRange { get; set; }
        public uint PartyEnchantNumber { get; set; }
        /// <summary>
        /// Starts empty rather than null, but the setter can replace it with null;
        /// GameObject.AddKeepTime skips any abstate whose table is null.
        /// </summary>
        public FastDictionary<int, SubAbState> SubAbStates { get; set; } = new FastDictionary<int, SubAbState>();
        public DispelAttr DispelIndex { get; set; }
        public SubDispelAttr SubDispelIndex { get; set; }
        public AbStateSaveType SaveType { get; set; }
        public string MainStateIndx { get; set; }
    }
}
