-- Settings of a new installation and its first administrator (login admin, password admin).
insert into Promenne (Nazev, Hodnota, Popis) values
('DBVersion', 84, null),
('PasswordsHashed', 1, null),
('WebLanguage', null, 'EN'),
('WebInfoTimeout', 5, null),
('WebErrorTimeout', 15, null);

insert into Uzly (Nazev) values ('Company');

insert into Osoby (ID_Uzel, Prijmeni, Jmeno, LoginJmeno, LoginHeslo, SpravceUzivatelu, Administrator)
values (1, 'Administrator', 'System', 'admin', '0DPiKuNIrrVmD8IUCuw1hQxNqZc=', true, true);

-- the schedule editor is on (the panel leaves it out when WebAWPScheduleEdit is not 1)
insert into Promenne (Nazev, Hodnota, Popis) values ('WebAWPScheduleEdit', 1, null);

-- people administration: credentials mail through the SMTP server on 127.0.0.1:2525, its stored
-- template (UTF-16 text: {0} family name, {1} login, {2} password), documents, the camera stand-in
insert into Promenne (Nazev, Hodnota, Popis) values
('SMTP_Use', 1, null),
('SMTP_Host', null, '127.0.0.1'),
('SMTP_Port', 2525, null),
('SMTP_SSL', 0, null),
('SMTP_EmailSender', null, 'panel@localhost');

insert into Soubory (Typ, Nazev, Data) values (0, 'webpanel-invitation', '\x3c0070003e00440065006100720020004d0072002e002f004d00720073002e0020007b0030007d002c003c00620072002f003e003c00620072002f003e0050006c0065006100730065002000750073006500200066006f006c006c006f00770069006e00670020006400610074006100200074006f0020006c006f006700200069006e00200074006800650020007700650062002000700061006e0065006c002e003c00620072002f003e003c00620072002f003e0055007300650072006e0061006d0065003a0020007b0031007d003c00620072002f003e00500061007300730077006f00720064003a0020007b0032007d003c00620072002f003e003c00620072002f003e005400680061006e006b00200079006f00750021003c002f0070003e00'::bytea);

insert into DokladyStaty (Kod, Nazev) values ('CZE', 'Czech Republic'), ('SVK', 'Slovakia'), ('DEU', 'Germany');
insert into DokladyTypy (Typ, Nazev) values ('I', 'Identity card'), ('P', 'Passport');

insert into Kamery (Nazev, URL) values ('Entrance', 'http://127.0.0.1:8091/snapshot');
insert into KameryUzly (ID_Kamera, ID_Uzel) values (1, 1);

-- EHS is on; contractor companies are kept in folders under 'Contractors' (EHSContractorsRoot)
insert into Uzly (ID_Rodic, Nazev) values (1, 'Contractors');
insert into Promenne (Nazev, Hodnota, Popis) values
('EHSEnabled', 1, null),
('EHSContractorsRoot', (select IDUzel from Uzly where Nazev = 'Contractors'), null);
