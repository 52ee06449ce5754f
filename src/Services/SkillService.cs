/*
 * Persists skills to the database through the p_Skill_Set stored procedure, which serves both when
 * a character learns a skill and when it is saved later. The TryLearn overloads resolve a skill by
 * its index name, refuse skills the character already has, write the record, and only then add it
 * to the character's in-memory collection, so TryLearn never adds a skill the procedure rejected.
 * Passive skills are written with zeroed progress fields under a shifted skill number.
 */
using REDLib.GameObjects.Characters;
using REDLib.Skills;
using REDLib.SQL;

namespace ZoneServer.Services
{
    internal static class SkillService
    {
        /// <summary>
        /// Returns true with the new instance only when the lookup succeeds, the skill ID is not
        /// yet in the character's ActiveSkills, and nRet comes back 0; in every other case skill
        /// stays null.
        /// </summary>
        internal static bool TryLearn(Character Character, string IndxName, out ActiveSkillInstance skill)
        {
            skill = null;
            ActiveSkill refSkill;

            if (Program.ActiveSkill.TryGetValue(IndxName, out refSkill) && !Character.ActiveSkills.ContainsKey(refSkill.ID))
            {
                // The fresh instance supplies the initial level, experience, cooldown and empower
                // values that are both written below and kept in memory.
                var inst = new ActiveSkillInstance(refSkill);

                using (var pQuery = new StoredProcedure("p_Skill_Set", Program.ServerInstance.ODBCConnection))
                {
                    pQuery.AddParameter("nCharNo", Character.CharNo);
                    pQuery.AddParameter("nSkillNo", (int) refSkill.ID);
                    pQuery.AddParameter("nSkillLevel", (int) inst.Level);
                    pQuery.AddParameter("nSkillEXP", inst.EXP);
                    pQuery.AddParameter("nSkillWriteTime", (int) inst.WriteTime);
                    pQuery.AddParameter("nSkillCoolTime", inst.RemainingCoolTime);
                    pQuery.AddParameter("nSkillPowerDemage", (int) inst.EmpowerPower);
                    pQuery.AddParameter("nSkillPowerSP", (int) inst.EmpowerSP);
                    pQuery.AddParameter("nSkillPowerKeepTime", (int) inst.EmpowerKeepTime);
                    pQuery.AddParameter("nSkillPowerCoolTime", (int) inst.EmpowerCoolTime);
                    pQuery.AddOutput<int>("nRet");
                    if (pQuery.Run().GetOutput<int>("nRet") == 0)
                    {
                        Character.ActiveSkills.Add(refSkill.ID, inst);
                        skill = inst;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the active overload, skill is filled by the lookup itself, so a false result can
        /// still come with a non-null skill when the character already has it or nRet is not 0.
        /// </summary>
        internal static bool TryLearn(Character character, string indxName, out PassiveSkill skill)
        {
            skill = null;

            if (Program.PassiveSkill.TryGetValue(indxName, out skill) && !character.PassiveSkills.ContainsKey(skill.ID))
            {
                using (var pQuery = new StoredProcedure("p_Skill_Set", Program.ServerInstance.ODBCConnection))
                {
                    pQuery.AddParameter("nCharNo", character.CharNo);
                    // Passive skills are stored under their ID plus 30000, so passive ID 12
                    // becomes skill number 30012; Save below uses the same offset.
                    pQuery.AddParameter("nSkillNo", skill.ID + 30000);
                    pQuery.AddParameter("nSkillLevel", 0);
                    pQuery.AddParameter("nSkillEXP", 0);
                    pQuery.AddParameter("nSkillWriteTime", 0);
                    pQuery.AddParameter("nSkillCoolTime", 0);
                    pQuery.AddParameter("nSkillPowerDemage", 0);
                    pQuery.AddParameter("nSkillPowerSP", 0);
                    pQuery.AddParameter("nSkillPowerKeepTime", 0);
                    pQuery.AddParameter("nSkillPowerCoolTime", 0);
                    pQuery.AddOutput<int>("nRet");
                    if (pQuery.Run().GetOutput<int>("nRet") == 0)
                    {
                        character.PassiveSkills.Add(skill.ID, skill);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes the instance's current state with the same procedure and parameters used when
        /// learning; nRet is registered but never read, so the caller gets no success flag.
        /// </summary>
        internal static void Save(Character Character, ActiveSkillInstance Skill)
        {
            using (var pQuery = new StoredProcedure("p_Skill_Set", Program.ServerInstance.ODBCConnection))
            {
                pQuery.AddParameter("nCharNo", Character.CharNo);
                pQuery.AddParameter("nSkillNo", (int) Skill.ActiveSkill.ID);
                pQuery.AddParameter("nSkillLevel", (int) Skill.Level);
                pQuery.AddParameter("nSkillEXP", Skill.EXP);
                pQuery.AddParameter("nSkillWriteTime", (int) Skill.WriteTime);
                pQuery.AddParameter("nSkillCoolTime", Skill.RemainingCoolTime);
                pQuery.AddParameter("nSkillPowerDemage", (int) Skill.EmpowerPower);
                pQuery.AddParameter("nSkillPowerSP", (int) Skill.EmpowerSP);
                pQuery.AddParameter("nSkillPowerKeepTime", (int) Skill.EmpowerKeepTime);
                pQuery.AddParameter("nSkillPowerCoolTime", (int) Skill.EmpowerCoolTime);
                pQuery.AddOutput<int>("nRet");
                pQuery.Run();
            }
        }

        /// <summary>
        /// Rewrites the passive record with the 30000 offset and zeroed fields, matching what
        /// TryLearn stored, and ignores the result.
        /// </summary>
        internal static void Save(Character character, PassiveSkill skill)
        {
            using (var pQuery = new StoredProcedure("p_Skill_Set", Program.ServerInstance.ODBCConnection))
            {
                pQuery.AddParameter("nCharNo", character.CharNo);
                pQuery.AddParameter("nSkillNo", skill.ID + 30000);
                pQuery.AddParameter("nSkillLevel", 0);
                pQuery.AddParameter("nSkillEXP", 0);
                pQuery.AddParameter("nSkillWriteTime", 0);
                pQuery.AddParameter("nSkillCoolTime", 0);
                pQuery.AddParameter("nSkillPowerDemage", 0);
                pQuery.AddParameter("nSkillPowerSP", 0);
                pQuery.AddParameter("nSkillPowerKeepTime", 0);
                pQuery.AddParameter("nSkillPowerCoolTime", 0);
                pQuery.AddOutput<int>("nRet");
                pQuery.Run();
            }
        }
    }
}
