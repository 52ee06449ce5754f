/*
 * Stores and loads gems set into equipment sockets through two stored procedures. Add writes one
 * gem placement and reports success, while GetEnchantments reads every stored gem for one
 * equipment key and appends a Socket for each to the item's in-memory list.
 */
using REDLib.GameObjects.Characters;
using REDLib.GameObjects.Items;
using REDLib.SQL;

namespace ZoneServer.Services
{
    internal static class SocketService
    {
        internal static bool Add(Character character, ItemInstance equip, ItemInstance gem, byte socketIndx)
        {
            using (var pQuery = new StoredProcedure("usp_Item_Add_EnchantGem", Program.ServerInstance.ODBCConnection))
            {
                pQuery.AddParameter("nCharNo", character.CharNo);
                pQuery.AddParameter("nEquipmentItemKey", equip.Key);
                pQuery.AddParameter("nGemItemKey", gem.Key);
                pQuery.AddParameter("nGemSocketIndex", socketIndx);
                pQuery.AddParameter("nGemID", (int) gem.Item.ID);
                // A positive EnchantMaxLot is passed through unchanged, so 3 stays 3, while zero
                // becomes 255.
                pQuery.AddParameter("nRestGemCount", gem.Item.EnchantMaxLot > 0 ? gem.Item.EnchantMaxLot : (byte) 255);
                pQuery.AddOutput<int>("nRet");
                // Only nRet 0 counts as success, and Add leaves equip.Sockets untouched.
                return pQuery.Run().GetOutput<int>("nRet") == 0;
            }
        }

        internal static void GetEnchantments(ItemInstance equip)
        {
            using (var pQuery = new StoredProcedure("usp_Item_Get_EnchantAll", Program.ServerInstance.ODBCConnection))
            {
                pQuery.AddParameter("nEquipmentItemKey", equip.Key);
                pQuery.AddOutput<int>("nRet");
                using (var rdr = pQuery.RunReader())
                {
                    if (rdr.HasRows)
                    {
                        while (rdr.Read())
                        {
                            // Column 1 is read as the gem ID and also used as the key into
                            // Program.ItemInfo; existing Sockets entries are not cleared first.
                            equip.Sockets.Add(new Socket((ushort) rdr.GetInt32(1), (byte) rdr.GetValue(0), rdr.GetByte(2),
                                Program.ItemInfo[(ushort) rdr.GetInt32(1)]));
                        }
                    }
                }
            }
        }
    }
}
