using Model;
using NLog;
using NLog.Targets;
using System.Collections.Generic;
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
      NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(log, LogLevel.Info);
      string id = new DocGen(Conn).GenDocID(new clsDocData { UseEDOKA_Values = "TRUE", PartnerNr = "4711", Ersteller = "test" });
      Assert.Equal(22, id.Length);
      Assert.Equal("4711", Sql("select partnernr from dokument where dokumentid = @p0", id).Rows[0][0]);
      Assert.Contains(log.Logs, l => l.Contains(id));
    }

    [Fact]
    public void GenDocID_ohne_EDOKA_Werte_legt_nichts_an()
    {
      string anzahl = Sql("select count(*) from dokument").Rows[0][0].ToString();
      Assert.Equal("", new DocGen(Conn).GenDocID(new clsDocData { UseEDOKA_Values = "false", PartnerNr = "4711", Ersteller = "test" }));
      Assert.Equal(anzahl, Sql("select count(*) from dokument").Rows[0][0].ToString());
    }
  }
}
