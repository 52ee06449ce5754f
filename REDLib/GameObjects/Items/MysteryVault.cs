using REDLib.Collections;

namespace REDLib.GameObjects.Items
{
    /// <summary>A mystery vault item (MysteryVaultServer.shn) and what it may give.</summary>
    public class MysteryVault
    {
        public string VaultIndex { get; set; }
        public FastList<MysteryVaultItem> Items { get; set; } = new FastList<MysteryVaultItem>();
    }
}
