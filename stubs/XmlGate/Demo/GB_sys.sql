-- Stand-in for POHODA's system database <prefix>_sys: company files (JeDatUzav = past the data closure), HTTP server
-- settings and the POHODA users (name IDS, full name SText, password Heslo, PIN, role numbers) that XMLgate LOGIN / LOGIN_USER check.
create table Firma (ID integer primary key, Soubor varchar(64), Firma varchar(100), JeDatUzav bit default 0);
create table HttpServer (ID integer primary key, Firma varchar(64), Settings image);
create table USR (ID integer primary key, IDS varchar(20), SText varchar(50), Heslo varchar(50), PIN varchar(20), Role varchar(50));

insert into Firma (Soubor, Firma, JeDatUzav) values ('GB_CENT', 'GarbeBex centrála', 0), ('GB_FB', 'GarbeBex farma FB', 1), ('GB_SL', 'GarbeBex farma SL', 0);
insert into USR (IDS, SText, Heslo, PIN, Role) values
  ('admin', 'Správce XML', 'admin', '', '1,2,9'),
  ('novak', 'Jan Novák', 'novak', '1111', '1'),
  ('svobodova', 'Petra Svobodová', 'svobodova', '2222', '1'),
  ('dvorak', 'Karel Dvořák', 'dvorak', '9999', '1,2');
