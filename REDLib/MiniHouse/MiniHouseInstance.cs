namespace REDLib.MiniHouse
{
    /// <summary>A character's active mini house and the title shown over it.</summary>
    public class MiniHouseInstance
    {
        public MiniHouseInstance(MiniHouse miniHouse)
        {
            MiniHouse = miniHouse;
            Title = string.Empty;
        }

        public MiniHouse MiniHouse { get; set; }
        public string Title { get; set; }
    }
}
