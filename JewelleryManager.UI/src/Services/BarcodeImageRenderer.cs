using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JewelleryManager.Infrastructure.Services;

namespace JewelleryManager.UI.Services;

/// <summary>
/// Renders 1D (Code-128) and 2D (QR) barcodes into scannable <see cref="BitmapSource"/> objects
/// ready for placement on print labels, tag cards, and invoices.
/// </summary>
public static class BarcodeImageRenderer
{
    /// <summary>
    /// Renders a high-contrast Code-128 barcode as a scannable WPF bitmap.
    /// </summary>
    /// <param name="text">Textual barcode payload (e.g. jewellery tag number).</param>
    /// <param name="targetWidth">Final horizontal width in physical pixels.</param>
    /// <param name="targetHeight">Final vertical height in physical pixels.</param>
    /// <param name="dpi">Output resolution mapping (defaults to 96 screen DPI).</param>
    /// <returns>Frozen <see cref="BitmapSource"/> ready for XAML display or bitmap export.</returns>
    public static BitmapSource GenerateCode128Bitmap(string text, int targetWidth = 300, int targetHeight = 90, double dpi = 96.0)
    {
        // Each pattern character is one module, and '1' marks a dark module.
        var pattern = BarcodeGenerator.GenerateCode128Modules(text);
        var modules = pattern.Length;
        
        // Ensure valid target dimensions
        int width = Math.Max(targetWidth, modules * 2); 
        int height = Math.Max(20, targetHeight);

        var wb = new WriteableBitmap(width, height, dpi, dpi, PixelFormats.Bgr32, null);
        int[] pixels = new int[width * height];
        
        // Bgr32 ignores the top byte, so all ones gives white and zero gives black.
        int white = unchecked((int)0xFFFFFFFF);
        int black = 0;

        // Initialize full white background
        for (int i = 0; i < pixels.Length; i++) pixels[i] = white;

        // The module width can be fractional. With 300 px and 110 modules it is about 2.727, so
        // module 0 covers x 0–1 and module 1 covers x 2–4. One module's end equals the next one's
        // start, so bars never overlap or leave gaps.
        double moduleWidth = (double)width / modules;

        for (int i = 0; i < modules; i++)
        {
            if (pattern[i] == '1')
            {
                int startX = (int)(i * moduleWidth);
                int endX = (int)((i + 1) * moduleWidth);
                // This guards against floating-point rounding on the last module pushing past the
                // bitmap edge.
                if (endX > width) endX = width;

                for (int y = 0; y < height; y++)
                {
                    int rowStart = y * width;
                    for (int x = startX; x < endX; x++)
                    {
                        pixels[rowStart + x] = black;
                    }
                }
            }
        }

        // The stride is 4 bytes per Bgr32 pixel times the width.
        wb.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
        // Once frozen, the bitmap is read-only and can be used from other threads.
        wb.Freeze();
        return wb;
    }

    /// <summary>
    /// Renders a high-contrast QR Code as a scannable WPF bitmap.
    /// </summary>
    /// <param name="payload">String payload mapping (e.g. compact tag payload string).</param>
    /// <param name="targetPixelSize">Target pixel width/height of the final QR code.</param>
    /// <returns>Frozen <see cref="BitmapSource"/> ready for XAML display or bitmap export.</returns>
    public static BitmapSource GenerateQrBitmap(string payload, int targetPixelSize = 150)
    {
        var matrix = BarcodeGenerator.GenerateQrMatrix(payload);
        var modCount = matrix.GetLength(0);

        // Add quiet zone (2 modules) around all borders
        int quietZone = 2;
        int totalModules = modCount + (quietZone * 2);
        
        // Calculate pixel scale multiplier
        int pixelScale = Math.Max(2, targetPixelSize / totalModules);
        int actualSize = totalModules * pixelScale;

        var wb = new WriteableBitmap(actualSize, actualSize, 96.0, 96.0, PixelFormats.Bgr32, null);
        int[] pixels = new int[actualSize * actualSize];
        
        int white = unchecked((int)0xFFFFFFFF);
        int black = 0;

        // Initialize full white quiet zone background
        for (int i = 0; i < pixels.Length; i++) pixels[i] = white;

        for (int y = 0; y < modCount; y++)
        {
            for (int x = 0; x < modCount; x++)
            {
                // The matrix is read as [column, row], and it is assumed square because only
                // dimension 0 is measured.
                if (matrix[x, y])
                {
                    // Draw module rectangle mapped to custom scaling (NO ANTI-ALIASING)
                    int startX = (x + quietZone) * pixelScale;
                    int startY = (y + quietZone) * pixelScale;

                    // A whole-number scale keeps every module edge on a pixel boundary, so the
                    // edges stay sharp with no grey pixels.
                    for (int py = startY; py < startY + pixelScale; py++)
                    {
                        int rowStart = py * actualSize;
                        for (int px = startX; px < startX + pixelScale; px++)
                        {
                            pixels[rowStart + px] = black;
                        }
                    }
                }
            }
        }

        wb.WritePixels(new Int32Rect(0, 0, actualSize, actualSize), pixels, actualSize * 4, 0);
        wb.Freeze();
        return wb;
    }
}
