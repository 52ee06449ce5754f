namespace REDLib.Skills
{
    /// <summary>One hit of a blast, applied at its effect time with its share of the damage.</summary>
    public class SkillEffect
    {
        public SkillBlast Blast { get; set; }
        public double DamageRate { get; set; }
        public long EffectTime { get; set; }
        public int HitStep { get; set; }
        public int MaxHitStep { get; set; }
        public MultiHit MultiHit { get; set; }
    }
}
