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

REPLACE INTO tGuild (nNo, sName, sIntro) VALUES (1, 'Founders', 'The first guild');
REPLACE INTO tGuildMember (nNo, nCharNo, nGrade) VALUES (1, 1, 0), (1, 2, 1);

-- Rider (in Rou) holds a two-seat mount, the Wagon, in its bag
REPLACE INTO tCharacter (nCharNo, nUserNo, sID, nSlot, nLevel, nHP, nSP, nHPStone, nSPStone, nMoney, nAdminLevel,
    sLoginZone, nLoginZoneX, nLoginZoneY, nFreeStat, nClass, nGender)
VALUES (70, 1, 'Rider', 3, 5, 200, 100, 3, 3, 1000, 0, 'Rou', 500, 510, 0, 1, 1);
DELETE FROM tItem WHERE nCharNo = 70;
REPLACE INTO tItem (nItemKey, nCharNo, nUserNo, nGuildNo, nStorageType, nStorage, nItemID) VALUES (700, 70, 1, NULL, 9, 0, 170), (701, 70, 1, NULL, 12, 0, 10);
