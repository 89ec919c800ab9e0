/*
 * Encodes text as a QR code PNG through QRCoder and keeps the bytes for ImageAsString, which
 * returns them as Base64; before Generate runs, it encodes a zero-length array.
 */
using System;
using QRCoder;

namespace EZCommon
{
    public class EzBarcode
    {
        private byte[] _aImage = new byte[0];

        public void Generate(string sText)
        {
            using (QRCodeGenerator Generator = new QRCodeGenerator())
            using (QRCodeData Data = Generator.CreateQrCode(sText, QRCodeGenerator.ECCLevel.Q))
            {
                // Replaces any earlier image; 4 is the pixel size of each module.
                _aImage = new PngByteQRCode(Data).GetGraphic(4);
            }
        }

        public string ImageAsString()
        {
            return Convert.ToBase64String(_aImage);
        }
    }
}
