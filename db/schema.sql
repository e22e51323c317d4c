-- Tables of the SyraVioCommunication libraries. Loading it again keeps existing rows.

CREATE TABLE IF NOT EXISTS Comm_Service_Log (ID INT AUTO_INCREMENT PRIMARY KEY, LogDate DATETIME NOT NULL, Message TEXT, IsError BOOL NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Comm_SMS_Log (ID INT AUTO_INCREMENT PRIMARY KEY, LogDate DATETIME NOT NULL, Message TEXT, IsError BOOL NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS Comm_Email_Log (ID INT AUTO_INCREMENT PRIMARY KEY, LogDate DATETIME NOT NULL, Message TEXT, IsError BOOL NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS Comm_Setting_Traffic (
    ID INT PRIMARY KEY,
    EnableSMSTraffic BOOL NOT NULL,
    EnableEmailTraffic BOOL NOT NULL,
    ServiceCrusierNextExecution DATETIME NOT NULL,
    ServiceStatus BOOL NOT NULL DEFAULT 0);

-- AccountName is the account's short code, the SMS sender address; MessageRate is SMS a second.
CREATE TABLE IF NOT EXISTS Comm_SMS_Connection (
    ID INT PRIMARY KEY,
    Host VARCHAR(100) NOT NULL,
    Port INT NOT NULL,
    UserName VARCHAR(16) NOT NULL,
    Password VARCHAR(9) NOT NULL,
    AccountName VARCHAR(21) NOT NULL,
    MessageRate INT NOT NULL,
    SMSLogs INT NULL);

CREATE TABLE IF NOT EXISTS Comm_Email_Connection (
    ID INT PRIMARY KEY,
    Host VARCHAR(100) NOT NULL,
    Port INT NOT NULL,
    UserName VARCHAR(100) NOT NULL,
    Password VARCHAR(100) NOT NULL,
    FromAddress VARCHAR(255) NOT NULL,
    EnableSSL BOOL NOT NULL,
    EmailLogs INT NULL);

-- Job status: New, Approved, Sending, Done. Message status: Pending, Sent, Failed.
CREATE TABLE IF NOT EXISTS Comm_SMS_Job (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    CreatedBy VARCHAR(50) NOT NULL,
    CreatedOn DATETIME NOT NULL,
    IsScheduled BOOL NOT NULL,
    ScheduledOn DATETIME(3) NULL,
    ApprovedBy VARCHAR(50) NULL,
    Status VARCHAR(10) NOT NULL);
CREATE TABLE IF NOT EXISTS Comm_Email_Job LIKE Comm_SMS_Job;

CREATE TABLE IF NOT EXISTS Comm_SMS_Message (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    JobID INT NOT NULL REFERENCES Comm_SMS_Job (ID),
    Mobile VARCHAR(21) NOT NULL,
    MessageText TEXT NOT NULL,
    ScheduledOn DATETIME(3) NULL,
    Status VARCHAR(10) NOT NULL,
    SentOn DATETIME NULL);

CREATE TABLE IF NOT EXISTS Comm_Email_Message (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    JobID INT NOT NULL REFERENCES Comm_Email_Job (ID),
    Email VARCHAR(255) NOT NULL,
    Subject VARCHAR(255) NOT NULL,
    Body TEXT NOT NULL,
    Status VARCHAR(10) NOT NULL,
    SentOn DATETIME NULL);

CREATE TABLE IF NOT EXISTS Comm_Contact (ID INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(100) NOT NULL, Mobile VARCHAR(21) NULL, Email VARCHAR(255) NULL);

-- A reminder goes to its contact, an occasion to every contact.
CREATE TABLE IF NOT EXISTS Comm_Reminder (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    ContactID INT NOT NULL REFERENCES Comm_Contact (ID),
    Subject VARCHAR(255) NOT NULL,
    MessageText TEXT NOT NULL,
    ReminderOn DATETIME NOT NULL,
    IsGenerated BOOL NOT NULL DEFAULT 0);

CREATE TABLE IF NOT EXISTS Comm_Occasion (
    ID INT AUTO_INCREMENT PRIMARY KEY,
    Subject VARCHAR(255) NOT NULL,
    MessageText TEXT NOT NULL,
    OccasionOn DATETIME NOT NULL,
    IsGenerated BOOL NOT NULL DEFAULT 0);

-- The settings rows: both traffics on, the cruiser due at 08:00 today, and the SMS and e-mail
-- connections pointing at the stand-ins of stubs/ on this machine.
INSERT IGNORE INTO Comm_Setting_Traffic VALUES (1, 1, 1, CURDATE() + INTERVAL 8 HOUR, 0);
INSERT IGNORE INTO Comm_SMS_Connection VALUES (1, '127.0.0.1', 2775, 'syravio', 'secret', '1234', 1, NULL);
INSERT IGNORE INTO Comm_Email_Connection VALUES (1, '127.0.0.1', 2525, '', '', 'service@syravio.test', 0, NULL);
