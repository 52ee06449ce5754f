/*
 * Tracks each character's progress counters toward titles, awards titles once thresholds are met,
 * and switches which owned title is shown. Event methods such as MobKill or SellNPC make sure a
 * counter entry exists, raise it, persist the four progress values through p_Char_SetTitle and
 * then call Check. Check compares those values and the character's fame with the per-element
 * requirements in Program.CharacterTitleData and calls Give for each one met. Give updates the
 * in-memory list and tells the client only after Save reports success, and SetActive uses Save the
 * same way when it activates a title.
 */
#region Using Directives


using System;
using System.Linq;
using System.Data.Odbc;
using System.Net.NetworkInformation;

using ZoneServer;

using REDLib;
using REDLib.Collections;
using REDLib.GameObjects;
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.GameObjects.Mobs;
using REDLib.Mathematics;
using REDLib.Networking;
using REDLib.Networking.Messages;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Platform;
using REDLib.SQL;
using REDLib.World;
using REDLib.Networking.Messages.Structures.CT;
using REDLib.CharacterTitles;


#endregion


namespace ZoneServer.Services
{
    static class CharacterTitleService
    {
        #region Methods
        
        /// <summary>
        /// Adds one element of a title type to the character. It returns quietly if the character
        /// already holds that type and element, or if the loaded title data lacks the type or the
        /// element, so repeated calls from Check for an earned title add nothing.
        /// </summary>
        internal static void Give(CHARACTER_TITLE_TYPE title, byte element, Character to)
        {
            // Make sure this title doesn't already exist in players titles

            if (to.Titles.First(t => t.Title.Type == title && t.ElementNo == element) != null)
                return;

            // Grab the title information, if exists

            CharacterTitle titleData;
            CharacterTitleInstance instance;

            if (!Program.CharacterTitleData.TryGetValue(title, out titleData))
                return;

            if (!titleData.Titles.TryGetValue(element, out instance))
                return;

            // The ElementValue write below is made on the value returned by Duplicate, not on the
            // entry taken from Program.CharacterTitleData.
            instance = instance.Duplicate();

            // A newly given title starts inactive; SetActive is what marks one Active.
            instance.ElementValue = CT_ELEMENT_VALUE.Inactive;

            // Save the instance to the database

            if (Save(to, instance))
            {
                // The title joins the in-memory list and the client is told only after the
                // database write succeeds, so a failed save leaves no trace in memory.
                to.Titles.Add(instance);

                new PROTO_NC_CT_SET_CMD(instance).Send(to);
            }
        }

        /// <summary>
        /// Changes the character's displayed title. A title of 0 clears it: the current active
        /// title, if any, is saved as inactive, and the acknowledgement and broadcast go out with
        /// title 0 whether or not that save succeeded. Any other title must already be owned.
        /// </summary>
        internal static void SetActive(Character character, CHARACTER_TITLE_TYPE title, byte element, ushort mobID)
        {
            if (title == 0)
            {
                var activeTitle = character.ActiveTitle;

                if (activeTitle != null)
                {
                    activeTitle.ElementValue = CT_ELEMENT_VALUE.Inactive;

                    Save(character, activeTitle);
                }

                new PROTO_NC_CT_SET_CURRENT_ACK((byte)title, element, mobID, 2561).Send(character);
                new PROTO_NC_CT_SET_SOMEONECHANGE_CMD(character.Handle, (byte)title, element, mobID).Broadcast(character, character.Client);
            }
            else
            {
                // An unowned type and element pair ends the call without sending any message.
                var result = character.Titles.First(t => t.Title.Type == title && t.ElementNo == element);

                if (result == null)
                    return;

                // The previous active title is switched off and saved first; if that save fails,
                // the call stops before activating the new one and sends no acknowledgement.
                if (character.ActiveTitle != null)
                {
                    var activeTitle = character.ActiveTitle;
                    character.ActiveTitle.ElementValue = CT_ELEMENT_VALUE.Inactive;

                    if (!Save(character, activeTitle))
                        return;
                }

                result.ElementValue = CT_ELEMENT_VALUE.Active;

                // The acknowledgement and broadcast go out only when the newly active title is
                // saved.
                if (Save(character, result))
                {
                    new PROTO_NC_CT_SET_CURRENT_ACK((byte)title, element, mobID, 2561).Send(character);
                    new PROTO_NC_CT_SET_SOMEONECHANGE_CMD(character.Handle, (byte)title, element, mobID).Broadcast(character, character.Client);
                }
            }
        }

        /// <summary>
        /// Writes one title element through p_Char_SetTitle, passing its type as a byte, its
        /// element number and its ElementValue widened to Int64, with all four progress slots sent
        /// as zero. It returns true only when the nRet output equals 1, so Give and SetActive treat
        /// any other code as a failure.
        /// </summary>
        internal static bool Save(Character character, CharacterTitleInstance title)
        {
            using (var sp = new StoredProcedure("p_Char_SetTitle", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", character.CharNo);
                sp.AddParameter("nType", (byte)title.Title.Type);
                sp.AddParameter("nElementNo", title.ElementNo);
                sp.AddParameter("nElementValue", Convert.ToInt64(title.ElementValue));

                sp.AddParameter("nValue0", Convert.ToInt64(0));
                sp.AddParameter("nValue1", Convert.ToInt64(0));
                sp.AddParameter("nValue2", Convert.ToInt64(0));
                sp.AddParameter("nValue3", Convert.ToInt64(0));

                sp.AddOutput<int>("nRet");

                var result = sp.Run();

                return result.GetOutput<int>("nRet") == 1;
            }
        }

        /// <summary>
        /// Stores the four progress values of a title type through the same procedure. It passes
        /// byte.MaxValue (255) as the element number and 0 as the element value, and reads nValue0
        /// to nValue3 from GetTitleValue slots 0 to 3. The nRet output is not checked, so the
        /// in-memory counters stay changed whatever the procedure returns.
        /// </summary>
        internal static void SaveTitleValues(Character character, CHARACTER_TITLE_TYPE type)
        {
            using (var sp = new StoredProcedure("p_Char_SetTitle", Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("nCharNo", character.CharNo);
                sp.AddParameter("nType", (byte)type);
                sp.AddParameter("nElementNo", byte.MaxValue);
                sp.AddParameter("nElementValue", Convert.ToInt64(0));

                sp.AddParameter("nValue0", Convert.ToInt64(character.GetTitleValue(type, 0)));
                sp.AddParameter("nValue1", Convert.ToInt64(character.GetTitleValue(type, 1)));
                sp.AddParameter("nValue2", Convert.ToInt64(character.GetTitleValue(type, 2)));
                sp.AddParameter("nValue3", Convert.ToInt64(character.GetTitleValue(type, 3)));

                sp.AddOutput<int>("nRet");

                sp.Run();
            }
        }

        #region Checking and Values
        /// <summary>
        /// Adds a zero-valued entry only when the type has none, so the increments in the event
        /// methods below find an entry to update; existing progress is left untouched.
        /// </summary>
        internal static void CheckValueExists(Character character, CHARACTER_TITLE_TYPE type)
        {
            if (!character.TitleValues.ContainsKey(type))
                character.TitleValues.Add(type, new CharacterTitleValues(0));
        }

        /// <summary>
        /// Counts toward the party-master title only when the party has exactly 5 members at the
        /// time of the call. Any other count, including a larger one, adds nothing.
        /// </summary>
        internal static void PartyJoin(Character character, REDLib.Party.Party party)
        {
            if (party.Members.Count == 5)
            {
                CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_PARTYMASTER);

                // Raise, save, then check: every counter method below follows this same order.
                character.TitleValues[CHARACTER_TITLE_TYPE.CTT_PARTYMASTER]++;
                SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_PARTYMASTER);

                Check(character, CHARACTER_TITLE_TYPE.CTT_PARTYMASTER);
            }
        }

        /// <summary>
        /// Records the character's level as the progress value for its base class's title type. The
        /// value is replaced rather than raised, so reaching level 60 stores
        /// CharacterTitleValues(60).
        /// </summary>
        internal static void LevelUp(Character character)
        {
            CHARACTER_TITLE_TYPE type = CHARACTER_TITLE_TYPE.CTT_NONE;

            switch (character.BaseClass)
            {
                case CharacterClass.Magician:
                    type = CHARACTER_TITLE_TYPE.CTT_HIGHWIZARD;
                    break;
                case CharacterClass.Monk:
                    type = CHARACTER_TITLE_TYPE.CTT_HIGHMONK;
                    break;
                case CharacterClass.Thief:
                    type = CHARACTER_TITLE_TYPE.CTT_HIGHTHIEF;
                    break;
                case CharacterClass.Warrior:
                    type = CHARACTER_TITLE_TYPE.CTT_HIGHWARRIOR;
                    break;
                case CharacterClass.Hint:
                    type = CHARACTER_TITLE_TYPE.CTT_HIGHHINT;
                    break;
                case CharacterClass.Cora:
                    type = CHARACTER_TITLE_TYPE.CTT_HIGHCORA;
                    break;
            }

            // A base class not listed above leaves the type at CTT_NONE, and the store, save and
            // check below then run for CTT_NONE.
            CheckValueExists(character, type);

            character.TitleValues[type] = new CharacterTitleValues(character.Level);
            SaveTitleValues(character, type);
            Check(character, type);
        }

        internal static void MobKill(Character character, MobInstance mob)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_KILLMOBCNT);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_KILLMOBCNT]++;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_KILLMOBCNT);

            Check(character, CHARACTER_TITLE_TYPE.CTT_KILLMOBCNT);
        }

        internal static void UpgradeSuccess(Character character)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADESUCCCNT);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADESUCCCNT]++;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADESUCCCNT);

            Check(character, CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADESUCCCNT);
        }

        internal static void UpgradeFail(Character character)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADEFAILCNT);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADEFAILCNT]++;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADEFAILCNT);

            Check(character, CHARACTER_TITLE_TYPE.CTT_ITEMUPGRADEFAILCNT);
        }

        internal static void UpgradeDestroy(Character character)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_ITEMDESTROYCNT);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_ITEMDESTROYCNT]++;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_ITEMDESTROYCNT);

            Check(character, CHARACTER_TITLE_TYPE.CTT_ITEMDESTROYCNT);
        }

        /// <summary>
        /// Adds the whole sold lot rather than one, so selling a stack of 20 raises the counter by
        /// 20.
        /// </summary>
        internal static void SellNPC(Character character, int lot)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_NPCITEMSELLSPECNT);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_NPCITEMSELLSPECNT] += lot;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_NPCITEMSELLSPECNT);

            Check(character, CHARACTER_TITLE_TYPE.CTT_NPCITEMSELLSPECNT);
        }

        /// <summary>
        /// Likewise adds the bought quantity.
        /// </summary>
        internal static void BuyNPC(Character character, int lot)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_NPCITEMBUYCNT);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_NPCITEMBUYCNT] += lot;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_NPCITEMBUYCNT);

            Check(character, CHARACTER_TITLE_TYPE.CTT_NPCITEMBUYCNT);
        }

        internal static void QuestSuccess(Character character)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_COMPLETEQUESTSUCCCNT);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_COMPLETEQUESTSUCCCNT]++;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_COMPLETEQUESTSUCCCNT);

            Check(character, CHARACTER_TITLE_TYPE.CTT_COMPLETEQUESTSUCCCNT);
        }

        internal static void Broadcast(Character character)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_KINGWORD);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_KINGWORD]++;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_KINGWORD);

            Check(character, CHARACTER_TITLE_TYPE.CTT_KINGWORD);
        }

        internal static void Fame(Character character)
        {
            CheckValueExists(character, CHARACTER_TITLE_TYPE.CTT_UPCHARFAME);

            character.TitleValues[CHARACTER_TITLE_TYPE.CTT_UPCHARFAME]++;
            SaveTitleValues(character, CHARACTER_TITLE_TYPE.CTT_UPCHARFAME);

            Check(character, CHARACTER_TITLE_TYPE.CTT_UPCHARFAME);
        }

        /// <summary>
        /// Awards each element of a title type whose requirements are met. For i from 0 to 3, value
        /// slot i is compared with Titles[i].Value and the character's fame with Titles[i].Fame.
        /// For example, with value0 = 100 and Titles[0] requiring 100 and no more fame than the
        /// character has, Give(type, 0) runs.
        /// </summary>
        internal static void Check(Character character, CHARACTER_TITLE_TYPE type)
        {
            CharacterTitle title;

            if (Program.CharacterTitleData.TryGetValue(type, out title))
            {
                long value0 = character.GetTitleValue(type, 0);
                long value1 = character.GetTitleValue(type, 1);
                long value2 = character.GetTitleValue(type, 2);
                long value3 = character.GetTitleValue(type, 3);

                // Only types between CTT_KILLMOBCNT and CTT_HIGHHINT in enum order, plus
                // CTT_HIGHCORA, are evaluated, so a value inserted into the enum inside that range
                // is included here.
                if ((type >= CHARACTER_TITLE_TYPE.CTT_KILLMOBCNT && type <= CHARACTER_TITLE_TYPE.CTT_HIGHHINT)
                    || type == CHARACTER_TITLE_TYPE.CTT_HIGHCORA)
                {
                    // When Titles[i] is null, the lifted comparison is false and that element is
                    // skipped.
                    if (value0 >= title.Titles[0]?.Value && character.Fame >= title.Titles[0]?.Fame)
                        Give(type, 0, character);

                    if (value1 >= title.Titles[1]?.Value && character.Fame >= title.Titles[1]?.Fame)
                        Give(type, 1, character);

                    if (value2 >= title.Titles[2]?.Value && character.Fame >= title.Titles[2]?.Fame)
                        Give(type, 2, character);

                    if (value3 >= title.Titles[3]?.Value && character.Fame >= title.Titles[3]?.Fame)
                        Give(type, 3, character);
                }
            }
        }
        #endregion

        #endregion
    }
}
