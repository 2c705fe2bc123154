/*
 * Holds the game's static data tables and a persistent store for keyed models. Init must run
 * first: it creates the save settings, loads each listed table asset, and then builds or refreshes
 * the keyed models from those tables, with weapon arts first, followed by weapons, heroes,
 * monsters and servants. Models are saved as JSON through ES2 under a path built from their db
 * key, and Load keeps a per-type cache so that repeated loads of one key return the same object.
 * Close releases the loaded tables and empties that cache.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using CCK.DB;
using Keiwando.BigInteger;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Evnonex
{
    public static class VkDB
    {
        public static ES2Settings settings { get; private set; }

        public static HeroTableAsset heroTable { get; private set; }
        public static HeroLevelingAsset heroLevelingTable { get; private set; }
        public static ServantTableAsset servantTable { get; private set; }
        public static MonsterTableAsset monsterTable { get; private set; }
        public static DefenseTableAsset defenseTable { get; private set; }
        public static WeaponTableAsset weaponTable { get; private set; }
        public static WeaponArtsTableAsset2 weaponArtsTable { get; private set; }
        public static LevelupCostTableAsset levelupCostTable { get; private set; }
        public static RoomTableAsset roomTable { get; private set; }
        public static BreakableTableAsset breakableTable { get; private set; }
        public static BuffTableAsset buffTable { get; private set; }

        public static LocaleTableAsset localeTable { get; private set; }

        public static void Init()
        {
            ES2Init.Init();
            // Exist, Save, Load and Delete all pass these settings, so they can run only after
            // Init has set them.
            settings = new ES2Settings(ES2Settings.SaveLocation.PlayerPrefs);

            heroTable = HeroTableAsset.Load();
            heroLevelingTable = HeroLevelingAsset.Load();
            servantTable = ServantTableAsset.Load();
            monsterTable = MonsterTableAsset.Load();
            defenseTable = DefenseTableAsset.Load();
            weaponTable = WeaponTableAsset.Load();
            weaponArtsTable = WeaponArtsTableAsset2.Load();

            levelupCostTable = LevelupCostTableAsset.Load();

            roomTable = RoomTableAsset.Load();
            breakableTable = BreakableTableAsset.Load();
            buffTable = BuffTableAsset.Load();
            localeTable = LocaleTableAsset.Load();

            // The model builders run only after every table has loaded, because heroes and
            // monsters also read from the defense table.
            InitWeaponArtsModel();
            InitOrCreateWeaponModel();
            InitOrCreateHeroBaseModel();
            InitMonsterBaseModel();
            InitOrCreateServantBaseModel();
        }

        /// <summary>
        /// Each servant key reuses its stored model, or creates and stores a new one, and the table
        /// values are then applied on every Init, so table edits reach models already in the
        /// database.
        /// </summary>
        static void InitOrCreateServantBaseModel()
        {
            foreach (var pair in servantTable.defineMap)
            {
                var db_key = pair.Key;
                var stored_table = pair.Value;
                var model = LocalDBExtension.GetKeyedModel<ServantBaseModel>(db_key);
                if (model == null)
                {
                    model = ServantBaseModel.Create(db_key);
                    LocalDB.Shared.UpdateData<ServantBaseModel>(model);
                }
                model.SetupWithServantTable(ref stored_table);
            }
        }

        static void InitOrCreateWeaponModel()
        {
            foreach (var pair in weaponTable.defineMap)
            {
                var db_key = pair.Key;
                var stored_table = pair.Value;
                var model = LocalDBExtension.GetKeyedModel<WeaponModel>(db_key);
                if (model == null)
                {
                    model = WeaponModel.Create(db_key);
                    LocalDB.Shared.UpdateData<WeaponModel>(model);
                }
                // As with servants, the weapon table is reapplied to existing models on each Init.
                model.SetupWithWeaponTable(ref stored_table);
            }
        }

        static void InitOrCreateHeroBaseModel()
        {
            foreach (var pair in heroTable.defineMap)
            {
                var db_key = pair.Key;
                var stored_table = pair.Value;
                var base_model = LocalDBExtension.GetKeyedModel<HeroBaseModel>(db_key);
                if (base_model == null)
                {
                    base_model = HeroBaseModel.Create(db_key);
                    LocalDB.Shared.UpdateData<HeroBaseModel>(base_model);
                }
                base_model.SetupWithHeroTable(ref stored_table);

                // Every hero key must also have a defense table entry under the same key.
                var def_db = defenseTable.defineMap[db_key];
                SetupDefenseStat(base_model, ref def_db);
            }
        }

        /// <summary>
        /// Unlike the other builders this one creates nothing, so a weapon arts model must already
        /// exist for every key in the table; after setup it builds the default charge arts from
        /// that model.
        /// </summary>
        static void InitWeaponArtsModel()
        {
            foreach (var pair in weaponArtsTable.defineMap)
            {
                var db_key = pair.Key;
                var db = pair.Value; // Weapon Arts Table
                var model = LocalDBExtension.GetKeyedModel<WeaponArtsModel>(db_key);
                model.SetupWithDB(ref db);
                KyExtension.DWarning(string.Format("ArtsModel : {0}", model.weaponType.ToString()));
                model.defaultChargeArtsProxy.Value.Build(model);
            }
        }

        static void InitMonsterBaseModel()
        {
            foreach (var pair in monsterTable.defineMap)
            {
                var db_key = pair.Key;
                var stat_stored_table = pair.Value;
                // Monster models are also looked up rather than created, and each one takes its
                // defense entry from the same key.
                var def_stored_table = defenseTable[db_key];

                var base_model = LocalDBExtension.GetKeyedModel<AiActorBaseModel>(db_key);


                KyExtension.DLog(string.Format("[InitMonsterBaseModel] {0} stat:{1}, def:{2}, base:{3}", db_key, stat_stored_table, def_stored_table, base_model));

                // The table's sight value is converted to Degree, the other stats are copied
                // unchanged, and dropSoul feeds soulDrop.
                base_model.sight = (Degree)stat_stored_table.sight;
                base_model.movingSpeed = stat_stored_table.movingSpeed;
                base_model.rotateSpeed = stat_stored_table.rotateSpeed;
                base_model.brakeGrade = stat_stored_table.brakeGrade;
                base_model.hateScale = stat_stored_table.hateScale;
                base_model.survivalScale = stat_stored_table.survivalScale;
                base_model.spawnFxSize = stat_stored_table.spawnFxSize;
                base_model.soulDrop = stat_stored_table.dropSoul;

                SetupDefenseStat(base_model, ref def_stored_table);
            }
        }

        /// <summary>
        /// Replaces toughness and defense with new objects on every call, so nothing from an
        /// earlier setup carries over; reductions and damage resists cover five damage types, and
        /// condition resists cover four conditions.
        /// </summary>
        public static void SetupDefenseStat(ActorBaseModel base_model, ref DefenseTableData db)
        {
            base_model.toughness = new ToughnessModel
            {
                toughnessMax = db.toughnessMax,
                dazyRecoverGrade = db.dazyRecoverGrade
            };

            base_model.defense = new DefenseModel
            {
                reductions = new Dictionary<DamageTypes, float>
                                        {
                                            {DamageTypes.PHYSICAL, db.reductionPhysical },
                                            {DamageTypes.BLUNT, db.reductionBlunt },
                                            {DamageTypes.THRUST, db.reductionThrust },
                                            {DamageTypes.FIRE, db.reductionFire },
                                            {DamageTypes.ARCANE, db.reductionArcane },
                                        },

                resist = new ResistModel
                {
                    damages = new Dictionary<DamageTypes, ResistGrades>
                                        {
                                            {DamageTypes.PHYSICAL, db.resistPhysical },
                                            {DamageTypes.BLUNT, db.resistBlunt },
                                            {DamageTypes.THRUST, db.resistThrust  },
                                            {DamageTypes.FIRE, db.resistFire },
                                            {DamageTypes.ARCANE, db.resistArcane },
                                        },

                    conditions = new Dictionary<ConditionTypes, ResistGrades>
                                        {
                                            {ConditionTypes.POISON, db.conditionPoison },
                                            {ConditionTypes.BURN, db.conditionBurn } ,
                                            {ConditionTypes.PARALYSIS, db.conditionParalysis },
                                            {ConditionTypes.BLEED, db.conditionBleed }
                                        }
                }
            };
        }

        ///////////////////////////////////////////////////////////

        public static void Close()
        {
            // Each released table is set to null, so Init must run again before the tables are
            // used.
            heroTable.SafeDestroy();
            heroTable = null;
            heroLevelingTable.SafeDestroy();
            heroLevelingTable = null;

            monsterTable.SafeDestroy();
            monsterTable = null;
            defenseTable.SafeDestroy();
            defenseTable = null;

            weaponTable.SafeDestroy();
            weaponTable = null;
            weaponArtsTable.SafeDestroy();
            weaponArtsTable = null;

            levelupCostTable.SafeDestroy();
            levelupCostTable = null;

            VkDB.settings = null;

            // dbCache is cleared and replaced with an empty cache here, so a Load after the next
            // Init reads the stored data again.
            dbCache?.Clear();
            dbCache = new Dictionary<Type, Dictionary<string, IDbModel>>();
        }

        ////////////////////////////////////////////////////////////////////
        const string kDBFILE_FORMAT = "vkdb.data?tag={0}";
        /// <summary>
        /// Checks the same path that Save and Load use, built by inserting the tag into
        /// kDBFILE_FORMAT.
        /// </summary>
        public static bool Exist(string tag)
        {
            return ES2.Exists(string.Format(kDBFILE_FORMAT, tag), VkDB.settings);
        }

        /// <summary>
        /// The path comes only from the db key, so two models with the same key, hero01 for
        /// example, write to the same path whatever their types; Save does not touch dbCache.
        /// </summary>
        public static void Save(IDbModel data)
        {
            KyExtension.DLog(string.Format("[VK.SAVE] ver:{0}", data.GetDbKey()));
            string key = data.GetDbKey();
            string json_string = data.ToJsonString(true);

            ES2.Save(json_string, string.Format(kDBFILE_FORMAT, key), VkDB.settings);
        }

        static void Delete(IDbModel model)
        {
            // Delete uses the same file format and settings as Save, and drops the cached model.
            string key = model.GetDbKey();
            ES2.Delete(string.Format(kDBFILE_FORMAT, key), VkDB.settings);
            // The key is removed from the cache map of every type, so models of other types that
            // share the key leave the cache too, although only this one path is deleted.
            foreach (var key_to_models in dbCache.Values)
            {
                key_to_models.Remove(key);
            }
        }

        /// <summary>
        /// Maps each model type to a map from key to model; TryGrabCache creates the inner maps
        /// with ordinal string comparison.
        /// </summary>
        static Dictionary<Type, Dictionary<string, IDbModel>> dbCache = new Dictionary<Type, Dictionary<string, IDbModel>>();

        // IMPORTANT : return cache's reference!!
        public static T Load<T>(string key, int desire_version) where T : class, IDbModel
        {
            // grab cache
            T model = TryGrabCache<T>(key);
            // A cache hit returns the same instance that earlier callers hold, so changes to it
            // show up in every later Load of this key until Close or Delete.
            if (model != null)
            {
                return model; // cache's reference!!
            }

            String json_string = null;
            // A failed or empty read returns null instead of throwing, so callers must treat null
            // as meaning no saved data.
            try
            {
                json_string = ES2.Load<string>(string.Format(kDBFILE_FORMAT, key), VkDB.settings);
            }
            catch (Exception)
            {
                return null;
            }

            if (string.IsNullOrEmpty(json_string))
            {
                return null;
            }

            JObject jo = JObject.Parse(json_string);
            var versionObject = jo.ToObject<VersionedDbModel>();
            // A version mismatch is only logged; the stored JSON is still deserialized into T and
            // returned.
            if (versionObject.version != desire_version)
            {
                KyExtension.DError(string.Format("[VERSION NOT MATCHED] {0}, {1}, desire:{2}, stored:{3}", typeof(T), key, desire_version, versionObject.version));
            }

            model = jo.ToObject<T>();

            // STORE cache
            var type_table = typeof(T);
            // TryGrabCache has already created this type's map and found no entry for the key, so
            // both the indexer and Add succeed here.
            dbCache[type_table].Add(key, model);

            KyExtension.DLog(string.Format("[VKDB] Create Cache:[{0}] type:{1}", key, typeof(T)));

            return model;
        }

        /// <summary>
        /// Creates the type's inner map on first use even when the lookup misses, which Load relies
        /// on when it stores the new model.
        /// </summary>
        static T TryGrabCache<T>(string key) where T : class, IDbModel
        {
            var ind = typeof(T);
            Dictionary<string, IDbModel> key_to_models;
            if (dbCache.TryGetValue(ind, out key_to_models) == false)
            {
                key_to_models = new Dictionary<string, IDbModel>(StringComparer.Ordinal);
                dbCache.Add(ind, key_to_models);
            }
            IDbModel out_model;
            if (key_to_models.TryGetValue(key, out out_model))
            {
                return (T)out_model;
            }
            return default(T);
        }

        // util extension
        public static void SaveInstanceDB<T>(this T model) where T : InstanceDbModel
        {
            // T must declare a public static int field named kVERSION; with a kVERSION of 3, the
            // model is stamped as version 3 before saving, and LoadInstanceDB passes that same 3
            // as the desired version.
            model.version = (int)typeof(T).GetField("kVERSION").GetValue(null);
            VkDB.Save(model);
        }

        public static void DeleteInstanceDB<T>(this T model) where T : InstanceDbModel
        {
            VkDB.Delete(model);
        }

        /// <summary>
        /// Called on the key string, it reads kVERSION the same way, so the version checked on load
        /// matches the one SaveInstanceDB wrote.
        /// </summary>
        public static T LoadInstanceDB<T>(this string key) where T : InstanceDbModel
        {
            var desire_version = (int)typeof(T).GetField("kVERSION").GetValue(null);
            return VkDB.Load<T>(key, desire_version);
        }
    }
}
