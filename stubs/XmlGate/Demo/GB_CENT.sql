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
-- dodací adresa odběratele 1 (prodejna)
insert into ADdodaci (ID, RefAg, Firma2, Jmeno2, Ulice2, PSC2, Obec2, Tel2) values (1, 1, 'Potraviny Hruška - prodejna Smíchov', 'Karel Hruška', 'Nádražní 8', '15000', 'Praha 5', '+420 222 111 222');

-- zásoby (stejná ID a kódy ve všech třech firmách) jsou v zasoby.sql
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

-- Data úloh knihovny (TorteFen): nastavení firmy (SETTINGS: 10 bajtů hlavičky, pak dvojice délka+jméno, délka+hodnota ve Windows-1250),
-- štítky, volitelné parametry objednávek a sloupce agendy pracovníků, číselné řady (vzor yy/yyyy, výchozí řada agendy přes sVP.RelCR)
update SKONFIG set SETTINGS = X'00000000000000000000054669726D611147617262654265782063656E7472E16C610349434F083131313131313131044D656E6103435A4B';
insert into sRecordLabels (ID, IDS, SText, Color, RelAg) values (1, 'EXP', 'Expedovat', '#FF8000', 11), (2, 'VIP', 'Důležitý zákazník', '#C00000', 1);
insert into sStr (ID, IDS) values (1, 'EXPEDICE');
insert into sCRady (ID, IDS, Cislo, RelCrAg, Rok) values
  (3, 'VP' || substr(strftime('%Y', 'now'), 3), '0001', 27, cast(strftime('%Y', 'now') as int)),
  (4, 'OPyy', '0001', 21, cast(strftime('%Y', 'now') as int)),
  (5, 'OPyyyy', '00001', 21, null),
  (6, 'OPSTARA', '0001', 21, cast(strftime('%Y', 'now') as int) - 1);
insert into sVP (ID, RelVpTb, Nazev, UsrAgId, TabMain, RelCR) values (1, 7, 'Objednávky', null, null, 5), (2, 0, 'Pracovníci', 1001, 'VTbPLUSUSR', null);
insert into sVPpol (RefAg, Nazev, RelTyp, Items, RelUL) values
  (1, 'VPrTrasa', 1, 0, null), (1, 'RefVPrStr', 6, 0, 38), (1, 'VPrInterni', 10, 0, null), (1, 'VPrBaleni', 1, 1, null),
  (2, 'VPrJmeno', 1, 0, null), (2, 'VPrHeslo', 1, 0, null), (2, 'VPrNFC', 1, 0, null);

-- objednávka 1 úplná: IČ, kontakt, dodací adresa, středisko, texty, parametry; řádek brambor se šarží CB2601
update OBJ set ICO = '22222222', DIC = 'CZ22222222', Tel = '+420 222 111 000', Email = 'objednavky@hruska.example',
  Firma2 = 'Potraviny Hruška - prodejna Smíchov', Jmeno2 = 'Karel Hruška', Ulice2 = 'Nádražní 8', PSC2 = '15000', Obec2 = 'Praha 5',
  RefStr = 1, RelCR = 4, SText = 'Týdenní objednávka', Pozn = 'Dodat do 10:00', Pozn2 = 'Platí po dodání', PDoklad = 'OBJ-H-0815', ZaokrFV = 1,
  VPrTrasa = 'Trasa Praha', RefVPrStr = 1 where ID = 1;
update OBJpol set RefSKz0 = RefSKz, OrderFld = ID;
update OBJpol set VCislo = 'CB2601', VPrBaleni = 'paleta EUR' where RefAg = 1 and RefSKz = 1;
update SKzVC set RelSKzVC = 1;
insert into SKzVC (RefAg, VCislo, DatExp, StavVC, IDS, Nazev, RelSKzVC) values (1, 'CB2601', date('now', '+30 days'), 200, 'BRM-25', 'Brambory myté 25 kg', 1);

-- zálohová faktura k objednávce 1 (12 100 Kč), uhrazeno 6 050 Kč s daňovým dokladem DZ<yy>0001 (5 000 + DPH 21 % 1 050)
insert into FA (ID, Cislo, RelTpFak, RefStr, KcCelkem, DatLikv) values (1, 'ZF' || substr(strftime('%Y', 'now'), 3) || '0001', 4, 1, 12100, date('now', '-20 days'));
insert into FApol (RefAg, RefPol, RelAgID) values (1, 1, 11);
insert into pInt (ID, Cislo) values (1, 'DZ' || substr(strftime('%Y', 'now'), 3) || '0001');
insert into pIntpol (RefAg, SText, Kc, KcDPH, SDph, RelSzDPH, ProcentoDPH, KcJedn, OrderFld) values (1, 'Záloha', 5000, 1050, 0, 2, 21, 5000, 1);
insert into Uhrady (RelAgH, RelIdH, KcU, CmU, RefDD, DatumU) values (43, 1, 6050, 0, 1, date('now', '-20 days'));

-- ceny: výrobky (skupina 1, DPH základní) a suroviny (skupina 2, nákup v snížené sazbě); ceník VO odvozený od základního pro odběratele 4,
-- sleva 5 % na vše pro odběratele 2, běžící akce na cibuli (40 místo 50 Kč) a prošlá akce na loupané brambory, komplet BAL-MIX (jen v centrále) s cenami položek,
-- nákupní cena surových brambor od dodavatele 3 (48 Kč za 10 kg), kurzy EUR a HUF
update SKz set RefSkSkup = case when RelSkTyp = 5 then 1 else 2 end, RelDPHp = 2, RelDPHn = 1;
update SKz set NakupC = 4.5 where ID = 7;
insert into SKz (ID, IDS, Nazev, MJ, RefSklad, RelSkTyp, RelSKzVC, Hmotnost, RefSkSkup, RelDPHp) values (10, 'BAL-MIX', 'Balíček zeleniny', 'ks', 1, 4, 0, 20, 1, 2);
insert into SKzPol (ID, RefAg, RefSKz, Mnozstvi, OrderFld, RelTypPol) values (4, 10, 2, 1, 1, 0), (5, 10, 3, 2, 2, 0);
update AD set CenyIDS = 'VO' where ID = 4;
insert into adcn (RefAg, RelAgID, Sleva) values (2, 9999, 5);
insert into SkCeny (ID, IDS, RelTpCeny, SDPH, RelTpZkr, RefSPID) values (1, 'Prodejní', 0, 0, -2, null), (2, 'VO', 1, 0, -2, 1);
insert into SKzCn (RefAg, RefSkCeny, ProdejC) values (2, 1, 100), (2, 2, 90), (3, 1, 50), (3, 2, 45);
insert into SKzCnPol (RefAg, RefSkCeny, ProdejC) values (4, 1, 95), (4, 2, 85), (5, 1, 48), (5, 2, 44);
insert into skcs (ID) values (1), (2);
insert into skcspol (RefAg, RefSkCeny, RelTpZkr) values (1, 1, -2), (1, 2, -2);
insert into SKzNC (RefAg, RefAD, NakupC, MJkoefEAN) values (7, 3, 48, 10);
insert into SkACn (ID, DatOd, DatDo) values (1, date('now', '-5 days'), date('now', '+10 days')), (2, date('now', '-60 days'), date('now', '-30 days'));
insert into SkACnPol (RefAg, RefSKz, ProdejC, PCKCbDPH, RelTpFix, ProdejZPC, Sleva) values (1, 3, 40, 40, 1, 50, 20), (2, 2, 30, 30, 1, 100, 70);
insert into sCmeny (ID, Kod) values (1, 'EUR'), (2, 'HUF');
insert into SCKURS (ID, DATUM) values (1, date('now', '-3 days')), (2, date('now', '-1 days'));
insert into SCKURSPOL (REFAG, KOD, MNOZSTVI, NBS) values (1, 'EUR', 1, 24.5), (1, 'HUF', 100, 6.5), (2, 'EUR', 1, 24.6);

-- RFID štítky (TID) na skladě CENT; třetí je zneplatněný
insert into VTbRFID (VPrTID, VPrNeplatny, VPrSklad, VPrID) values ('E2000001', 0, 1, 1), ('E2000002', 0, 1, 2), ('E2000003', 1, 1, 2);
