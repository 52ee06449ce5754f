-- Seed data: an account with its characters.
USE World;
INSERT IGNORE INTO tCharacter (nCharNo, nUserNo, sID) VALUES (1, 1, 'Admin'), (2, 1, 'Fighter'), (3, 1, 'Archer');
