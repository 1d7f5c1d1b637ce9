using System;
using TorteFen;
using Xunit;

namespace GarbeBex.Tests
{
    public class ImportResultTests
    {
        const string ResponsePack = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<rsp:responsePack version=""2.0"" id=""4711"" state=""ok"" programVersion=""13900.8 SQL"" ico=""12345678"" note=""""
 xmlns:rsp=""http://www.stormware.cz/schema/version_2/response.xsd""
 xmlns:rdc=""http://www.stormware.cz/schema/version_2/documentresponse.xsd""
 xmlns:pri=""http://www.stormware.cz/schema/version_2/prijemka.xsd"">
  <rsp:responsePackItem version=""2.0"" id=""P1"" state=""ok"">
    <pri:prijemkaResponse version=""2.0"" state=""ok"">
      <rdc:producedDetails>
        <rdc:id>512</rdc:id>
        <rdc:number>25PR0007</rdc:number>
      </rdc:producedDetails>
    </pri:prijemkaResponse>
  </rsp:responsePackItem>
  <rsp:responsePackItem version=""2.0"" id=""P2"" state=""error"">
    <pri:prijemkaResponse version=""2.0"" state=""error"">
      <rdc:importDetails>
        <rdc:detail>
          <rdc:state>warning</rdc:state>
          <rdc:errno>201</rdc:errno>
          <rdc:note>Nebyla nalezena cena.</rdc:note>
        </rdc:detail>
        <rdc:detail>
          <rdc:state>error</rdc:state>
          <rdc:errno>103</rdc:errno>
          <rdc:note>Zásoba nebyla nalezena.</rdc:note>
          <rdc:XPath>/dat:dataPack/dat:dataPackItem[2]/pri:prijemka/pri:prijemkaDetail/pri:prijemkaItem[1]</rdc:XPath>
        </rdc:detail>
      </rdc:importDetails>
    </pri:prijemkaResponse>
  </rsp:responsePackItem>
</rsp:responsePack>";

        [Fact]
        public void KazdaPolozkaMaSvujStavAPoznamku()
        {
            var vysledek = StavImportuListuDokladu.ReadFromXmlResult(ResponsePack);
            Assert.True(vysledek.IsHeaderStateOk, vysledek.HeaderErrorNote);
            Assert.Equal(2, vysledek.Count);
            Assert.False(vysledek.IsAllOk);

            var ok = vysledek["P1"];
            Assert.Equal(StavImportu.Ok, ok.stav);
            Assert.Equal(512, ok.dokladID);
            Assert.Equal("25PR0007", ok.dokladCislo);
            Assert.Equal("", ok.exception);

            var chyba = vysledek["P2"];
            Assert.Equal(StavImportu.Error, chyba.stav);
            Assert.Equal("Nebyla nalezena cena." + Environment.NewLine + "Zásoba nebyla nalezena." + Environment.NewLine, chyba.exception);

            // kořen s výchozím jmenným prostorem (jako vzor odpovědi)
            var sVychozim = StavImportuListuDokladu.ReadFromXmlResult(ResponsePack.Replace("<rsp:responsePack ", "<rsp:responsePack xmlns=\"http://www.stormware.cz/schema/version_2/response.xsd\" "));
            Assert.True(sVychozim.IsHeaderStateOk, sVychozim.HeaderErrorNote);
            Assert.Equal((StavImportu.Ok, StavImportu.Error), (sVychozim["P1"].stav, sVychozim["P2"].stav));
        }
    }
}
