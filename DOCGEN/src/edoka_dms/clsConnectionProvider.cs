namespace edoka_dms
{
  /// <summary>
  /// The document system's connection provider. DocGen only creates it; nothing calls a member.
  /// </summary>
  public class clsConnectionProvider
  {
  }
}
