/*
 * Decodes a Base64 string to bytes as a string extension.
 */
using System;

namespace Helper
{
  public static class EncodeExtensions
  {
    public static byte[] DecodeBase642ByteArray(this string base64)
    {
      return Convert.FromBase64String(base64);
    }
  }
}
