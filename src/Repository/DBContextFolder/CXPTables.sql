-- Tablas propias del programa en la base de datos de Saint.
CREATE TABLE CXP_Reports (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(MAX) NOT NULL,
    Report NVARCHAR(MAX) NOT NULL
);

CREATE TABLE CXP_Configurator (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RegisterInBank BIT NOT NULL,
    CodCta NVARCHAR(MAX) NULL,
    TakeAccountInTransaction BIT NOT NULL
);
