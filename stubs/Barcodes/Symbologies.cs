// Stand-ins for the enums of the barcode packages Barcoded and DataMatrix.net, which are not
// served. BarcodeLib.Barcode draws the codes with ZXing.Net.
namespace Barcoded
{
  public enum Symbology { I2of5, I2of5C }
}

namespace DataMatrix.net
{
  public enum DmtxScheme { DmtxSchemeAscii }
}
