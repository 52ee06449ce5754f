using System;

namespace REDLib.GameObjects.Items
{
    /// <summary>An item bought in the item mall, waiting in the account's charged inventory (usp_Charge_ItemSelectList).</summary>
    public class UserChargedItem
    {
        public int Row { get; set; }
        public int Order { get; set; }
        public int Goods { get; set; }
        public int Amount { get; set; }
        public DateTime RegisterDate { get; set; }
    }
}
