/*
 * Runs DocGen against a database connection and the brief.docx template. GenDocID must add a
 * dokument row and log its id only when UseEDOKA_Values is TRUE. generate_serienbrief must fill
 * the template from clsDocValue entries and place the barcodes, the signature image and the
 * Faktura image. When ohne_unterschrift is set, it must leave the signer's name and function out.
 * Each test builds its input directly and checks the database or the generated file through the
 * helpers imported from Hilfe.
 */
using Model;
using NLog;
using NLog.Targets;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static DOCGEN.Tests.Hilfe;

namespace DOCGEN.Tests
{
  public class DocGenTests
  {
    [Fact]
    public void GenDocID_legt_Dokument_an_und_protokolliert()
    {
      MemoryTarget log = new MemoryTarget { Layout = "${message}" };
      // Routes Info and higher levels to an in-memory target that renders only the message text,
      // so the test can search the logged lines for the new id.
      LogManager.Setup().LoadConfiguration(c => c.ForLogger(LogLevel.Info).WriteTo(log));
      string id = new DocGen(Conn).GenDocID(new clsDocData { UseEDOKA_Values = "TRUE", PartnerNr = "4712", Ersteller = "test" });
      // The expected shape is six capital letters followed by sixteen digits, which is also the
      // shape of the id that the letter tests below pass in.
      Assert.Matches("^[A-Z]{6}[0-9]{16}$", id);
      Assert.Equal("4712", Sql("select partnernr from dokument where dokumentid = @p0", id).Rows[0][0]);
      Assert.Contains(log.Logs, l => l.Contains(id));
    }

    [Fact]
    public void GenDocID_ohne_EDOKA_Werte_legt_nichts_an()
    {
      Assert.Equal("", new DocGen(Conn).GenDocID(new clsDocData { UseEDOKA_Values = "false", PartnerNr = "ohne", Ersteller = "test" }));
      Assert.Equal("0", Sql("select count(*) from dokument where partnernr = 'ohne'").Rows[0][0]);
    }

    private static serienbrief Brief(params clsDocValue[] werte)
    {
      return new serienbrief { DocValues = new List<clsDocValue>(werte), barcode_fontsize = "10", barcode_font = "Arial", barcode_height = 30, barcode_width = 150 };
    }

    [Fact]
    public void Serienbrief_fuellt_Vorlage_mit_Barcode_Unterschrift_und_Faktura()
    {
      serienbrief sb = Brief(Wert("TGEDKName", "", "", "Muster"), Wert("TGEDKVornameNameLinksB99", "", "", "Hans Muster"), Wert("TGEDKFunktionLinksB99", "", "", "Direktor"));
      sb.vertrag = 1;
      sb.faksimile_unterschrfit = "True";
      sb.img_unterschriftlinks = Bild();
      sb.img_faktura = Bild();
      string brief = new DocGen(Conn).generate_serienbrief(Vorlage("brief.docx"), sb, "DOCGEN0000000000001234", "", "");
      Assert.Contains("Sehr geehrte Muster,", Absaetze(brief));
      Assert.Contains("Hans MusterDirektor", Absaetze(brief));
      Assert.Equal(1, Bilder(brief, "Hans Muster"));
      Assert.Equal(4, Bilder(brief, ""));
      // The generated letter must hold four barcodes, all carrying this same value.
      Assert.Equal(Enumerable.Repeat("00000000012348", 4), Barcodes(brief));
    }

    [Fact]
    public void Serienbrief_ohne_Unterschrift_hat_keine_Namen()
    {
      serienbrief sb = Brief(Wert("TGEDKVornameNameLinksB99", "", "", "Hans Muster"), Wert("TGEDKFunktionLinksB99", "", "", "Direktor"));
      sb.ohne_unterschrift = "True";
      string brief = new DocGen(Conn).generate_serienbrief(Vorlage("brief.docx"), sb, "DOCGEN0000000000001234", "", "");
      Assert.DoesNotContain(Absaetze(brief), a => a.Contains("Hans") || a.Contains("Direktor"));
    }
  }
}
