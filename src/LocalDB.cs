/*
 * Keeps every loaded record in memory, grouped by Type and then by an ordinally compared string
 * key, behind a lazily created shared instance. UpdateData adds or replaces records. GetModel
 * finds them by exact type first and then through base or derived type tables. The removal methods
 * close records before dropping them. Each type's table is created on first use together with
 * reflection lookups for the static CreateDB, ResetDB and DestroyDB methods; of these, only
 * DestroyDB is ever called, when the type's table is removed.
 */
using Evnonex;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Reflection;
using Sirenix.OdinInspector;
using Newtonsoft.Json;

namespace Evnonex
{
    public class LocalDB : ClosableBase
    {
        /// <summary>
        /// Backing field for Shared; DoClose resets it, so the next Shared access builds a fresh
        /// instance.
        /// </summary>
        protected static LocalDB _shared;
        
        public delegate void KeyedDataDelegate(Type data_type, string keyname, IDbModel model);
        public delegate void KeyedDataChangingDelegate(Type data_type, string keyname, IDbModel olddata, IDbModel newdata);

        public event KeyedDataDelegate DataAddedNew;
        /// <summary>
        /// Raised while the old record is still open, just before it is closed and replaced.
        /// </summary>
        public event KeyedDataChangingDelegate DataReplacing;
        /// <summary>
        /// Raised for each record before it is closed and dropped.
        /// </summary>
        public event KeyedDataDelegate DataRemoving;

        /// <summary>
        /// Reflection results for a type's CreateDB, ResetDB and DestroyDB methods; a null field
        /// means the type has no public method of that name.
        /// </summary>
        private class StaticMethodInfo
        {
            public MethodInfo createData;
            public MethodInfo resetData;
            public MethodInfo destroyData;

            public StaticMethodInfo() { }

            public void Dispose()
            {
                createData = resetData = destroyData = null;
            }
        }

        public const string kSTATIC_CREATE_METHOD_NAME  = "CreateDB";
        public const string kSTATIC_RESET_METHOD_NAME   = "ResetDB";
        public const string kSTATIC_DESTROY_METHOD_NAME = "DestroyDB";

        /// <summary>
        /// The outer key is the table's Type and the inner key is the record key. InitTypeTable
        /// fills this and staticMethodTable in step, so every type in one is also in the other.
        /// </summary>
        private Dictionary<Type, Dictionary<string, IDbModel>> typeTable = new Dictionary<Type, Dictionary<string, IDbModel>>();
        private Dictionary<Type, StaticMethodInfo> staticMethodTable;

        protected LocalDB()
        {
            Log("LocalDB.ctor()");
            BuildDataTables();
        }

        public static LocalDB Shared
        {
            get 
            {
                if (_shared == null) _shared = new LocalDB();
                return _shared;
            }
        }

        protected override void DoClose()
        {
            // Records are purged first so that DataRemoving handlers and DestroyDB hooks still run
            // while the events and tables exist; after this the instance is unusable and Shared
            // creates a new one.
            PurgeAllData();

            DataAddedNew = null;
            DataReplacing = null;
            DataRemoving = null;

            typeTable = null;
            staticMethodTable = null;
            _shared = null;
        }

        /// <summary>
        /// 移除LocalDB中的全部資料
        /// </summary>
        public void PurgeAllData()
        {
            // The keys are copied because RemoveDatas deletes from typeTable, and removing entries
            // while enumerating the dictionary would throw.
            var types = new List<Type>(typeTable.Keys);
            foreach(var type in types )
                RemoveDatas(type);
        }

        /// <summary>
        /// 取得目前資料庫中的資料筆數
        /// </summary>
        /// <returns></returns>
        public int CountAllData()
        {
            int count = 0;
            foreach(var kv in typeTable)
                count += kv.Value.Count;
            return count;
        }

        protected void Log(string m) { }
        protected void LogWarning(string m) { }

        private void BuildDataTables()
        {
            List<Type> typelist = new List<Type>();
            staticMethodTable = new Dictionary<Type, StaticMethodInfo>();
            foreach (var type in typelist)
            {
                InitTypeTable(type);
            }
        }

        protected Dictionary<string, IDbModel> InitTypeTable(Type type)
        {
            Dictionary<string, IDbModel> t_table;
            // The table and its method lookups are created together, and only for a new type; an
            // existing table is returned unchanged.
            if(!typeTable.TryGetValue(type, out t_table))
            {
                // Ordinal comparison matches keys only on their exact characters, so "Sword" and
                // "sword" are separate records.
                t_table = new Dictionary<string, IDbModel>(StringComparer.Ordinal);
                typeTable.Add(type, t_table);
                var method_info = new StaticMethodInfo();
                method_info.createData = type.GetMethod(kSTATIC_CREATE_METHOD_NAME);
                method_info.resetData = type.GetMethod(kSTATIC_RESET_METHOD_NAME);
                method_info.destroyData = type.GetMethod(kSTATIC_DESTROY_METHOD_NAME);
                staticMethodTable.Add(type, method_info);
            }
            return t_table;

        }
        /// <summary>
        /// 存取一個資料表
        /// </summary>
        /// <param name="type">Data type</param>
        /// <returns>Data table</returns>
        public Dictionary<string, IDbModel> GetOrNewDataTable(Type type)
        {
            Dictionary<string, IDbModel> t_table;
            // A lookup for an unknown type registers an empty table for it, which later shows up
            // in PurgeAllData and, as an empty list, in BuildTypeNameMap.
            if (!typeTable.TryGetValue(type, out t_table))
            {
                t_table = InitTypeTable(type);
            }
            return t_table;
        }
        /// <summary>
        /// 取得指定類型的全部資料
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] GetModels<T>() where T : IDbModel
        {
            var type = typeof(T);
            // Goes through GetOrNewDataTable, so asking for a type with no records returns an
            // empty array and leaves an empty table behind.
            var t_table = GetOrNewDataTable(type);
            if (t_table == null) return null;

            List<T> list = new List<T>();
            foreach(var v in t_table.Values)
            {
                // Records in this table were stored as T, so a direct cast is enough.
                list.Add((T)v);
            }

            return list.ToArray();
        }

        /// <summary>
        /// 更新DB中的一個資料 
        ///
        /// 如果資料確實不存在, 那麼就會用傳入的資料加入 LocalDB 
        ///
        /// 如果資料已經存在, LocalDB 會先把相同Key的對象關閉 
        /// 然後用傳入的對象取代 LocalDB中的舊對象 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="data"></param>
        public void UpdateData(Type type, IDbModel data)
        {

            var key = data.GetDbKey();
            // A record without a usable key cannot be stored: a null key, or one that
            // IsNullOrEmpty flags, returns with only a warning and raises no event.
            if(key==null || key.IsNullOrEmpty())
            {
                LogWarning("Data Keyname is NULL");
                return; 
            }
            var t_table = GetOrNewDataTable(type);
            IDbModel old;
            if (t_table.TryGetValue(key, out old))
            {
                // Storing the same record again, as judged by Equals, leaves the table untouched
                // and raises nothing. A different record raises DataReplacing while the old one is
                // still open, then closes it before the slot is overwritten.
                if (!old.Equals(data))
                {
                    DataReplacing?.Invoke(type, key, old, data);
                    old.Close();
                }
                else
                    return;

                old = null;
                t_table[key] = data;
            }
            else
            {
                t_table.Add(key, data);
                // Raised after the add, so handlers can already find the record.
                DataAddedNew?.Invoke(type, key, data);
            }
        }

        /// <summary>
        /// 更新DB中的一個資料 
        ///
        /// 如果資料確實不存在, 那麼就會用傳入的資料加入 LocalDB 
        ///
        /// 如果資料已經存在, LocalDB 會先把相同Key的對象關閉 
        /// 然後用傳入的對象取代 LocalDB中的舊對象 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="data"></param>
        public void UpdateData<T>(T data) where T : IDbModel => UpdateData(typeof(T), data as IDbModel);

        /// <summary>
        /// 取得DB中指定類型,Key的資料 
        /// </summary>
        /// <param name="keyname"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public IDbModel GetModel(string keyname, Type type)
        {
            Dictionary<string, IDbModel> t_table;
            IDbModel model;
            // An exact-type hit wins. Only on a miss, including a type with no table, is the wider
            // search tried.
            if (typeTable.TryGetValue(type, out t_table) && t_table.TryGetValue(keyname, out model))
                return model;

            //尝试用类型作模糊查询
            return TryGetSubOrBaseclassModel(keyname, type);
        }

        /// <summary>
        /// 尝试从表中用Key查询类型作是nested OR Subclass的资料
        /// </summary>
        /// <param name="key"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        IDbModel TryGetSubOrBaseclassModel(string key, Type type)
        {
            IDbModel model;
            //查询这个类型作为Subclass的资料
            foreach (var kv in typeTable)
            {
                if(type.IsSubclassOf(kv.Key) && kv.Value.TryGetValue(key, out model))
                    return model;
            }
            //查询作为Baseclass的资料
            foreach (var kv in typeTable)
            {
                if(kv.Key.IsSubclassOf(type) && kv.Value.TryGetValue(key, out model))
                    return model;
            }
            return null;
        }

        /// <summary>
        /// 取得DB中指定类型,Key的資料 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="keyname"></param>
        /// <returns></returns>
        public T GetModel<T>(string keyname) where T : IDbModel
        {
            var type = typeof(T);
            // Uses GetModel's widened search, so the record may come from a base or a derived
            // type's table.
            var model = GetModel(keyname, type);
            // A match from a base-type table whose record is not a T yields default.
            if (model is T)
                return (T)model;
            return default(T);
        }

        /// <summary>
        /// 移除DB中指定類型的全部資料 
        /// </summary>
        /// <param name="type"></param>
        public void RemoveDatas(Type type)
        {
            Dictionary<string, IDbModel> t_table;
            // An unknown type is a no-op, with no events and no DestroyDB call.
            if (!typeTable.TryGetValue(type, out t_table)) return;

            foreach (var kv in t_table)
            {
                // Each record is reported and closed before the table is cleared.
                DataRemoving?.Invoke(type, kv.Key, kv.Value);
                kv.Value.Close();

            }
            t_table.Clear();

            // This indexer cannot miss, because InitTypeTable adds this entry together with the
            // table.
            StaticMethodInfo method_info = staticMethodTable[type];
            // DestroyDB is invoked with no target and no arguments, so it must be a parameterless
            // static method; any other signature makes Invoke throw.
            if(method_info.destroyData != null) method_info.destroyData.Invoke(null, new object[0]);

            method_info.Dispose();
            // Dropping the table means the type starts fresh, with new method lookups, the next
            // time it is used.
            typeTable.Remove(type);
            staticMethodTable.Remove(type);
        }

        /// <summary>
        /// 移除DB中指定類型的全部資料 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public void RemoveDatas<T>() where T : IDbModel
        {
            var type = typeof(T);
            RemoveDatas(type);
        }

        /// <summary>
        /// 移除DB中指定類型,Key的資料(如果存在) 
        ///
        /// 回傳是否有任何資料被刪除 
        /// </summary>
        /// <param name="keyname"></param>
        /// <param name="type"></param>
        public bool RemoveData(string keyname, Type type)
        {
            Dictionary<string, IDbModel> t_table;
            // Unlike RemoveDatas, this leaves the type's table in place even when it becomes
            // empty, and it never calls DestroyDB.
            if (!typeTable.TryGetValue(type, out t_table)) return false;
            IDbModel data;
            if (t_table.TryGetValue(keyname, out data))
            {
                DataRemoving?.Invoke(type, keyname, data);
                data.Close();
                t_table.Remove(keyname);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 移除DB中指定類型,Key的資料(如果存在) 
        ///
        /// 回傳是否有任何資料被刪除 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="keyname"></param>
        public bool RemoveData<T>(string keyname) where T : IDbModel
        {
            return RemoveData(keyname, typeof(T));
        }

        /// <summary>
        /// 外部程式查照清單用 
        /// </summary>
       public Dictionary<Type, List<string>> BuildTypeNameMap()
        {
            // Returns a snapshot: the lists are newly built, so later changes to the database do
            // not appear in them.
            var result = new Dictionary<Type, List<string>>(typeTable.Count);
            foreach(var type_table in typeTable )
            {
                var type = type_table.Key;
                var names = new List<string>(type_table.Value.Count);
                foreach (var model in type_table.Value )
                {
                    names.Add(model.Key);
                }
                result.Add(type, names);
            }
            return result;

        }
    }
}
