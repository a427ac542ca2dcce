/*
 * Turns loosely formatted JSON text into .NET objects by reflection, working directly on the
 * characters. Every parse step takes the text and a start index and returns a container with the
 * value, the index where reading resumes, and whether any data was found. GetFromString chooses by
 * target type between arrays, lists, dictionaries and plain objects, and it calls GetNextValue,
 * which calls back into it for each nested member, list item or dictionary entry. Scalars come
 * from ParseNextStringValue, which accepts quoted or bare tokens. The Skip helpers move the index
 * over whitespace, brackets, commas and colons. Most errors are logged rather than thrown and
 * become default values or null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ModHelper.Interfaces;

namespace ModHelper
{
    /// <summary>
    /// Keeps no parse state between calls apart from its settings; every position lives in the
    /// index values passed between methods.
    /// </summary>
    public class JsonReader : IJsonReader
    {
        private readonly ILogger logger;

        /// <summary>
        /// Besides whitespace this set holds the opening brackets, so helpers built on it step over
        /// '{' and '[' as if they were blanks; this is how the field-name reader gets past the '{'
        /// that opens an object.
        /// </summary>
        private readonly char[] ignoreChars = {' ', '\n', '\r', '\t', '\b', '\f', '\0', startClass, startArray};
        /// <summary>
        /// Whitespace only, so a helper using this set leaves an opening bracket in place for the
        /// nested parser to see.
        /// </summary>
        private readonly char[] spaceChars = {' ', '\n', '\r', '\t', '\b', '\f', '\0'};

        private const char startClass = '{';
        private const char endClass = '}';
        private const char startArray = '[';
        private const char endArray = ']';
        private const char hasNextField = ',';
        private const char special = '\\';
        private const char startString = '"';
        private const char nameValueSeparator = ':';

        /// <summary>
        /// Instance fields and properties of any access level; names are matched case-sensitively.
        /// </summary>
        private const BindingFlags GET_FIELDS_FILTER = 
            BindingFlags.Instance |
            BindingFlags.Public | BindingFlags.NonPublic |
            BindingFlags.GetField | BindingFlags.GetProperty | BindingFlags.SetProperty;

        private const string logMsgBaseError = "JsonReader error:";
        private const string logMsgBase = "JsonReader:";
        
        /// <summary>
        /// Gates the trace in VerboseDebugLog, which logs through LogInfo and can write several
        /// lines per input character.
        /// </summary>
        private readonly bool enableVerboseDebugLog;

        // parse json with abilities:
        // + could parse with missing data;
        // + could skip null parts "{ data = null }";
        // + could work without last type element "{ data = {1,2,} }";
        // + recursive parsing
        // + parse IList
        // + parse generic IList<T> item
        // + parse IDictionary
        // + parse generic IDictionary<T1, T2> key and value
        public JsonReader(ILogger logger = null, bool enableVerboseDebugLog = false)
        {
            this.logger = logger;
            this.enableVerboseDebugLog = enableVerboseDebugLog;
        }

        private void VerboseDebugLog(string s)
        {
            if (enableVerboseDebugLog)
            {
                logger?.LogInfo($"[DEBUG] {s}");
            }
        }

        public T FromFile<T>(string path) where T : class
        {
            string str;
            // Reads the whole file into memory before parsing; errors opening or reading the file
            // reach the caller.
            using (StreamReader reader = new StreamReader(path))
            {
                str = reader.ReadToEnd();
            }
            return FromString<T>(str);
        }

        public T FromString<T>(string s) where T : class
        {
            var result = GetFromString(typeof(T), s);
            // Yields null both when parsing failed and when the parsed object is not a T.
            return result.valueObj as T;
        }

        /// <summary>
        /// Parses the value at index as resultType and returns it with the index moved past its
        /// closing bracket and the separators after it. Any exception is logged and returns null
        /// with the index at the end of the text. Every enclosing loop then stops, so one failure
        /// ends the rest of the parse.
        /// </summary>
        private ContainerObjAndInt GetFromString(Type resultType, string s, int index = 0)
        {
            try
            {
                VerboseDebugLog($"{logMsgBase} GetFromString");

                if (resultType.IsArray)
                {
                    VerboseDebugLog($"{logMsgBase} is array");
                    return ParseArray(resultType, s, index);
                }

                // IsTypeOf passes a type with one generic argument when any class in that type's
                // assembly implements IList<>; a generic type with two arguments fails here and
                // reaches the dictionary test below.
                if (resultType.IsAssignableFrom(typeof(IList)) ||
                    IsTypeOf(typeof(IList<>), resultType, 1))
                {
                    return ParseIList(resultType, s, index);
                }

                if (resultType.IsAssignableFrom(typeof(IDictionary)) ||
                    IsTypeOf(typeof(IDictionary<,>), resultType, 2))
                {
                    return ParseIDictionary(resultType, s, index);
                }

                // Reached when the source text itself is null, as with FromString(null): an empty
                // instance is returned without parsing.
                if (s == null)
                {
                    // the json value is null. Ignore.
                    return new ContainerObjAndInt { valueObj = Activator.CreateInstance(resultType) };
                }

                if (resultType.IsGenericType && !resultType.IsGenericTypeDefinition)
                {
                    var args = resultType.GetGenericArguments();
                    resultType = resultType.GetGenericTypeDefinition();
                    resultType = resultType.MakeGenericType(args);
                }

                // Requires a parameterless constructor or a value type; otherwise the exception
                // lands in the catch below.
                var result = Activator.CreateInstance(resultType);
                // enter to class or array
                int i = index;
                // Stays true while no member has been set, so an object written as {} reports no
                // data, and the list and dictionary parsers drop it: [{}, {"a":1}] keeps one item.
                bool isMissedValue = true;
                // Either kind of closing bracket ends the loop; it is not matched against the
                // bracket that opened the object.
                while (i < s.Length && s[i] != endArray && s[i] != endClass)
                {
                    // Names are read with colons kept as terminators, so the returned index stops
                    // on the colon before the value, for quoted names and for bare ones such as
                    // {a:1}.
                    var fieldInfo = GetNextFieldName(s, i);
                    string field = fieldInfo.valueString;

                    // A blank name, such as the empty slot after a trailing comma, is skipped;
                    // a value that follows it after a colon is read past as a string.
                    if (string.IsNullOrWhiteSpace(field?.Trim()))
                    {
                        VerboseDebugLog($"{logMsgBase} IsNullOrWhiteSpace field {field}, class type {resultType.Name}");
                        // For {} the name reader skips the '{' and stops at '}' with an empty
                        // name, so the loop ends and the object comes back empty.
                        i = fieldInfo.valueInt;
                        if (i < s.Length && s[i] == nameValueSeparator)
                        {
                            i = GetNextValue(typeof(string), s, i).valueInt;
                        }
                        continue;
                    }

                    i = fieldInfo.valueInt;
                    // Fields are looked up before properties, so a field wins over a property of
                    // the same name.
                    var memberInfo = resultType.GetField(field, GET_FIELDS_FILTER);
                    PropertyInfo propertyInfo = null;
                    if (memberInfo == null)
                    {
                        propertyInfo = resultType.GetProperty(field, GET_FIELDS_FILTER);
                    }
                    VerboseDebugLog($"{logMsgBase} field {field}, class type {resultType.Name}");
                    if (enableVerboseDebugLog)
                    {
                        var fields = resultType.GetFields(GET_FIELDS_FILTER);
                        if (fields != null)
                        {
                            VerboseDebugLog($"{logMsgBase} fields in class: ");
                            foreach (var fieldItem in fields)
                            {
                                VerboseDebugLog(fieldItem.Name);
                            }
                        }
                        var props = resultType.GetProperties(GET_FIELDS_FILTER);
                        if (props != null)
                        {
                            VerboseDebugLog($"{logMsgBase} props in class: ");
                            foreach (var propsItem in props)
                            {
                                VerboseDebugLog(propsItem.Name);
                            }
                        }
                    }
                    // Unknown keys are logged and their value is skipped: a nested object or array
                    // as a whole unit, anything else as a string.
                    if (memberInfo == null && propertyInfo == null)
                    {
                        logger?.LogWarn($"{logMsgBaseError} can't find field / property {field} for type {resultType.Name}. Try to skip.");
                        // Whitespace, commas and the colon are passed over so that the first
                        // character of the value can be checked for a bracket.
                        var valueStart = SkipSpaceChars(s, i, true, true);
                        if (valueStart < s.Length && (s[valueStart] == startClass || s[valueStart] == startArray))
                        {
                            // A nested unknown value is skipped by bracket counting, so its inner
                            // names are not taken for fields of this object.
                            i = SkipNestedValue(s, valueStart);
                        }
                        else
                        {
                            i = GetNextValue(typeof(string), s, i).valueInt;
                        }
                    }
                    else
                    {
                        var memberType = memberInfo?.FieldType ?? propertyInfo.PropertyType;
                        // The value is parsed even when the member cannot be written, which keeps
                        // the index moving past it.
                        var valueData = GetNextValue(memberType, s, i);
                        var value = valueData.valueObj;
                        i = valueData.valueInt;
                        if (memberInfo != null)
                        {
                            memberInfo.SetValue(result, value);
                            isMissedValue = false;
                        }
                        else if (propertyInfo.GetSetMethod(true) != null)
                        {
                            // Setters of any access level are accepted; a property with no setter
                            // is logged and left at its default.
                            propertyInfo.SetValue(result, value);
                            isMissedValue = false;
                        }
                        else
                        {
                            logger?.LogWarn($"{logMsgBaseError} property {field} set method is not found");
                        }
                    }
                }

                // exit class or array
                i = SkipIgnoredChars(s, i + 1, true, true);
                // The index was moved past the closing bracket and any following whitespace,
                // commas, colons and opening brackets, so the caller lands on its next item or
                // name.
                return new ContainerObjAndInt { valueObj = result, valueInt = i, isMissedValue = isMissedValue };
            }
            catch (Exception ex)
            {
                logger?.LogError($"{logMsgBaseError} {ex}");
            }
            return new ContainerObjAndInt { valueObj = null, valueInt = s.Length };
        }

        /// <summary>
        /// An array is parsed as a List of the element type and then copied into a new array of
        /// exactly that length.
        /// </summary>
        private ContainerObjAndInt ParseArray(Type resultType, string s, int index)
        {
            var itemType = resultType.GetElementType();
            if (s == null)
            {
                return new ContainerObjAndInt { valueObj = Array.CreateInstance(itemType, 0) };
            }

            var resultValues = ParseIListByItemType(itemType, s, index);
            Array resultList;
            var list = resultValues.valueObj as IList;

            if (list != null)
            {
                resultList = Array.CreateInstance(itemType, list.Count);
                for (int i = 0; i < resultList.Length; i++)
                {
                    resultList.SetValue(list[i], i);
                }
            }
            else
            {
                // Reached only when the list parser returned no list; the caller still gets an
                // empty array.
                logger?.Log($"{logMsgBaseError} create empty Array");
                resultList = Array.CreateInstance(itemType, 0);
            }

            return new ContainerObjAndInt { valueObj = resultList, valueInt = resultValues.valueInt };
        }

        /// <summary>
        /// Creates the requested type with Activator, so it must be a creatable class such as
        /// Dictionary&lt;,&gt;; key and value types come from its two generic arguments.
        /// </summary>
        private ContainerObjAndInt ParseIDictionary(Type dictType, string s, int index)
        {
            if (s == null)
            {
                return new ContainerObjAndInt { valueObj = Activator.CreateInstance(dictType) as IDictionary };
            }
            var genericArgs = dictType.GetGenericArguments();
            if (genericArgs.Length != 2)
            {
                logger?.Log($"{logMsgBaseError} can't create IDictionary, invalid args");
            }
            if (dictType.IsGenericType)
            {
                if (!dictType.IsGenericTypeDefinition)
                {
                    dictType = dictType.GetGenericTypeDefinition();
                }
                dictType = dictType.MakeGenericType(genericArgs);
            }

            var dict = Activator.CreateInstance(dictType) as IDictionary;
            if (dict == null)
            {
                var typeName = dictType.GetType().Name;
                logger?.Log($"{logMsgBaseError} can't create IDictionary {typeName} for item type {genericArgs[0].Name}, {genericArgs[1].Name}");
                return new ContainerObjAndInt { valueObj = null, valueInt = s.Length };
            }

            var keyType = genericArgs[0];
            var valueType = genericArgs[1];
            // Steps over the opening '{' and any leading blanks, because the ignore set includes
            // the '{'.
            index = SkipIgnoredChars(s, index, true, true);
            while (index < s.Length && s[index] != endClass && s[index] != endArray)
            {
                // The key is read with colons kept as terminators, so it stops at the ':'; reading
                // the value then skips that colon.
                var key = GetNextValue(keyType, s, index, false);
                index = key.valueInt;
                var value = GetNextValue(valueType, s, index);
                index = value.valueInt;
                // An entry is stored only when both key and value carry data and the value is not
                // null. So "k": "" with string values, and "k": {} or "k": null with object
                // values, are dropped. A repeated key overwrites the earlier entry.
                if (!key.isMissedValue && !value.isMissedValue && value.valueObj != null)
                {
                    dict[key.valueObj] = value.valueObj;
                }

                VerboseDebugLog($"{logMsgBase} dict add key {key.valueObj}");
                index = SkipIgnoredChars(s, index, true, true);

            }

            // The index sits on the closing bracket here, and +1 steps past it.
            return new ContainerObjAndInt { valueObj = dict, valueInt = index + 1 };
        }

        /// <summary>
        /// Reads one scalar token, either a quoted string or a bare run of characters. It returns
        /// the text, the resume index and whether any character was captured. skipSep decides
        /// whether colons are skipped before the token and after a closing quote; names pass false
        /// so that they stop at the colon.
        /// </summary>
        private ContainerStringAndInt ParseNextStringValue(string s, int index, bool skipSep = true)
        {
            var sb = new System.Text.StringBuilder();
            bool isStringOpened = false;
            // Stays true for an empty token, so "" counts as missing, like an absent value, and
            // list and dictionary parsers drop it: ["a","","b"] gives two items.
            bool isMissedValue = true;
            int i;
            for (i = index; i < s.Length; i++)
            {
                var char1 = s[i];
                VerboseDebugLog($"{logMsgBase} ParseNextStringValue for process {char1}");
                // Outside quotes every step first skips blanks and opening brackets, so a bare
                // token loses its inner whitespace: 1 2 reads as "12".
                if (!isStringOpened)
                {
                    i = SkipIgnoredChars(s, i, skipSep: skipSep);
                    if (i >= s.Length)
                    {
                        logger?.Log($"{logMsgBaseError} class field value parsing internal issue. Set default value.");
                        break;
                    }

                    char1 = s[i];
                    if (char1 == startString)
                    {
                        isStringOpened = true;
                        VerboseDebugLog($"{logMsgBase} ParseNextStringValue is startString case");
                        continue;
                    }
                    // A closing bracket is left unconsumed so that the caller's loop can see it.
                    if (char1 == endArray || char1 == endClass)
                    {
                        break;
                    }
                    if (char1 == hasNextField || char1 == nameValueSeparator)
                    {
                        // A comma or colon ends a bare token and trailing separators are consumed,
                        // except that a colon is kept when skipSep is false.
                        i = SkipIgnoredChars(s, i, true, skipSep);
                        break;
                    }
                }
                else
                {
                    if (char1 == special)
                    {
                        VerboseDebugLog($"{logMsgBase} ParseNextStringValue is special case");
                        // A backslash followed by a quote yields a bare quote, while any other
                        // escape keeps the backslash: "a\nb" reads as a, backslash, n, b, not as a
                        // newline.
                        i++;
                        if (i >= s.Length)
                        {
                            logger?.Log($"{logMsgBaseError} class field value parsing internal issue with special symbols. Set default value.");
                            break;
                        }
                        char1 = s[i];
                        if (char1 != startString)
                        {
                            sb.Append(special);
                        }
                    }
                    else if (char1 == startString)
                    {
                        VerboseDebugLog($"{logMsgBase} ParseNextStringValue is startString end case");
                        // After the closing quote the index skips blanks and commas, and colons
                        // too when skipSep is true; with skipSep false it stops on the colon that
                        // follows a name.
                        i = SkipIgnoredChars(s, ++i, true, skipSep);
                        break;
                    }
                }

                // Every path that gets here appends the current character: a bare-token character,
                // a quoted character, or the character after a backslash.
                VerboseDebugLog($"{logMsgBase} ParseNextStringValue append {char1}");
                sb.Append(char1);
                isMissedValue = false;
            }
            var result = sb.ToString();
            VerboseDebugLog($"{logMsgBase} ParseNextStringValue {result}, end at index {i}");
            return new ContainerStringAndInt { valueString = result, valueInt = i, isMissedValue = isMissedValue };
        }

        private ContainerStringAndInt GetNextFieldName(string s, int index)
        {
            VerboseDebugLog($"{logMsgBase} GetNextFieldName");
            // skipSep is false, so the returned index stays on the colon between name and value.
            return ParseNextStringValue(s, index, false);
        }

        /// <summary>
        /// Reads the value at index as valueType. Nullable&lt;T&gt; is read as T, and primitives
        /// and decimal go through the numeric or Convert branch. Types that a string can be
        /// assigned to get the raw text, a bare null gives null, and every other type recurses into
        /// GetFromString.
        /// </summary>
        private ContainerObjAndInt GetNextValue(Type valueType, string s, int index, bool skipSep = true)
        {
            VerboseDebugLog($"{logMsgBase} GetNextValue");
            valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;
            // Leading blanks, commas and, when skipSep is true, colons are stepped over; opening
            // brackets are kept for GetFromString.
            var index1 = SkipSpaceChars(s, index, true, skipSep);
            if (index1 >= s.Length)
            {
                logger?.LogError($"{logMsgBaseError} class parsing internal issue at value type {valueType.Name}. Set default value.");
            }

            if (valueType.IsPrimitive || valueType == typeof(decimal))
            {
                var parsedValue = ParseNextStringValue(s, index1, skipSep);
                // An absent or empty token yields null rather than a default value, and flags the
                // result as missing.
                if (parsedValue.isMissedValue)
                {
                    return new ContainerObjAndInt { valueObj = null, valueInt = parsedValue.valueInt, isMissedValue = true};
                }
                try
                {
                    object value;
                    var typeCode = Type.GetTypeCode(valueType);
                    // All numeric types from SByte through Decimal are read with the invariant
                    // culture, 64-bit and decimal ones as decimal and the rest through double, and
                    // Convert.ChangeType then rounds the value. For example, "2.6" read as int
                    // becomes 3 and "1e3" becomes 1000. An overflowing value throws and falls into
                    // the default-value catch.
                    if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal)
                    {
                        if ((typeCode == TypeCode.Int64 || typeCode == TypeCode.UInt64 || typeCode == TypeCode.Decimal) &&
                            decimal.TryParse(parsedValue.valueString,
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out var decimalValue))
                        {
                            value = Convert.ChangeType(decimalValue, valueType);
                        }
                        else if (double.TryParse(parsedValue.valueString,
                            System.Globalization.NumberStyles.Any,
                            System.Globalization.CultureInfo.InvariantCulture,
                            out var doubleValue))
                        {
                            value = Convert.ChangeType(doubleValue, valueType);
                        }
                        else
                        {
                            value = Activator.CreateInstance(valueType);
                            logger?.Log($"{logMsgBaseError} incorrect convert, use default.");
                            logger?.Log($"Read value: {parsedValue.valueString}, type: {valueType.Name}");
                        }
                    }
                    else
                    {
                        // Boolean and Char arrive here. true and false parse through Convert in
                        // any letter case, a char needs a one-character token, and other text
                        // fails into the catch.
                        value = Convert.ChangeType(parsedValue.valueString, valueType);
                    }
                    return new ContainerObjAndInt { valueObj = value, valueInt = parsedValue.valueInt};
                }
                catch (Exception e)
                {
                    logger?.Log($"{logMsgBaseError} incorrect format, use default. Msg: {e}");
                    logger?.Log($"read value: {parsedValue.valueString}, type: {valueType.Name}");
                    // The type's default, such as 0 or false, is returned on conversion failure,
                    // with the index already past the token.
                    return new ContainerObjAndInt { valueObj = Activator.CreateInstance(valueType), valueInt = parsedValue.valueInt};
                }
            }

            // Also true for object and for interfaces that string implements, so a member typed
            // object receives the token read as text rather than a nested object.
            if (valueType.IsAssignableFrom(typeof(string)))
            {
                var parsedValue = ParseNextStringValue(s, index1, skipSep);
                return new ContainerObjAndInt { valueObj = parsedValue.valueString, valueInt = parsedValue.valueInt, isMissedValue = parsedValue.isMissedValue };
            }

            // A bare null token for an object or collection yields null.
            if (index1 < s.Length && string.CompareOrdinal(s, index1, "null", 0, 4) == 0)
            {
                // The token is consumed with the string reader so that the index moves past it;
                // the match against "null" is ordinal and case-sensitive.
                var nullValue = ParseNextStringValue(s, index1, skipSep);
                return new ContainerObjAndInt { valueObj = null, valueInt = nullValue.valueInt };
            }

            // Any opening bracket is still at index1; GetFromString and the list scanner step over
            // it themselves.
            var value1 = GetFromString(valueType, s, index1);
            return new ContainerObjAndInt { valueObj = value1.valueObj, valueInt = value1.valueInt, isMissedValue = value1.isMissedValue };
        }

        /// <summary>
        /// Returns the first index at or after index that is not whitespace or an opening bracket,
        /// and not a comma or colon when the matching flag is set; returns s.Length when nothing is
        /// left.
        /// </summary>
        private int SkipIgnoredChars(string s, int index, bool skipHasNextField = false, bool skipSep = false)
        {
            for (var i = index; i < s.Length; i++)
            {
                if (ignoreChars.Contains(s[i]))
                {
                    VerboseDebugLog($"skip char '{s[i]}'");
                    continue;
                }

                if (skipHasNextField)
                {
                    if (s[i] == hasNextField)
                    {
                        VerboseDebugLog($"skip char '{s[i]}'");
                        continue;
                    }
                }

                if (skipSep)
                {
                    if (s[i] == nameValueSeparator)
                    {
                        VerboseDebugLog($"skip char '{s[i]}'");
                        continue;
                    }
                }

                return i;
            }

            return s.Length;
        }

        /// <summary>
        /// Works like SkipIgnoredChars, except that opening brackets stop it.
        /// </summary>
        private int SkipSpaceChars(string s, int index, bool skipHasNextField = false, bool skipSep = false)
        {
            for (var i = index; i < s.Length; i++)
            {
                if (spaceChars.Contains(s[i]))
                {
                    VerboseDebugLog($"skip char '{s[i]}'");
                    continue;
                }

                if (skipHasNextField)
                {
                    if (s[i] == hasNextField)
                    {
                        VerboseDebugLog($"skip char '{s[i]}'");
                        continue;
                    }
                }

                if (skipSep)
                {
                    if (s[i] == nameValueSeparator)
                    {
                        VerboseDebugLog($"skip char '{s[i]}'");
                        continue;
                    }
                }

                return i;
            }

            return s.Length;
        }

        /// <summary>
        /// Starts on an opening bracket and counts depth, treating { and [ alike and ignoring
        /// brackets inside quoted strings and the character after a backslash. For {"x":[1,"]"]}
        /// the depth goes to 1, then 2, back to 1 at the real ']' and 0 at '}'. The index after the
        /// '}' is then returned, with trailing separators skipped. An unbalanced value returns
        /// s.Length.
        /// </summary>
        private int SkipNestedValue(string s, int index)
        {
            int depth = 0;
            bool inString = false;
            for (var i = index; i < s.Length; i++)
            {
                var c = s[i];
                if (inString)
                {
                    if (c == special)
                    {
                        i++;
                    }
                    else if (c == startString)
                    {
                        inString = false;
                    }
                }
                else if (c == startString)
                {
                    inString = true;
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

        private ContainerObjAndInt ParseIList(Type resultType, string s, int index)
        {
            // Takes the item type from the first generic argument; whatever list type was
            // requested, the result is a List<T> of that item type.
            var itemType = resultType.IsGenericType ? resultType.GetGenericArguments()[0] : resultType.GetElementType();
            if (s == null)
            {
                var listType = typeof(List<>).MakeGenericType(new[] { itemType });
                return new ContainerObjAndInt { valueObj = Activator.CreateInstance(listType) as IList };
            }
            return ParseIListByItemType(itemType, s, index);
        }

        private ContainerObjAndInt ParseIListByItemType(Type itemType, string s, int index)
        {
            var list = Activator.CreateInstance(typeof(List<>).MakeGenericType(new[] { itemType })) as IList;
            if (list == null)
            {
                logger?.LogError($"{logMsgBaseError} can't create IList for item type {itemType.Name}");
                return new ContainerObjAndInt { valueObj = null, valueInt = s.Length };
            }

            // Everything before the first '[' is skipped, including an opening '{'; text with no
            // '[' yields an empty list and the end index.
            while (index < s.Length && s[index] != startArray)
            {
                index++;
            }

            if (s.Length == index)
            {
                return new ContainerObjAndInt { valueObj = list, valueInt = index };
            }
            index++;

            index = SkipSpaceChars(s, index, true, true);
            while (index < s.Length && s[index] != endArray && s[index] != endClass)
            {
                var nextValue = GetNextValue(itemType, s, index);
                // Missing items, such as empty strings, empty objects and absent tokens, are not
                // added, so positions in the result can differ from positions in the source.
                if (!nextValue.isMissedValue)
                {
                    list.Add(nextValue.valueObj);
                }
                index = nextValue.valueInt;

                index = SkipSpaceChars(s, index, true, true);

            }

            // +1 steps past the closing bracket; separators after it are left for the caller.
            return new ContainerObjAndInt { valueObj = list, valueInt = index + 1 };
        }
        
        /// <summary>
        /// Returns true when sourceType is assignable from targetType. Otherwise it scans every
        /// type in sourceType's assembly on each call. It returns true once any class implements a
        /// generic interface whose definition is targetType, provided sourceType has argsCount
        /// generic arguments.
        /// </summary>
        private bool IsTypeOf(Type targetType, Type sourceType, int argsCount)
        {
            if (sourceType.IsAssignableFrom(targetType))
            {
                VerboseDebugLog($"{logMsgBase} is {targetType.Name}");
                return true; // for List<T>, Dict<>
            }

            foreach (var type in sourceType.Assembly.GetTypes())
            {
                if (type.IsClass)
                {
                    var interfaces = type.GetInterfaces();
                    foreach (var visitedInterface in interfaces)
                    {
                        if (visitedInterface.IsGenericType &&
                            visitedInterface.GetGenericTypeDefinition() == targetType &&
                            sourceType.GetGenericArguments().Length == argsCount)
                        {
                            VerboseDebugLog($"{logMsgBase} is {targetType.Name} assembly interface");
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        
        /// <summary>
        /// Result of one parse step: valueObj is the parsed value, valueInt the index to resume
        /// from, and isMissedValue marks a step that found no data, which the list and dictionary
        /// parsers then leave out.
        /// </summary>
        private class ContainerObjAndInt
        {
            // ReSharper disable InconsistentNaming
            public object valueObj;
            public int valueInt;
            public bool isMissedValue;
            // ReSharper restore InconsistentNaming
        }

        /// <summary>
        /// Same shape for scalar tokens, with the token text in valueString.
        /// </summary>
        private class ContainerStringAndInt
        {
            // ReSharper disable InconsistentNaming
            public string valueString;
            public int valueInt;
            public bool isMissedValue;
            // ReSharper restore InconsistentNaming
        }
    }
}
