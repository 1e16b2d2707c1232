CREATE TABLE [MatchData].[dbo].[EmailInTime]
(
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Email] NVARCHAR(256) NULL,
    [MatchData] NVARCHAR(MAX) NOT NULL
);
