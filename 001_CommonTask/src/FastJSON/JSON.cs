/*
 * Declares the delegate types for custom serialize and deserialize hooks, and the structs that
 * hold per-member reflection data: Getters pairs a member name and lower-case name with a getter,
 * while myPropInfo keeps a member's types, getter and setter, generic arguments and a
 * myPropInfoType category.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;

namespace FastJSON
{
    public delegate string Serialize(object data);
    public delegate object Deserialize(string data);

    struct Getters
    {
        public string Name;
        public string lcName;
        public Reflection.GenericGetter Getter;
    }

    enum myPropInfoType
    {
        Int,
        Long,
        String,
        Bool,
        DateTime,
        Enum,
        Guid,
        Array,
        ByteArray,
        Dictionary,
        StringKeyDictionary,
        NameValue,
        StringDictionary,
        Hashtable,
        DataSet,
        DataTable,
        Custom,
        Unknown
    }

    struct myPropInfo
    {
        public Type pt;
        public Type bt;
        public Type changeType;
        public Reflection.GenericSetter setter;
        public Reflection.GenericGetter getter;
        public Type[] GenericTypes;
        public string Name;
        public myPropInfoType Type;
        public bool CanWrite;
        public bool IsClass;
        public bool IsValueType;
        public bool IsGenericType;
        public bool IsStruct;
    }
}
