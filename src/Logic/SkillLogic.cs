using REDLib.Extensions;
using REDLib.GameObjects.Characters;
using REDLib.Networking.Messages.Structures.Skill;
using static REDLib.Skills.SpecialSkills;

namespace ZoneServer.Logic
{
    internal static class SkillLogic
    {
        /// <summary>
        /// Checks, in order: not a production skill, already active, then production limit reached.
        /// Each failure sends its own code. Success only sends code 2817 and does not add the
        /// skill.
        /// </summary>
        internal static void ChooseProduction(Character character, ushort skill)
        {
            // Ensure specified skill is a production skill
            if (!IsProductionSkill(skill))
            {
                // Prompt a "Not Production Skill" response
                new PROTO_NC_SKILL_PRODUCTFIELD_ACK(skill, (ushort)2834).Send(character);
                return;
            }
            else
            {
                // Check to see if character already has the skill enabled
                if (character.ActiveSkills.ContainsKey(skill))
                {
                    new PROTO_NC_SKILL_PRODUCTFIELD_ACK(skill, (ushort)2835).Send(character);
                    return;
                }

                // Check to see if character can enable another production skill
                if (character.ActiveSkills.Keys.ToFastList().Filter(IsProductionSkill).Count >= character.MaxProductSkill)
                {
                    // Only active production skills count. With MaxProductSkill 2 and two already
                    // active, the request is refused.
                    new PROTO_NC_SKILL_PRODUCTFIELD_ACK(skill, (ushort)2836).Send(character);
                    return;
                }

                new PROTO_NC_SKILL_PRODUCTFIELD_ACK(skill, (ushort)2817).Send(character);
            }
        }

        /// <summary>
        /// Only these five main production skills count as production skills.
        /// </summary>
        private static bool IsProductionSkill(ushort skill) => 
            skill == PotionProductMain ||
            skill == ScrollProductMain ||
            skill == StoneProductMain || 
            skill == ResolveProductMain ||
            skill == CompoundProductMain;
    }
}
