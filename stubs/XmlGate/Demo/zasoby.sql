-- Stand-in demo data shared by every company database (loaded after firma.sql): stock items with the same IDs and codes
-- in the central company and both farms (products with their packaging IDS, raw material quantity and units per pallet;
-- packaging; raw materials) and the products' bills of materials.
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
