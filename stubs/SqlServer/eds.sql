-- Stands in for the EDS (Employee Directory Service) ODS tables that the ratings EDS property
-- providers (004 and 001 EDSPropertyProvider) query through the SQL Server stand-in:
--   select JobTitleName as JobRole, FirstName + ' ' + LastName as DisplayName
--   from HC01Person p inner join HC01PersonPosition pp on p.PersonnelNumber = pp.PersonnelNumber
--   where EmailName = @LobUserId
-- The stand-in turns `+` next to a string literal into `||`; unquoted names fold to lower case.
-- EmailName compares case-insensitively, as under SQL Server's default collation.
-- No rows: tests and examples insert their own. Re-runnable; load into the EDS connection's database.

DO $$ BEGIN
    IF NOT EXISTS (SELECT FROM pg_collation WHERE collname = 'eds_ci') THEN
        CREATE COLLATION eds_ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);
    END IF;
END $$;

CREATE TABLE IF NOT EXISTS HC01Person (
    PersonnelNumber integer PRIMARY KEY,
    EmailName       varchar(50) COLLATE eds_ci NOT NULL,
    FirstName       varchar(50),
    LastName        varchar(50)
);
CREATE INDEX IF NOT EXISTS hc01person_emailname ON HC01Person (EmailName);

CREATE TABLE IF NOT EXISTS HC01PersonPosition (
    PersonnelNumber integer NOT NULL REFERENCES HC01Person (PersonnelNumber),
    JobTitleName    varchar(100)
);
CREATE INDEX IF NOT EXISTS hc01personposition_personnelnumber ON HC01PersonPosition (PersonnelNumber);
