/*
 * Converts values between .NET primitive types through a small set of basic types: Boolean, Byte,
 * Int64, UInt64, Double, String and byte[]. ConvertObject first brings any input down to one of
 * these. Each convertToX helper then calls it and switches on the basic type it got back.
 * ConvertToType picks a helper by the target's TypeCode and narrows the result. When a number is
 * wanted, a string is parsed as hexadecimal and a byte array is read as a big-endian unsigned
 * integer. convertToByteArray turns numbers back into big-endian bytes. The only state is one
 * shared ASCII encoder.
 */
using System;
using System.Text;

namespace com.zalrenex
{
    public static class ObjectConverter
    {
        /// <summary>
        /// Maps a value onto the basic types Boolean, Byte, Int64, UInt64, Double, String and
        /// byte[]. Any type it does not support gives null.
        /// </summary>
        public static object ConvertObject(object o)
        {
            // A null input gives null, and so does DBNull below; every convertToX helper then
            // turns that null into 0, false or null.
            if (o == null) return null;

            Type rt = o.GetType();
            // DateTime, and any object other than a StringBuilder or a byte-element array, matches
            // no case and falls out of the switch to null.
            switch (Type.GetTypeCode(rt))
            {
                case TypeCode.Boolean:
                case TypeCode.Byte:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Double:
                case TypeCode.String:
                    return o;

                case TypeCode.SByte:
                    // Reinterprets the bits: (SByte)-1 becomes 255.
                    return (Byte)(SByte)o;

                case TypeCode.Char:
                    // Keeps only the low 8 bits of the char.
                    return (Byte)(Char)o;

                case TypeCode.DBNull:
                    return null;

                case TypeCode.Single:
                    return (Double)(Single)o;

                // Single to Double widens exactly, but Decimal to Double rounds to the nearest
                // double, so high-precision decimals lose digits.
                case TypeCode.Decimal:
                    return (Double)(Decimal)o;

                // Signed 16- and 32-bit values widen to Int64 and unsigned ones to UInt64, so sign
                // and value are kept: (Int16)-5 gives -5L.
                case TypeCode.Int16:
                    return (Int64)(Int16)o;

                case TypeCode.Int32:
                    return (Int64)(Int32)o;

                case TypeCode.UInt16:
                    return (UInt64)(UInt16)o;

                case TypeCode.UInt32:
                    return (UInt64)(UInt32)o;

                case TypeCode.Object:
                    // A StringBuilder becomes its current text, so later helpers treat it exactly
                    // like a string, including the hex parsing for numbers.
                    if (rt == typeof(StringBuilder))                    
                        return o.ToString();                    

                    // The array is passed on as the same reference, and the helpers below
                    // recognise it by checking rt == typeof(byte[]).
                    if (rt.IsArray && Type.GetTypeCode(rt.GetElementType()) == TypeCode.Byte)                    
                        return o;                    

                    break;
            }

            return null;
        }

        /// <summary>
        /// Converts by way of the basic types and then narrows with unchecked casts, so
        /// out-of-range values wrap. Example: Int32 from 0x100000000 gives 0.
        /// </summary>
        public static object ConvertToType(object o, Type t)
        {
            // A null input gives null for every target, even DBNull. A null target type returns
            // the input as given, without ConvertObject's normalization.
            if (o == null) return null;
            if (t == null) return o;

            switch(Type.GetTypeCode(t))
            {
                case TypeCode.String: 
                    return convertToString(o);

                case TypeCode.Byte: 
                    return convertToByte(o);

                case TypeCode.Boolean: 
                    return convertToBool(o);

                case TypeCode.Double: 
                    return convertToDouble(o);

                case TypeCode.Int64: 
                    return convertToInt64(o);

                case TypeCode.UInt64: 
                    return convertToUInt64(o);

                case TypeCode.SByte:
                    // SByte and Char are built from the byte conversion, so a Char target never
                    // goes above 255, and "FF" as SByte gives -1.
                    return (SByte)convertToByte(o);

                case TypeCode.Char:
                    return (Char)convertToByte(o);

                case TypeCode.DBNull:
                    // Returns DBNull.Value whatever the input is.
                    return DBNull.Value;

                // A double too large for float becomes infinity here. The Decimal cast below
                // instead throws OverflowException for NaN, infinity or values beyond the decimal
                // range.
                case TypeCode.Single:
                    return (Single)convertToDouble(o);

                case TypeCode.Decimal:
                    return (Decimal)convertToDouble(o);

                case TypeCode.Int16:
                    return (Int16)convertToInt64(o);

                case TypeCode.Int32:
                    return (Int32)convertToInt64(o);

                case TypeCode.UInt16:
                    return (UInt16)convertToUInt64(o);

                case TypeCode.UInt32:
                    return (UInt32)convertToUInt64(o);

                case TypeCode.Object:
                    if (t == typeof(StringBuilder))
                        return new StringBuilder(convertToString(o));

                    // convertToByteArray gets the raw input, not a normalized one, so an Int32
                    // such as 5 gives an empty array rather than {5}.
                    if (t.IsArray && Type.GetTypeCode(t.GetElementType()) == TypeCode.Byte) 
                        return convertToByteArray(o);

                    break;
            }
            // Target types outside the switch, such as DateTime or other classes, give null.
            return null;
        }

        /// <summary>
        /// One encoder is shared by all string encodes; it turns characters outside ASCII into '?'.
        /// </summary>
        static ASCIIEncoding asciiEncoding = new ASCIIEncoding();
        /// <summary>
        /// Numbers are stored big-endian using the fewest bytes needed, with at least one. Example:
        /// 0x1234 gives {0x12, 0x34}, and 0 gives {0}. Strings are ASCII-encoded. Unsupported types
        /// give an empty array.
        /// </summary>
        public static byte[] convertToByteArray(object value)
        {
            // A byte array is returned as the same instance, so changing the result also changes
            // the input.
            if (value is byte[]) return (byte[])value;

            System.Collections.Generic.List<byte> results = new System.Collections.Generic.List<byte>();

            // A null value gives null, not an empty array.
            if (value != null)
            {
                switch(Type.GetTypeCode(value.GetType()))
                {
                    case TypeCode.Boolean:
                        Boolean b = (Boolean)value;
                        return new byte[] { (byte)(b ? 1 : 0) };

                    case TypeCode.Byte:
                        return new byte[] { (Byte)value };

                    case TypeCode.Double:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        UInt64 v;
                        switch(Type.GetTypeCode(value.GetType()))
                        {
                            // A double is truncated to an integer first, and negative Int64 values
                            // are encoded as their 8-byte two's-complement form.
                            case TypeCode.Double: v = (UInt64)((Double)value); break;
                            case TypeCode.Int64: v = (UInt64)((Int64)value); break;
                            default: v = (UInt64)value; break;
                        }
                        // Each pass clears the low 8 bits to get newv, so v - newv is the low
                        // byte; it puts that byte in front and shifts the rest down. For 0x1234
                        // the first pass puts in 0x34 and leaves 0x12, and the second puts in 0x12
                        // and leaves 0. The do-while always runs once, which is why 0 still gives
                        // one byte.
                        do
                        {
                            UInt64 newv = (v >> 8) << 8;
                            v -= newv;
                            results.Insert(0, (Byte)v);
                            v = newv >> 8;
                        }
                        while (v > 0);
                        return results.ToArray();

                    case TypeCode.String:
                        String s = (String)value;
                        return asciiEncoding.GetBytes(s);
                }
                // Types outside the handled cases, Int32 included, reach this point with results
                // still empty.
                return results.ToArray();
            }
            return null;
        }    

        public static Double convertToDouble(object value)
        {
            // Normalizing first means only the basic types need cases here; null and the types
            // ConvertObject rejects give 0.
            value = ObjectConverter.ConvertObject(value);
            if (value != null)
            {
                Type rt = value.GetType();
                switch (Type.GetTypeCode(rt))
                {
                    case TypeCode.String:
                        // Strings are read as hexadecimal, so "10" gives 16.0. Only these hex
                        // styles are accepted here.
                        return convertToInt64(value);

                    case TypeCode.Byte:
                        return (byte)value;

                    case TypeCode.Boolean:
                        return ((bool)value) ? 1 : 0;

                    case TypeCode.Single:
                        return (Single)value;

                    case TypeCode.Decimal:
                        return (Double)(Decimal)value;

                    case TypeCode.Double:
                        return (Double)value;

                    case TypeCode.Int64:
                        return (Int64)value;

                    case TypeCode.UInt64:
                        return (UInt64)value;

                    case TypeCode.Object:
                        // A byte array is read as a big-endian unsigned value through
                        // convertToUInt64, so {0x01, 0x00} gives 256.0.
                        if (rt == typeof(byte[]))
                        {
                            return ObjectConverter.convertToUInt64(value);
                        }
                        break;
                }
            }
            return 0;
        }

        public static Int64 convertToInt64(object value)
        {
            value = ObjectConverter.ConvertObject(value);
            if (value != null)
            {
                Type rt = value.GetType();
                switch (Type.GetTypeCode(rt))
                {
                    case TypeCode.String:
                       if (((string)value).StartsWith("-"))
                        {
                            // A leading "-" is handled by hand because the hex number style
                            // rejects signs. Example: "-1F" gives -31.
                            return -Int64.Parse(((string)value).Substring(1), System.Globalization.NumberStyles.HexNumber);
                        }
                        // A full 16-digit hex value is read as two's complement, so
                        // "FFFFFFFFFFFFFFFF" gives -1. A string that is not hex throws
                        // FormatException, and nothing here catches it.
                        return Int64.Parse((String)value, System.Globalization.NumberStyles.HexNumber);

                    case TypeCode.Byte:
                        return (byte)value;

                    case TypeCode.Boolean:
                        return ((bool)value) ? 1 : 0;

                    case TypeCode.Double:
                        // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
                        return (Int64)(Double)value;

                    case TypeCode.Int64:
                        return (Int64)value;

                    case TypeCode.UInt64:
                        // UInt64 values above Int64.MaxValue wrap to negatives, so UInt64.MaxValue
                        // gives -1.
                        return (Int64)(UInt64)value;

                    case TypeCode.Object:
                        if (rt == typeof(byte[]))
                        {
                            return (Int64)ObjectConverter.convertToUInt64(value);
                        }
                        break;
                }
            }
            return 0;
        }                

        public static UInt64 convertToUInt64(object value)
        {
            value = ObjectConverter.ConvertObject(value);
            if (value != null)
            {
                Type rt = value.GetType();
                switch (Type.GetTypeCode(rt))
                {
                    case TypeCode.String:
                        // Unlike convertToInt64, a leading '-' is not handled, so "-1" throws
                        // FormatException.
                        return UInt64.Parse((String)value, System.Globalization.NumberStyles.HexNumber);

                    case TypeCode.Boolean:
                        return (UInt64)(((bool)value) ? 1 : 0);

                    case TypeCode.Byte:
                        return (byte)value;

                    case TypeCode.Double:
                        return (UInt64)(Double)value;

                    case TypeCode.Int64:
                        // Negative values wrap: -1 gives 0xFFFFFFFFFFFFFFFF.
                        return (UInt64)(Int64)value;

                    case TypeCode.UInt64:
                        return (UInt64)value;

                    case TypeCode.Object:
                        if (rt == typeof(byte[]))
                        {
                            byte[] b = (byte[])value;
                            // An empty array skips the loop and gives 0.
                            UInt64 vu = 0;
                            // Reads the bytes big-endian: {0x01, 0x02} gives 258. Bytes beyond the
                            // last 8 are shifted out and lost.
                            for (int i = b.Length - 1; i >= Math.Max(0, b.Length - 8); --i)
                                vu += ((UInt64)b[i]) << ((b.Length - i-1) * 8);
                            return vu;
                        }
                        break;
                }
            }
            return 0;
        }

        public static bool convertToBool(object value)
        {
            value = ObjectConverter.ConvertObject(value);
            if (value is bool) return (bool)value;                
            // Only "true" (case-insensitive) counts as true. Any other string goes through the hex
            // parse below and may throw.
            if (value is string) return String.Equals((String)value, "true", StringComparison.OrdinalIgnoreCase);
            
            // Any other value is true when its numeric value is not zero. Null and unsupported
            // types come back from convertToDouble as 0, so they give false. A byte array is true
            // when any of its last 8 bytes is not zero.
            return convertToDouble(value) != 0;
        }

        public static String convertToString(object value)
        {
            value = ObjectConverter.ConvertObject(value);
            if (value != null)
            {
                Type rt = value.GetType();
                switch (Type.GetTypeCode(rt))
                {
                    case TypeCode.String:
                        return (String)value;

                    case TypeCode.Boolean:
                        // Lower-case "true" and "false" are used, and convertToBool reads both
                        // back.
                        return ((bool)value) ? "true" : "false";

                    case TypeCode.Byte:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Double:
                        // Numbers use the culture-dependent ToString, so a double may carry a
                        // comma as its decimal separator. The result is decimal text, which the
                        // hex parsers above read differently: 10L becomes "10", and that parses
                        // back as 16.
                        return value.ToString();

                    case TypeCode.Object:
                        if (rt == typeof(byte[]))
                        {
                            byte[] b = (byte[])value;
                            char[] c = new char[b.Length];
                            // Each byte maps to the char with the same code (Latin-1 style), one
                            // char per byte.
                            for (int i = 0; i < b.Length; ++i) c[i] = (char)b[i];
                            return new String(c);
                        }
                        return value.ToString();

                    default:
                        return value.ToString();
                }
            }
            // A null input gives null here, while the numeric helpers give 0.
            return null;
        }

        public static byte convertToByte( object value)
        {
            value = ObjectConverter.ConvertObject(value);
            if (value != null)
            {
                Type rt = value.GetType();
                switch (Type.GetTypeCode(rt))
                {
                    case TypeCode.String:
                        // Parsed as hex: "FF" gives 255. Larger numbers keep only their low byte.
                        return Byte.Parse((String)value, System.Globalization.NumberStyles.HexNumber);

                    case TypeCode.Byte:
                        return (Byte)value;

                    case TypeCode.Boolean:
                        return (Byte)(((bool)value) ? 1 : 0);

                    // Larger integers and doubles keep only their low byte, taken from the UInt64
                    // form: 0x1234 gives 0x34, and 300.7 gives 300 and then 44.
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Double:
                        return (Byte)convertToUInt64(value);
                }
            }
            // Byte arrays match no case in this switch, so like null and unsupported types they
            // give 0.
            return 0;
        }

        /// <summary>
        /// Reads bytes offset..offset+length-1 little-endian, the opposite of the byte[] path
        /// above. Example: {0x01, 0x02} gives 0x0201.
        /// </summary>
        public static UInt64 convertToUInt64(byte[] value, int offset, int length)
        {
            UInt64 result = 0;
            // The input is neither normalized nor checked. A null array, or an offset or length
            // past the end, throws, while a length of 0 or less gives 0.
            for (int i = offset + length - 1; i >= offset; --i)
            {
                result += ((UInt64)value[i]) << ((i - offset) * 8);
            }
            return result;            
        }
    }
}
