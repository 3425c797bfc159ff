-- The example's data list, in the database that the CRUD service stand-in's store "crud" points at.
CREATE TABLE IF NOT EXISTS example_contacts (
  `_id` varchar(64) PRIMARY KEY,
  FriendlyID varchar(64),
  Name varchar(100) NOT NULL,
  Email varchar(100),
  Website varchar(200),
  Age int,
  Active bit,
  Notes text,
  DateCreated datetime,
  DateUpdated datetime
);
INSERT IGNORE INTO example_contacts (`_id`, FriendlyID, Name, Email, Website, Age, Active) VALUES
  ('0f0e7a52-1d5e-4a4b-9b43-5b1d2c3e4f01', 'ada', 'Ada Lovelace', 'ada@example.org', 'https://example.org/ada', 36, 1),
  ('0f0e7a52-1d5e-4a4b-9b43-5b1d2c3e4f02', 'alan', 'Alan Turing', 'alan@example.org', NULL, 41, 0);
