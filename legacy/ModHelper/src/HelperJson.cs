/*
 * Reads JSON-like text into objects by reflection, with no separate tokenizer: each parser takes
 * the text and a start index, and returns the value along with the index where parsing should
 * resume. GetFromString picks a path by target type: arrays, list-like types, dictionary-like
 * types, or plain classes whose public fields are filled by name. GetNextValue reads one field,
 * item, key or value and recurses for nested ones. Opening brackets count as blanks, so nesting
 * ends only at closing brackets. Parse failures are logged and become defaults or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ModHelper.Interfaces;
// ReSharper disable MemberCanBePrivate.Global

namespace ModHelper
{
    /// <summary>
    /// Simple Json Utility 
    /// </summary>
    public class HelperJson : IJsonUtil
    {
        private readonly ILogger logger;

        public HelperJson(ILogger logger = null, bool isDebugLog = false)
        {
            this.logger = logger;
            this.isDebugLog = isDebugLog;
        }

        private void DebugLog(string s)
        {
            if (isDebugLog)
            {
                logger?.Log(s);
            }
        }

        private const char startClass = '{';
        private const char endClass = '}';
        private const char startArray = '[';
        private const char endArray = ']';
        /// <summary>
        /// '{' and '[' are among the blanks, so no parser ever matches an opening bracket; each
        /// loop just stops at a closing ']' or '}' and steps over it. As a result, 1, 2] parses
        /// like [1, 2], and the two closing kinds are interchangeable.
        /// </summary>
        private char[] ignoreChars = {' ', '\n', '\r', '\t', '\b', '\f', '\0', startClass, startArray};
        private const char isHasNextField = ',';
        private const char special = '\\';
        private const char startString = '"';
        private const char nameValueSeparator = ':';

        private string logMsgBaseError = $"{nameof(HelperJson)} error:";
        private string logMsgBase = $"{nameof(HelperJson)}:";

        private bool isDebugLog;

        public T FromFile<T>(string path) where T : class
        {
            string s;
            using (StreamReader sr = new StreamReader(path))
            {
                s = sr.ReadToEnd();
            }

            return FromString<T>(s);
        }

        public T FromString<T>(string s) where T : class
        {
            var container = GetFromString(typeof(T), s, 0);
            // Gives null when parsing failed or when the parsed object is not a T.
            return container.valueObj as T;
        }

        /// <summary>
        /// Returns its argument unchanged; escape letters are not translated.
        /// </summary>
        private char GetSpecialChar(char c)
        {
            return c;
        }

        private void SetFieldClass<T, R>(T instance, string fieldName, R fieldValue)
            where T : class where R : class
        {
            var type = instance.GetType();
            DebugLog("type=" + type.Name + ", field=" + fieldName);
            // Called only after GetFromString has found the field. A value of the wrong type makes
            // SetValue throw, for example a List<T> for a field typed as another IList<T> class,
            // and the enclosing GetFromString catch then discards the whole object.
            type.GetField(fieldName).SetValue(instance, fieldValue);
        }

        /// <summary>
        /// Reads one token starting at index: a quoted string, or a run of unquoted characters such
        /// as 5, true or null. Returns the text and the index of the next meaningful character
        /// after the token and any trailing comma, plus a colon when isSkipSep is set. On a closing
        /// bracket it stops without consuming it.
        /// </summary>
        private ContainerStringAndInt ParseNextStringValue(string s, int index, bool isSkipSep = true)
        {
            StringBuilder sb = new StringBuilder();
            bool isString = false;
            int i = index;
            string returnedString;
            for (; i < s.Length; i++)
            {
                var c = s[i];
                DebugLog($"debug {logMsgBase} ParseNextStringValue for process {c}");
                if (isString == false)
                {
                    // Blanks are skipped before every unquoted character, so unquoted tokens lose
                    // inner whitespace: 1 2 is read as 12.
                    i = SkipIgnoredChars(s, i, false, isSkipSep);
                    if (i >= s.Length)
                    {
                        logger?.Log($"{logMsgBaseError} class field value parsing internal issue. Set default value.");
                        break;
                    }

                    c = s[i];
                    if (c == startString)
                    {
                        isString = true;
                        DebugLog($"debug {logMsgBase} ParseNextStringValue is startString case");
                        continue;
                    }

                    // Not consumed: the returned index still points at the bracket, so the
                    // enclosing list, dictionary or object loop sees its end.
                    if (c == endArray ||
                        c == endClass)
                    {
                        break;
                    }

                    // A separator ends an unquoted token. Example: for ' 5, "b"' starting at index
                    // 0, the token is 5, and the index returned is that of the quote before b.
                    if (c == isHasNextField || c == nameValueSeparator)
                    {
                        i = SkipIgnoredChars(s, i, true, isSkipSep);
                        break;
                    }
                }
                else if (c == special)
                {
                    DebugLog($"debug {logMsgBase} ParseNextStringValue is special case");
                    i += 1;
                    if (i >= s.Length)
                    {
                        logger?.Log(
                            $"{logMsgBaseError} class field value parsing internal issue with special symbols. Set default value.");
                        break;
                    }

                    c = GetSpecialChar(s[i]);
                    // After a backslash, the next character is taken as is, and the backslash is
                    // kept unless that character is a quote. An escaped quote reads as a bare
                    // quote, while \n stays as a backslash followed by n.
                    if (c != '"')
                    {
                        sb.Append(special);
                    }
                }
                else if (c == startString)
                {
                    DebugLog($"debug {logMsgBase} ParseNextStringValue is startString end case");
                    // Closing quote: step past it and any blanks and commas, and past a colon only
                    // when isSkipSep is set, so a field name stops on its colon.
                    i += 1;
                    i = SkipIgnoredChars(s, i, true, isSkipSep);
                    break;
                }

                DebugLog($"debug {logMsgBase} ParseNextStringValue append {c}");
                sb.Append(c);
            }

            returnedString = sb.ToString();
            DebugLog($"debug {logMsgBase} ParseNextStringValue {returnedString}, end at index {i}");
            return new ContainerStringAndInt()
            {
                valueString = returnedString,
                valueInt = i
            };
        }

        private ContainerStringAndInt GetNextFieldName(string s, int index)
        {
            DebugLog($"debug {logMsgBase} GetNextFieldName");
            // Field names leave the index on the following colon, which GetNextValue then steps
            // over.
            return ParseNextStringValue(s, index, false);
        }

        /// <summary>
        /// Reads one value of valueType at index and returns it with the resume index. The checks
        /// run in order: primitives and decimal, then any type a string can be stored in, then a
        /// bare null, and last a nested parse by GetFromString. isSkipSep is false only for
        /// dictionary keys, so a key stops on its colon.
        /// </summary>
        private ContainerObjAndInt GetNextValue(Type valueType, string s, int index, bool isSkipSep)
        {
            DebugLog($"debug {logMsgBase} GetNextValue");
            // Nullable fields are read as their underlying type, and the primitive branch comes
            // before the null check. So null for an int? field yields 0, after a logged parse
            // failure.
            valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;
            int nextStringStartingIndex = SkipIgnoredChars(s, index, true, isSkipSep);
            // Running out of text is only logged; the branches below then see no token, so numbers
            // fall back to their default and strings come back empty.
            if (nextStringStartingIndex >= s.Length)
            {
                logger?.Log(
                    $"{logMsgBaseError} class parsing internal issue at value type {valueType.Name}. Set default value.");
            }

            if (valueType.IsPrimitive || valueType == typeof(decimal))
            {
                var containerStringAndInt = ParseNextStringValue(s, nextStringStartingIndex, isSkipSep);
                try
                {
                    object valueObj;
                    var typeCode = Type.GetTypeCode(valueType);
                    switch (typeCode)
                    {
                        case TypeCode.Int16:
                        case TypeCode.Int32:
                        case TypeCode.Int64:
                        case TypeCode.Decimal:
                        case TypeCode.Double:
                        case TypeCode.Single:
                        case TypeCode.Byte:
                        case TypeCode.UInt16:
                        case TypeCode.UInt32:
                        case TypeCode.UInt64:
                        case TypeCode.SByte:
                            // special native numeric cases
                            double doubleConvertValue;
                            decimal decimalConvertValue;
                            // Numbers are parsed with the invariant culture, as decimal for 64-bit
                            // and decimal fields and otherwise as double, so "1.5" or "1e3" work
                            // for any numeric field. The number is then
                            // converted, so 2.6 read into an int rounds to 3, and an out-of-range
                            // value throws and falls back to the default.
                            if ((typeCode == TypeCode.Int64 || typeCode == TypeCode.UInt64 ||
                                 typeCode == TypeCode.Decimal) &&
                                decimal.TryParse(containerStringAndInt.valueString,
                                    System.Globalization.NumberStyles.Any,
                                    System.Globalization.CultureInfo.InvariantCulture, out decimalConvertValue))
                            {
                                valueObj = Convert.ChangeType(decimalConvertValue, valueType);
                            }
                            else if (double.TryParse(containerStringAndInt.valueString,
                                    System.Globalization.NumberStyles.Any,
                                    System.Globalization.CultureInfo.InvariantCulture, out doubleConvertValue))
                            {
                                valueObj = Convert.ChangeType(doubleConvertValue, valueType);
                            }
                            else
                            {
                                valueObj = Activator.CreateInstance(valueType);
                                logger?.Log($"{logMsgBaseError} incorrect convert, use default.");
                                logger?.Log($"Read value: {containerStringAndInt.valueString}, type: {valueType.Name}");
                            }

                            break;
                        // Boolean and Char land here. Convert.ChangeType accepts true or false in
                        // any case for bool, and exactly one character for char; anything else
                        // throws into the catch below and yields the default.
                        default:
                            valueObj = Convert.ChangeType(containerStringAndInt.valueString, valueType);
                            break;
                    }

                    return new ContainerObjAndInt()
                    {valueObj = valueObj, valueInt = containerStringAndInt.valueInt};
                }
                catch (Exception e)
                {
                    logger?.Log($"{logMsgBaseError} incorrect format, use default. Msg: {e}");
                    logger?.Log($"read value: {containerStringAndInt.valueString}, type: {valueType.Name}");
                    // The index still moves past the bad token, so the surrounding object or list
                    // keeps parsing.
                    return new ContainerObjAndInt()
                    {
                        valueObj = Activator.CreateInstance(valueType),
                        valueInt = containerStringAndInt.valueInt
                    };
                }
            }

            // True for string and for any type a string can be stored in, such as object, so an
            // object-typed field receives the raw token text. Because this comes before the null
            // check, an unquoted null read here becomes the four-letter string null.
            if (valueType.IsAssignableFrom(typeof(string)))
            {
                var containerStringAndInt = ParseNextStringValue(s, nextStringStartingIndex, isSkipSep);
                return new ContainerObjAndInt()
                {
                    valueObj = containerStringAndInt.valueString,
                    valueInt = containerStringAndInt.valueInt
                };
            }

            // A bare null token, with no bracket before it, gives null for an object or collection.
            if (nextStringStartingIndex < s.Length && string.CompareOrdinal(s, nextStringStartingIndex, "null", 0, 4) == 0 &&
                s.IndexOfAny(new[] { startClass, startArray }, index, nextStringStartingIndex - index) < 0)
            {
                return new ContainerObjAndInt()
                {
                    valueObj = null,
                    valueInt = ParseNextStringValue(s, nextStringStartingIndex, isSkipSep).valueInt
                };
            }

            // Nested objects, lists and dictionaries: the start index is already past the opening
            // bracket, which SkipIgnoredChars treated as a blank.
            var parseValue = GetFromString(valueType, s, nextStringStartingIndex);
            return new ContainerObjAndInt()
            {
                valueObj = parseValue.valueObj,
                valueInt = parseValue.valueInt
            };
        }

        /// <summary>
        /// Returns the first index at or after index that holds neither a blank or opening bracket,
        /// nor a comma or colon when the matching flag is set. Returns s.Length when no such
        /// character is left.
        /// </summary>
        private int SkipIgnoredChars(string s, int index, bool isSkipHasNextField = false, bool isSkipSep = false)
        {
            for (int i = index; i < s.Length; i++)
            {
                if (ignoreChars.Contains(s[i]))
                {
                    DebugLog($"skip char '{s[i]}'");
                    continue;
                }

                if (isSkipHasNextField && s[i] == isHasNextField)
                {
                    DebugLog($"skip char '{s[i]}'");
                    continue;
                }

                if (isSkipSep && s[i] == nameValueSeparator)
                {
                    DebugLog($"skip char '{s[i]}'");
                    continue;
                }

                return i;
            }

            return s.Length;
        }

        /// <summary>
        /// Skips a nested object or array value that starts after any ignored characters and
        /// colons, and returns the index past its trailing separators, or -1 when none starts there.
        /// </summary>
        private int SkipNestedValue(string s, int index)
        {
            var i = index;
            // Opening brackets are in ignoreChars, so they are excluded from this skip; that way
            // the scan stops where the nested value starts.
            while (i < s.Length && (s[i] == nameValueSeparator || (ignoreChars.Contains(s[i]) && s[i] != startClass && s[i] != startArray)))
            {
                i++;
            }

            if (i >= s.Length || (s[i] != startClass && s[i] != startArray))
            {
                return -1;
            }

            // Both bracket kinds are counted together, brackets inside strings are ignored, and
            // the character after a backslash is skipped. Example: from ': {"x": [1]}, "y"', depth
            // goes 1, 2, 1, 0, and the returned index is the quote before y.
            var depth = 0;
            var isInString = false;
            for (; i < s.Length; i++)
            {
                var c = s[i];
                if (isInString)
                {
                    if (c == special)
                    {
                        i++;
                    }
                    else if (c == startString)
                    {
                        isInString = false;
                    }
                }
                else if (c == startString)
                {
                    isInString = true;
                }
                else if (c == startClass || c == startArray)
                {
                    depth++;
                }
                else if ((c == endClass || c == endArray) && --depth == 0)
                {
                    return SkipIgnoredChars(s, i + 1, true, true);
                }
            }

            return s.Length;
        }

        /// <summary>
        /// Every list is built as List&lt;itemType&gt; regardless of the requested collection type.
        /// The returned index is past the closing ']' or '}' and any trailing separators.
        /// </summary>
        private ContainerObjAndInt ParseIListByItemType(Type itemType, string s, int index)
        {
            var list = Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));

            if (!(list is IList resultList))
            {
                logger?.Log($"{logMsgBaseError} can't create IList for item type {itemType.Name}");
                return new ContainerObjAndInt()
                {
                    valueObj = null,
                    valueInt = s.Length,
                };
            }

            // The loop stops at once on a closing bracket, so an empty "[]" gives an empty list.
            index = SkipIgnoredChars(s, index, true, true);
            while (index < s.Length && s[index] != endArray && s[index] != endClass)
            {
                // Example: for [[1,2],[3]] read as a list of int lists, the first inner call reads
                // 1 and 2, steps over the first ] and its comma, and stops at 3. The second inner
                // call reads 3 and stops past the next ], which leaves the outer loop on the final
                // ].
                var containerObjAndInt0 = GetNextValue(itemType, s, index, true);
                var value = containerObjAndInt0.valueObj;
                index = containerObjAndInt0.valueInt;
                resultList.Add(value);
                index = SkipIgnoredChars(s, index, true, true);
            }

            // index + 1 steps over the closing bracket; when the text has run out, index is
            // s.Length and the skip simply returns s.Length.
            return new ContainerObjAndInt()
            {
                valueObj = resultList,
                valueInt = SkipIgnoredChars(s, index + 1, true, true),
            };
        }

        private ContainerObjAndInt ParseIList(Type resultType, string s, int index)
        {
            Type itemType;
            if (resultType.IsGenericType)
            {
                itemType = resultType.GetGenericArguments()[0];
            }
            else
            {
                itemType = resultType.GetElementType();
            }

            return ParseIListByItemType(itemType, s, index);
        }


        private ContainerObjAndInt ParseArray(Type resultType, string s, int index)
        {
            var itemType = resultType.GetElementType();
            // The array is filled by copying from the intermediate list, so an array and a list of
            // the same items are read from the same text.
            var containerObjAndInt0 = ParseIListByItemType(itemType, s, index);
            var value = containerObjAndInt0.valueObj;
            index = containerObjAndInt0.valueInt;
            Array resultArray;
            if (value is IList list)
            {
                resultArray = Array.CreateInstance(itemType, list.Count);
                for (int i = 0; i < resultArray.Length; i++)
                {
                    resultArray.SetValue(list[i], i);
                }
            }
            else
            {
                logger?.Log($"{logMsgBaseError} create empty Array");
                resultArray = Array.CreateInstance(itemType, 0);
            }

            return new ContainerObjAndInt()
            {
                valueObj = resultArray,
                valueInt = index,
            };
        }

        private ContainerObjAndInt ParseIDictionary(Type dictType, string s, int index)
        {
            var typeGenerics = dictType.GetGenericArguments();

            if (typeGenerics.Length != 2)
            {
                logger?.Log($"{logMsgBaseError} can't create IDictionary, invalid args");
            }
            if (dictType.IsGenericType)
            {
                if (dictType.IsGenericTypeDefinition == false)
                {
                    dictType = dictType.GetGenericTypeDefinition();
                }

                dictType = dictType.MakeGenericType(typeGenerics);
            }

            // Rebuilding from the definition and its own arguments gives back the same closed
            // type. The requested type itself is instantiated, so it needs a public parameterless
            // constructor; otherwise CreateInstance throws into GetFromString's catch and the
            // result is null.
            var dict = Activator.CreateInstance(dictType);

            if (!(dict is IDictionary resultDict))
            {
                var itemName = dictType.GetType().Name;
                logger?.Log(
                    $"{logMsgBaseError} can't create IDictionary {itemName} for item type {typeGenerics[0].Name}, {typeGenerics[1].Name}");
                return new ContainerObjAndInt()
                {
                    valueObj = null,
                    valueInt = s.Length,
                };
            }

            var itemKeyType = typeGenerics[0];
            var itemValueType = typeGenerics[1];

            index = SkipIgnoredChars(s, index, true, true);
            while (index < s.Length && s[index] != endClass && s[index] != endArray)
            {
                // Keys are read with isSkipSep off, so the index stops on the colon, and the value
                // read then skips it. Example: {"a": 1, "b": 2} read into Dictionary<string,int>
                // gives a=1 and b=2.
                var containerObjAndInt0 = GetNextValue(itemKeyType, s, index, false);
                index = containerObjAndInt0.valueInt;

                var containerObjAndInt1 = GetNextValue(itemValueType, s, index, true);
                index = containerObjAndInt1.valueInt;

                // Add throws on a repeated key; GetFromString's catch then returns the whole
                // dictionary as null and moves the index to the end of the text.
                resultDict.Add(containerObjAndInt0.valueObj, containerObjAndInt1.valueObj);
                DebugLog($"debug {logMsgBase} dict add key {containerObjAndInt0.valueObj}");
                index = SkipIgnoredChars(s, index, true, true);
            }

            return new ContainerObjAndInt()
            {
                valueObj = resultDict,
                valueInt = SkipIgnoredChars(s, index + 1, true, true),
            };
        }

        /// <summary>
        /// True if targetType fits sourceType, or if any class in sourceType's assembly implements
        /// the generic targetType and is, or implements, sourceType's generic definition, which has
        /// argsCount generic arguments. The scan depends
        /// on the assembly, not only on sourceType itself.
        /// </summary>
        private bool IsTypeOf(Type targetType, Type sourceType, int argsCount)
        {
            if (sourceType.IsAssignableFrom(targetType))
            {
                DebugLog($"debug {logMsgBase} is {targetType.Name}");
                return true;
            }

            // Example: List<int> fails the first test against the open IList<>. The scan of its
            // assembly finds List<T>, which implements IList<T> and has the same generic
            // definition, so List<int> counts as a list.
            var types = sourceType.Assembly.GetTypes();
            foreach (var type in types)
            {
                if (type.IsClass)
                {
                    var ints = type.GetInterfaces();
                    foreach (var i in ints)
                    {
                        if (i.IsGenericType &&
                            i.GetGenericTypeDefinition() == targetType &&
                            sourceType.GetGenericArguments().Length == argsCount &&
                            sourceType.IsGenericType &&
                            ((type.IsGenericType &&
                              type.GetGenericTypeDefinition() == sourceType.GetGenericTypeDefinition()) ||
                             type.GetInterfaces().Any(t => t.IsGenericType &&
                                 t.GetGenericTypeDefinition() == sourceType.GetGenericTypeDefinition())))
                        {
                            DebugLog($"debug {logMsgBase} is {targetType.Name} assembly interface");
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a value of resultType from index, trying array, list-like, dictionary-like and
        /// finally a plain class filled field by field. Any failure here or deeper is caught below
        /// and gives null with the index set to s.Length, which also ends every enclosing list,
        /// dictionary or object loop.
        /// </summary>
        private ContainerObjAndInt GetFromString(Type resultType, string s, int index)
        {
            try
            {
                DebugLog($"debug {logMsgBase} GetFromString");

                if (resultType.IsArray)
                {
                    DebugLog($"debug {logMsgBase} is array");
                    return ParseArray(resultType, s, index);
                }

                // The first test also holds for types that IList itself derives from, such as
                // ICollection, IEnumerable and object, so those take the list path too.
                if (resultType.IsAssignableFrom(typeof(IList))
                    || IsTypeOf(typeof(IList<>), resultType, 1)
                )
                {
                    return ParseIList(resultType, s, index);
                }

                if (resultType.IsAssignableFrom(typeof(IDictionary))
                    || IsTypeOf(typeof(IDictionary<,>), resultType, 2))
                {
                    return ParseIDictionary(resultType, s, index);
                }

                if (resultType.IsGenericType && resultType.IsGenericTypeDefinition == false)
                {
                    var typeGenerics = resultType.GetGenericArguments();
                    resultType = resultType.GetGenericTypeDefinition();
                    resultType = resultType.MakeGenericType(typeGenerics);
                }

                var val = Activator.CreateInstance(resultType);
                var itt = index;
                while (itt < s.Length && s[itt] != endArray && s[itt] != endClass)
                {
                    var containerStringAndInt0 = GetNextFieldName(s, itt);

                    var fieldName = containerStringAndInt0.valueString;
                    // An empty name, as in "": 1, has its value read as a string token and
                    // discarded.
                    if (string.IsNullOrWhiteSpace(fieldName))
                    {
                        DebugLog($"{logMsgBase} IsNullOrWhiteSpace field {fieldName}, class type {resultType.Name}");
                        itt = GetNextValue(typeof(string), s, containerStringAndInt0.valueInt, true).valueInt;
                        continue;
                    }

                    itt = containerStringAndInt0.valueInt;
                    // Type.GetField matches public fields by exact, case-sensitive name.
                    // Properties are never filled, and such names take the skip path below.
                    var fieldInfo = resultType.GetField(fieldName);
                    DebugLog($"{logMsgBase} field {fieldName}, class type {resultType.Name}");

                    if (isDebugLog)
                    {
                        var firstFields = resultType.GetFields();
                        DebugLog($"{logMsgBase} fields in class: ");
                        foreach (var ff in firstFields)
                        {
                            DebugLog(ff.Name);
                        }
                    }

                    // An unknown field's value is skipped as a string token, or as a unit when it
                    // is a nested object or array.
                    if (fieldInfo == null)
                    {
                        logger?.Log(
                            $"{logMsgBaseError} can't find field {fieldName} for type {resultType.Name}. Try to skip.");
                        var skipped = SkipNestedValue(s, itt);
                        itt = skipped >= 0 ? skipped : GetNextValue(typeof(string), s, itt, true).valueInt;
                        continue;
                    }

                    // Example: for {"a": 5, "b": "x"}, reading the name a stops on the colon. This
                    // call skips the colon, reads 5 and its comma, and the next pass starts at the
                    // quote before b.
                    var containerObjAndInt10 = GetNextValue(fieldInfo.FieldType, s, itt, true);
                    var value = containerObjAndInt10.valueObj;
                    itt = containerObjAndInt10.valueInt;
                    SetFieldClass(val, fieldName, value);
                }

                // itt + 1 steps over the closing brace; at the end of the text the result stays
                // s.Length.
                itt = SkipIgnoredChars(s, itt + 1, true, true);
                return new ContainerObjAndInt()
                {
                    valueObj = val,
                    valueInt = itt
                };
            }
            catch (Exception e)
            {
                logger?.Log($"{logMsgBaseError} {e}");
            }

            return new ContainerObjAndInt()
            {
                valueObj = null,
                valueInt = s.Length,
            };
        }

        /// <summary>
        /// Pairs a parsed value with the index where the caller should continue.
        /// </summary>
        private class ContainerObjAndInt
        {
            public object valueObj;
            public int valueInt;
        }

        private class ContainerStringAndInt
        {
            public string valueString;
            public int valueInt;
        }
    }
}
