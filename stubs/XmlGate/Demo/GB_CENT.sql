-- Stand-in demo data of the central company (CENT): the app's settings (VTbNastaveni), customers, stock items (products with their packaging IDS, raw material
-- quantity and units per pallet; packaging with batches), open received orders (more than one page of 20 lines), users.
insert into SKONFIG (ICO, Firma, DatRokOd, DatRokDo, Rok) values ('11111111', 'GarbeBex centrála', strftime('%Y-01-01', 'now'), strftime('%Y-12-31', 'now'), cast(strftime('%Y', 'now') as int));
insert into sSklad (ID, IDS) values (1, 'CENT');
insert into sCRady (IDS, Cislo, RelCrAg, Rok) values
  ('PFB' || substr(strftime('%Y', 'now'), 3), '0001', 26, cast(strftime('%Y', 'now') as int)),
  ('PSL' || substr(strftime('%Y', 'now'), 3), '0001', 26, cast(strftime('%Y', 'now') as int));

insert into AD (ID, ICO, Firma, Jmeno, Ulice, PSC, Obec) values
  (1, '22222222', 'Potraviny Hruška s.r.o.', 'Jana Hrušková', 'Dlouhá 12', '11000', 'Praha'),
  (2, '33333333', 'Jídelna U Kaštanu', 'Petr Kaštan', 'Kaštanová 5', '60200', 'Brno'),
  (3, '44444444', 'Bistro Zelená', 'Eva Zelená', 'Horní náměstí 3', '77900', 'Olomouc'),
  (4, '55555555', 'Velkoobchod Řepa a.s.', 'Tomáš Řepa', 'Nádražní 40', '70200', 'Ostrava');

-- stejná ID a kódy zásob ve všech třech firmách
insert into SKz (ID, IDS, Nazev, MJ, RefSklad, RelSkTyp, RelSKzVC, Hmotnost, VPrIdsObal, VPrMnozSur, VPrObalPocet) values
  (1, 'BRM-25', 'Brambory myté 25 kg', 'ks', 1, 5, 1, 25, 'OB-PYT25', 26.5, 40),
  (2, 'BRL-10', 'Brambory loupané 10 kg', 'ks', 1, 5, 1, 10, 'OB-KRT10', 12.5, 60),
  (3, 'CIB-05', 'Cibule 5 kg', 'ks', 1, 5, 1, 5, 'OB-SIT05', 5.2, 100),
  (4, 'OB-PYT25', 'Pytel 25 kg', 'ks', 1, 1, 1, 0.1, null, null, 40),
  (5, 'OB-KRT10', 'Karton 10 kg', 'ks', 1, 1, 1, 0.3, null, null, 60),
  (6, 'OB-SIT05', 'Síťka 5 kg', 'ks', 1, 1, 1, 0.05, null, null, 100),
  (7, 'SUR-BRA', 'Brambory surové', 'kg', 1, 1, 1, 1, null, null, null),
  (8, 'SUR-CIB', 'Cibule surová', 'kg', 1, 1, 1, 1, null, null, null),
  (9, 'ETK', 'Etiketa výrobku', 'ks', 1, 1, 0, 0, null, null, null);
insert into SKzPol (RefAg, RefSKz, Mnozstvi, OrderFld) values (1, 9, 1, 1), (2, 9, 1, 1), (3, 9, 1, 1);
insert into SKzVC (RefAg, VCislo, DatExp, StavVC, IDS, Nazev) values
  (4, 'OBP-2501', null, 2000, 'OB-PYT25', 'Pytel 25 kg'),
  (4, 'OBP-2502', null, 1500, 'OB-PYT25', 'Pytel 25 kg'),
  (5, 'OBK-2501', null, 3000, 'OB-KRT10', 'Karton 10 kg'),
  (6, 'OBS-2501', null, 5000, 'OB-SIT05', 'Síťka 5 kg');

-- přijaté objednávky: 1–12 otevřené (24 řádků), 13 trvalá, 14 vyřízená, 15 s dodaným řádkem
insert into OBJ (ID, Cislo, Datum, RelTpObj, RefAD, Firma, Jmeno, Ulice, PSC, Obec, TrvalyDok, Vyrizeno)
  select n, 'OP' || substr(strftime('%Y', 'now'), 3) || substr('000' || n, -4), date('now', '-' || (30 - n) || ' days'), 1, AD.ID, AD.Firma, AD.Jmeno, AD.Ulice, AD.PSC, AD.Obec,
    case when n = 13 then 1 else 0 end, case when n = 14 then 1 else 0 end
  from (with recursive c(n) as (select 1 union all select n + 1 from c where n < 15) select n from c) join AD on AD.ID = (n - 1) % 4 + 1;
insert into OBJpol (RefAg, RefSKz, Kod, SText, MJ, Mnozstvi, Dodano)
  select OBJ.ID, SKz.ID, SKz.IDS, SKz.Nazev, SKz.MJ, 40 * ((OBJ.ID + SKz.ID) % 5 + 1), case when OBJ.ID = 15 and SKz.ID = 1 then 40 * ((OBJ.ID + 1) % 5 + 1) else 0 end
  from OBJ join SKz on SKz.ID in ((OBJ.ID - 1) % 3 + 1, OBJ.ID % 3 + 1) order by OBJ.ID, SKz.ID;

-- pracovníci a mistr (PIN = heslo uživatele POHODY, NFC = číslo čipu)
insert into VTbPLUSUSR (VPrJmeno, VPrHeslo, VPrNFC) values
  ('Jan Novák', '1111', '1234567890'),
  ('Petra Svobodová', '2222', '2345678901'),
  ('Karel Dvořák', '9999', '3456789012');

-- vnitřní nastavení aplikace GarbeBex (App.SET_*): databáze jednotek, podmínky SQL, číselné řady (yy / yyyy = rok)
insert into VTbNastaveni (VPrKlic, VPrHodnota) values
  ('JednotkaCENT', 'GB_CENT'), ('JednotkaFB', 'GB_FB'), ('JednotkaSL', 'GB_SL'), ('SqlObj', ''),
  ('SqlObalFB', 'IDS like ''OB%'''), ('SqlObalSL', 'IDS like ''OB%'''), ('SqlVyrobekFB', 'RelSkTyp = 5'), ('SqlVyrobekSL', 'RelSkTyp = 5'),
  ('CRadaVyrobaFB', 'VYRyy'), ('CRadaVyrobaSL', 'VYRyy'), ('CRadaVyrobaVydFB', 'VYDyy'), ('CRadaVyrobaVydSL', 'VYDyy'),
  ('CRadaVyrobaPriCENTFB', 'PFByy'), ('CRadaVyrobaPriCENTSL', 'PSLyy');
