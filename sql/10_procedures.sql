-- The stored procedures the zone server calls. An OUT value is an INOUT parameter: the server sets it first, so it keeps
-- its initial value where the procedure sets nothing.
USE World;
DELIMITER //

CREATE OR REPLACE PROCEDURE p_Char_GetCharNo(IN sID VARCHAR(20), INOUT nCharNo INT)
BEGIN
    SELECT c.nCharNo INTO nCharNo FROM tCharacter c WHERE c.sID = sID;
END //

CREATE OR REPLACE PROCEDURE p_Char_GetUserNo(IN nCharNo INT, INOUT nUserNo INT)
BEGIN
    SELECT c.nUserNo INTO nUserNo FROM tCharacter c WHERE c.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_GetAllData(IN nCharNo INT)
BEGIN
    SELECT c.nCharNo, c.nSlot, c.sID, c.nLevel, c.nExp, c.nHP, c.nSP, c.nLP, c.nUserNo, c.nHPStone, c.nSPStone,
           c.nKQHandle, c.sKQMap, c.nMoney, c.nFame, c.nClass, c.nAdminLevel, c.sLoginZone, c.nLoginZoneX, c.nLoginZoneY,
           c.nLoginZoneD, c.nPrisonMin, c.nPKCount, c.nKQX, c.nSTR, c.nEND, c.nDEX, c.nINT, c.nSPR, c.nFreeStat
    FROM tCharacter c WHERE c.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_GetShape(IN nCharNo INT)
BEGIN
    SELECT c.nCharNo, c.nClass, c.nGender, c.nHair, c.nHairColor, c.nFace FROM tCharacter c WHERE c.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Item_GetList(IN nCharNo INT)
BEGIN
    SELECT i.nItemKey, i.nStorageType, i.nStorage, i.nItemID FROM tItem i WHERE i.nCharNo = nCharNo;
END //

-- nCharNo is the owner: the account's user number, or the guild's number for guild storage
CREATE OR REPLACE PROCEDURE p_Item_GetListType(IN nCharNo INT, IN nStorageType TINYINT UNSIGNED)
BEGIN
    SELECT i.nItemKey, i.nStorage, i.nItemID FROM tItem i
    WHERE i.nStorageType = nStorageType AND i.nCharNo IS NULL
      AND ((i.nGuildNo IS NOT NULL AND i.nGuildNo = nCharNo) OR (i.nGuildNo IS NULL AND i.nUserNo = nCharNo));
END //

CREATE OR REPLACE PROCEDURE p_Item_GetOptionAll(IN nItemKey BIGINT)
BEGIN
    SELECT o.nOptionType, o.nOptionData FROM tItemOptions o WHERE o.nItemKey = nItemKey;
END //

-- an item's owner is the account's user number in account storage (6), the guild's number in guild storage (10),
-- and otherwise the character's number (the item keeps the character's account too)
CREATE OR REPLACE PROCEDURE p_Item_Create(IN nOwner INT, IN nStorageType TINYINT UNSIGNED, IN nStorage TINYINT UNSIGNED,
    IN nItemID INT, INOUT nItemKey BIGINT)
BEGIN
    INSERT INTO tItem (nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID)
    SELECT IF(nStorageType IN (6, 10), NULL, nOwner),
           CASE nStorageType WHEN 6 THEN nOwner WHEN 10 THEN NULL ELSE (SELECT c.nUserNo FROM tCharacter c WHERE c.nCharNo = nOwner) END,
           IF(nStorageType = 10, nOwner, NULL), nStorageType, nStorage, nItemID;
    SET nItemKey = LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE p_Item_Save(IN nItemKey BIGINT, IN nOwner INT, IN nStorageType TINYINT UNSIGNED,
    IN nStorage TINYINT UNSIGNED, IN nItemID INT)
BEGIN
    UPDATE tItem i SET
        i.nCharNo = IF(nStorageType IN (6, 10), NULL, nOwner),
        i.nUserNo = CASE nStorageType WHEN 6 THEN nOwner WHEN 10 THEN NULL ELSE (SELECT c.nUserNo FROM tCharacter c WHERE c.nCharNo = nOwner) END,
        i.nGuildNo = IF(nStorageType = 10, nOwner, NULL),
        i.nStorageType = nStorageType, i.nStorage = nStorage, i.nItemID = nItemID
    WHERE i.nItemKey = nItemKey;
END //

CREATE OR REPLACE PROCEDURE p_Item_SetOption(IN nItemKey BIGINT, IN nOptionType SMALLINT, IN nOptionData BIGINT)
BEGIN
    REPLACE INTO tItemOptions VALUES (nItemKey, nOptionType, nOptionData);
END //

CREATE OR REPLACE PROCEDURE p_Item_Delete(IN nItemKey BIGINT)
BEGIN
    DELETE i FROM tItem i WHERE i.nItemKey = nItemKey;
    DELETE o FROM tItemOptions o WHERE o.nItemKey = nItemKey;
    DELETE l FROM tItemLicense l WHERE l.nItemKey = nItemKey;
END //

CREATE OR REPLACE PROCEDURE p_Item_GetLicenseList(IN nItemKey BIGINT)
BEGIN
    SELECT l.nSlot, l.nMobID, l.nKillCount, l.nLevel FROM tItemLicense l WHERE l.nItemKey = nItemKey ORDER BY l.nSlot;
END //

CREATE OR REPLACE PROCEDURE p_Item_SetLicense(IN nItemKey BIGINT, IN nSlot TINYINT UNSIGNED, IN nMobID INT,
    IN nKillCount BIGINT, IN nLevel TINYINT UNSIGNED)
BEGIN
    REPLACE INTO tItemLicense VALUES (nItemKey, nSlot, nMobID, nKillCount, nLevel);
END //

CREATE OR REPLACE PROCEDURE p_Item_GetWeaponTitle(IN nItemKey BIGINT)
BEGIN
    SELECT t.sTitle FROM tItemTitle t WHERE t.nItemKey = nItemKey;
END //

CREATE OR REPLACE PROCEDURE p_Char_GetAbStateAll(IN nCharNo INT)
BEGIN
    SELECT a.nAbStateID, a.nStrength, a.nKeepTime FROM tAbState a WHERE a.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_SetAbState(IN nCharNo INT, IN nAbStateID INT, IN nStrength INT, IN nKeepTime BIGINT)
BEGIN
    REPLACE INTO tAbState VALUES (nCharNo, nAbStateID, nStrength, nKeepTime);
END //

CREATE OR REPLACE PROCEDURE p_Char_DeleteAbState(IN nCharNo INT, IN nAbStateID INT)
BEGIN
    DELETE a FROM tAbState a WHERE a.nCharNo = nCharNo AND a.nAbStateID = nAbStateID;
END //

-- a new buff (key 0) gets a key; a known one gets its dates
CREATE OR REPLACE PROCEDURE p_Char_SetChargedBuff(IN nCharNo INT, IN nChargedBuffKey INT, IN nChargedBuffID INT,
    IN dUseTime DATETIME, IN dEndTime DATETIME, INOUT nKey INT)
BEGIN
    IF nChargedBuffKey = 0 THEN
        INSERT INTO tChargedBuff (nCharNo, nChargedID, dUseDate, dEndDate) VALUES (nCharNo, nChargedBuffID, dUseTime, dEndTime);
        SET nKey = LAST_INSERT_ID();
    ELSE
        UPDATE tChargedBuff b SET b.dUseDate = dUseTime, b.dEndDate = dEndTime WHERE b.nKey = nChargedBuffKey AND b.nCharNo = nCharNo;
        SET nKey = nChargedBuffKey;
    END IF;
END //

CREATE OR REPLACE PROCEDURE p_Char_DeleteChargedBuff(IN nCharNo INT, IN nChargedBuffKey INT)
BEGIN
    DELETE b FROM tChargedBuff b WHERE b.nCharNo = nCharNo AND b.nKey = nChargedBuffKey;
END //

CREATE OR REPLACE PROCEDURE usp_Item_Add_EnchantGem(IN nCharNo INT, IN nEquipmentItemKey BIGINT, IN nGemItemKey BIGINT,
    IN nGemSocketIndex TINYINT UNSIGNED, IN nGemID INT, IN nRestGemCount TINYINT UNSIGNED, INOUT nRet INT)
BEGIN
    REPLACE INTO tItemEnchant VALUES (nEquipmentItemKey, nGemSocketIndex, nGemItemKey, nGemID, nRestGemCount);
    CALL p_Item_Delete(nGemItemKey);
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Item_Get_EnchantAll(IN nEquipmentItemKey BIGINT, INOUT nRet INT)
BEGIN
    SELECT e.nGemSocketIndex, e.nGemID, e.nRestGemCount FROM tItemEnchant e
    WHERE e.nEquipmentItemKey = nEquipmentItemKey ORDER BY e.nGemSocketIndex;
    SET nRet = 0;
END //

-- results keep their columns' types through ODBC only from typed columns or variables, so sums go through a BIGINT
CREATE OR REPLACE PROCEDURE usp_Gamble_getCoin(IN nCharNo INT, INOUT nRet INT)
BEGIN
    DECLARE nCoin BIGINT;
    SELECT COALESCE(SUM(g.nCoin), 0) INTO nCoin FROM tGambleCoin g WHERE g.nCharNo = nCharNo;
    SELECT nCoin;
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Gamble_getExchangedCoin(IN nCharNo INT, IN dDate DATETIME, INOUT nRet INT)
BEGIN
    DECLARE nCoin BIGINT;
    SELECT COALESCE(SUM(g.nExchanged), 0) INTO nCoin FROM tGambleCoin g WHERE g.nCharNo = nCharNo AND g.dDate >= dDate;
    SELECT nCoin;
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Gamble_addCoin(IN nCharNo INT, IN nCoin BIGINT)
BEGIN
    INSERT INTO tGambleCoin (nCharNo, dDate, nCoin) VALUES (nCharNo, NOW(), nCoin);
END //

CREATE OR REPLACE PROCEDURE p_Skill_GetAll(IN nCharNo INT)
BEGIN
    SELECT s.nSkillNo, s.nSkillLevel, s.nSkillEXP, s.nSkillWriteTime, s.nSkillCoolTime, s.nSkillPowerDemage,
           s.nSkillPowerSP, s.nSkillPowerKeepTime, s.nSkillPowerCoolTime
    FROM tSkill s WHERE s.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Skill_Set(IN nCharNo INT, IN nSkillNo INT, IN nSkillLevel INT, IN nSkillEXP INT,
    IN nSkillWriteTime INT, IN nSkillCoolTime INT, IN nSkillPowerDemage INT, IN nSkillPowerSP INT,
    IN nSkillPowerKeepTime INT, IN nSkillPowerCoolTime INT, INOUT nRet INT)
BEGIN
    REPLACE INTO tSkill VALUES (nCharNo, nSkillNo, nSkillLevel, nSkillEXP, nSkillWriteTime, nSkillCoolTime,
        nSkillPowerDemage, nSkillPowerSP, nSkillPowerKeepTime, nSkillPowerCoolTime);
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE p_Quest_GetAll(IN nCharNo INT)
BEGIN
    SELECT q.nQuestNo, q.nStatus, q.sData FROM tQuest q WHERE q.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Quest_Set(IN nCharNo INT, IN nQuestNo INT, IN nStatus TINYINT UNSIGNED, IN sData VARBINARY(100), INOUT nRet INT)
BEGIN
    REPLACE INTO tQuest VALUES (nCharNo, nQuestNo, nStatus, sData);
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE p_Quest_Del(IN nCharNo INT, IN nQuestNo INT, INOUT nRet INT)
BEGIN
    DELETE q FROM tQuest q WHERE q.nCharNo = nCharNo AND q.nQuestNo = nQuestNo;
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE p_Char_GetChargedBufferAll(IN nCharNo INT)
BEGIN
    SELECT b.nKey, b.nChargedID, b.dUseDate, b.dEndDate FROM tChargedBuff b WHERE b.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE usp_Character_getSingleOption(IN nCharNo INT, INOUT nRet INT)
BEGIN
    SELECT c.nCharNo, c.nUserNo, c.dRestExpExecTime, c.nLevel, c.nClass, c.nGender, c.nChatFontColor, c.nChatBalloonColor
    FROM tCharacter c WHERE c.nCharNo = nCharNo;
    SET nRet = IF(FOUND_ROWS() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE usp_Character_setRestExpExecTime(IN nCharNo INT, INOUT nRet INT)
BEGIN
    UPDATE tCharacter c SET c.dRestExpExecTime = NOW() WHERE c.nCharNo = nCharNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE usp_Character_setChatColor(IN nCharNo INT, IN nFontColor TINYINT UNSIGNED, IN nBalloonColor TINYINT UNSIGNED, INOUT nRet INT)
BEGIN
    UPDATE tCharacter c SET c.nChatFontColor = nFontColor, c.nChatBalloonColor = nBalloonColor WHERE c.nCharNo = nCharNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE p_User_MoneyGet(IN nUserNo INT, INOUT nUserMoney BIGINT, INOUT nRet TINYINT)
BEGIN
    SELECT u.nMoney INTO nUserMoney FROM Account.tUser u WHERE u.nUserNo = nUserNo;
    SET nRet = IF(FOUND_ROWS() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE p_User_MoneySet(IN nUserNo INT, IN nSetMoney BIGINT, INOUT nRet TINYINT)
BEGIN
    UPDATE Account.tUser u SET u.nMoney = nSetMoney WHERE u.nUserNo = nUserNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE usp_Collection_getCardList(IN nCharNo INT, INOUT nRet INT)
BEGIN
    SELECT c.nCardID, c.nSerialNo, c.nStarNumber, c.dRegDate FROM tCollectCard c WHERE c.nCharNo = nCharNo;
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Collection_getFavoritesList(IN nCharNo INT, INOUT nRet INT)
BEGIN
    SELECT f.nSlotNo, f.nCardID FROM tCollectFavorite f WHERE f.nCharNo = nCharNo;
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Collection_getRewardList(IN nCharNo INT, INOUT nRet INT)
BEGIN
    SELECT r.nReward FROM tCollectReward r WHERE r.nCharNo = nCharNo;
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Collection_setCard(IN nCharNo INT, IN nCardID INT, IN nSerialNo BIGINT,
    IN nStarNumber TINYINT UNSIGNED, IN nItemKey BIGINT, INOUT nRet INT)
BEGIN
    REPLACE INTO tCollectCard (nCharNo, nCardID, nSerialNo, nStarNumber, nItemKey) VALUES (nCharNo, nCardID, nSerialNo, nStarNumber, nItemKey);
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Collection_setFavorites(IN nCharNo INT, IN nSlotNo TINYINT UNSIGNED, IN nCardID INT, IN bRegist TINYINT, INOUT nRet INT)
BEGIN
    IF bRegist THEN
        REPLACE INTO tCollectFavorite VALUES (nCharNo, nSlotNo, nCardID);
    ELSE
        DELETE f FROM tCollectFavorite f WHERE f.nCharNo = nCharNo AND f.nSlotNo = nSlotNo;
    END IF;
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE usp_Collection_setReward(IN nCharNo INT, IN nReward INT, INOUT nRet INT)
BEGIN
    INSERT IGNORE INTO tCollectReward VALUES (nCharNo, nReward);
    SET nRet = 0;
END //

CREATE OR REPLACE PROCEDURE p_Char_GetTitleAll(IN nCharNo INT)
BEGIN
    SELECT t.nType, t.nElementNo, t.nElementValue, t.nValue0, t.nValue1, t.nValue2, t.nValue3
    FROM tCharTitle t WHERE t.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_SetTitle(IN nCharNo INT, IN nType TINYINT UNSIGNED, IN nElementNo TINYINT UNSIGNED,
    IN nElementValue BIGINT, IN nValue0 BIGINT, IN nValue1 BIGINT, IN nValue2 BIGINT, IN nValue3 BIGINT, INOUT nRet INT)
BEGIN
    REPLACE INTO tCharTitle VALUES (nCharNo, nType, nElementNo, nElementValue, nValue0, nValue1, nValue2, nValue3);
    SET nRet = 1; -- the title service reads 1 as saved
END //

CREATE OR REPLACE PROCEDURE p_Char_SaveLevelExpFrame(IN nCharNo INT, IN nLevel INT, IN nExp BIGINT, IN nFame INT)
BEGIN
    UPDATE tCharacter c SET c.nLevel = nLevel, c.nExp = nExp, c.nFame = nFame WHERE c.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_MoneySet(IN nCharNo INT, IN nSetMoney BIGINT, INOUT nRet TINYINT)
BEGIN
    UPDATE tCharacter c SET c.nMoney = nSetMoney WHERE c.nCharNo = nCharNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE p_Char_FameSet(IN nCharNo INT, IN nSetFame INT, INOUT nRet TINYINT)
BEGIN
    UPDATE tCharacter c SET c.nFame = nSetFame WHERE c.nCharNo = nCharNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE p_Char_SaveLocation(IN nCharNo INT, IN sLoginZone VARCHAR(12), IN nLoginZoneX INT,
    IN nLoginZoneY INT, IN nLoginZoneD DOUBLE, IN nKQHandle INT, IN sKQMap VARCHAR(12), IN nKQX INT, IN nKQY INT)
BEGIN
    UPDATE tCharacter c SET c.sLoginZone = sLoginZone, c.nLoginZoneX = nLoginZoneX, c.nLoginZoneY = nLoginZoneY,
        c.nLoginZoneD = nLoginZoneD, c.nKQHandle = nKQHandle, c.sKQMap = sKQMap, c.nKQX = nKQX, c.nKQY = nKQY
    WHERE c.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_SavePKCount(IN nCharNo INT, IN nPKCount INT)
BEGIN
    UPDATE tCharacter c SET c.nPKCount = nPKCount WHERE c.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_SaveStat(IN nCharNo INT, IN nHPS INT, IN nSPS INT, IN nHP INT, IN nSP INT, IN nLP INT)
BEGIN
    UPDATE tCharacter c SET c.nHPStone = nHPS, c.nSPStone = nSPS, c.nHP = nHP, c.nSP = nSP, c.nLP = nLP
    WHERE c.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Char_RedistributePointSet(IN nCharNo INT, IN nSetPoint INT, INOUT nRet TINYINT)
BEGIN
    UPDATE tCharacter c SET c.nFreeStat = nSetPoint WHERE c.nCharNo = nCharNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

-- nStatPointType: 0 STR, 1 END, 2 DEX, 3 INT, 4 SPR
CREATE OR REPLACE PROCEDURE p_Char_StatPoint_Inc(IN nCharNo INT, IN nStatPointType TINYINT UNSIGNED, INOUT nRet INT)
BEGIN
    UPDATE tCharacter c SET
        c.nSTR = c.nSTR + (nStatPointType = 0), c.nEND = c.nEND + (nStatPointType = 1), c.nDEX = c.nDEX + (nStatPointType = 2),
        c.nINT = c.nINT + (nStatPointType = 3), c.nSPR = c.nSPR + (nStatPointType = 4)
    WHERE c.nCharNo = nCharNo AND nStatPointType <= 4;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE p_Char_StatPoint_Dec(IN nCharNo INT, IN nStatPointType TINYINT UNSIGNED, INOUT nRet INT)
BEGIN
    UPDATE tCharacter c SET
        c.nSTR = c.nSTR - (nStatPointType = 0 AND c.nSTR > 0), c.nEND = c.nEND - (nStatPointType = 1 AND c.nEND > 0),
        c.nDEX = c.nDEX - (nStatPointType = 2 AND c.nDEX > 0), c.nINT = c.nINT - (nStatPointType = 3 AND c.nINT > 0),
        c.nSPR = c.nSPR - (nStatPointType = 4 AND c.nSPR > 0)
    WHERE c.nCharNo = nCharNo AND nStatPointType <= 4;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE usp_HolyPromise_getRemainMoney(IN nCharNo INT, INOUT nRet INT, INOUT nAmount BIGINT)
BEGIN
    SELECT c.nHolyPromiseMoney INTO nAmount FROM tCharacter c WHERE c.nCharNo = nCharNo;
    SET nRet = IF(FOUND_ROWS() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE usp_HolyPromise_withDrawRemainMoney(IN nCharNo INT, INOUT nRet INT, INOUT nAmount BIGINT)
BEGIN
    SELECT c.nHolyPromiseMoney INTO nAmount FROM tCharacter c WHERE c.nCharNo = nCharNo;
    UPDATE tCharacter c SET c.nHolyPromiseMoney = 0 WHERE c.nCharNo = nCharNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE p_Guild_GetList()
BEGIN
    SELECT g.nNo FROM tGuild g WHERE g.nDismissStatus = 0;
END //

CREATE OR REPLACE PROCEDURE p_Guild_Get(IN nNo INT)
BEGIN
    SELECT g.sName, g.sPassword, g.nMaxMemberCount, g.nMoney, g.nType, g.nGrade, g.nFame, g.nStoneLevel, g.nExp,
           g.dCreateDate, g.dWarRequestDate, g.dWarStartDate, g.dWarEndDate, g.nEnemyGuild, g.nWarWinCount,
           g.nWarLoseCount, g.nWarDrawCount, g.nDismissStatus, g.dDismissDate, g.dNoticeDate, g.sNoticeWriteUser,
           g.sNotice, g.sIntro, g.nEmblem, g.nEmblemColor
    FROM tGuild g WHERE g.nNo = nNo;
END //

CREATE OR REPLACE PROCEDURE p_Guild_Member_GetAll(IN nNo INT)
BEGIN
    -- the level is read as a SMALLINT: a typed temporary column gives it that type
    CREATE OR REPLACE TEMPORARY TABLE tmpGuildMember (nLevel SMALLINT)
        SELECT m.nCharNo, m.dJoinDate, m.nGrade, m.nOption, m.nChangeExpRate, m.sIntro, c.sID, c.nClass,
               c.nLevel, c.sLoginZone, c.dRestExpExecTime
        FROM tGuildMember m JOIN tCharacter c ON c.nCharNo = m.nCharNo WHERE m.nNo = nNo;
    SELECT t.nCharNo, t.dJoinDate, t.nGrade, t.nOption, t.nChangeExpRate, t.sIntro, t.sID, t.nClass, t.nLevel,
           t.sLoginZone, t.dRestExpExecTime FROM tmpGuildMember t;
    DROP TEMPORARY TABLE tmpGuildMember;
END //

CREATE OR REPLACE PROCEDURE p_Guild_GetMyNo(IN nCharNo INT, INOUT nNo INT)
BEGIN
    SELECT m.nNo INTO nNo FROM tGuildMember m WHERE m.nCharNo = nCharNo;
END //

CREATE OR REPLACE PROCEDURE p_Guild_SetMoney(IN nNo INT, IN nMoney BIGINT, INOUT nRet TINYINT)
BEGIN
    UPDATE tGuild g SET g.nMoney = nMoney WHERE g.nNo = nNo;
    SET nRet = IF(ROW_COUNT() > 0, 0, 1);
END //

CREATE OR REPLACE PROCEDURE usp_GuildAcademy_Get(IN nNo INT)
BEGIN
    SELECT a.nNo, a.nLeaderUid, a.nMaxMemberCount, COUNT(m.nCharNo), a.nReputePoint, a.dBoostEndDate, a.dWriteDate,
           a.sNotice, a.sIntro
    FROM tGuildAcademy a LEFT JOIN tGuildAcademyMember m ON m.nNo = a.nNo WHERE a.nNo = nNo GROUP BY a.nNo;
END //

CREATE OR REPLACE PROCEDURE usp_GuildAcademy_getMemberList(IN nNo INT)
BEGIN
    CREATE OR REPLACE TEMPORARY TABLE tmpAcademyMember (nLevel SMALLINT)
        SELECT m.nCharNo, m.nJoinLevel, m.dJoinDate, m.nGrade, m.nNo, m.nChatBanTime, c.sID, c.nLevel, c.sLoginZone,
               c.dRestExpExecTime, c.nClass
        FROM tGuildAcademyMember m JOIN tCharacter c ON c.nCharNo = m.nCharNo WHERE m.nNo = nNo;
    SELECT t.nCharNo, t.nJoinLevel, t.dJoinDate, t.nGrade, t.nNo, t.nChatBanTime, t.sID, t.nLevel, t.sLoginZone,
           t.dRestExpExecTime, t.nClass FROM tmpAcademyMember t;
    DROP TEMPORARY TABLE tmpAcademyMember;
END //

CREATE OR REPLACE PROCEDURE usp_GuildAcademy_GetMyNo(IN nCharNo INT, INOUT nNo INT)
BEGIN
    SELECT m.nNo INTO nNo FROM tGuildAcademyMember m WHERE m.nCharNo = nCharNo;
END //

DELIMITER ;

USE Account;
DELIMITER //

CREATE OR REPLACE PROCEDURE usp_Charge_ItemSelectList(IN userNo INT)
BEGIN
    -- the row, the order number, the goods (an item ID), the amount and the date of each item not yet taken
    SELECT c.nKey, c.nKey, c.nItemID, c.nCount, c.dDate FROM tChargeItem c WHERE c.nUserNo = userNo AND c.nState = 0;
END //

DELIMITER ;
