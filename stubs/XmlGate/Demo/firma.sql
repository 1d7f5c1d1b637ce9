-- Stand-in for the schema of a POHODA company database (MS SQL): only the tables and columns the library and the app
-- query, in their plainest form. Loaded into every company database of a new data folder before its <db>.sql.
-- Text columns get COLLATE NOCASE on loading (case-insensitive like MS SQL).

create table Verze (Release varchar(20), LC varchar(5));
insert into Verze values ('SQL 13900', 'CZ');
create table SKONFIG (ID integer primary key, ICO varchar(15), Firma varchar(100), SETTINGS image, DatRokOd datetime, DatRokDo datetime, Rok int);
create table sPrelom (UsIDS varchar(20), IsPrelom bit, UsRok int);

-- číselníky
create table sCRady (ID integer primary key, IDS varchar(20), Cislo varchar(20), RelCrAg int, Rok int);
create table sSklad (ID integer primary key, IDS varchar(20), SkMinus bit default 0);
create table sStr (ID integer primary key, IDS varchar(20));
create table sCin (ID integer primary key, IDS varchar(20));
create table sZeme (ID integer primary key, IDS varchar(5));
create table sFormUh (ID integer primary key, IDS varchar(20));
create table sCmeny (ID integer primary key, Kod varchar(5));
create table SCKURS (ID integer primary key, DATUM datetime);
create table SCKURSPOL (ID integer primary key, REFAG int, KOD varchar(5), MNOZSTVI float, NBS float);
create table sRecordLabels (ID integer primary key, IDS varchar(20), SText varchar(50), Color varchar(20), RelAg int);
create table sVP (ID integer primary key, RelVpTb int, Nazev varchar(50), UsrAgId int, TabMain varchar(50), RelCR int);
-- sloupce uživatelských agend a volitelné parametry agend (Items 0 = hlavička, 1 = položky; RelUL = číselník)
create table sVPpol (ID integer primary key, RefAg int, Nazev varchar(50), RelTyp int, Items int, RelUL int);
create table sZAK (ID integer primary key, Cislo varchar(20));
create table DocDirs (ID integer primary key, Dir varchar(255), RelAgID int, RelID int);

-- adresář
-- (RefAD = nadřízená adresa; Firma2 … Email2 = dodací adresa na adrese, další dodací adresy v ADdodaci)
create table AD (ID integer primary key, ICO varchar(15), DIC varchar(18), ICDPH varchar(18), Firma varchar(255), Jmeno varchar(32), Utvar varchar(32),
  Ulice varchar(64), PSC varchar(15), Obec varchar(45), RefZeme int, Tel varchar(40), Fax varchar(40), GSM varchar(40), Email varchar(98),
  Firma2 varchar(255), Jmeno2 varchar(32), Utvar2 varchar(32), Ulice2 varchar(64), PSC2 varchar(15), Obec2 varchar(45), RefZeme2 int, Tel2 varchar(40),
  Email2 varchar(98), RefAD int, RefStr int, RefCin int, CisloZak varchar(20), RefCM int, RelForUh int, Skupina varchar(20),
  Cislo varchar(20), CenyIDS varchar(20), RelSzDPHskz int);
create table ADdodaci (ID integer primary key, RefAg int, Firma2 varchar(255), Jmeno2 varchar(32), Utvar2 varchar(32), Ulice2 varchar(64), PSC2 varchar(15),
  Obec2 varchar(45), RefZeme2 int, Tel2 varchar(40), Email2 varchar(98));
-- individuální ceny a slevy odběratele (RelAgID 9999 = sleva na vše, 22 = na skupinu zásob, 20 = na zásobu)
create table adcn (ID integer primary key, RefAg int, RelAgID int, RefPol int, Sleva float, Cena float, SDPH bit default 0, RefCM int);

-- zásoby
create table SKz (ID integer primary key, IDS varchar(64), Nazev varchar(90), SText varchar(90), MJ varchar(10), EAN varchar(20), RefSklad int,
  RelSkTyp int default 1, RelSKzVC int default 0, Hmotnost float default 0, StavZ float default 0, Rezer float default 0, ObjedP float default 0,
  ObjedV float default 0, Servis float default 0, NakupC float default 0, NakupDPH float, NakupCM float, RelDPHp int default 0, RelDPHn int default 0,
  RefStruct int, RefSkSkup int,
  VPrIdsObal varchar(64), VPrMnozSur float, VPrObalPocet int);
create table SKzBuf (RefSKz int, Rezer float default 0, ObjedP float default 0, ObjedV float default 0, Servis float default 0);
create table SKzVC (ID integer primary key, RefAg int, VCislo varchar(50), DatExp datetime, StavVC float default 0, Reklam bit default 0, Servis float default 0,
  IDS varchar(64), Nazev varchar(90), RefStruct int, RelSKzVC int, Sel bit, mPohoda bit, Ucetni varchar(10), Creator varchar(10), DatCreate datetime, DatSave datetime);
create table SKzPol (ID integer primary key, RefAg int, RefSKz int, Mnozstvi float, OrderFld int, RelTypPol int);

-- ceny: ceníky (RelTpCeny 0 = základní prodejní cena), ceny zásob v cenících, ceny položek kompletů, skupiny zásob a jejich
-- nastavení pro ceníky, nákupní ceny dodavatelů, cenové akce (s odběrateli a položkami); RelTpZkr = zaokrouhlení (-2 = na setiny)
create table SkCeny (ID integer primary key, IDS varchar(20), RelTpCeny int default 0, SDPH bit default 0, RefCM int, CmKurs float, CmMnoz int,
  RelTpZkr int, RefSPID int);
create table SKzCn (ID integer primary key, RefAg int, RefSkCeny int, ProdejC float, Sleva float default 0);
create table SKzCnPol (ID integer primary key, RefAg int, RefSkCeny int, ProdejC float);
create table skcs (ID integer primary key, RefCm int, SDPHNC bit default 0, CmKurs float, CmMnoz int);
create table skcspol (ID integer primary key, RefAg int, RefSkCeny int, UpravSEx bit default 0, SDPH bit default 0, RefCm int, RelTpZkr int,
  CmKurs float, CmMnoz int);
create table SKzNC (ID integer primary key, RefAg int, RefAD int, NakupC float, RefCM int, SDPH bit default 0, CmKurs float, MJkoefEAN float);
create table SkACn (ID integer primary key, Skupina varchar(50), DatOd datetime, DatDo datetime, UseZkr bit default 0,
  RelTpZkr int, RefSkCeny int);
create table SkACnAD (ID integer primary key, RefAg int, RefAD int);
create table SkACnPol (ID integer primary key, RefAg int, RefSKz int, ProdejC float, SDPH bit default 0, RefCM int, CmKurs float, CmMnoz int,
  PCKCbDPH float, RelTpFix int, ProdejZPC float, Sleva float);

-- objednávky
create table OBJ (ID integer primary key, Cislo varchar(32), Datum datetime, RelTpObj int default 1, RelCR int, SText varchar(240), RefAD int,
  Firma varchar(255), Jmeno varchar(32), Ulice varchar(64), PSC varchar(15), Obec varchar(45), TrvalyDok bit default 0, Vyrizeno bit default 0,
  Rezer bit default 0, Pozn varchar(255), PoznInt varchar(255), Pozn2 varchar(255), PDoklad varchar(32),
  ICO varchar(15), DIC varchar(18), ICDPH varchar(18), Utvar varchar(32), RefZeme int, Tel varchar(40), Fax varchar(40), GSM varchar(40), Email varchar(98),
  Firma2 varchar(255), Jmeno2 varchar(32), Utvar2 varchar(32), Ulice2 varchar(64), PSC2 varchar(15), Obec2 varchar(45), RefZeme2 int, Tel2 varchar(40),
  Email2 varchar(98), RefStr int, RefCin int, CisloZak varchar(20), RefCM int, CmKurs float, CmMnoz int, RelForUh int, ZaokrFV int, MOSS varchar(10),
  MOSSDukaz varchar(50), DICRegDPHEU varchar(20), VPrTrasa varchar(50), RefVPrStr int);
create table OBJpol (ID integer primary key, RefAg int, RefSKz int, Kod varchar(64), SText varchar(90), MJ varchar(10), Mnozstvi float,
  Dodano float default 0, MJkoef float default 1, KcJedn float default 0, Sleva float default 0, RelSzDPH int default 0, SDPH bit default 0,
  ProcentoDPH float default 0, CmJedn float default 0, VCislo varchar(50), Pozn varchar(90), RelAgID int, RefPol int,
  RefSKz0 int, OrderFld int, MOSSDruh varchar(10), VPrBaleni varchar(50));

-- vydané zálohové faktury (RelTpFak 4) s vazbou položky na položku objednávky, jejich úhrady a daňové doklady k platbám (pInt)
create table FA (ID integer primary key, Cislo varchar(32), RelTpFak int, RefCM int, RefStr int, RefCin int, RelTpDph int, RelPK int, CisloZAK varchar(20),
  CmMnoz int, KcCelkem float default 0, CmCelkem float default 0, KcUplat float default 0, DatStorn datetime, TpStorn int default 0, RelStorn int,
  DatLikv datetime);
create table FApol (ID integer primary key, RefAg int, RefPol int, RelAgID int);
create table Uhrady (ID integer primary key, RelAgH int, RelIdH int, KcU float, CmU float, RefDD int, DatumU datetime);
create table pInt (ID integer primary key, Cislo varchar(32), RefCM int);
create table pIntpol (ID integer primary key, RefAg int, SText varchar(90), Kc float, KcDPH float, Cm float, CmDPH float, SDph bit default 0,
  RelSzDPH int, ProcentoDPH float, KcJedn float, CmJedn float, OrderFld int);

-- skladové doklady: příjemky, výdejky, výroba (hlavička + položky, uživatelské sloupce VPr* podle aplikace)
create table SKPP (ID integer primary key, Cislo varchar(32), Datum datetime, RelCR int, SText varchar(240), RefAD int, Firma varchar(255),
  Jmeno varchar(32), Ulice varchar(64), PSC varchar(15), Obec varchar(45), Pozn varchar(255), PoznInt varchar(255), Vyrizeno bit default 0, VPrObjCislo varchar(32));
create table SKPPpol (ID integer primary key, RefAg int, RefSKz int, Kod varchar(64), SText varchar(90), MJ varchar(10), Mnozstvi float,
  MJkoef float default 1, KcJedn float default 0, Sleva float default 0, RelSzDPH int default 0, SDPH bit default 0, CmJedn float default 0,
  VCislo varchar(50), DatExp datetime, Pozn varchar(90), RelAgID int, RefPol int, Prenes float default 0,
  VPrIdObjPol int, VPrPaleta int, VPrObsluha varchar(50), VPrMistr varchar(50), VPrObal varchar(90), VPrObalSarze varchar(50), VPrKontrVaha float, VPrOdpad float);
create table SKPV (ID integer primary key, Cislo varchar(32), Datum datetime, RelCR int, SText varchar(240), RefAD int, Firma varchar(255),
  Jmeno varchar(32), Ulice varchar(64), PSC varchar(15), Obec varchar(45), Pozn varchar(255), PoznInt varchar(255), VPrObjCislo varchar(32),
  Firma2 varchar(255), Jmeno2 varchar(32), Ulice2 varchar(64), PSC2 varchar(15), Obec2 varchar(45), RefZeme2 int);
create table SKPVpol (ID integer primary key, RefAg int, RefSKz int, Kod varchar(64), SText varchar(90), MJ varchar(10), Mnozstvi float,
  MJkoef float default 1, KcJedn float default 0, Sleva float default 0, RelSzDPH int default 0, SDPH bit default 0, CmJedn float default 0,
  VCislo varchar(50), DatExp datetime, Pozn varchar(90), RelAgID int, RefPol int, Prenes float default 0,
  VPrPaleta int, VPrObsluha varchar(50), VPrMistr varchar(50), VPrObal varchar(90), VPrObalSarze varchar(50), VPrKontrVaha float, VPrOdpad float);
create table SKMV (ID integer primary key, Cislo varchar(32), Datum datetime, RelTpVyr int default 1, RelCR int, SText varchar(48),
  Pozn varchar(255), PoznInt varchar(255));
-- řádek výrobku a pod ním řádky výrobního seznamu (RefVyrobek = ID řádku výrobku)
create table SKMVpol (ID integer primary key, RefAg int, RefSKz int, Kod varchar(64), SText varchar(90), MJ varchar(10), Mnozstvi float,
  VCislo varchar(50), DatExp datetime, Pozn varchar(90), RefVyrobek int,
  VPrPaleta int, VPrObsluha varchar(50), VPrMistr varchar(50), VPrObal varchar(90), VPrObalSarze varchar(50), VPrKontrVaha float, VPrOdpad float);

-- uživatelské agendy
create table VTbNastaveni (ID integer primary key, VPrKlic varchar(50), VPrHodnota varchar(255));
create table VTbPLUSUSR (ID integer primary key, VPrJmeno varchar(50), VPrHeslo varchar(50), VPrNFC varchar(30));
create table VTbPLUSOD (ID integer primary key, VPrDokladID int, VPrRelAgID int, VPrDatum datetime);
create table VTbPLUSODpol (ID integer primary key, RefAg int, VPrRadekID int, VPrSKzID int, VPrMnozstvi float, VPrVCislo varchar(50),
  VPrExpirace datetime, VPrCena float, VPrSDPH bit, VPrSleva float, VPrSazbaDPH int, VPrProcentoDPH float, VPrPozn varchar(90), VPrVlozil int);
-- přepravky (balné jednotky) řádků odložených dokladů: VPrIDradku = -ID řádku VTbPLUSODpol
create table VTbPREP (ID integer primary key, VPrCislo varchar(50));
create table VTbPREPpol (ID integer primary key, RefAg int, VPrIDradku int, VPrMnozstvi float, VPrVlozil varchar(50), VPrVlozeno datetime);
create table VTbRFID (ID integer primary key, VPrTID varchar(50), VPrNeplatny bit default 0, VPrSklad int, VPrID int);
create table VTbRFIDpol (ID integer primary key, RefAg int, VPrRelOP int, VPrRelAgId int, VPrRefPol int, VPrDatum datetime);
create table VTbBalni (ID integer primary key, VPrCisloBaliku varchar(50), VPrVytvoril varchar(50), VPrVytvoreno datetime, VPrUzavreni datetime,
  VPrVahaBrutto float default 0, VPrVahaNetto float default 0, VPrSirka float, VPrVyska float, VPrHloubka float, Pozn varchar(255), VPrUmisteni varchar(50),
  VPrCisloZasilky varchar(50), VPrDoklady varchar(255), VPrCislaDokladu varchar(255), VPrFirma2 varchar(255), VPrJmeno2 varchar(32), VPrUlice2 varchar(64),
  VPrPSC2 varchar(15), VPrObec2 varchar(45), RefVPrZeme2 int);
create table VTbBalniPol (ID integer primary key, RefAg int, VPrRefSKz int, VPrNazev varchar(90), VPrSText varchar(90), VPrMnozstvi float, VPrMJ varchar(10),
  VPrRelAgID int, VPrCisloDokladu varchar(32), VPrTypDokladu varchar(50), VPrRefAgRad int, VPrIDS varchar(64), VPrVCislo varchar(50), VPrVlozil varchar(50), VPrVlozeno datetime);
