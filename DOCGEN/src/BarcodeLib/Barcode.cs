/*
 * Both public methods build the bare code bitmap with ZXing and hand it to Beschriften.
 * Beschriften measures the caption in the requested font, lays the code and caption out on a new
 * white canvas, and rotates the finished image.
 */
using System.Drawing;
using ZXing;
using ZXing.Common;

namespace BarcodeLib
{
  /// <summary>
  /// Draws barcodes with ZXing.Net and writes their text beside them: "Top", "Right", or below
  /// for any other text position.
  /// </summary>
  public class Barcode
  {
    /// <summary>
    /// Interleaved 2 of 5 of the digits in data; I2of5C adds the mod-10 check digit.
    /// </summary>
    public Image Get_LinerBarcode(Barcoded.Symbology symbology, string data, string text, string textposition, string font, int fontsize, int drehung)
    {
      if (symbology == Barcoded.Symbology.I2of5C)
      {
        // Weights run 3, 1, 3, … from the rightmost digit. For example, "1234" gives 4·3 + 3·1 +
        // 2·3 + 1·1 = 22, so the check digit is (10 − 2) % 10 = 8 and "12348" is encoded. The
        // outer % 10 turns a sum ending in 0 into check digit 0.
        int summe = 0;
        for (int i = 0; i < data.Length; i++)
        {
          summe += (data[data.Length - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
        }
        data += ((10 - summe % 10) % 10).ToString();
      }
      BarcodeWriter writer = new BarcodeWriter { Format = BarcodeFormat.ITF, Options = new EncodingOptions { Width = 400, Height = 60, Margin = 10, PureBarcode = true } };
      return Beschriften(writer.Write(data), text, textposition, font, fontsize, drehung);
    }

    public Image Get_Datamatrix(DataMatrix.net.DmtxScheme scheme, string content, int modulgroesse, int rand, int drehung, string textposition, string text, string font, int fontsize)
    {
      BarcodeWriter writer = new BarcodeWriter { Format = BarcodeFormat.DATA_MATRIX };
      // A first encode with default options only yields the module grid. The output size can then
      // be set to modules times modulgroesse pixels before the real Write; for example, 16×16
      // modules at 4 give 64×64.
      BitMatrix matrix = writer.Encode(content);
      writer.Options = new EncodingOptions { Width = matrix.Width * modulgroesse, Height = matrix.Height * modulgroesse, Margin = rand };
      return Beschriften(writer.Write(content), text, textposition, font, fontsize, drehung);
    }

    private static Image Beschriften(Bitmap code, string text, string textposition, string font, int fontsize, int drehung)
    {
      bool rechts = textposition == "Right";
      bool oben = textposition == "Top";
      using (Font schrift = new Font(font, fontsize))
      {
        SizeF groesse;
        using (Graphics messen = Graphics.FromImage(code))
        {
          groesse = messen.MeasureString(text, schrift);
        }
        // Only "Right" puts the caption beside the code. Every other position, "Top" included,
        // stacks the two, so the canvas width is the larger of the two widths.
        Bitmap bild = rechts ? new Bitmap(code.Width + (int)groesse.Width, System.Math.Max(code.Height, (int)groesse.Height)) : new Bitmap(System.Math.Max(code.Width, (int)groesse.Width), code.Height + (int)groesse.Height);
        using (Graphics g = Graphics.FromImage(bild))
        {
          g.Clear(Color.White);
          g.DrawImage(code, 0, oben ? (int)groesse.Height : 0, code.Width, code.Height);
          g.DrawString(text, schrift, Brushes.Black, rechts ? code.Width : 0, rechts || oben ? 0 : code.Height);
        }
        // RotateFlipType values 0 to 3 are clockwise turns of 0, 90, 180 and 270 degrees. For
        // example, 270 gives 3, and angles between steps round down, so 100 gives a 90 degree
        // turn.
        bild.RotateFlip((RotateFlipType)(drehung / 90 % 4));
        return bild;
      }
    }
  }
}
