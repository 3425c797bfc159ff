-- The example's data lists, in the database that the CRUD service stand-in's store "crud" points at.
-- DateCreated and DateUpdated are generated columns: the database stamps them.
CREATE TABLE IF NOT EXISTS example_companies (
  `_id` varchar(64) PRIMARY KEY,
  FriendlyID varchar(64),
  FriendlyName varchar(100),
  DateCreated datetime DEFAULT CURRENT_TIMESTAMP,
  DateUpdated datetime DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
);
INSERT IGNORE INTO example_companies (`_id`, FriendlyID, FriendlyName) VALUES
  ('5c1d0e00-0000-4000-8000-000000000001', 'analytical', 'Analytical Engines Ltd'),
  ('5c1d0e00-0000-4000-8000-000000000002', 'bletchley', 'Bletchley Park');

CREATE TABLE IF NOT EXISTS example_contacts (
  `_id` varchar(64) PRIMARY KEY,
  FriendlyID varchar(64),
  Name varchar(100) NOT NULL,
  Email varchar(100),
  Website varchar(200),
  Age int,
  Active bit,
  Notes text,
  FirstMet datetime,
  `Company[example_companies]` varchar(64),
  `Kind[DL(ContactKind)]` varchar(64),
  DateCreated datetime DEFAULT CURRENT_TIMESTAMP,
  DateUpdated datetime DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
);
INSERT IGNORE INTO example_contacts (`_id`, FriendlyID, Name, Email, Website, Age, Active, FirstMet, `Company[example_companies]`, `Kind[DL(ContactKind)]`) VALUES
  ('0f0e7a52-1d5e-4a4b-9b43-5b1d2c3e4f01', 'ada', 'Ada Lovelace', 'ada@example.org', 'https://example.org/ada', 36, 1, '1833-06-05', 'analytical', 'Customer'),
  ('0f0e7a52-1d5e-4a4b-9b43-5b1d2c3e4f02', 'alan', 'Alan Turing', 'alan@example.org', NULL, 41, 0, NULL, 'bletchley', NULL),
  ('0f0e7a52-1d5e-4a4b-9b43-5b1d2c3e4f03', 'charles', 'Charles Babbage', 'charles@example.org', NULL, 79, 1, '1833-06-05', 'analytical', 'Supplier');

-- The defined lists, all kept in one list told apart by DefinedListType.
CREATE TABLE IF NOT EXISTS DefinedList (
  `_id` varchar(64) PRIMARY KEY, FriendlyID varchar(64), DefinedListType varchar(64), DefinedListValue varchar(64),
  DefinedListDescription varchar(256), DefinedListDefault bit, DefinedListSort int, DateUpdated datetime, IsArchived bit
);
INSERT IGNORE INTO DefinedList (`_id`, FriendlyID, DefinedListType, DefinedListValue, DefinedListDescription, DefinedListSort) VALUES
  ('4a7b1c00-0000-4000-8000-000000000001', 'ContactKind-Customer', 'ContactKind', 'Customer', 'Buys from us', 1),
  ('4a7b1c00-0000-4000-8000-000000000002', 'ContactKind-Supplier', 'ContactKind', 'Supplier', 'Sells to us', 2),
  ('4a7b1c00-0000-4000-8000-000000000003', 'Country-UK', 'Country', 'UK', 'United Kingdom', 1);

-- Change-log entries (the CRUD service stand-in creates _ChangeLog at its start; nothing in the code writes entries).
INSERT IGNORE INTO _ChangeLog (`_id`, Event, DataListName, ChangedBy, ChangedDate, RecordID, RecordFriendlyID, ChangedColumnName, OldValue, NewValue, DateCreated, DateUpdated) VALUES
  ('9e0c2d00-0000-4000-8000-000000000001', 'Update', 'example_contacts', 'demo', '2026-12-01 10:00:00', '0f0e7a52-1d5e-4a4b-9b43-5b1d2c3e4f01', 'ada', 'Age', '35', '36', NOW(), NOW()),
  ('9e0c2d00-0000-4000-8000-000000000002', 'Create', 'example_contacts', 'demo', '2026-12-02 11:00:00', '0f0e7a52-1d5e-4a4b-9b43-5b1d2c3e4f02', 'alan', NULL, NULL, NULL, NOW(), NOW());
