namespace REDLib.CharacterTitles
{
    /// <summary>Title kinds of CharacterTitleData.shn; the counted ones run from CTT_KILLMOBCNT to CTT_HIGHHINT.</summary>
    public enum CHARACTER_TITLE_TYPE
    {
        CTT_NONE = 0,
        CTT_KILLMOBCNT,
        CTT_ITEMUPGRADESUCCCNT,
        CTT_ITEMUPGRADEFAILCNT,
        CTT_ITEMDESTROYCNT,
        CTT_NPCITEMBUYCNT,
        CTT_NPCITEMSELLSPECNT,
        CTT_COMPLETEQUESTSUCCCNT,
        CTT_KINGWORD,
        CTT_UPCHARFAME,
        CTT_PARTYMASTER,
        CTT_HIGHWARRIOR,
        CTT_HIGHWIZARD,
        CTT_HIGHMONK,
        CTT_HIGHTHIEF,
        CTT_HIGHHINT,
        CTT_HIGHCORA
    }
}
