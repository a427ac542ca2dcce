/*
 * Reads JSON text into .NET objects by walking the string with an index. Every parse helper takes
 * a start index and returns the value together with the index where reading stopped, and the
 * caller continues from there. FromString starts GetFromString, which sends arrays, lists and
 * dictionaries to their own parsers; otherwise it creates the object and fills its public fields
 * by name through reflection, using GetNextValue for each value. GetNextValue handles numbers,
 * booleans, chars and strings itself and recurses into GetFromString for nested objects. Opening
 * brackets are treated like whitespace, so structure comes from the target type and the closing
 * brackets. Failures are mostly logged and replaced by defaults or null rather than thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Globalization;
using ModHelper.Interfaces;

namespace ModHelper
{
    public class HelperJson : IJsonUtils, IJsonUtil
    {
        private ILogger logger;
        private const char startClass = '{';
        private const char endClass = '}';
        private const char startArray = '[';
        private const char endArray = ']';
        private const char isHasNextField = ',';
        private const char special = '\\';
        private const char startString = '"';
        private const char nameValueSeparator = ':';
        /// <summary>
        /// These characters are passed over between tokens. The opening brackets are included, so a
        /// brace or square bracket never starts anything by itself; the type being parsed decides
        /// what follows.
        /// </summary>
        private static char[] ignoreChars = { ' ', '\n', '\r', '\t', '\b', '\f', '\0', startClass, startArray };

        /// <summary>
        /// When true, each parsing step is traced through the logger.
        /// </summary>
        private bool isVerboseDebugLog = false;

        private string logMsgBaseError = $"{nameof(HelperJson)} error:";
        private string logMsgBase = $"{nameof(HelperJson)}:";

        public HelperJson(ILogger logger = null, bool isVerboseDebugLog = false)
        {
            this.logger = logger;
            this.isVerboseDebugLog = isVerboseDebugLog;
        }

        void VerboseDebugLog(string s)
        {
            if (isVerboseDebugLog) {
                logger?.LogInfo("[DEBUG] " + s);
            }
        }

        /// <summary>
        /// The whole file is read before parsing. A missing file throws from StreamReader, while
        /// parse errors are logged and give null.
        /// </summary>
        public T FromFile<T>(string path) where T : class 
        {
            string content = null;
            using (var r = new StreamReader(path)) {
                content = r.ReadToEnd();
            }
            return FromString<T>(content);
        }

        public T FromString<T>(string s) where T : class
        {
            // Parsing starts at index 0 of the whole string. The as cast turns a result of another
            // type into null.
            return GetFromString(typeof(T), s, 0).valueObj as T;
        }

        /// <summary>
        /// Result of a string-reading step: the text read and the index to resume from.
        /// </summary>
        class ContainerStringAndInt
        {
            public string valueString;
            public int valueInt;
        }

        /// <summary>
        /// Result of a value-reading step: the value and the index to resume from.
        /// </summary>
        class ContainerObjAndInt
        {
            public object valueObj;
            public int valueInt;
        }

        char GetSpecialChar(char c)
        {
            // Every case returns the character unchanged, so an escape such as a backslash
            // followed by n is not translated.
            switch (c) {
                
                case '\"':
                    return c;
                default:
                    return c;
            }
        }

        void SetFieldClass<T, R>(T instance, string fieldName, R fieldValue)
            where T : class where R : class
        {
            var sourceType = instance.GetType();
            VerboseDebugLog($"type={sourceType.Name}, field={fieldName}");
            // Looks up a public field by exact name; the caller has already checked that the field
            // exists.
            FieldInfo f = sourceType.GetField(fieldName);
            f.SetValue(instance, fieldValue);
        }

        /// <summary>
        /// Reads one token starting at index. Outside quotes, it skips ignored characters before
        /// every character and appends the rest. It stops at a closing bracket, which is left
        /// unconsumed, at a comma, or at a colon when colons are not skipped. So an unquoted 42 or
        /// true is read character by character, and 4 2 with a space comes out as 42. A quote
        /// switches to string mode, where everything is kept until the closing quote.
        /// </summary>
        ContainerStringAndInt ParseNextStringValue(string s, int index, bool isSkipSep = true)
        {
            StringBuilder sb = new StringBuilder();
            bool isNeedSpecialProcessing = false;
            int i = index;
            for (; i < s.Length; i++) {
                char c = s[i];
                VerboseDebugLog($"{logMsgBase} ParseNextStringValue for process {c}");
                if (!isNeedSpecialProcessing) {
                    i = SkipIgnoredChars(s, i, false, isSkipSep: isSkipSep);
                    if (i >= s.Length) {
                        logger?.Log(logMsgBaseError + " class field value parsing internal issue. Set default value.");
                        break;
                    }
                    c = s[i];
                    if (c == startString) {
                        isNeedSpecialProcessing = true;
                        VerboseDebugLog(logMsgBase + " ParseNextStringValue is startString case");
                        continue;
                    } else if (c == endArray || c == endClass) {
                        break;
                    } else if (c == isHasNextField || c == nameValueSeparator) {
                        i = SkipIgnoredChars(s, i, true, isSkipSep: isSkipSep);
                        break;
                    }
                } else {
                    // A backslash makes the next character part of the string, even if it is a
                    // quote. The backslash is dropped only before a quote, so an escaped quote
                    // becomes a plain quote and any other escape keeps both characters.
                    if (c == special) {
                        VerboseDebugLog(logMsgBase + " ParseNextStringValue is special case");
                        i++;
                        if (i >= s.Length) {
                            logger?.Log(logMsgBaseError + " class field value parsing internal issue with special symbols. Set default value.");
                            break;
                        }

                        c = GetSpecialChar(s[i]);
                        if (c != startString) {
                            sb.Append(special);
                        }
                    } else {
                        if (c == startString) {
                            VerboseDebugLog(logMsgBase + " ParseNextStringValue is startString end case");
                            // Steps over the closing quote and any whitespace or commas after it,
                            // leaving the index on the next token, or on the colon after a field
                            // name.
                            i = SkipIgnoredChars(s, ++i, true, isSkipSep: isSkipSep);
                            break;
                        }
                    }
                }
                VerboseDebugLog($"{logMsgBase} ParseNextStringValue append {c}");
                sb.Append(c);
            }

            string sFinal = sb.ToString();
            VerboseDebugLog($"{logMsgBase} ParseNextStringValue {sFinal}, end at index {i}");
            return new ContainerStringAndInt() {valueString = sFinal, valueInt = i};
        }

        /// <summary>
        /// Field names are read without skipping colons, so the name ends at its colon and the
        /// returned index points at that colon for the value read that follows.
        /// </summary>
        ContainerStringAndInt GetNextFieldName(string s, int index)
        {
            VerboseDebugLog(logMsgBase + " GetNextFieldName");
            return ParseNextStringValue(s, index, false);
        }

        ContainerObjAndInt GetNextValue(Type valueType, string s, int index, bool isSkipSep)
        {
            VerboseDebugLog(logMsgBase + " GetNextValue");
            // Nullable types are parsed as their underlying type, so an int? field reads like an
            // int.
            valueType = Nullable.GetUnderlyingType(valueType) ?? valueType;
            int indexAfterSkip = SkipIgnoredChars(s, index, true, isSkipSep: isSkipSep);
            // Reaching the end here is only logged; the branches below still run on the remaining
            // empty input.
            if (indexAfterSkip >= s.Length) {
                logger?.LogError(logMsgBaseError + " class parsing internal issue at value type " + valueType.Name + ". Set default value.");
            }
            // Numbers are parsed with the invariant culture and NumberStyles.Any. A value given as
            // 12.7 for an int field goes through double, and Convert rounds it to 13.
            if (valueType.IsPrimitive || valueType == typeof(decimal)) {
                var container = ParseNextStringValue(s, indexAfterSkip, isSkipSep: isSkipSep);
                try {
                    object value;
                    switch (Type.GetTypeCode(valueType)) {
                        case TypeCode.Decimal:
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                        case TypeCode.Int32:
                        case TypeCode.UInt32:
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Byte:
                        case TypeCode.SByte:
                            double doubleParse;
                            decimal decimalParse;
                            // Int64, UInt64 and Decimal values are read as decimal, so they keep
                            // every digit; other numbers go through double. Out-of-range values,
                            // such as 300 for a Byte, throw in ChangeType and fall back to the
                            // default.
                            if ((valueType == typeof(long) || valueType == typeof(ulong) || valueType == typeof(decimal)) &&
                                Decimal.TryParse(container.valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out decimalParse)) {
                                value = Convert.ChangeType(decimalParse, valueType);
                            } else if (Double.TryParse(container.valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out doubleParse)) {
                                value = Convert.ChangeType(doubleParse, valueType);
                            } else {
                                // Text that no numeric parse accepts, such as null or abc, gives
                                // the type's default, which here is 0.
                                value = Activator.CreateInstance(valueType);
                                logger?.Log(logMsgBaseError + " incorrect convert, use default.");
                                logger?.Log("Read value: " + container.valueString + ", type: " + valueType.Name);
                            }
                            break;
                        case TypeCode.Char:
                        case TypeCode.Boolean:
                        default:
                            // Booleans accept true or false in any case, and chars need a
                            // one-character string. Anything else throws and falls to the default
                            // below.
                            value = Convert.ChangeType(container.valueString, valueType);
                            break;
                    }
                    return new ContainerObjAndInt() {valueObj = value, valueInt = container.valueInt};
                } catch (Exception ex) {
                    logger?.Log($"{logMsgBaseError} incorrect format, use default. Msg: {ex}");
                    logger?.Log("read value: " + container.valueString + ", type: " + valueType.Name);
                    return new ContainerObjAndInt() {valueObj = Activator.CreateInstance(valueType), valueInt = container.valueInt};
                }
            } else if (valueType.IsAssignableFrom(typeof (string))) {
                var container = ParseNextStringValue(s, indexAfterSkip, isSkipSep: isSkipSep);
                return new ContainerObjAndInt() {valueObj = container.valueString, valueInt = container.valueInt};
            }
            // A bare null token, with no bracket before it, gives null for an object or collection.
            if (indexAfterSkip < s.Length && string.CompareOrdinal(s, indexAfterSkip, "null", 0, 4) == 0 &&
                s.IndexOfAny(new[] {startClass, startArray}, index, indexAfterSkip - index) < 0) {
                return new ContainerObjAndInt() {valueObj = null, valueInt = ParseNextStringValue(s, indexAfterSkip, isSkipSep: isSkipSep).valueInt};
            }
            // indexAfterSkip is already past the opening bracket, since opening brackets are
            // ignored characters.
            var container2 = GetFromString(valueType, s, indexAfterSkip);
            return new ContainerObjAndInt() {valueObj = container2.valueObj, valueInt = container2.valueInt};
        }

        /// <summary>
        /// Returns the index of the first character that is not skipped, or s.Length when only
        /// skippable characters remain. Whitespace and opening brackets are always skipped; commas
        /// and colons are skipped only when the matching flag is set.
        /// </summary>
        int SkipIgnoredChars(string s, int index, bool isSkipHasNextField = false, bool isSkipSep = false)
        {
            for (int i = index; i < s.Length; i++) {
                if (ignoreChars.Contains(s[i])) {
                    VerboseDebugLog($"skip char '{s[i]}'");
                    continue;
                } else if (isSkipHasNextField && s[i] == isHasNextField) {
                    VerboseDebugLog($"skip char '{s[i]}'");
                    continue;
                } else if (isSkipSep && s[i] == nameValueSeparator) {
                    VerboseDebugLog($"skip char '{s[i]}'");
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
            int i = index;
            // Only whitespace and colons are passed over here. The opening brackets are excluded
            // so the start of the value can be detected.
            while (i < s.Length && (s[i] == nameValueSeparator || (ignoreChars.Contains(s[i]) && s[i] != startClass && s[i] != startArray))) {
                i++;
            }
            if (i >= s.Length || (s[i] != startClass && s[i] != startArray)) {
                return -1;
            }
            int depth = 0;
            bool isInString = false;
            // Brackets inside quoted strings are not counted, and an escaped character is stepped
            // over so an escaped quote does not end the string. Example: for :{"a":[1,2]},"b":3,
            // depth rises to 2 and falls back to 0 at the closing brace, and the returned index
            // points at the quote before b.
            for (; i < s.Length; i++) {
                char c = s[i];
                if (isInString) {
                    if (c == special) {
                        i++;
                    } else if (c == startString) {
                        isInString = false;
                    }
                } else if (c == startString) {
                    isInString = true;
                } else if (c == startClass || c == startArray) {
                    depth++;
                } else if (c == endClass || c == endArray) {
                    depth--;
                    if (depth == 0) {
                        return SkipIgnoredChars(s, i + 1, true, true);
                    }
                }
            }
            // An unclosed value consumes the rest of the input.
            return s.Length;
        }

        ContainerObjAndInt ParseIListByItemType(Type itemType, string s, int index)
        {
            // The result is always a List of the item type, whatever list type was requested, and
            // it is filled through the non-generic IList.
            object resultListObj = Activator.CreateInstance(typeof(List<>).MakeGenericType(new[] {itemType}));
            IList listIListWrapper = resultListObj as IList;
            if (listIListWrapper == null) {
                logger?.LogError(logMsgBaseError + " can't create IList for item type " + itemType.Name);
                return new ContainerObjAndInt() {valueObj = null, valueInt = s.Length};
            }
            // Checks for a closing bracket first, so "[]" gives an empty list.
            index = SkipIgnoredChars(s, index, true, true);
            // Each item is read with colons skipped, and separators after it are skipped before
            // checking for the closing bracket.
            while (index < s.Length && s[index] != endArray && s[index] != endClass) {
                var container = GetNextValue(itemType, s, index, isSkipSep: true);
                var item = container.valueObj;
                index = container.valueInt;

                listIListWrapper.Add(item);
                index = SkipIgnoredChars(s, index, true, true);
            }
            // The + 1 steps over the closing bracket.
            return new ContainerObjAndInt() {valueObj = listIListWrapper, valueInt = index + 1};
        }

        ContainerObjAndInt ParseIList(Type resultType, string s, int index)
        {
            // For a generic list type, the first type argument is the item type; otherwise the
            // element type is used.
            Type itemType = resultType.IsGenericType ? resultType.GetGenericArguments()[0] : resultType.GetElementType();
            return ParseIListByItemType(itemType, s, index);
        }

        ContainerObjAndInt ParseArray(Type resultType, string s, int index)
        {
            Type itemType = resultType.GetElementType();
            // Items are parsed into a list first because the count is not known in advance, then
            // copied into an array of exactly that length.
            var container = ParseIListByItemType(itemType, s, index);

            if (container.valueObj is IList listWrapper) {
                var result = Array.CreateInstance(itemType, listWrapper.Count);
                for (int j = 0; j < result.Length; j++) {
                    result.SetValue(listWrapper[j], j);
                }
                return new ContainerObjAndInt() {valueObj = result, valueInt = container.valueInt};
            }
            logger?.Log(logMsgBaseError + " create empty Array");
            
            return new ContainerObjAndInt() {valueObj = Array.CreateInstance(itemType, 0), valueInt = container.valueInt};
        }

        ContainerObjAndInt ParseIDictionary(Type dictType, string s, int index)
        {
            var args = dictType.GetGenericArguments();
            if (args.Length != 2) {
                logger?.Log(logMsgBaseError + " can't create IDictionary, invalid args");
            }
            if (dictType.IsGenericType) {
                if (!dictType.IsGenericTypeDefinition) {
                    dictType = dictType.GetGenericTypeDefinition();
                }
                dictType = dictType.MakeGenericType(args);
            }
            object resultListObj = Activator.CreateInstance(dictType);

            var dictIDictionaryWrapper = resultListObj as IDictionary;
            if (dictIDictionaryWrapper == null) {
                string typeName = dictType.GetType().Name;
                logger?.Log(logMsgBaseError + " can't create IDictionary " + typeName + " for item type " + args[0].Name + ", " + args[1].Name);
                return new ContainerObjAndInt() {valueObj = null, valueInt = s.Length};
            }

            Type keyType = args[0];
            Type valueType = args[1];

            index = SkipIgnoredChars(s, index, true, true);
            while (index < s.Length && s[index] != endClass && s[index] != endArray) {
                // The key is read without skipping colons, so it ends at its colon; the value read
                // then skips that colon. For Dictionary<string,int> and {"a":1,"b":2}, this adds a
                // mapped to 1, then b mapped to 2.
                var containerKey = GetNextValue(keyType, s, index, isSkipSep: false);
                index = containerKey.valueInt;
                var containerValue = GetNextValue(valueType, s, index, isSkipSep: true);
                index = containerValue.valueInt;

                // A repeated key makes Add throw. The exception reaches the nearest GetFromString
                // catch, which logs it and returns null with the index at the end of the input.
                dictIDictionaryWrapper.Add(containerKey.valueObj, containerValue.valueObj);
                VerboseDebugLog($"{logMsgBase} dict add key {containerKey.valueObj}");
                index = SkipIgnoredChars(s, index, true, true);
            }
            return new ContainerObjAndInt() {valueObj = dictIDictionaryWrapper, valueInt = index + 1};
        }

        bool IsTypeOf(Type targetType, Type sourceType, int argsCount)
        {
            // Example: for List<int> and IList<>, the direct check fails because the target is an
            // open generic. But List<int> implements IList<int>, whose definition is IList<>, and
            // List<int> has one type argument, so the result is true.
            if (sourceType.IsAssignableFrom(targetType)) {
                VerboseDebugLog(logMsgBase + " is " + targetType.Name);
                return true;
            }

            // For an interface, scans every class in sourceType's assembly for any implementation
            // of targetType, so the check can pass even when sourceType itself does not implement
            // it. Other types are checked through their own interfaces.
            Type[] types = sourceType.IsInterface ? sourceType.Assembly.GetTypes() : new[] { sourceType };
            foreach (var t in types) {
                if (!t.IsClass) {
                    continue;
                }
                Type[] types1 = t.GetInterfaces();
                foreach (var t1 in types1) {
                    if (t1.IsGenericType && t1.GetGenericTypeDefinition() == targetType 
                        && sourceType.GetGenericArguments().Length == argsCount) {

                        VerboseDebugLog(logMsgBase + " is " + targetType.Name + " assembly interface");
                        return true;
                    }
                }
            }
            return false;
        }

        ContainerObjAndInt GetFromString(Type resultType, string s, int index)
        {
            try {
                VerboseDebugLog(logMsgBase + " GetFromString");
                // Arrays are checked before lists, and lists before dictionaries. Anything else is
                // parsed as an object with public fields.
                if (resultType.IsArray) {
                    VerboseDebugLog(logMsgBase + " is array");
                    return ParseArray(resultType, s, index);
                } else if (resultType.IsAssignableFrom(typeof(IList)) || IsTypeOf(typeof(IList<>), resultType, 1)) {
                    return ParseIList(resultType, s, index);
                } else if (resultType.IsAssignableFrom(typeof(IDictionary)) || IsTypeOf(typeof(IDictionary<,>), resultType, 2)) {
                    return ParseIDictionary(resultType, s, index);
                }

                if (resultType.IsGenericType) {
                    if (!resultType.IsGenericTypeDefinition) {
                        var args = resultType.GetGenericArguments();
                        resultType = resultType.GetGenericTypeDefinition();
                        resultType = resultType.MakeGenericType(args);
                    }
                }

                // The type needs a parameterless constructor; otherwise the exception is caught
                // below and null is returned.
                object resultObj = Activator.CreateInstance(resultType);
                int i = index;
                // Each pass reads one field name and its value, until a closing bracket at the
                // current index ends the object.
                while (i < s.Length && s[i] != endArray && s[i] != endClass) {

                    string fieldName;
                    var container = GetNextFieldName(s, i);
                    fieldName = container.valueString;
                    if (String.IsNullOrWhiteSpace(fieldName)) {
                        VerboseDebugLog($"{logMsgBase} IsNullOrWhiteSpace field " + fieldName + ", class type " + resultType.Name);
                        // An empty field name means a stray separator or token; parsing resumes
                        // after it, and a value that follows a colon is consumed.
                        i = container.valueInt;
                        if (i < s.Length && s[i] == nameValueSeparator) {
                            i = GetNextValue(typeof(string), s, i, true).valueInt;
                        }
                        continue;
                    }
                    i = container.valueInt;
                    //читаем дальше как тип филда и записываем
                    FieldInfo fi = resultType.GetField(fieldName);
                    VerboseDebugLog($"{logMsgBase} field " + fieldName + ", class type " + resultType.Name);

                    if (isVerboseDebugLog) {
                        FieldInfo[] fields = resultType.GetFields();
                        VerboseDebugLog(logMsgBase + " fields in class: ");
                        foreach (var field in fields) {
                            VerboseDebugLog(field.Name);
                        }
                    }

                    if (fi == null) {
                        logger?.LogWarning($"{logMsgBaseError} can't find field {fieldName} for type {resultType.Name}. Try to skip.");
                        // Unknown fields are skipped as a string value, or as a whole nested
                        // object or array when one is in that position.
                        int skipped = SkipNestedValue(s, i);
                        i = skipped >= 0 ? skipped : GetNextValue(typeof(string), s, i, isSkipSep: true).valueInt;
                    } else {
                        // The field's declared type drives how the value is parsed, including
                        // recursion into nested objects.
                        ContainerObjAndInt container2 = GetNextValue(fi.FieldType, s, i, isSkipSep: true);
                        object oj2 = container2.valueObj;
                        i = container2.valueInt;
                        SetFieldClass(resultObj, fieldName, oj2);
                    }
                }             
                // The ++i steps over the object's closing bracket, then separators are skipped so
                // the parent resumes at its next token.
                i = SkipIgnoredChars(s, ++i, true, true);
                return new ContainerObjAndInt() {valueObj = resultObj, valueInt = i};
            } catch (Exception ex) {
                logger?.LogError($"{logMsgBaseError} {ex}");
            }
            // On any error the index is set to the end of the input, which ends every enclosing
            // parse loop.
            return new ContainerObjAndInt() {valueObj = null, valueInt = s.Length};
        }        
    }
}
