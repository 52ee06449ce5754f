/*
 * Each hit carries its own time, damage rate and abstate chance, so one skill can strike several
 * times.
 */
namespace REDLib.Skills
{
    /// <summary>One hit of a multi-hit skill (MultiHitType.shn).</summary>
    public class MultiHit
    {
        public ushort HitTime { get; set; }
        public string AbStateIndx { get; set; }
        public byte SkillStep { get; set; }
        public byte AbStateStrength { get; set; }
        public ushort AbStateRate { get; set; }
        public ushort DamageRate { get; set; }
    }
}
