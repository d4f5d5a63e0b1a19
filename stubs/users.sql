-- Stand-in for the Unibase platform's user directory, which can't be had: a few sample users.
INSERT OR IGNORE INTO Users (UserId, UserName, PhotoUrl, LastSeen) VALUES
(1, 'Asha', '/photos/asha.png', '2026-12-01 09:30:00.000'),
(2, 'Ben', '/photos/ben.png', '2026-12-01 10:15:00.000'),
(3, 'Chen', '/photos/chen.png', '2026-12-01 11:00:00.000');
