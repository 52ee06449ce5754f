/*
 * Reads the charged items listed for one user account and returns them as UserChargedItem records.
 * It runs usp_Charge_ItemSelectList in the account database named by the ODBC AccountDBName
 * setting, over the zone server's ODBC connection.
 */
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Text;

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
using REDLib.Networking.Messages.Structures.KQ;
using REDLib.Networking.Messages.Structures.BriefInfo;
using REDLib.Networking.Messages.Structures.Guild;
using REDLib.Networking.Messages.Structures.Item;
using REDLib.Networking.Messages.Structures.Skill;
using REDLib.Networking.Messages.Structures.Log;
using REDLib.Networking.Messages.Structures.Quest;
using REDLib.Networking.Messages.Structures.Map;
using REDLib.Networking.Messages.Structures.Mover;
using REDLib.Platform;
using REDLib.SQL;
using REDLib.World;

namespace ZoneServer.Services
{
    static class ChargedService
    {
        #region Methods

        internal static FastList<UserChargedItem> GetChargedItems(int userNo)
        {
            FastList<UserChargedItem> list = new FastList<UserChargedItem>();

            // The procedure name is prefixed with that database name and dbo, so the call reaches
            // the account database through the zone's connection.
            using (var sp = new StoredProcedure(string.Format("{0}.dbo.usp_Charge_ItemSelectList",
            Program.ServerInstance.Config.GetString("ODBC", "AccountDBName")),
            Program.ServerInstance.ODBCConnection))
            {
                sp.AddParameter("userNo", userNo);
                using (var reader = sp.RunReader())
                {
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position (0 row, 1 order, 2 goods, 3 amount, 4
                            // register date), so the result set must keep this order.
                            list.Add(new UserChargedItem
                            {
                                Row = reader.GetInt32(0),
                                Order = reader.GetInt32(1),
                                Goods = reader.GetInt32(2),
                                Amount = reader.GetInt32(3),
                                RegisterDate = reader.GetDateTime(4)
                            });
                        }
                    }
                }
            }

            // A user with no rows gets an empty list, not null.
            return list;
        }

        #endregion
    }
}
