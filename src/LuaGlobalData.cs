/*
 * Gives Lua a process-wide ListData slot, dataset, plus factories for ValueData boxes and ListData
 * dictionaries. ListData maps any key object to a value. Its Foreach calls a Lua function for each
 * entry and stops early when the function returns true. Delete calls made during Foreach are
 * queued and applied afterwards, since removing from a Dictionary mid-enumeration throws.
 */
using System;
using System.Collections.Generic;
using SLua;

[CustomLuaClass]
public class LuaGlobalData
{
    /// <summary>
    /// Stays null until Lua assigns it; nothing here creates it.
    /// </summary>
    static ListData _dataset = null;

    public static ListData dataset
    {
        get { return _dataset; }
        set { _dataset = value; }
    }

    public static ValueData NewValue(object v)
    {
        return new ValueData(v);
    }

    public static ListData NewList()
    {
        return new ListData();
    }

    public class ValueData
    {
        object __value;

        public ValueData(object v)
        {
            __value = v;
        }

        public string Type
        {
            get { return "ValueData"; }
        }

        public object Value
        {
            get { return __value; }
            set { __value = value; }
        }
    }

    public class ListData
    {
        /// <summary>
        /// True only while Foreach runs; makes Delete queue keys instead of removing them.
        /// </summary>
        bool __is_foreaching;
        Dictionary<object, object> __values = new Dictionary<object, object>();
        List<string> __remove = new List<string>();

        internal ListData()
        {
        }

        public string Type
        {
            get { return "ListData"; }
        }

        public void Add(object key, object data)
        {
            // The indexer overwrites an existing key instead of throwing on a duplicate.
            __values[key] = data;
        }

        /// <summary>
        /// Takes string keys only, so entries added under non-string keys can be dropped only
        /// through Clear.
        /// </summary>
        public void Delete(string k)
        {
            if (__is_foreaching == false)
            {
                __values.Remove(k);
            }
            else
            {
                __remove.Add(k);
            }
        }

        public void Clear()
        {
            __values.Clear();
        }

        public object At(object key)
        {
            object data = null;
            // A missing key returns null, just as a key stored with a null value does.
            __values.TryGetValue(key, out data);
            return data;
        }

        public void Foreach(LuaFunction func)
        {
            if (func == null)
            {
                return;
            }

            __is_foreaching = true;
            try
            {
                foreach (var pair in __values)
                {
                    var result = func.call(pair.Key, pair.Value);
                    // A non-null, non-bool return makes the cast throw; the catch logs it and
                    // iteration ends.
                    if (result != null && (bool)result == true)
                    {
                        break;
                    }
                }
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
            finally
            {
                // Runs even when the callback threw: clears the flag, then applies the queued
                // deletes.
                __is_foreaching = false;
                for (int i = 0; i < __remove.Count; i++)
                {
                    __values.Remove(__remove[i]);
                }
                __remove.Clear();
            }
        }
    }
}
