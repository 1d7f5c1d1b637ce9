-- Stand-in demo data of the farm SL: stock items (same IDs and codes as the central company), raw-material batches
-- (codes starting "SL"), bills of materials and the number series of production, production issues and receipts.
insert into SKONFIG (ICO, Firma, DatRokOd, DatRokDo, Rok) values ('77777777', 'GarbeBex farma SL', strftime('%Y-01-01', 'now'), strftime('%Y-12-31', 'now'), cast(strftime('%Y', 'now') as int));
insert into sSklad (ID, IDS) values (1, 'SL');
insert into sCRady (IDS, Cislo, RelCrAg, Rok) values
  ('VYR' || substr(strftime('%Y', 'now'), 3), '0001', 32, cast(strftime('%Y', 'now') as int)),
  ('VYD' || substr(strftime('%Y', 'now'), 3), '0001', 27, cast(strftime('%Y', 'now') as int)),
  ('PRI' || substr(strftime('%Y', 'now'), 3), '0001', 26, cast(strftime('%Y', 'now') as int));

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
  (7, 'SL2601', date('now', '+60 days'), 20000, 'SUR-BRA', 'Brambory surové'),
  (7, 'SL2602', date('now', '+90 days'), 15000, 'SUR-BRA', 'Brambory surové'),
  (8, 'SL2603', date('now', '+45 days'), 8000, 'SUR-CIB', 'Cibule surová');
