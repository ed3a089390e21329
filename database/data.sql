-- Settings of a new installation and its first administrator (login admin, password admin).
insert into Promenne (Nazev, Hodnota, Popis) values
('DBVersion', 84, null),
('PasswordsHashed', 1, null),
('WebLanguage', null, 'EN'),
('WebInfoTimeout', 5, null),
('WebErrorTimeout', 15, null);

insert into Uzly (Nazev) values ('Company');

insert into Osoby (ID_Uzel, Prijmeni, Jmeno, LoginJmeno, LoginHeslo, SpravceUzivatelu)
values (1, 'Administrator', 'System', 'admin', '0DPiKuNIrrVmD8IUCuw1hQxNqZc=', true);
