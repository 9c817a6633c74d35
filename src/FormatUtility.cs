using System.Collections.ObjectModel;
using System.Text;

namespace RENSAREN.Platform.Operations.Common;

/// <summary>
/// Formatting helpers for sizes, percentages and collections. The N0, N2 and P2 formats follow the
/// current culture, so separators and the percent sign vary by locale.
/// </summary>
public static class FormatUtility
{
    private const ulong KB = 1024;
    private const ulong MB = 1024 * 1024;
    private const ulong GB = 1024 * 1024 * 1024;
    /// <summary>
    /// The ulong cast makes the product evaluate in 64 bits. 1024^4 does not fit in an int, so the
    /// constant would not compile without it.
    /// </summary>
    private const ulong TB = (ulong)1024 * 1024 * 1024 * 1024;
    private const ulong PB = (ulong)1024 * 1024 * 1024 * 1024 * 1024;

    /// <summary>
    /// Uses the largest binary unit that is not above the value, with two decimals. For example,
    /// 1536 gives "1.50 KB", 1048576 gives "1.00 MB", and 1023 stays "1,023 B".
    /// </summary>
    public static string AutoFormatMemory(ulong value)
    {
        string result = value.ToString("N0");

        if (value >= PB)
        {
            result = ((double)value / PB).ToString("N2") + " PB";
        }
        else if (value >= TB)
        {
            result = ((double)value / TB).ToString("N2") + " TB";
        }
        else if (value >= GB)
        {
            result = ((double)value / GB).ToString("N2") + " GB";
        }
        else if (value >= MB)
        {
            result = ((double)value / MB).ToString("N2") + " MB";
        }
        else if (value >= KB)
        {
            result = ((double)value / KB).ToString("N2") + " KB";
        }
        else
        {
            result = value.ToString("N0") + " B";
        }

        return result;
    }

    /// <summary>
    /// A total of zero gives "N/A" instead of a division by zero.
    /// </summary>
    public static string UsedPercentage(ulong used, ulong total)
    {
        string result = "N/A";
        if (total == 0)
        {
            result = "N/A";
        }
        else
        {
            result = UsagePercentage(used, total);
        }

        return result;
    }

    /// <summary>
    /// Dividing doubles by zero yields Infinity or NaN instead of throwing, so zero is checked
    /// explicitly.
    /// </summary>
    public static string UsagePercentage(double used, double total)
    {
        if (total == 0)
        {
            return "N/A";
        }

        return AutoFormatPercentage(used / total);
    }

    public static string AutoFormatPercentage(double value)
    {
        // P2 multiplies by 100, so 0.256 becomes about "25.60 %", with spacing set by culture.
        return value.ToString("P2");
    }

    /// <summary>
    /// Output looks like {1, "a", 'b'}. A null or empty collection gives an empty string with no
    /// braces.
    /// </summary>
    public static string AutoFormatCollection<T>(Collection<T> collection)
    {
        StringBuilder sb = new StringBuilder();
        if (collection is not null && collection.Count > 0)
        {
            sb.Append("{");
        }
        foreach (var item in collection ?? new Collection<T>())
        {
            // if the item is a string, then we need to enclose it in double quotes
            if (item is string)
            {
                sb.Append("\"");
            }
            // if the item is a char, then we need to enclose it in single quotes
            if (item is char)
            {
                sb.Append("'");
            }
            sb.Append(item.ToString());
            // if the item is a string, then we need to enclose it in double quotes
            if (item is string)
            {
                sb.Append("\"");
            }
            // if the item is a char, then we need to enclose it in single quotes
            if (item is char)
            {
                sb.Append("'");
            }
            sb.Append(", ");
        }
        if (collection is not null && collection.Count > 0)
        {
            // Drops the ", " written after the last item. Count > 0 guarantees at least one item
            // was appended.
            sb.Length -= 2;
            sb.Append("}");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Produces the same format as the Collection&lt;T&gt; overload.
    /// </summary>
    public static string AutoFormatCollection<T>(IList<T> collection)
    {
        StringBuilder sb = new StringBuilder();
        if (collection is not null && collection.Count > 0)
        {
            sb.Append("{");
        }
        foreach (var item in collection ?? new List<T>())
        {
            // if the item is a string, then we need to enclose it in double quotes
            if (item is string)
            {
                sb.Append("\"");
            }
            // if the item is a char, then we need to enclose it in single quotes
            if (item is char)
            {
                sb.Append("'");
            }
            sb.Append(item.ToString());
            // if the item is a string, then we need to enclose it in double quotes
            if (item is string)
            {
                sb.Append("\"");
            }
            // if the item is a char, then we need to enclose it in single quotes
            if (item is char)
            {
                sb.Append("'");
            }
            sb.Append(", ");
        }
        if (collection is not null && collection.Count > 0)
        {
            sb.Length -= 2;
            sb.Append("}");
        }

        return sb.ToString();
    }
}
