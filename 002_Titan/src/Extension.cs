/*
 * Loose conversion helpers used as extension methods. The parsers turn strings into decimal, int,
 * bool and date values, giving 0, false or DateTime.MinValue instead of throwing. Reflection
 * copiers fill an object's simple-typed properties from a DataRow or another object. The rest
 * format a signed duration and read and write string dictionaries as pipe-and-tilde text, where
 * ToInt builds on ToDecimal and Serialize strips the delimiters that Deserialize splits on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

public static class Extension
{
    public static string ToStringShort(this object iObject, int length)
    {
        return ToStringShort(iObject, length, string.Empty);
    }

    /// <summary>
    /// The suffix is added only when text is cut, e.g. "Barcode" with length 4 and "..." gives
    /// "Barc..."; a null object yields an empty string through the catch.
    /// </summary>
    public static string ToStringShort(this object iObject, int length, string surfix)
    {
        string result = string.Empty;
        try
        {
            result = iObject.ToString();
            result = result.Length > length ? result.Substring(0, length) + surfix : result;
        }
        catch { };
        return result;
    }


    public static decimal ToDecimal(this string sValue)
    {
        decimal result = 0;
        try
        {
            if (!string.IsNullOrEmpty(sValue))
            {
                string decSep = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                bool minus = sValue.StartsWith("-");

                // Both '.' and ',' become the culture's decimal separator, so input parses the
                // same under any culture.
                sValue = sValue.Replace(".", decSep).Replace(",", decSep);

                if (sValue.Contains(decSep))
                {
                    string[] toClear = sValue.TrimStart(decSep[0]).TrimStart(decSep[0]).Split(decSep[0]);
                    // With several separators all but the last are dropped as thousands marks:
                    // with '.' as separator, "1.234,56" becomes "1.234.56", splits into three
                    // parts and is rebuilt as "1234.56".
                    if (toClear.Length > 2)
                    {
                        sValue = string.Empty;
                        for (int i = 0; i < toClear.Length; i++)
                        {
                            if (i == toClear.Length - 1)
                                sValue = sValue + decSep + toClear[i];
                            else sValue += toClear[i];
                        }
                    }
                }

                // Strips every character but digits and the separator, the minus sign included,
                // which is why the sign was read earlier and is reapplied after parsing; text that
                // still fails to parse gives 0.
                sValue = Regex.Replace(sValue, @"([^\d\" + decSep + @"]){1}", "");
                decimal.TryParse(sValue, out result);

                if (minus)
                    result *= -1;
            }
        }
        catch { }
        return result;
    }

    public static bool ToBoolean(this string sValue)
    {
        // Case and spaces are ignored; null, empty and any text not listed give false.
        sValue = (sValue ?? string.Empty).ToLower().Replace(" ", "");

        return !string.IsNullOrEmpty(sValue) && (sValue == "1" || sValue == "yes" || sValue == "áno" || sValue == "ano" || sValue == "true");
    }

    public static int ToInt(this string sValue)
    {
        int result = 0;
        try
        {
            if (!string.IsNullOrEmpty(sValue))
                result = Convert.ToInt32(Math.Round(sValue.ToDecimal(), 0));
        }
        catch { }
        return result;
    }

    public static DateTime ToDateTime(this string sValue)
    {
        DateTime result = DateTime.MinValue;
        try
        {
            if (!string.IsNullOrEmpty(sValue))
            {
                // The failed TryParse has set result to DateTime.MinValue, which is returned if no
                // pattern below matches or builds a valid date.
                if (!DateTime.TryParse(sValue, out result))
                {
                    // Groups are day, month, year, hour, minute, second, millisecond. The
                    // unescaped '.' accepts any separator character, and the patterns are
                    // unanchored. The longest is tried first because each shorter pattern also
                    // matches longer text.
                    Regex reDate1 = new Regex(@"(\d{2,2}).(\d{2,2}).(\d{4,4}) (\d{2,2}):(\d{2,2}):(\d{2,2}).(\d{3,3})", RegexOptions.IgnoreCase);
                    Regex reDate2 = new Regex(@"(\d{2,2}).(\d{2,2}).(\d{4,4}) (\d{2,2}):(\d{2,2}):(\d{2,2})", RegexOptions.IgnoreCase);
                    Regex reDate3 = new Regex(@"(\d{2,2}).(\d{2,2}).(\d{4,4}) (\d{2,2}):(\d{2,2})", RegexOptions.IgnoreCase);
                    Regex reDate4 = new Regex(@"(\d{2,2}).(\d{2,2}).(\d{4,4})", RegexOptions.IgnoreCase);

                    var m = reDate1.Match(sValue);
                    if (m.Success)
                    {
                        result = new DateTime(Convert.ToInt32(m.Groups[3].Value), Convert.ToInt32(m.Groups[2].Value), Convert.ToInt32(m.Groups[1].Value), Convert.ToInt32(m.Groups[4].Value), Convert.ToInt32(m.Groups[5].Value), Convert.ToInt32(m.Groups[6].Value), Convert.ToInt32(m.Groups[7].Value));
                        return result;
                    }
                    m = reDate2.Match(sValue);
                    if (m.Success)
                    {
                        result = new DateTime(Convert.ToInt32(m.Groups[3].Value), Convert.ToInt32(m.Groups[2].Value), Convert.ToInt32(m.Groups[1].Value), Convert.ToInt32(m.Groups[4].Value), Convert.ToInt32(m.Groups[5].Value), Convert.ToInt32(m.Groups[6].Value));
                        return result;
                    }
                    m = reDate3.Match(sValue);
                    if (m.Success)
                    {
                        result = new DateTime(Convert.ToInt32(m.Groups[3].Value), Convert.ToInt32(m.Groups[2].Value), Convert.ToInt32(m.Groups[1].Value), Convert.ToInt32(m.Groups[4].Value), Convert.ToInt32(m.Groups[5].Value), 0);
                        return result;
                    }
                    m = reDate4.Match(sValue);
                    if (m.Success)
                    {
                        result = new DateTime(Convert.ToInt32(m.Groups[3].Value), Convert.ToInt32(m.Groups[2].Value), Convert.ToInt32(m.Groups[1].Value), 0, 0, 0);
                        return result;
                    }
                }
            }
        }
        catch (Exception) { }
        return result;
    }

    /// <summary>
    /// Copies columns into same-named properties of simple type: value types, strings, or types
    /// with a non-Object TypeCode. A value is copied only if the column exists and is not DBNull.
    /// Its runtime type must equal the property type or its nullable underlying type, so an Int64
    /// column is not written into an int property. Failures are skipped per property and the same
    /// object is returned for chaining.
    /// </summary>
    public static object Load(this object iObject, DataRow row)
    {
        if (row != null && row.Table.Columns.Count > 0)
        {
            foreach (var p in iObject.GetType().GetProperties())
            {
                try
                {
                    var typeColumn = p.PropertyType;
                    if (typeColumn.IsValueType || typeColumn.IsPrimitive || new[] { typeof(string) }.Contains(typeColumn) || Convert.GetTypeCode(typeColumn) != TypeCode.Object)
                        if (row.Table.Columns[p.Name] != null && row[p.Name] != null && row[p.Name] != DBNull.Value && row[p.Name].GetType() == (Nullable.GetUnderlyingType(typeColumn) ?? typeColumn))
                            p.SetValue(iObject, row[p.Name], null);
                }
                catch { /*ignore exception*/ }
            }

        }
        return iObject;
    }

    /// <summary>
    /// Copies properties matching by name and exact declared type, limited to the same simple
    /// types; a property that can't be read or written is skipped, and a null source or target
    /// returns the target unchanged.
    /// </summary>
    public static object Load(this object iObject, object source)
    {
        if (source != null && iObject != null)
        {
            List<PropertyInfo> propsObject = new List<PropertyInfo>(iObject.GetType().GetProperties());
            List<PropertyInfo> propsSource = new List<PropertyInfo>(source.GetType().GetProperties());

            foreach (var objectProperty in propsObject)
            {
                try
                {
                    var sourceProperty = propsSource.Find(p => p.Name == objectProperty.Name && p.PropertyType == objectProperty.PropertyType);
                    if (sourceProperty != null)
                    {
                        var typeColumn = objectProperty.PropertyType;
                        if (typeColumn.IsValueType || typeColumn.IsPrimitive || new[] { typeof(string) }.Contains(typeColumn) || Convert.GetTypeCode(typeColumn) != TypeCode.Object)
                            objectProperty.SetValue(iObject, sourceProperty.GetValue(source), null);
                    }
                }
                catch { /*ignore exception*/ }
            }

        }
        return iObject;
    }

    public static string FormatTimeSpan(this DateTime dFrom, DateTime dTo, int iFormat)
    {
        string result = string.Empty;
        try
        {
            // Only the magnitude is split up; a leading "-" is added when dFrom is later than dTo.
            bool isPositive = dFrom <= dTo;

            double s = 0, m = 0, h = 0, ts = 0;

            if (isPositive)
                ts = (dTo - dFrom).TotalSeconds;
            else ts = (dFrom - dTo).TotalSeconds;

            // Hours are not wrapped at 24. Example: 3725.4 seconds gives h 1, m 2, s 5.4, shown as
            // "1h 2m 5s" by default, "1h 2m" for format 1 and "01:02" for format 2.
            h = Math.Floor(ts / 3600);
            ts -= h * 3600;
            m = Math.Floor(ts / 60);
            ts -= m * 60;
            s = ts;

            switch (iFormat)
            {
                case 1:
                    result = string.Format("{0}h {1}m", h.ToString("N0"), m.ToString("N0"));
                    break;
                case 2:
                    result = string.Format("{0}:{1}", Convert.ToInt32(h).ToString("D2"), Convert.ToInt32(m).ToString("D2"));
                    break;
                default:
                    result = string.Format("{0}h {1}m {2}s", h.ToString("N0"), m.ToString("N0"), s.ToString("N0"));
                    break;
            }

            if (!isPositive)
                result = "-" + result;
        }
        catch (Exception) { }
        return result;
    }

    public static Dictionary<string, string> Deserialize(this Dictionary<string, string> l, string source)
    {
        // The passed dictionary is ignored and a new one returned, so callers must use the result;
        // a null source throws.
        l = new Dictionary<string, string>();

        // "a1~b1|a3~ab|"
        source.Split('|').ToList().ForEach(item =>
        {
            // "a1~b1"
            var keyValue = item.Split('~');
            // Empty items, such as the one after a trailing '|', and repeated keys are skipped,
            // the first occurrence winning; the value is the last '~' part, so "a~b~c" maps a to c
            // and an item without '~' maps its text to itself.
            if (keyValue.Length > 0 && !string.IsNullOrEmpty(keyValue.First()) && !l.ContainsKey(keyValue.First()))
                l.Add(keyValue.First(), keyValue.Last());
        });
        return l;
    }

    public static string Serialize(this Dictionary<string, string> l)
    {
        if (l == null || l.Count == 0)
            return string.Empty;

        // "key1~value1|key2~value2|key3~value3"
        return string.Join("|", l
            .Select(item => (item.Key.Replace("|", string.Empty).Replace("~", string.Empty) + "~" + item.Value.Replace("|", string.Empty).Replace("~", string.Empty)))
            .ToArray());
    }
}
