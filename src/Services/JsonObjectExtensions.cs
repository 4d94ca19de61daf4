/*
 * Extension helpers that read typed values from JSON objects returned by the API. Required getters
 * throw InvalidOperationException naming the missing key, while optional getters return a fallback
 * or null. The number and boolean readers accept either a native JSON value or a string that
 * parses to one.
 */
using System.Globalization;
using System.Text.Json.Nodes;

namespace EvroVan.Services;

internal static class JsonObjectExtensions
{
    /// <summary>
    /// Throws when the key is absent or JSON null. A non-object value makes AsObject throw instead.
    /// </summary>
    public static JsonObject RequiredObject(this JsonObject obj, string key)
        => obj[key]?.AsObject() ?? throw new InvalidOperationException($"接口缺少 {key}。");

    public static string RequiredString(this JsonObject obj, string key)
    {
        var value = obj.OptionalString(key);
        if (!string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        throw new InvalidOperationException($"接口缺少 {key}。");
    }

    public static JsonObject? OptionalObject(this JsonObject obj, string key)
        => obj[key] as JsonObject;

    /// <summary>
    /// Any node is read through ToString, so numbers and nested objects come back as their text.
    /// </summary>
    public static string OptionalString(this JsonObject obj, string key, string fallback = "")
        => obj[key]?.ToString() ?? fallback;

    public static string? OptionalStringOrNull(this JsonObject obj, string key)
    {
        var value = obj.OptionalString(key);
        // The literal text "null" is treated like a blank value.
        return string.IsNullOrWhiteSpace(value) || value == "null" ? null : value;
    }

    public static int OptionalInt(this JsonObject obj, string key, int fallback = 0)
    {
        if (obj[key] is not JsonValue value)
        {
            return fallback;
        }

        // A native 1.5 fails here and fails the string parse too, so it gives the fallback. A
        // string "42" fails here but parses to 42.
        if (value.TryGetValue<int>(out var intValue))
        {
            return intValue;
        }

        return int.TryParse(obj[key]?.ToString(), out var parsed) ? parsed : fallback;
    }

    /// <summary>
    /// Null only for a missing or JSON-null key. A present but unparseable value yields 0, not
    /// null.
    /// </summary>
    public static int? OptionalIntOrNull(this JsonObject obj, string key)
        => obj[key] is null ? null : obj.OptionalInt(key);

    public static double OptionalDouble(this JsonObject obj, string key, double fallback = 0)
    {
        if (obj[key] is JsonValue value && value.TryGetValue<double>(out var doubleValue))
        {
            return doubleValue;
        }

        // String parsing uses the invariant culture, so a string like "1.5" reads the same under any
        // locale.
        return double.TryParse(obj[key]?.ToString(), CultureInfo.InvariantCulture, out var parsed) ? parsed : fallback;
    }

    public static bool OptionalBool(this JsonObject obj, string key, bool fallback = false)
    {
        if (obj[key] is JsonValue value && value.TryGetValue<bool>(out var boolValue))
        {
            return boolValue;
        }

        // String forms such as "True" or "false" parse without regard to case.
        return bool.TryParse(obj[key]?.ToString(), out var parsed) ? parsed : fallback;
    }

    public static bool? OptionalBoolOrNull(this JsonObject obj, string key)
        => obj[key] is null ? null : obj.OptionalBool(key);
}
