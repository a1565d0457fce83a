/*
 * Field ids for stream-engine admin command messages; AdminConsole maps the typed MNM_ field names
 * onto these numbers.
 */
namespace com.prideren.omne.ose {
public class OmneStreamEngineCmd {
  public const int OM_DICT_OMNESTREAMENGINE = 53001;
  public const int OM_DICT_GENERIC_PARAMETER = 53002;
  public const int OM_DICT_FILE_NAME = 53003;
  public const int OM_DICT_INDEX_FIELD = 53005;
  public const int OM_DICT_REPORT_TYPE = 20001;
}
}
