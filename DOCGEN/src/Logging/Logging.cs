using NLog;

namespace Logging
{
  /// <summary>
  /// Writes through NLog; source and extra go along as event properties.
  /// </summary>
  public static class Logging
  {
    private static readonly Logger Logger = LogManager.GetLogger("DOCGEN");

    public static void Debug(string message, string source, string extra)
    {
      Logger.WithProperty("source", source).WithProperty("extra", extra).Debug(message);
    }

    public static void Error(string message, string source, string extra)
    {
      Logger.WithProperty("source", source).WithProperty("extra", extra).Error(message);
    }
  }

  /// <summary>
  /// The document log: which document was made, for which partner and by whom.
  /// </summary>
  public static class DocLog
  {
    private static readonly Logger Logger = LogManager.GetLogger("DocLog");

    public static void Info(string message, string source, string dokumentid, string partnernr, string ersteller)
    {
      Logger.Info("{source}: {message} {dokumentid} Partner {partnernr} Ersteller {ersteller}", source, message, dokumentid, partnernr, ersteller);
    }
  }
}
