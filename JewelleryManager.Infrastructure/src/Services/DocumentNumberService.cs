using Dapper;
using JewelleryManager.Domain.Interfaces;
using JewelleryManager.Infrastructure.Database;
using System.Data;
using System.Text.RegularExpressions;

namespace JewelleryManager.Infrastructure.Services;

public class DocumentNumberService
{
    private readonly IDbConnectionFactory _connectionFactory;
    private readonly ISettingsRepository _settingsRepository;

    public DocumentNumberService(IDbConnectionFactory connectionFactory, ISettingsRepository settingsRepository)
    {
        _connectionFactory = connectionFactory;
        _settingsRepository = settingsRepository;
    }

    /// <summary>
    /// Parses a format template containing tokens <c>{YYYY}</c>, <c>{YY}</c>, <c>{MM}</c>,
    /// <c>{FY}</c>, <c>{FYYY}</c>, and <c>{NUM:N}</c> (where N is zero-padding width) and
    /// returns a sample output string using today's date and the supplied sequence number.
    /// </summary>
    public static string FormatSample(string template, int sequence = 1)
    {
        // A blank template produces a sample such as "DOC-0001" rather than an empty string.
        if (string.IsNullOrWhiteSpace(template))
            return $"DOC-{sequence:D4}";

        // Substitute date tokens first
        var today = DateTime.Today;
        var yearStr = today.Year.ToString();
        var yy = (today.Year % 100).ToString("D2");
        var monthStr = today.Month.ToString("D2");
        var fyStartYear = today.Month >= 4 ? today.Year : today.Year - 1;
        var fyEndYear = (fyStartYear + 1) % 100;
        var fyShort = $"{(fyStartYear % 100):D2}-{fyEndYear:D2}";
        var fyLong = $"{fyStartYear}-{fyEndYear:D2}";

        var result = template
            .Replace("{YYYY}", yearStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{YEAR}", yearStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{YY}", yy, StringComparison.OrdinalIgnoreCase)
            .Replace("{MM}", monthStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{MONTH}", monthStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{FY}", fyShort, StringComparison.OrdinalIgnoreCase)
            .Replace("{FYYY}", fyLong, StringComparison.OrdinalIgnoreCase);

        var numMatch = Regex.Match(result, @"\{NUM(?::(\d+))?\}", RegexOptions.IgnoreCase);
        if (numMatch.Success)
        {
            var numDigits = 4;
            if (numMatch.Groups[1].Success && int.TryParse(numMatch.Groups[1].Value, out int parsedDigits) && parsedDigits > 0)
                numDigits = parsedDigits;

            // Only the first {NUM} token is replaced by the padded sequence. Any later {NUM}
            // tokens are left in the output as written.
            result = result.Substring(0, numMatch.Index)
                + sequence.ToString(new string('0', numDigits))
                + result.Substring(numMatch.Index + numMatch.Length);
        }
        else
        {
            if (!result.EndsWith("-") && !result.EndsWith("/"))
                result += "-";
            result += sequence.ToString("D4");
        }

        return result;
    }

    /// <summary>
    /// Generates the next document number based on the user-defined format string in settings.
    /// Supports tokens: <c>{YYYY}</c>, <c>{YY}</c>, <c>{MM}</c>, <c>{FY}</c>, <c>{FYYY}</c>, and <c>{NUM:N}</c>.
    /// Given a transaction, the last number is read through it, so rows it has inserted count.
    /// </summary>
    public async Task<string> GenerateNextNumberAsync(string tableName, string columnName, string settingKey, string defaultTemplate, IDbTransaction? transaction = null)
    {
        var formatString = await _settingsRepository.GetValueAsync(settingKey) ?? defaultTemplate;
        if (string.IsNullOrWhiteSpace(formatString))
            formatString = defaultTemplate;

        // Evaluate date/financial year tokens
        var today = DateTime.Today;
        var yearStr = today.Year.ToString();
        var yy = (today.Year % 100).ToString("D2");
        var monthStr = today.Month.ToString("D2");
        // The financial year starts in April, so January to March belong to the previous year. On
        // 2026-02-10 the start year is 2025, giving {FY} "25-26" and {FYYY} "2025-26". From
        // 2026-04-01 onward they become "26-27" and "2026-27".
        var fyStartYear = today.Month >= 4 ? today.Year : today.Year - 1;
        // The end year is kept to two digits, so a start year of 2099 yields "99-00".
        var fyEndYear = (fyStartYear + 1) % 100;
        var fyShort = $"{(fyStartYear % 100):D2}-{fyEndYear:D2}"; // e.g., 25-26
        var fyLong = $"{fyStartYear}-{fyEndYear:D2}";             // e.g., 2025-26

        // {YYYY} is replaced before {YY} so that a four-digit year token is not consumed as {YY}
        // followed by "YY}".
        string basePattern = formatString
            .Replace("{YYYY}", yearStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{YEAR}", yearStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{YY}", yy, StringComparison.OrdinalIgnoreCase)
            .Replace("{MM}", monthStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{MONTH}", monthStr, StringComparison.OrdinalIgnoreCase)
            .Replace("{FY}", fyShort, StringComparison.OrdinalIgnoreCase)
            .Replace("{FYYY}", fyLong, StringComparison.OrdinalIgnoreCase);

        // Parse NUM pattern {NUM:N} for zero padding width
        var match = Regex.Match(basePattern, @"\{NUM(?::(\d+))?\}", RegexOptions.IgnoreCase);
        int numDigits = 4;
        string prefix = basePattern;
        string suffix = "";

        if (match.Success)
        {
            // A width that is missing, zero, or not parseable falls back to 4 digits.
            if (match.Groups[1].Success && int.TryParse(match.Groups[1].Value, out int parsedDigits) && parsedDigits > 0)
            {
                numDigits = parsedDigits;
            }

            prefix = basePattern.Substring(0, match.Index);
            suffix = basePattern.Substring(match.Index + match.Length);
        }
        else
        {
            // Ensure a trailing separator for the sequence by default
            if (!prefix.EndsWith("-") && !prefix.EndsWith("/"))
            {
                prefix = prefix + "-";
            }
        }

        using var ownConnection = transaction == null ? _connectionFactory.CreateConnection() : null;
        var connection = transaction?.Connection ?? ownConnection!;

        // Find the most recent number matching this prefix (works even if the suffix contains digits)
        var table = QuoteIdentifier(tableName);
        var column = QuoteIdentifier(columnName);
        // This query picks the most recently inserted row by Id, not the highest sequence number.
        // Any prefix change, such as a new month or financial year, finds no match and restarts
        // the sequence at 1.
        var sql = $"SELECT {column} FROM {table} WHERE {column} LIKE @Prefix ORDER BY Id DESC LIMIT 1;";
        var lastNumber = await connection.ExecuteScalarAsync<string>(sql, new { Prefix = prefix + "%" }, transaction);

        int nextSeq = 1;

        // LIKE treats "%" and "_" in the prefix as wildcards, so the match is checked again with
        // an exact ordinal StartsWith.
        if (!string.IsNullOrEmpty(lastNumber) && lastNumber.StartsWith(prefix))
        {
            // The remainder after the prefix contains the sequence, followed by any suffix
            var remainder = lastNumber.Substring(prefix.Length);

            if (!string.IsNullOrEmpty(suffix) && remainder.EndsWith(suffix))
            {
                remainder = remainder.Substring(0, remainder.Length - suffix.Length);
            }

            // If the remainder is not a plain integer, for example because the suffix differs, the
            // sequence starts over at 1.
            if (int.TryParse(remainder, out int lastSeq))
            {
                nextSeq = lastSeq + 1;
            }
        }

        // The padding sets a minimum width and never truncates. With "INV/{FY}/{NUM:5}", after
        // "INV/25-26/00041" this returns "INV/25-26/00042", and after 99999 it returns "100000".
        return prefix + nextSeq.ToString(new string('0', numDigits)) + suffix;
    }

    /// <summary>
    /// Embedded double quotes are doubled so the whole name stays a single SQLite identifier. A
    /// null name becomes the empty identifier "".
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "\"" + (name ?? string.Empty).Replace("\"", "\"\"") + "\"";
    }
}
