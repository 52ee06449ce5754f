-- Seed data: an account with three characters in the town Rou (Admin has admin level 9), each holding a weapon and armour
-- (worn: cells 12 and 8 of the equipment box, 8), HP and SP potions and HP stones in the bag (box 9), a mini house (box 12),
-- three HP and SP soul stones and some money; and a guild of Admin (its master) and Fighter.
-- An item's lot is its option row of type 20. Loading it again puts the seeded rows back as they were.
USE Account;
REPLACE INTO tUser (nUserNo, sUserID, nMoney) VALUES (1, 'test', 500);

USE World;
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nHPStone, nSPStone, nMoney, nAdminLevel,
    sLoginZone, nLoginZoneX, nLoginZoneY, nFreeStat, nClass, nGender)
VALUES (1, 1, 'Admin', 0, 10, 300, 150, 3, 3, 1000, 9, 'Rou', 500, 500, 5, 1, 0),
       (2, 1, 'Fighter', 1, 5, 200, 100, 3, 3, 1000, 0, 'Rou', 505, 500, 5, 1, 1),
       (3, 1, 'Archer', 2, 5, 150, 100, 3, 3, 1000, 0, 'Rou', 495, 500, 5, 11, 0);

DELETE o FROM tItemOptions o JOIN tItem i ON i.nItemKey = o.nItemKey WHERE i.nCharNo IN (1, 2, 3);
DELETE FROM tItem WHERE nCharNo IN (1, 2, 3);
DELETE FROM tSkill WHERE nCharNo IN (1, 2, 3);
DELETE FROM tQuest WHERE nCharNo IN (1, 2, 3);
DELETE FROM tAbState WHERE nCharNo IN (1, 2, 3);
DELETE FROM tCharTitle WHERE nCharNo IN (1, 2, 3);
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES
    (1, 1, 1, NULL, 8, 12, 1), (2, 1, 1, NULL, 8, 8, 2), (3, 1, 1, NULL, 9, 0, 3), (4, 1, 1, NULL, 9, 1, 4), (5, 1, 1, NULL, 9, 2, 5), (6, 1, 1, NULL, 12, 0, 10),
    (7, 2, 1, NULL, 8, 12, 1), (8, 2, 1, NULL, 8, 8, 2), (9, 2, 1, NULL, 9, 0, 3), (10, 2, 1, NULL, 9, 1, 4), (11, 2, 1, NULL, 9, 2, 5), (12, 2, 1, NULL, 12, 0, 10),
    (13, 3, 1, NULL, 8, 12, 1), (14, 3, 1, NULL, 8, 8, 2), (15, 3, 1, NULL, 9, 0, 3), (16, 3, 1, NULL, 9, 1, 4), (17, 3, 1, NULL, 9, 2, 5), (18, 3, 1, NULL, 12, 0, 10);

REPLACE INTO tItemOptions (nItemKey, nOptionType, nOptionData) VALUES
    (3, 20, 10), (4, 20, 5), (5, 20, 3), (9, 20, 10), (10, 20, 5), (11, 20, 3), (15, 20, 10), (16, 20, 5), (17, 20, 3);

-- Camper (character 30): its premium mini house (item 80, cell 0 of box 12) ran out long ago (option 23, the delete time);
-- the mini house book (item 31000) is beside it.
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nHPStone, nSPStone, nMoney, nAdminLevel,
    sLoginZone, nLoginZoneX, nLoginZoneY, nFreeStat, nClass, nGender)
VALUES (30, 1, 'Camper', 3, 5, 200, 100, 3, 3, 1000, 0, 'Rou', 500, 505, 5, 1, 1);
DELETE o FROM tItemOptions o JOIN tItem i ON i.nItemKey = o.nItemKey WHERE i.nCharNo = 30;
DELETE FROM tItem WHERE nCharNo = 30;
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES
    (300, 30, 1, NULL, 12, 0, 80), (301, 30, 1, NULL, 12, 1, 31000);
REPLACE INTO tItemOptions (nItemKey, nOptionType, nOptionData) VALUES (300, 23, 1);
-- Admin and Fighter know the attack skill Power Strike (1001) and the field skill Ground Slam (1002); Admin the
-- two-hit Double Strike (1005), Fighter its one production skill, Potion Production (1003).
REPLACE INTO tSkill (nCharNo, nSkillNo, nSkillLevel) VALUES (1, 1001, 1), (1, 1002, 1), (2, 1001, 1), (2, 1002, 1);
REPLACE INTO tSkill (nCharNo, nSkillNo, nSkillLevel) VALUES (1, 1005, 1), (2, 1003, 1);

REPLACE INTO tGuild (nNo, sName, sIntro) VALUES (1, 'Founders', 'The first guild');
DELETE FROM tGuildMember WHERE nNo = 1;
DELETE o FROM tItemOptions o JOIN tItem i ON i.nItemKey = o.nItemKey WHERE i.nGuildNo = 1;
DELETE FROM tItem WHERE nGuildNo = 1;
REPLACE INTO tGuildMember (nNo, nCharNo, nGrade) VALUES (1, 1, 0), (1, 2, 1);

-- Admin's reward box (13) holds SP potions and Admin has a storage card's charged buff (the account storage opens
-- anywhere); Archer's HP potions in bag cell 5 vanish a minute and a half after the seed is loaded (option 23, a unix
-- time); the account has a storage card among its charged items. What was put into the account's storage goes.
DELETE o FROM tItemOptions o JOIN tItem i ON i.nItemKey = o.nItemKey WHERE i.nCharNo IS NULL AND i.nUserNo = 1;
DELETE FROM tItem WHERE nCharNo IS NULL AND nUserNo = 1;
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES
    (100, 1, 1, NULL, 13, 0, 4), (101, 3, 1, NULL, 9, 5, 3);
REPLACE INTO tItemOptions (nItemKey, nOptionType, nOptionData) VALUES (100, 20, 5), (101, 20, 2), (101, 23, UNIX_TIMESTAMP() + 90);
REPLACE INTO tChargedBuff (nKey, nCharNo, nChargedID, dUseDate, dEndDate) VALUES (100, 1, 20, NOW(), NOW() + INTERVAL 30 DAY);
USE Account;
REPLACE INTO tChargeItem (nKey, nUserNo, nItemID, nCount) VALUES (100, 1, 20, 1);
USE World;
-- the guild's academy, with Admin in it; Admin's holy promise money
REPLACE INTO tGuildAcademy (nNo, nLeaderUid) VALUES (1, 1);
REPLACE INTO tGuildAcademyMember (nNo, nCharNo) VALUES (1, 1);
UPDATE tCharacter SET nHolyPromiseMoney = 300 WHERE nCharNo = 1;
-- Smith (character 60) for upgrades, gems, random options, mounts, chat colour and weapon licences: in the bag (box 9)
-- a Claymore (cell 0), 10 sure upgrade stones (Elrue), 40 plain ones (Lix), a stone of another grade (High Elrue), two red gems
-- and a blue one, 3 option scrolls, two horses, 2 chat colour dice, two Slime licences, leather armour, a Claymore with gems in
-- sockets 0 and 2 (cell 14) and two more Claymores; and a mini house.
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nMoney, sLoginZone, nLoginZoneX, nLoginZoneY, nClass)
VALUES (60, 1, 'Smith', 3, 10, 300, 150, 1000, 'Rou', 500, 510, 1);
DELETE o FROM tItemOptions o JOIN tItem i ON i.nItemKey = o.nItemKey WHERE i.nCharNo = 60;
DELETE FROM tItem WHERE nCharNo = 60;
DELETE FROM tItemEnchant WHERE nEquipmentItemKey BETWEEN 500 AND 599;
DELETE FROM tItemLicense WHERE nItemKey BETWEEN 500 AND 599;
DELETE FROM tCharTitle WHERE nCharNo = 60;
DELETE FROM tChargedBuff WHERE nCharNo = 60;
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES
    (500, 60, 1, NULL, 9, 0, 120), (501, 60, 1, NULL, 9, 1, 121), (502, 60, 1, NULL, 9, 2, 122), (503, 60, 1, NULL, 9, 3, 123),
    (504, 60, 1, NULL, 9, 4, 7), (505, 60, 1, NULL, 9, 5, 7), (506, 60, 1, NULL, 9, 6, 124), (507, 60, 1, NULL, 9, 7, 125),
    (508, 60, 1, NULL, 9, 8, 8), (509, 60, 1, NULL, 9, 9, 8), (510, 60, 1, NULL, 9, 10, 126), (511, 60, 1, NULL, 9, 11, 127),
    (512, 60, 1, NULL, 9, 12, 127), (513, 60, 1, NULL, 9, 13, 2), (514, 60, 1, NULL, 9, 14, 120), (515, 60, 1, NULL, 9, 15, 120),
    (516, 60, 1, NULL, 9, 16, 120), (517, 60, 1, NULL, 12, 0, 10);
REPLACE INTO tItemOptions (nItemKey, nOptionType, nOptionData) VALUES (501, 20, 10), (502, 20, 40), (507, 20, 3), (510, 20, 2);
REPLACE INTO tItemEnchant VALUES (514, 0, 0, 7, 255), (514, 2, 0, 7, 255);
-- Shopper (account 1) shops and uses the NPCs of Rou: 100 cen, an empty bag, its mini house, and the merchant's quest done.
USE World;
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nHPStone, nSPStone, nMoney, nAdminLevel,
    sLoginZone, nLoginZoneX, nLoginZoneY, nFreeStat, nClass, nGender)
VALUES (50, 1, 'Shopper', 3, 5, 200, 100, 3, 3, 100, 0, 'Rou', 500, 500, 0, 1, 0);
DELETE o FROM tItemOptions o JOIN tItem i ON i.nItemKey = o.nItemKey WHERE i.nCharNo = 50;
DELETE FROM tItem WHERE nCharNo = 50;
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES (600, 50, 1, NULL, 12, 0, 10);
REPLACE INTO tQuest (nCharNo, nQuestNo, nStatus, sData) VALUES (50, 1, 5, UNHEX(REPEAT('00', 100)));
-- Rider (in Rou) holds a two-seat mount, the Wagon, in its bag
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nHPStone, nSPStone, nMoney, nAdminLevel,
    sLoginZone, nLoginZoneX, nLoginZoneY, nFreeStat, nClass, nGender)
VALUES (70, 1, 'Rider', 3, 5, 200, 100, 3, 3, 1000, 0, 'Rou', 500, 510, 0, 1, 1);
DELETE FROM tItem WHERE nCharNo = 70;
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES (700, 70, 1, NULL, 9, 0, 170), (701, 70, 1, NULL, 12, 0, 10);

-- The map scripts' characters (account 90), each with a mini house: Ranger at the valley's shrine (RouVal01, 800 800),
-- where the valley's Lua script begins its trial, and Pilgrim in Rou's old square (200 300), where the town's C# script
-- begins its event.
USE Account;
REPLACE INTO tUser (nUserNo, sUserID, nMoney) VALUES (90, 'scripts', 0);
USE World;
DELETE FROM tAbState WHERE nCharNo IN (90, 91);
DELETE FROM tItem WHERE nCharNo IN (90, 91);
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES
    (900, 90, 90, NULL, 12, 0, 10), (901, 91, 90, NULL, 12, 0, 10);
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nHPStone, nSPStone, nMoney, nAdminLevel,
    sLoginZone, nLoginZoneX, nLoginZoneY, nFreeStat, nClass, nGender)
VALUES (90, 90, 'Ranger', 0, 5, 100, 100, 3, 3, 1000, 0, 'RouVal01', 800, 800, 5, 11, 0),
       (91, 90, 'Pilgrim', 1, 5, 200, 100, 3, 3, 1000, 0, 'Rou', 200, 300, 5, 1, 1);

-- Quests, titles and cards: Quester (admin level 1, for &killallmob, &levelup and &chartitle) stands by the slimes of
-- RouVal01 with a Slime card (card 1, serial 12345, two stars) in bag cell 0, 5 HP potions in cell 1 and a mini house, and
-- no quests, titles or collection yet.
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nMoney, nAdminLevel, sLoginZone, nLoginZoneX,
    nLoginZoneY, nClass, nGender)
VALUES (80, 1, 'Quester', 3, 5, 200, 100, 1000, 1, 'RouVal01', 300, 320, 1, 0);
DELETE o FROM tItemOptions o JOIN tItem i ON i.nItemKey = o.nItemKey WHERE i.nCharNo = 80;
DELETE FROM tItem WHERE nCharNo = 80;
DELETE FROM tQuest WHERE nCharNo = 80;
DELETE FROM tCharTitle WHERE nCharNo = 80;
DELETE FROM tCollectCard WHERE nCharNo = 80;
DELETE FROM tCollectFavorite WHERE nCharNo = 80;
DELETE FROM tCollectReward WHERE nCharNo = 80;
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES (800, 80, 1, NULL, 9, 0, 11), (801, 80, 1, NULL, 12, 0, 10),
    (802, 80, 1, NULL, 9, 1, 3);
REPLACE INTO tItemOptions (nItemKey, nOptionType, nOptionData) VALUES (800, 20, 1), (800, 26, 1), (800, 27, 12345), (800, 28, 2), (802, 20, 5);
