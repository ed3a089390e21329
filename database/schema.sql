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

-- persons and vehicles; Priznaky: 0x01 deleted, 0x02 login blocked; Administrator: system
-- administrator, SpravceSlozky: administers the persons of the folders granted in UzlyPrava;
-- GUID: key of the consent link, GDPRSouhlas: when consent was last given; PlatnostKarty: expiry
-- of the person's card (null: not limited)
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
    NahravaniDat boolean not null default false,
    Funkce text,
    Pracoviste text,
    Telefon text,
    Mobil text,
    Email text,
    Poznamka text,
    Foto bytea,
    Pohlavi int not null default 0,
    PristupBlokovan boolean not null default false,
    SpravceSlozky boolean not null default false,
    Administrator boolean not null default false,
    GUID uuid not null default gen_random_uuid() unique,
    GDPRSouhlas timestamp,
    PlatnostKarty timestamp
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

-- display resources (status board), grouped, and the persons who see them; Stav: the resource's
-- current status value (written by the APS Server), ZmenaStavu: when it last changed
create table DRSkupiny (
    IDSkupina serial primary key,
    Nazev text not null
);

create table DRProstredky (
    IDProstredek serial primary key,
    ID_Skupina int not null references DRSkupiny (IDSkupina),
    Nazev text not null,
    Stav int not null default -1,
    ZmenaStavu timestamp not null default localtimestamp
);

create table OsobyDRProstredky (
    ID_Osoba int not null references Osoby (IDOsoba),
    ID_Prostredek int not null references DRProstredky (IDProstredek),
    primary key (ID_Osoba, ID_Prostredek)
);

-- minutes since the APS Server's last sign of life; below 2 it is online
create function APSServerOnline() returns table (Online int) as $$
    select coalesce((select floor(extract(epoch from localtimestamp - max(Heartbeat)) / 60)::int from APSServerStav), 999999)
$$ language sql;

-- lottery (random check) draws: entered by a manager (ID_Manager) for an operator (ID_Operator);
-- Provedeno once the persons have been drawn, each with a result row
create table LtrLosovani (
    IDLtrLosovani serial primary key,
    DatumACas timestamp not null,
    ID_Manager int not null references Osoby (IDOsoba),
    ID_Operator int not null references Osoby (IDOsoba),
    Provedeno boolean not null default false
);

-- result of the check of one drawn person; Vysledek: 0 unknown, 1 negative, 2 positive
create table LtrVysledky (
    IDLtrVysledek serial primary key,
    ID_LtrLosovani int not null references LtrLosovani (IDLtrLosovani),
    ID_Osoba int not null references Osoby (IDOsoba),
    Vysledek int not null default 0,
    Poznamka text,
    ID_Operator int references Osoby (IDOsoba),
    DatumVlozeni timestamp,
    unique (ID_LtrLosovani, ID_Osoba)
);

-- areas and the number of persons present in each
create table Oblasti (
    IDOblast serial primary key,
    Nazev citext not null,
    PocetOsob int not null default 0
);

-- control modules (systems), their modules (readers) and the modules' system events
create table HWRidiciModuly (
    IDRidiciModul serial primary key,
    HWAdresa int not null unique,
    Nazev text not null
);

create table HWModuly (
    IDModul serial primary key,
    ID_RidiciModul int not null references HWRidiciModuly (IDRidiciModul),
    HWAdresa int not null,
    Nazev text not null,
    unique (ID_RidiciModul, HWAdresa)
);

create table HWSystemoveUdalosti (
    IDSystemovaUdalost serial primary key,
    ID_Modul int not null references HWModuly (IDModul),
    CisloUdalosti int not null,
    Popis text not null,
    unique (ID_Modul, CisloUdalosti)
);

-- area rules: passing a reader in a direction (Smer: 0 entry, 1 exit) with a key code (-1 any)
-- leads into an area (ID_Oblast 0: out of all areas)
create table OblastiCtecky (
    IDOblastCtecka serial primary key,
    HW_RidiciModul int not null,
    HW_Ctecka int not null,
    Smer int not null default 0,
    KodKlice int not null default -1,
    ID_Oblast int not null
);

-- archive of access events; KodUdalosti 1 = passage through a reader
create table Udalosti (
    IDUdalost serial primary key,
    DatumACas timestamp not null,
    ID_Osoba int references Osoby (IDOsoba),
    KodUdalosti int not null,
    HW_RidiciModul int not null,
    HW_Modul int not null,
    CisloUdalosti int not null,
    KodKlice int not null default 0
);

create index Udalosti_Osoba on Udalosti (ID_Osoba, DatumACas);

-- who is in which area, since the event at DatumACas
create table Pritomnost (
    ID_Osoba int primary key references Osoby (IDOsoba),
    ID_Oblast int not null references Oblasti (IDOblast),
    DatumACas timestamp not null
);

-- folders the login may see: its folders in UzlyPrava with all their subfolders; every folder
-- for an administrator of users
create function GetAssignedFolderIds(loginname text) returns table (ID_Uzel int) as $$
    with recursive Prava (IDUzel) as (
        select u.IDUzel from Uzly u
        where exists (select 1 from Osoby o
                      where o.LoginJmeno = loginname::citext and (o.Priznaky & 1) = 0
                        and (o.SpravceUzivatelu or exists (select 1 from UzlyPrava p where p.ID_Osoba = o.IDOsoba and p.ID_Uzel = u.IDUzel)))
        union
        select u.IDUzel from Uzly u join Prava on u.ID_Rodic = Prava.IDUzel
    )
    select Prava.IDUzel from Prava
$$ language sql stable;

-- persons of a folder the login may see, each with the area it is in (0 when in none) and since when
create function GetPritomnostOsobSlozka(idfolder int, loginname text)
returns table (IDOsoba int, ID_Oblast int, Prijmeni citext, Jmeno citext, OsobniCislo citext, ID_Uzel int, DatumACas timestamp) as $$
    select o.IDOsoba, coalesce(p.ID_Oblast, 0), o.Prijmeni, o.Jmeno, o.OsobniCislo, o.ID_Uzel, p.DatumACas
    from Osoby o left join Pritomnost p on p.ID_Osoba = o.IDOsoba
    where o.ID_Uzel = idfolder and (o.Priznaky & 1) = 0
      and idfolder in (select f.ID_Uzel from GetAssignedFolderIds(loginname) f)
    order by o.Prijmeni, o.Jmeno, o.IDOsoba
$$ language sql stable;

-- persons present in an area whose folders the login may see, and since when
create function GetOsobyVOblasti(idarea int, loginname text)
returns table (IDOsoba int, ID_Oblast int, Prijmeni citext, Jmeno citext, OsobniCislo citext, ID_Uzel int, DatumACas timestamp) as $$
    select o.IDOsoba, p.ID_Oblast, o.Prijmeni, o.Jmeno, o.OsobniCislo, o.ID_Uzel, p.DatumACas
    from Pritomnost p join Osoby o on o.IDOsoba = p.ID_Osoba
    where p.ID_Oblast = idarea and (o.Priznaky & 1) = 0
      and o.ID_Uzel in (select f.ID_Uzel from GetAssignedFolderIds(loginname) f)
    order by o.Prijmeni, o.Jmeno, o.IDOsoba
$$ language sql stable;

-- the area a person is in (0 when in none) and since when; no row when the login may not see the person
create function GetPritomnostOsoba(loginname text, iduser int)
returns table (ID_Oblast int, IDOsoba int, Prijmeni citext, Jmeno citext, OsobniCislo citext, DatumACas timestamp) as $$
    select coalesce(p.ID_Oblast, 0), o.IDOsoba, o.Prijmeni, o.Jmeno, o.OsobniCislo, p.DatumACas
    from Osoby o left join Pritomnost p on p.ID_Osoba = o.IDOsoba
    where o.IDOsoba = iduser and (o.Priznaky & 1) = 0
      and o.ID_Uzel in (select f.ID_Uzel from GetAssignedFolderIds(loginname) f)
$$ language sql stable;

-- the area rules, columns in the order of the IDAreaHWRule constructor
create function GetOblastiCtecky()
returns table (HW_RidiciModul int, HW_Ctecka int, Smer int, KodKlice int, ID_Oblast int) as $$
    select r.HW_RidiciModul, r.HW_Ctecka, r.Smer, r.KodKlice, r.ID_Oblast from OblastiCtecky r order by r.IDOblastCtecka
$$ language sql stable;

-- commands the panel queues for the APS Server; CommandID 2 = upload data to all control modules
create table DatabaseControlCommands (
    IDCommand serial primary key,
    DatumACas timestamp not null default localtimestamp,
    ID_User int not null references Osoby (IDOsoba),
    SystemID int not null,
    ModuleID int not null,
    CommandID int not null
);

-- user functions queued for the APS Server to run on a control module, with the person who ran them
create table UzivatelskeFunkceFronta (
    IDPrikaz serial primary key,
    DatumACas timestamp not null default localtimestamp,
    HW_RidiciModul int not null,
    KodFunkce int not null,
    ID_Osoba int not null references Osoby (IDOsoba)
);

-- queues a user function of a control module for the APS Server on behalf of a person
create function ExecuteUzivatelskaFunkce_Osoba(hw_ridicimodul int, kodfunkce int, idosoba int) returns int as $$
    insert into UzivatelskeFunkceFronta (HW_RidiciModul, KodFunkce, ID_Osoba) values ($1, $2, $3);
    select 0;
$$ language sql;

-- status board: icons (PNG), statuses, and per resource the status shown for each value of the
-- resource's status (Hodnota -1: any value without a rule of its own), optionally with a user function
create table DRIkony (
    IDIkona serial primary key,
    Obrazek bytea not null
);

create table DRStavy (
    IDStav serial primary key,
    Nazev text not null,
    ID_Ikona int references DRIkony (IDIkona)
);

create table DRPravidla (
    ID_Prostredek int not null references DRProstredky (IDProstredek),
    Hodnota int not null,
    ID_Stav int not null references DRStavy (IDStav),
    ID_UzivatelskaFunkce int references UzivatelskeFunkce (IDUzivatelskaFunkce),
    primary key (ID_Prostredek, Hodnota)
);

create function DRProstredky_ZmenaStavu() returns trigger as $$
begin
    if new.Stav is distinct from old.Stav then
        new.ZmenaStavu := localtimestamp;
    end if;
    return new;
end
$$ language plpgsql;

create trigger DRProstredky_ZmenaStavu before update on DRProstredky
    for each row execute function DRProstredky_ZmenaStavu();

-- time schedules: per day (Monday..Sunday, holiday) two intervals from-to, 64 bytes of hour, minute
create table CasovePlany (
    IDCasovyPlan serial primary key,
    Cislo int not null,
    Nazev text not null,
    Definice bytea not null
);

-- schedules a person may see in the panel; Zapis: and change
create table CasovePlanyOsoby (
    ID_CasovyPlan int not null references CasovePlany (IDCasovyPlan),
    ID_Osoba int not null references Osoby (IDOsoba),
    Zapis boolean not null default false,
    primary key (ID_CasovyPlan, ID_Osoba)
);

-- the schedules the login may see, with their definitions
create function GetCasovePlanySDefinici_Osoba(loginname text)
returns table (IDCasovyPlan int, Cislo int, Nazev text, Definice bytea) as $$
    select p.IDCasovyPlan, p.Cislo, p.Nazev, p.Definice
    from CasovePlany p
    join CasovePlanyOsoby c on c.ID_CasovyPlan = p.IDCasovyPlan
    join Osoby o on o.IDOsoba = c.ID_Osoba
    where o.LoginJmeno = loginname::citext and (o.Priznaky & 1) = 0
    order by p.Nazev, p.IDCasovyPlan
$$ language sql stable;

-- saves a schedule; -1 when the login may not change it, 0 when saved
create function SaveCasovyPlan_LN(loginname text, idcasovyplan int, cislo int, nazev text, definice bytea) returns int as $$
begin
    update CasovePlany p set Cislo = $3, Nazev = $4, Definice = $5
    where p.IDCasovyPlan = $2
      and exists (select 1 from CasovePlanyOsoby c join Osoby o on o.IDOsoba = c.ID_Osoba
                  where c.ID_CasovyPlan = $2 and c.Zapis and o.LoginJmeno = $1::citext and (o.Priznaky & 1) = 0);
    if not found then
        return -1;
    end if;
    return 0;
end
$$ language plpgsql;

-- cards of persons
create table Karty (
    IDKarta serial primary key,
    ID_Osoba int references Osoby (IDOsoba),
    Cislo text not null,
    Smazano boolean not null default false
);

-- personal documents (machine readable zone): issuing states, document types, documents
create table DokladyStaty (
    Kod text primary key,
    Nazev text not null,
    Smazano boolean not null default false
);

create table DokladyTypy (
    Typ text primary key,
    Nazev text not null,
    Smazano boolean not null default false
);

create table OsobniDoklady (
    IDDoklad serial primary key,
    ID_Osoba int not null references Osoby (IDOsoba),
    Prijmeni text,
    Jmeno text,
    Stat text,
    Typ text,
    Cislo text not null,
    Smazano boolean not null default false
);

-- IP cameras (URL of a still image) and the folders whose administrators may use them
create table Kamery (
    IDKamera serial primary key,
    Nazev text not null,
    URL text not null,
    Smazano boolean not null default false
);

create table KameryUzly (
    ID_Kamera int not null references Kamery (IDKamera),
    ID_Uzel int not null references Uzly (IDUzel),
    primary key (ID_Kamera, ID_Uzel)
);

-- stored files (Typ 0: e-mail template, UTF-16 text)
create table Soubory (
    IDSoubor serial primary key,
    Typ int not null,
    Nazev text not null,
    Data bytea not null,
    Smazano boolean not null default false
);

-- EHS activities (works) that contractor companies in folders may do, and which of them an
-- approver (EHSSchvalovatele) may grant
create table EHSPrace (
    IDPrace serial primary key,
    Nazev text not null,
    PriraditAutomaticky boolean not null default false,
    Smazano boolean not null default false
);

create table EHSPraceUzly (
    ID_Prace int not null references EHSPrace (IDPrace),
    ID_Uzel int not null references Uzly (IDUzel),
    primary key (ID_Prace, ID_Uzel)
);

-- EHS registered visits (contracts) of contractor companies; the Mail columns hold the queued
-- mails of the visit (Maily.IDMail) once Mailing has queued them
create table EHSNavstevy (
    IDNavsteva serial primary key,
    Nazev text not null,
    Misto text,
    Popis text,
    PlatnostOd timestamp not null,
    PlatnostDo timestamp not null,
    ID_Uzel int not null references Uzly (IDUzel),
    ID_Trasa int not null default 0,
    ID_OdpovednaOsoba int not null default 0,
    ID_Zadavatel int not null default 0,
    ID_MailVytvoreni int,
    ID_MailZahajeni int,
    ID_MailBlizkyKonec int,
    ID_MailVyprseni int,
    ID_MailUkonceni int,
    Uzavreno boolean not null default false,
    Zmeneno boolean not null default false,
    Smazano boolean not null default false
);

-- status history of a visit (Stav = EHSStatuses)
create table EHSNavstevyStavy (
    IDStav serial primary key,
    ID_Navsteva int not null references EHSNavstevy (IDNavsteva),
    Stav int not null,
    DatumCas timestamp not null,
    Popis text,
    ID_Osoba int not null default 0,
    Smazano boolean not null default false
);

-- members of a visit; Vstoupil: the member has entered
create table EHSNavstevyOsoby (
    ID_Navsteva int not null references EHSNavstevy (IDNavsteva),
    ID_Osoba int not null references Osoby (IDOsoba),
    PlatnostOd timestamp not null,
    PlatnostDo timestamp not null,
    Popis text,
    Vstoupil boolean not null default false,
    primary key (ID_Navsteva, ID_Osoba)
);

create table EHSPraceNavstevy (
    ID_Prace int not null references EHSPrace (IDPrace),
    ID_Navsteva int not null references EHSNavstevy (IDNavsteva),
    primary key (ID_Prace, ID_Navsteva)
);

-- places: groups of persons informed about the status of the visits held there
create table EHSMista (
    IDMisto serial primary key,
    Nazev text not null,
    Smazano boolean not null default false
);

create table EHSMistaOsoby (
    ID_Misto int not null references EHSMista (IDMisto),
    ID_Osoba int not null references Osoby (IDOsoba),
    primary key (ID_Misto, ID_Osoba)
);

create table EHSNavstevyMista (
    ID_Navsteva int not null references EHSNavstevy (IDNavsteva),
    ID_Misto int not null references EHSMista (IDMisto),
    primary key (ID_Navsteva, ID_Misto)
);

-- routes a visitor may take, and the attendant (reception) workplaces
create table Trasy (
    IDTrasa serial primary key,
    Nazev text not null,
    Zakazana boolean not null default false,
    Smazano boolean not null default false
);

create table PracovisteObsluhy (
    IDPracoviste serial primary key,
    Nazev text not null,
    Smazano boolean not null default false
);

create table EHSNavstevyPracoviste (
    ID_Navsteva int not null references EHSNavstevy (IDNavsteva),
    ID_Pracoviste int not null references PracovisteObsluhy (IDPracoviste),
    primary key (ID_Navsteva, ID_Pracoviste)
);

-- EHS qualifications (trainings): validity length Platnost in units Jednotka (EHSTrainingUnit:
-- 0 years, 2 months, 4 days), the trainings an activity requires, the training a trainer records,
-- and the qualifications persons hold (PlatnostDo: last second of the last valid day)
create table EHSSkoleni (
    IDSkoleni serial primary key,
    Nazev text not null,
    Jednotka int not null default 0,
    Platnost int not null default 0,
    Smazano boolean not null default false
);

create table EHSPraceSkoleni (
    ID_Prace int not null references EHSPrace (IDPrace),
    ID_Skoleni int not null references EHSSkoleni (IDSkoleni),
    primary key (ID_Prace, ID_Skoleni)
);

-- EHS trainers (of a training) and request approvers (of an activity)
create table EHSSkolitele (
    IDSkolitel serial primary key,
    ID_Osoba int not null references Osoby (IDOsoba),
    Smazano boolean not null default false,
    PlatnostDo timestamp,
    ID_Skoleni int references EHSSkoleni (IDSkoleni)
);

create table EHSSchvalovatele (
    IDSchvalovatel serial primary key,
    ID_Osoba int not null references Osoby (IDOsoba),
    Smazano boolean not null default false,
    PlatnostDo timestamp,
    ID_Prace int references EHSPrace (IDPrace)
);

create table EHSUcastSkoleni (
    IDUcast serial primary key,
    ID_Osoba int not null references Osoby (IDOsoba),
    ID_Skoleni int not null references EHSSkoleni (IDSkoleni),
    ID_Skolitel int references EHSSkolitele (IDSkolitel),
    PlatnostDo timestamp not null,
    Popis text,
    Smazano boolean not null default false
);

-- mail queue: mails waiting to be sent at OdeslatV by a sender outside the web panel, which sets
-- Odesilani while sending and Odeslano when done; Smazano: taken off the queue before sending;
-- ID_Autor: the person whose action queued the mail
create table Maily (
    IDMail serial primary key,
    Predmet text not null,
    Telo text not null,
    OdeslatV timestamp not null,
    ID_Autor int not null default 0,
    Odesilani boolean not null default false,
    Odeslano boolean not null default false,
    Smazano boolean not null default false
);

-- recipients of a queued mail, one task per person (the address is the person's Email);
-- Chyba: the last attempt failed
create table MailyUlohy (
    IDUloha serial primary key,
    ID_Mail int not null references Maily (IDMail),
    ID_Osoba int not null references Osoby (IDOsoba),
    Odeslano boolean not null default false,
    Chyba boolean not null default false,
    PosledniPokus timestamp
);
