-- Schema of the panel's database (PostgreSQL, reached through the SQL Server stand-in).
-- Names are unquoted, so they fold to lower case; text that SQL Server compares without regard
-- to case is citext here.
create extension if not exists citext;

-- SQL Server compares a bit with 0 and 1
create function bit_eq_int(boolean, integer) returns boolean as 'select $1 = ($2 <> 0)' language sql immutable;
create operator = (leftarg = boolean, rightarg = integer, procedure = bit_eq_int);

-- settings: a number (Hodnota) and a text (Popis) per name
create table Promenne (
    Nazev citext primary key,
    Hodnota int,
    Popis text
);

-- translations of the user interface
create table Preklady (
    Aplikace citext not null,
    Sekce citext not null,
    Jazyk citext not null,
    Klic citext not null,
    Hodnota text,
    primary key (Aplikace, Sekce, Jazyk, Klic)
);

-- the APS Server's registered version and its last sign of life
create table APSServerStav (
    Verze int not null,
    Heartbeat timestamp not null
);

-- folder tree of persons, optionally with company data
create table Uzly (
    IDUzel serial primary key,
    ID_Rodic int references Uzly (IDUzel),
    Nazev citext not null,
    Firma boolean not null default false,
    FirmaNazev text,
    FirmaPobocka text,
    FirmaObor text,
    FirmaIC text,
    FirmaDIC text,
    FirmaZeme text,
    FirmaMesto text,
    FirmaUlice text,
    FirmaPSC text,
    FirmaPoznamka text
);

-- persons and vehicles; Priznaky: 0x01 deleted, 0x02 login blocked
create table Osoby (
    IDOsoba serial primary key,
    ID_Uzel int references Uzly (IDUzel),
    TypKarty int not null default 0,
    Prijmeni citext,
    RodnePrijmeni citext,
    Jmeno citext,
    Titul text,
    OsobniCislo citext,
    LoginJmeno citext unique,
    LoginHeslo text,
    PIN text,
    Priznaky int not null default 0,
    SpravceUzivatelu boolean not null default false,
    EHSManager boolean not null default false,
    EHSAdministrator boolean not null default false,
    LtrVykonavatel boolean not null default false,
    LtrOperator boolean not null default false,
    LtrManager boolean not null default false,
    NahravaniDat boolean not null default false
);

-- folders a person administers (with their subfolders)
create table UzlyPrava (
    ID_Uzel int not null references Uzly (IDUzel),
    ID_Osoba int not null references Osoby (IDOsoba),
    primary key (ID_Uzel, ID_Osoba)
);

-- audit log of changes
create table LogProgramu (
    IDLogProgramu serial primary key,
    DatumACas timestamp not null,
    Kod int not null,
    ID_Osoba int,
    ID_Polozka int,
    ID_Tabulka int
);

-- user functions of the control modules and the persons they are assigned to
create table UzivatelskeFunkce (
    IDUzivatelskaFunkce serial primary key,
    HW_RidiciModul int not null,
    KodFunkce int not null,
    Nazev text not null,
    Popis text,
    Poradi int not null default 0
);

create table OsobyUzivatelskeFunkce (
    ID_Osoba int not null references Osoby (IDOsoba),
    ID_UzivatelskaFunkce int not null references UzivatelskeFunkce (IDUzivatelskaFunkce),
    primary key (ID_Osoba, ID_UzivatelskaFunkce)
);

-- display resources (status board), grouped, and the persons who see them
create table DRSkupiny (
    IDSkupina serial primary key,
    Nazev text not null
);

create table DRProstredky (
    IDProstredek serial primary key,
    ID_Skupina int not null references DRSkupiny (IDSkupina),
    Nazev text not null
);

create table OsobyDRProstredky (
    ID_Osoba int not null references Osoby (IDOsoba),
    ID_Prostredek int not null references DRProstredky (IDProstredek),
    primary key (ID_Osoba, ID_Prostredek)
);

-- EHS trainers and request approvers
create table EHSSkolitele (
    IDSkolitel serial primary key,
    ID_Osoba int not null references Osoby (IDOsoba),
    Smazano boolean not null default false,
    PlatnostDo timestamp
);

create table EHSSchvalovatele (
    IDSchvalovatel serial primary key,
    ID_Osoba int not null references Osoby (IDOsoba),
    Smazano boolean not null default false,
    PlatnostDo timestamp
);

-- minutes since the APS Server's last sign of life; below 2 it is online
create function APSServerOnline() returns table (Online int) as $$
    select coalesce((select floor(extract(epoch from localtimestamp - max(Heartbeat)) / 60)::int from APSServerStav), 999999)
$$ language sql;
