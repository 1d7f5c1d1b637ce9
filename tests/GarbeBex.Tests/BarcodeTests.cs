using System;
using TorteFen;
using Xunit;

namespace GarbeBex.Tests
{
    public class BarcodeTests
    {
        [Fact]
        public void Gs1128HibcAVazenyEan13DavajiSpravnaPole()
        {
            var bt = new BarcodeTools();

            // GS1-128 ze čtečky: (01) GTIN-14, (10) šarže ukončená FNC1 (GS), (17) expirace se dnem 00 = konec měsíce
            var gs1 = bt.parseGS1128("0108594001234561" + "10L2501" + (char)29 + "17260200");
            Assert.Equal(TypKodu.GS1128, gs1.typKodu);
            Assert.Equal("8594001234561", gs1.GTIN);
            Assert.Equal("L2501", gs1.batch);
            Assert.Equal("260200", gs1.expRead);
            Assert.Equal(new DateTime(2026, 2, 28), gs1.expiration);
            // závorkový zápis s ignoreBadExp: závorky nesmí zůstat v pevných polích
            var zav = bt.parseGS1128("(01)08594001234561(10)L2501", ignoreBadExp: true);
            Assert.Equal("8594001234561", zav.GTIN);
            Assert.Equal("L2501", zav.batch);

            // HIBC spojený: +LIC/produkt/MJ 5, /$$3 YYMMDD + šarže, kontrolní znak mod 43 (součet 271 % 43 = 13 = 'D')
            var hibc = bt.parseHIBC("+A123BJC5/$$3260630L2501D");
            Assert.Equal(TypKodu.HIBC, hibc.typKodu);
            Assert.Equal("A123BJC", hibc.GTIN);
            Assert.Equal(5, hibc.unitMeasure);
            Assert.Equal(new DateTime(2026, 6, 30), hibc.expiration);
            Assert.Equal("L2501", hibc.batch);
            Assert.Equal(1, hibc.count);
            Assert.Null(bt.parseHIBC("+A123BJC5/$$3260630L2501E")); // špatný kontrolní znak
            // sekundární /$$+3 YYMMDD + sériové číslo (součet 317 % 43 = 16 = 'G')
            var hibcSer = bt.parseHIBC("+A123BJC5/$$+3260630S123G");
            Assert.Equal(new DateTime(2026, 6, 30), hibcSer.expiration);
            Assert.Equal("S123", hibcSer.serial);

            // vážený EAN-13: 2 + 80123 (zboží) + 0 + 01250 g + kontrolní číslice 8
            const string ean = "2801230012508";
            Assert.True(BarcodeTools.isEAN(ean));
            Assert.Null(bt.parseGS1128(ean)); // EAN není GS1-128
            var vazeny = bt.parseWeightEAN13(ean);
            Assert.Equal(TypKodu.VazenyEAN13, vazeny.typKodu);
            Assert.Equal("280123xH", vazeny.GTIN);
            Assert.Equal(1.25, vazeny.netto, 6);

            // interní kód s desetinným množstvím (tečka i čárka) pod kulturou s desetinnou tečkou i pod češtinou
            var kultura = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                foreach (var k in new[] { "en-US", "cs-CZ" })
                {
                    System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(k);
                    Assert.Equal(1.5, bt.parseInternalCode("#8594001234561#1.5#L2501", "#").netto, 6);
                    Assert.Equal(2.25, bt.parseInternalCode("#8594001234561#2,25", "#").count, 6);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = kultura;
            }
        }
    }
}
