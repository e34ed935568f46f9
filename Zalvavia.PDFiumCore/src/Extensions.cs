using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.PDFiumCore;

public static class Extensions
{
    /// <summary>
    /// Converts a <see langword="int"/> to an enumeration type.<br/>
    /// If the type is a bitfield, a bitwise operation is performed.<br/>
    /// Throws <see cref="ArgumentOutOfRangeException"/> if no matching enumeration type can be found or is not defined.
    /// </summary>
    /// <typeparam name="TEnum">The enumeration type.</typeparam>
    /// <param name="value">An <see langword="int"/> to convert.</param>
    /// <returns>An enumeration type.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value" /> is outside the range of possible values for the type of <typeparamref name="TEnum"/>.</exception>
    public static TEnum ToEnum<TEnum>(this int value)
        where TEnum : Enum
    {
        // Flags enums are not checked against defined values: each defined member is masked
        // against the input and the results ORed, so unknown bits are silently dropped. Example:
        // input 0b1011 on members 1, 2 and 4 yields 0b0011.
        if (typeof(TEnum).GetCustomAttributes(typeof(FlagsAttribute), false).Any())
        {
            // Cast<int>() throws InvalidCastException when the enum's underlying type is not int,
            // so this branch only works for int-backed flags enums.
            return (TEnum)Enum.ToObject(typeof(TEnum), Enum.GetValues(typeof(TEnum)).Cast<int>().Aggregate(0, (a, b) => a | (value & b)));
        }

        // Enum.IsDefined requires a value of the enum's exact underlying type, so the int is first
        // converted through _conversions. A value that does not fit that type (e.g. 300 for a byte
        // enum) makes Convert throw OverflowException, not ArgumentOutOfRangeException.
        if (!Enum.IsDefined(typeof(TEnum), _conversions[Enum.GetUnderlyingType(typeof(TEnum))].Invoke(value)))
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, null);
        }

        // Reached only when the value matches a defined member exactly.
        return (TEnum)Enum.ToObject(typeof(TEnum), value);
    }

    /// <summary>
    /// Converts a <see langword="uint"/> to an enumeration type.<br/>
    /// If the type is a bitfield, a bitwise operation is performed.<br/>
    /// Throws <see cref="ArgumentOutOfRangeException"/> if no matching enumeration type can be found or is not defined.
    /// </summary>
    /// <typeparam name="TEnum">The enumeration type.</typeparam>
    /// <param name="value">A <see langword="uint"/> to convert.</param>
    /// <returns>An enumeration type.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value" /> is outside the range of possible values for the type of <typeparamref name="TEnum"/>.</exception>
    public static TEnum ToEnum<TEnum>(this uint value)
        where TEnum : Enum
    {
        if (typeof(TEnum).GetCustomAttributes(typeof(FlagsAttribute), false).Any())
        {
            // Same masking as the int overload; Cast<uint>() needs a uint-backed enum.
            return (TEnum)Enum.ToObject(typeof(TEnum), Enum.GetValues(typeof(TEnum)).Cast<uint>().Aggregate(0u, (a, b) => a | (value & b)));
        }

        // Conversion to the underlying type may throw OverflowException, e.g. a uint above
        // int.MaxValue for an int-backed enum.
        if (!Enum.IsDefined(typeof(TEnum), _conversions[Enum.GetUnderlyingType(typeof(TEnum))].Invoke(value)))
        {
            throw new ArgumentOutOfRangeException(nameof(value), value, null);
        }

        return (TEnum)Enum.ToObject(typeof(TEnum), value);
    }

    /// <summary>
    /// Returns an enumeration type associated with the specified name.
    /// </summary>
    /// <typeparam name="TEnum">The enumeration type.</typeparam>
    /// <param name="name">The name of the constant in the enumeration being returned.</param>
    /// <param name="value">The value corresponding to the enumeration type and name, if the parse succeeded.</param>
    /// <returns><see langword="true"/> if value was converted successfully; otherwise, <see langword="false"/>.</returns>
    public static bool TryParse<TEnum>(this string name, out TEnum value)
        where TEnum : Enum
    {
        // Left as default on failure, which for most enums is the member whose value is 0 even if
        // the name did not match.
        value = default;

        foreach (var item in Enum.GetValues(typeof(TEnum)))
        {
            // Match is ordinal and case-sensitive, so "beforeclose" does not match "BeforeClose".
            // A null name never matches.
            if (Enum.GetName(typeof(TEnum), item)?.Equals(name, StringComparison.Ordinal) ?? false)
            {
                value = (TEnum)item;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Attempts to parse the string as a PDF date.
    /// </summary>
    /// <param name="s">A PDF date string to parse.</param>
    /// <param name="date">Outputs a <see cref="DateTimeOffset"/> equal to the time represented by the string.</param>
    /// <returns><see langword="true"/> if the string was parsed successfully; otherwise, <see langword="false"/>.</returns>
    public static bool TryGetPdfDate(this string s, out DateTimeOffset? date)
    {
        // Date fields are read left to right as fixed-width digit groups after the "D:" prefix:
        // year, month, day, hour, minute, second, then an optional offset. Stopping exactly after
        // any complete field is accepted and the rest keep their defaults.
        date = null;
        var pos = 0;

        // pos is shared with the local functions below and advances only when a field is fully
        // present.
        if (!TryParseField(2, out var temporal) || !temporal.Equals("D:", StringComparison.Ordinal))
        {
            return false;
        }

        if (!TryParseField(4, out var part) || !int.TryParse(part, out var year))
        {
            return false;
        }

        // Defaults used when the string ends early, e.g. "D:2023" gives January 1, 00:00:00,
        // offset zero.
        var month = 1;
        var day = 1;
        var hour = 0;
        var minute = 0;
        var second = 0;
        var offsetCardinality = 'Z';
        var offsetHours = 0;
        var offsetMinutes = 0;

        // A failed read means fewer than two characters remain; it is accepted only if none
        // remain, so a single trailing character is rejected.
        if (!TryParseField(2, out part))
        {
            if (!IsEndOfString())
            {
                return false;
            }
        }
        else
        {
            // int.TryParse accepts a sign or surrounding whitespace, so a field such as "+1" or "
            // 5" still parses.
            if (!int.TryParse(part, out month))
            {
                return false;
            }

            if (!TryParseField(2, out part))
            {
                if (!IsEndOfString())
                {
                    return false;
                }
            }
            else
            {
                if (!int.TryParse(part, out day))
                {
                    return false;
                }

                if (!TryParseField(2, out part))
                {
                    if (!IsEndOfString())
                    {
                        return false;
                    }
                }
                else
                {
                    if (!int.TryParse(part, out hour))
                    {
                        return false;
                    }

                    if (!TryParseField(2, out part))
                    {
                        if (!IsEndOfString())
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!int.TryParse(part, out minute))
                        {
                            return false;
                        }

                        if (!TryParseField(2, out part))
                        {
                            if (!IsEndOfString())
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (!int.TryParse(part, out second))
                            {
                                return false;
                            }

                            if (!TryParseField(1, out temporal))
                            {
                                if (!IsEndOfString())
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // The offset marker must be '+', '-' or 'Z'; anything else fails
                                // the parse.
                                offsetCardinality = temporal[0];
                                switch (offsetCardinality)
                                {
                                    case '+':
                                    case '-':
                                        break;
                                    case 'Z':
                                        // 'Z' must be the last character, so nothing may follow
                                        // it.
                                        if (!IsEndOfString())
                                        {
                                            return false;
                                        }

                                        break;
                                    default:
                                        return false;
                                }

                                if (!TryParseField(2, out part))
                                {
                                    if (!IsEndOfString())
                                    {
                                        return false;
                                    }
                                }
                                else
                                {
                                    if (!int.TryParse(part, out offsetHours))
                                    {
                                        return false;
                                    }

                                    // After the offset hours, the apostrophe separating minutes is
                                    // optional, and a string ending right after the hours is
                                    // accepted.
                                    if (TryParseField(1, out temporal))
                                    {
                                        if (!temporal.Equals("'", StringComparison.Ordinal))
                                        {
                                            return false;
                                        }

                                        if (!TryParseField(2, out part))
                                        {
                                            if (!IsEndOfString())
                                            {
                                                return false;
                                            }
                                        }
                                        else
                                        {
                                            if (!int.TryParse(part, out offsetMinutes))
                                            {
                                                return false;
                                            }

                                            // A trailing apostrophe after the minutes is optional.
                                            // When any other single character follows, that
                                            // character is consumed and the parse still succeeds,
                                            // ignoring whatever comes after it.
                                            if (!TryParseField(1, out temporal) || temporal.Equals("'", StringComparison.Ordinal))
                                            {
                                                if (!IsEndOfString())
                                                {
                                                    return false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // A '-' marker negates both hours and minutes, so "-05'30" gives an offset of -5:30.
        // Out-of-range fields such as month 13, or an offset DateTimeOffset rejects, throw
        // ArgumentOutOfRangeException here instead of returning false.
        date = new DateTimeOffset(year, month, day, hour, minute, second, offsetCardinality == '-' ? new TimeSpan(-offsetHours, -offsetMinutes, 0) : new TimeSpan(offsetHours, offsetMinutes, 0));
        return true;

        bool TryParseField(int count, out string field)
        {
            field = string.Empty;

            // Fails without advancing pos, which lets the caller test for end of string next.
            if (pos + count > s.Length)
            {
                return false;
            }

            field = s.Substring(pos, count);
            pos += count;
            return true;
        }

        bool IsEndOfString()
        {
            return pos == s.Length;
        }
    }

    /// <summary>
    /// Gets the document AA action name of a <see cref="PdfDocAActionType"/>.
    /// </summary>
    /// <param name="docAActionType">The document AA action type.</param>
    /// <returns>A document AA action name.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="docAActionType"/> is not a valid PDF dict AA action type.</exception>
    public static string GetName(this PdfDocAActionType docAActionType)
    {
        // These are the two-letter keys of the document's additional-actions dictionary. Values
        // outside the five listed members throw.
        return docAActionType switch
        {
            PdfDocAActionType.BeforeClose => "WC",
            PdfDocAActionType.BeforeSave => "WS",
            PdfDocAActionType.AfterSave => "DS",
            PdfDocAActionType.BeforePrint => "WP",
            PdfDocAActionType.AfterPrint => "DP",
            _ => throw new ArgumentOutOfRangeException(nameof(docAActionType), docAActionType, null)
        };
    }

    /// <summary>
    /// Gets the message associated with a <see cref="PdfLoadError"/>.
    /// </summary>
    /// <param name="error">The PDF load error.</param>
    /// <returns>The message associated with <paramref name="error"/>.</returns>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="error"/> is not a valid PDF load error.</exception>
    public static string GetMessage(this PdfLoadError error)
    {
        return error switch
        {
            PdfLoadError.Success => "No error",
            PdfLoadError.Unknown => "Unknown error",
            PdfLoadError.File => "File not found or could not be opened",
            PdfLoadError.Format => "File not in PDF format or corrupted",
            PdfLoadError.Password => "Password required or incorrect password",
            PdfLoadError.Security => "Unsupported security scheme",
            PdfLoadError.Page => "Page not found or content error",
            PdfLoadError.XfaLoad => "Load XFA error",
            PdfLoadError.XfaLayout => "Layout XFA error",
            _ => throw new ArgumentOutOfRangeException(nameof(error), error, null)
        };
    }

    /// <summary>
    /// Determines whether the specified type is <see cref="PdfObjectType.Null"/> or <see cref="PdfObjectType.Unknown"/>.
    /// </summary>
    /// <param name="objectType">The PDF object type.</param>
    /// <returns><see langword="true"/> if the specified type is <see cref="PdfObjectType.Null"/> or <see cref="PdfObjectType.Unknown"/>; otherwise, <see langword="false"/>.</returns>
    public static bool IsNullOrUnknown(this PdfObjectType objectType)
    {
        return (objectType == PdfObjectType.Null) || (objectType == PdfObjectType.Unknown);
    }

    /// <summary>
    /// Constrains the permissions of a PDF document in accordance with the PDF specification.
    /// </summary>
    /// <param name="permissions">The permissions of a PDF document.</param>
    /// <param name="securityHandlerRevision">The security handler revision.</param>
    /// <returns>Permissions constrained by PDF specification.</returns>
    public static PdfPermissions Constrain(this PdfPermissions permissions, int securityHandlerRevision = 3)
    {
        // Revisions 1 and 2 each mask with their own set. Any other revision, including 0 or
        // negative values, uses the revision 3 mask.
        return securityHandlerRevision switch
        {
            1 => permissions & PdfPermissions.PermitRev1,
            2 => permissions & PdfPermissions.PermitRev2,
            _ => permissions & PdfPermissions.PermitRev3
        };
    }

    /// <summary>
    /// Converts a <see cref="PdfRotation"/> enumeration to degrees.
    /// </summary>
    /// <param name="rotation">The rotation for display of page contents.</param>
    /// <returns><paramref name="rotation"/> as degrees.</returns>
    public static int ToDegrees(this PdfRotation rotation)
    {
        // Assumes the enum values are quarter-turn counts, e.g. a value of 3 gives 270.
        return (int)rotation * 90;
    }

    /// <summary>
    /// Maps an enum's underlying type to a converter for Enum.IsDefined. A type missing from this
    /// map causes a KeyNotFoundException in ToEnum.
    /// </summary>
    private static readonly Dictionary<Type, Func<object, object>> _conversions = new()
    {
        { typeof(long), v => Convert.ToInt64(v) },
        { typeof(ulong), v => Convert.ToUInt64(v) },
        { typeof(int), v => Convert.ToInt32(v) },
        { typeof(uint), v => Convert.ToUInt32(v) },
        { typeof(short), v => Convert.ToInt16(v) },
        { typeof(ushort), v => Convert.ToUInt16(v) },
        { typeof(sbyte), v => Convert.ToSByte(v) },
        { typeof(byte), v => Convert.ToByte(v) }
    };
}
