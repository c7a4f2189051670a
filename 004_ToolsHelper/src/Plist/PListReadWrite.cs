/*
 * Reads and writes property lists (XML or binary) through plist-cil, handing them on as plain .NET
 * values: a dictionary becomes Dictionary<string, object>, an array List<object>, an integer an int
 * (a long when it does not fit), a real a double, a date a DateTime, data a byte[], and a string, a
 * bool as themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace ToolsHelper.Plist
{
    public static class PListReadWrite
    {
        /// <summary>
        /// Reads the plist file at path, whichever format it is in; a missing or broken file throws.
        /// </summary>
        public static object readPlist(string path)
        {
            NSObject root = PropertyListParser.Parse(new FileInfo(path));
            return ToValue(root);
        }

        /// <summary>
        /// Writes value, built of the types readPlist returns, as a binary plist to path.
        /// </summary>
        public static void writeBinary(object value, string path)
        {
            BinaryPropertyListWriter.Write(new FileInfo(path), ToNSObject(value));
        }

        private static object ToValue(NSObject obj)
        {
            if (obj == null)
            {
                return null;
            }
            if (obj is NSDictionary)
            {
                Dictionary<string, object> dict = new Dictionary<string, object>();
                foreach (KeyValuePair<string, NSObject> kv in (NSDictionary)obj)
                {
                    dict[kv.Key] = ToValue(kv.Value);
                }
                return dict;
            }
            if (obj is NSArray)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in (NSArray)obj)
                {
                    list.Add(ToValue(item));
                }
                return list;
            }
            if (obj is NSSet)
            {
                List<object> list = new List<object>();
                foreach (NSObject item in (NSSet)obj)
                {
                    list.Add(ToValue(item));
                }
                return list;
            }
            if (obj is NSNumber)
            {
                NSNumber number = (NSNumber)obj;
                if (number.isBoolean())
                {
                    return number.ToBool();
                }
                if (number.isInteger())
                {
                    long l = number.ToLong();
                    if (l >= int.MinValue && l <= int.MaxValue)
                    {
                        return (int)l;
                    }
                    return l;
                }
                return number.ToDouble();
            }
            if (obj is NSString)
            {
                return ((NSString)obj).Content;
            }
            if (obj is NSDate)
            {
                return ((NSDate)obj).Date;
            }
            if (obj is NSData)
            {
                return ((NSData)obj).Bytes;
            }
            if (obj is UID)
            {
                return ((UID)obj).Bytes;
            }
            return obj.ToObject();
        }

        private static NSObject ToNSObject(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value", "A plist cannot hold null.");
            }
            if (value is NSObject)
            {
                return (NSObject)value;
            }
            if (value is string)
            {
                return new NSString((string)value);
            }
            if (value is bool)
            {
                return new NSNumber((bool)value);
            }
            if (value is byte[])
            {
                return new NSData((byte[])value);
            }
            if (value is DateTime)
            {
                return new NSDate((DateTime)value);
            }
            if (value is float || value is double || value is decimal)
            {
                return new NSNumber(Convert.ToDouble(value));
            }
            if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong)
            {
                return new NSNumber(Convert.ToInt64(value));
            }
            if (value is IDictionary)
            {
                NSDictionary dict = new NSDictionary();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    dict.Add(entry.Key.ToString(), ToNSObject(entry.Value));
                }
                return dict;
            }
            if (value is IEnumerable)
            {
                List<NSObject> items = new List<NSObject>();
                foreach (object item in (IEnumerable)value)
                {
                    items.Add(ToNSObject(item));
                }
                return new NSArray(items.ToArray());
            }
            throw new ArgumentException("Type cannot be written to a plist: " + value.GetType().FullName);
        }
    }
}
