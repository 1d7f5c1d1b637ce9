-- Stand-in demo data of the farm SL: stock items (same IDs and codes as the central company), raw-material batches
-- (codes starting "SL"), bills of materials and the number series of production, production issues and receipts.
insert into SKONFIG (ICO, Firma, DatRokOd, DatRokDo, Rok) values ('77777777', 'GarbeBex farma SL', strftime('%Y-01-01', 'now'), strftime('%Y-12-31', 'now'), cast(strftime('%Y', 'now') as int));
insert into sSklad (ID, IDS) values (1, 'SL');
insert into sCRady (IDS, Cislo, RelCrAg, Rok) values
  ('VYR' || substr(strftime('%Y', 'now'), 3), '0001', 32, cast(strftime('%Y', 'now') as int)),
  ('VYD' || substr(strftime('%Y', 'now'), 3), '0001', 27, cast(strftime('%Y', 'now') as int)),
  ('PRI' || substr(strftime('%Y', 'now'), 3), '0001', 26, cast(strftime('%Y', 'now') as int));

insert into SKzVC (RefAg, VCislo, DatExp, StavVC, IDS, Nazev) values
  (7, 'SL2601', date('now', '+60 days'), 20000, 'SUR-BRA', 'Brambory surové'),
  (7, 'SL2602', date('now', '+90 days'), 15000, 'SUR-BRA', 'Brambory surové'),
  (8, 'SL2603', date('now', '+45 days'), 8000, 'SUR-CIB', 'Cibule surová');
