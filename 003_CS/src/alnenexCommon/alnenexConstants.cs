/*
 * Converts a property dictionary to and from a compressed Base64 JSON string, and holds
 * connection, scanner broadcast and configuration constants.
 */
using Newtonsoft.Json;
using TorteFen;

public static class alnenexConstants
{
  /// <summary>
  /// Reverses GetStringFromProperties by decompressing the Base64 text and then deserializing the
  /// JSON into the dictionary.
  /// </summary>
  public static alnenexXmlDictionary<string, object> GetPropertiesFromString (string AData)
  {
    return JsonConvert.DeserializeObject<alnenexXmlDictionary<string, object>> (AData.DecompressFromBase64 ());
  }

  public static string GetStringFromProperties (alnenexXmlDictionary<string, object> AProperties)
  {
    return JsonConvert.SerializeObject (AProperties).CompressToBase64 ();
  }

  public const string XGATE_DEMO_SERVER = "demo.xgate.example";
  public const int    XGATE_DEFAULT_PORT = 3900;
  public const string CW_BARCODE_PACKAGE_NAME = "com.rscja.scanner";
  public const string CW_BARCODE_DEFAULT_BROADCAST_NAME = "com.scanner.broadcast";
  public const string CW_RFID_DEFAULT_BROADCAST_NAME = "android.intent.action.scanner.RFID";
  public const string CW_DEFAULT_BROADCAST_KEY = "data";
  public const string DEFAULT_CONFIG_DEVICE = "-Výchozí-";

}
