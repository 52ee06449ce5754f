-- The World and Account databases, the server's login, the tables and the stored procedures the zone server calls.
CREATE DATABASE IF NOT EXISTS World;
CREATE DATABASE IF NOT EXISTS Account;
CREATE USER IF NOT EXISTS 'zone'@'localhost' IDENTIFIED BY 'zone';
CREATE USER IF NOT EXISTS 'zone'@'127.0.0.1' IDENTIFIED BY 'zone';
GRANT ALL PRIVILEGES ON World.* TO 'zone'@'localhost', 'zone'@'127.0.0.1';
GRANT ALL PRIVILEGES ON Account.* TO 'zone'@'localhost', 'zone'@'127.0.0.1';

USE World;

CREATE TABLE IF NOT EXISTS tCharacter (
    nCharNo INT AUTO_INCREMENT PRIMARY KEY,
    nUserNo INT NOT NULL,
    sID VARCHAR(20) NOT NULL UNIQUE
);

DELIMITER //
CREATE OR REPLACE PROCEDURE p_Char_GetCharNo(IN sID VARCHAR(20), INOUT nCharNo INT)
BEGIN
    SELECT c.nCharNo INTO nCharNo FROM tCharacter c WHERE c.sID = sID;
END //
DELIMITER ;
