using System;

namespace JewelleryManager.UI.Printing;

/// <summary>
/// Comprehensive offline utility to convert numeric amounts into standard Indian number words
/// (Including Crores, Lakhs, Thousands) for printed GST invoices.
/// Supports decimal paise parts (e.g. ₹1,25,500.50 → "One Lakh Twenty Five Thousand Five Hundred Rupees and Fifty Paise Only").
/// </summary>
public static class NumberToWords
{
    private static readonly string[] Units = { "", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine", "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen", "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen" };
    private static readonly string[] Tens = { "", "", "Twenty", "Thirty", "Forty", "Fifty", "Sixty", "Seventy", "Eighty", "Ninety" };

    /// <summary>
    /// Converts total currency value into standard Indian units format
    /// (e.g. 125500.00 -> "One Lakh Twenty Five Thousand Five Hundred Rupees Only")
    /// </summary>
    public static string ConvertToIndianCurrencyWords(decimal amount)
    {
        // Rounds to whole paise first with decimal banker's rounding, so 0.995 carries into one
        // rupee rather than printing "One Hundred Paise".
        amount = Math.Round(amount, 2);
        if (amount == 0) return "Zero Rupees Only";
        // A negative amount, such as a refund, is the words of its size after "Minus".
        if (amount < 0) return "Minus " + ConvertToIndianCurrencyWords(-amount);

        long rupees = (long)Math.Floor(amount);
        int paise = (int)Math.Round((amount - rupees) * 100);

        // Trim drops the trailing space left when a lower group is empty, e.g. 100000 gives "One
        // Lakh " before trimming. An amount under one rupee, such as 0.50, reads "Zero Rupees".
        string words = rupees == 0 ? "Zero" : ConvertNumberToWords(rupees).Trim();
        words += " Rupees";

        if (paise > 0)
        {
            words += " and " + ConvertNumberToWords(paise).Trim() + " Paise";
        }

        words += " Only";
        return words;
    }

    private static string ConvertNumberToWords(long number)
    {
        if (number == 0) return "";
        if (number < 0) return "Minus " + ConvertNumberToWords(-number);

        // Indian grouping: 1 crore = 10,000,000 and 1 lakh = 100,000, so 12500000 reads "One Crore
        // Twenty Five Lakh". A quotient above 99 crore recurses into its own lakh and thousand
        // words.
        if ((number / 10000000) > 0)
            return ConvertNumberToWords(number / 10000000) + " Crore " + ConvertNumberToWords(number % 10000000);

        if ((number / 100000) > 0)
            return ConvertNumberToWords(number / 100000) + " Lakh " + ConvertNumberToWords(number % 100000);

        if ((number / 1000) > 0)
            return ConvertNumberToWords(number / 1000) + " Thousand " + ConvertNumberToWords(number % 1000);

        if ((number / 100) > 0)
            return ConvertNumberToWords(number / 100) + " Hundred " + ConvertNumberToWords(number % 100);

        if (number > 0)
        {
            // Values 1 to 19 have their own words; 20 to 99 join a tens word with an optional
            // unit, e.g. 45 gives "Forty Five".
            if (number < 20)
                return Units[number];
            return Tens[number / 10] + ((number % 10) > 0 ? " " + Units[(number % 10)] : "");
        }

        return "";
    }
}
