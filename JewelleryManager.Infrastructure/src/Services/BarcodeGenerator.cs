using ZXing.OneD;
using ZXing.QrCode.Internal;

namespace JewelleryManager.Infrastructure.Services;

/// <summary>
/// Encodes tag payloads as barcode modules for the UI's bitmap renderer; the encoding is done by ZXing.Net.
/// </summary>
public static class BarcodeGenerator
{
    /// <summary>Code 128 modules, start to stop pattern: '1' is a dark module, '0' a light one.</summary>
    public static string GenerateCode128Modules(string text)
    {
        var modules = new Code128Writer().encode(text);
        return string.Concat(modules.Select(dark => dark ? '1' : '0'));
    }

    /// <summary>The QR code's square module matrix, read as [x, y]; true is a dark module.</summary>
    public static bool[,] GenerateQrMatrix(string payload)
    {
        var matrix = Encoder.encode(payload, ErrorCorrectionLevel.M).Matrix;
        var result = new bool[matrix.Width, matrix.Height];
        for (var x = 0; x < matrix.Width; x++)
        {
            for (var y = 0; y < matrix.Height; y++)
            {
                result[x, y] = matrix[x, y] == 1;
            }
        }

        return result;
    }
}
