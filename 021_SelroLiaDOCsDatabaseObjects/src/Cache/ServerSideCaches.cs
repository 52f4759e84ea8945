/*
 * Keeps a process-wide, lock-guarded list of server-side caches and passes lifecycle events to
 * each of them in registration order: Clear, Reload, OnServerStarted and OnServerStopped.
 * RegisterKnownCaches fills the list with ServerSideStaticCache adapters. Their delegates reach
 * each static or singleton cache through reflection, looking up methods by name only when the
 * delegate runs. Reload registers the known caches when the list is empty, and OnServerStopped
 * empties it, so a stop followed by a reload rebuilds the registrations. Apart from that, the
 * class builds versioned cache file names and clamps the configured default cache lifetime.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Xml.Serialization;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Classes;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server;
using SelroLia.DOCs.Common.Helpers.Configuration;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    /// <summary>
    /// Every member is static, so the list and the file-name format are shared by the whole
    /// process.
    /// </summary>
    public static class ServerSideCaches
    {
        /// <summary>
        /// Substitutes the cache name into the versioned pattern, for example "Classes" gives
        /// "SelroLia.DOCs.Server.Caches.Classes(18.0).bin" with the version set below.
        /// </summary>
        public static string GetCacheFileName(string cacheName)
        {
            // FileNameFormat is already set here, because the static constructor runs before the
            // first access to any static member; the cache name fills the single remaining {0}
            // placeholder.
            return String.Format(FileNameFormat, cacheName);
        }

        static ServerSideCaches()
        {
            Version version = new Version("18.0.3.0");
            // The doubled braces survive this first Format as a literal {0}, which leaves a
            // placeholder for GetCacheFileName. MajorRevision is the upper 16 bits of Revision,
            // here 0, so the suffix reads (18.0) and Build 3 does not appear.
            FileNameFormat = String.Format("SelroLia.DOCs.Server.Caches.{{0}}({0}.{1}).bin", version.Major, version.MajorRevision);
        }

        /// <summary>
        /// Private setter; the static constructor is the only place that assigns it.
        /// </summary>
        private static string FileNameFormat { get; set; }

        /// <summary>
        /// Registered caches in insertion order; this list object is also the monitor that Clear,
        /// Reload, Register and the server lifecycle methods lock on.
        /// </summary>
        private static List<ServerSideCache> _caches { get; set; } = new List<ServerSideCache>();

        /// <summary>
        /// Calls Clear on each registered cache under the lock. Unlike the other methods that walk
        /// the list, it catches nothing, so an exception from one cache stops the loop, leaves the
        /// later caches uncleared and reaches the caller.
        /// </summary>
        public static void Clear()
        {
            lock (_caches)
            {
                foreach (var cahce in _caches)
                {
                    cahce.Clear();
                }
            }
        }

        /// <summary>
        /// Passes source and args unchanged to every registered cache. Failures are logged per
        /// cache and the loop goes on, so one throwing cache does not block the rest; static
        /// adapters registered without a reload delegate do nothing here.
        /// </summary>
        public static void Reload(object source, params object[] args)
        {
            // An empty list means nothing has been registered yet or OnServerStopped has cleared
            // it, so the known caches are registered first. This check and the registration happen
            // before the lock is taken, and Register takes the lock itself for each add.
            if (_caches.Count == 0)
            {
                RegisterKnownCaches();
            }

            lock (_caches)
            {
                foreach (var cahce in _caches)
                {
                    try
                    {
                        cahce.Reload(source, args);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.Log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the cache only if the list does not already contain it, comparing with the cache
        /// type's Equals, so registering the same instance twice keeps one entry.
        /// </summary>
        public static void Register(ServerSideCache cache)
        {
            lock (_caches)
            {
                if (!_caches.Contains(cache))
                {
                    _caches.Add(cache);
                }
            }
        }

        /// <summary>
        /// Passes the temp folder to each cache's startup hook in registration order, logging any
        /// cache that throws and moving on to the next.
        /// </summary>
        public static void OnServerStarted(string tempFolder)
        {
            lock (_caches)
            {
                foreach (var cache in _caches)
                {
                    try
                    {
                        cache.OnServerStarted(tempFolder);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.Log.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnServerStarted for shutdown, then empties the list while still holding the
        /// lock.
        /// </summary>
        public static void OnServerStopped(string tempFolder)
        {
            lock (_caches)
            {
                foreach (var cache in _caches)
                {
                    try
                    {
                        cache.OnServerStopped(tempFolder);
                    }
                    catch (Exception ex)
                    {
                        NLogHelper.Log.Error(ex);
                    }
                }

                // With every registration dropped, the next Reload finds the list empty and calls
                // RegisterKnownCaches again, which builds new adapter instances.
                _caches.Clear();
            }
        }

        /// <summary>
        /// Wraps a cache class in a ServerSideStaticCache named by the type's full name and
        /// registers it. A delegate left null turns that event into a no-op, except a null
        /// isValidFn, which makes IsAlive report false.
        /// </summary>
        public static void RegisterStaticCache(Type cacheType, Func<bool> isValidFn = null, 
            Action clearFn = null, Action<object, object[]> reloadArgsFn = null, 
            Action<string> serverStarted = null, Action<string> serverStopped = null
            )
        {
            // Each call creates a new adapter object; whether Register treats two adapters for the
            // same type as duplicates depends on their Equals.
            var cache = new ServerSideStaticCache(cacheType, cacheType.FullName);
            cache.IsAliveFn = isValidFn;
            cache.ClearFn = clearFn;
            cache.ReloadArgsFn = reloadArgsFn;
            cache.ServerStarted = serverStarted;
            cache.ServerStopped = serverStopped;
            Register(cache);
        }

        /// <summary>
        /// Registers the built-in caches in a fixed order, and that order later drives the order of
        /// Clear, Reload and the lifecycle calls. Each delegate finds its target method by name
        /// through reflection only when it runs, so a renamed or removed method surfaces then:
        /// GetMethod returns null and the Invoke call on it throws. Reload and the lifecycle
        /// methods log that exception, but Clear passes it on to its caller.
        /// </summary>
        public static void RegisterKnownCaches()
        {
            // Entries like this one supply only an always-true validity check and a call to a
            // public static Clear; Reload, server start and server stop do nothing for them.
            RegisterStaticCache(typeof(ParameterGroupCache), () => { return true; }, () =>
                        {
                            typeof(ParameterGroupCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ParameterGroupTreeCache), () => { return true; }, () =>
                        {
                            typeof(ParameterGroupTreeCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ParameterGroupUniqueIndexCache), () => { return true; }, () =>
                        {
                            typeof(ParameterGroupUniqueIndexCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ParameterGroupDefaultStageCache), () => { return true; }, () =>
                        {
                            typeof(ParameterGroupDefaultStageCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ParameterGroupOptionsCache), () => { return true; }, () =>
                        {
                            typeof(ParameterGroupOptionsCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(InstalledSystemParameterGroupCache), () => { return true; }, () =>
                        {
                            typeof(InstalledSystemParameterGroupCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ParameterGroupHierarchyCache), () => { return true; }, () =>
                        {
                            typeof(ParameterGroupHierarchyCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            // AccessCache is reached through its public static Instance property and cleared on
            // that object. The same clear runs on Clear, server start and server stop, so contents
            // from before a start or stop are dropped; the null reload argument means Reload
            // leaves it alone.
            RegisterStaticCache(typeof(AccessCache), () => { return true; }, () =>
                        {
                            // With no binding flags, GetMethod matches a public Clear whether it
                            // is static or instance; the Instance value is fetched because Invoke
                            // needs a target if Clear is an instance method.
                            MethodInfo method = typeof(AccessCache).GetMethod("Clear");
                            object obj = typeof(AccessCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            // Type.EmptyTypes is an empty Type[] used here as the argument array,
                            // which works because arrays of a reference type convert to object[];
                            // the empty array means Clear is called with no arguments.
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        }, null, (tempFolder) =>
                        {
                            MethodInfo method = typeof(AccessCache).GetMethod("Clear");
                            object obj = typeof(AccessCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        },
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(AccessCache).GetMethod("Clear");
                            object obj = typeof(AccessCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        });
            // ParameterInfoCache is the one entry whose IsAlive is not constant. It calls the
            // getter of the public static IsValid property and unboxes the result as bool, which
            // throws if the property yields anything else.
            RegisterStaticCache(typeof(ParameterInfoCache), () => 
            { 
                return (bool)typeof(ParameterInfoCache).GetProperty("IsValid", BindingFlags.Static | BindingFlags.Public).GetGetMethod().Invoke(null, null); 
            },
                        () =>
                        {
                            // Uses the default binding flags, so a public static Clear is found as
                            // readily as an instance one; the null target passed to Invoke works
                            // only in the static case.
                            typeof(ParameterInfoCache).GetMethod("Clear").Invoke(null, null);
                        });
            // ClassesCache reacts to Reload by calling RefreshClassesCache with the source alone;
            // any extra args passed to Reload are dropped.
            RegisterStaticCache(typeof(ClassesCache), () => { return true; }, () =>
                        {
                            typeof(ClassesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, (source, args) =>
                        {
                            typeof(ClassesCache).GetMethod("RefreshClassesCache", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { source });
                        });
            RegisterStaticCache(typeof(GroupClassesCache), () => { return true; }, () =>
                        {
                            typeof(GroupClassesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            // Here a clear maps to ClearClassesCache rather than Clear. As with ClassesCache, a
            // reload calls RefreshClassesCache with only the source.
            RegisterStaticCache(typeof(ClassGroupsHierarchyCache), () => { return true; }, () =>
                        {
                            typeof(ClassGroupsHierarchyCache).GetMethod("ClearClassesCache", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, (source, args) =>
                        {
                            typeof(ClassGroupsHierarchyCache).GetMethod("RefreshClassesCache", BindingFlags.Static | BindingFlags.Public).Invoke(null, new object[] { source });
                        });
            // ChildObjectsCache receives the temp folder on start and stop; its hooks are looked
            // up with NonPublic included, so they may be non-public static methods.
            RegisterStaticCache(typeof(ChildObjectsCache), () => { return true; }, 
                        () =>
                        {
                            typeof(ChildObjectsCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null, (tempFolder) => {
                            typeof(ChildObjectsCache).GetMethod("OnServerStarted", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { tempFolder });
                        },
                        (tempFolder) => {
                            typeof(ChildObjectsCache).GetMethod("OnServerStopped", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, new object[] { tempFolder });
                        });
            // Like AccessCache, this singleton is cleared through its Instance on Clear, server
            // start and server stop, and Reload leaves it alone. The TableColumnsExist,
            // TableIndexExists, TableExist and TablePrimaryKeys entries below follow the same
            // pattern.
            RegisterStaticCache(typeof(EstimatedObjectsCountCache), () => { return true; },
                        () => 
                        {
                            MethodInfo method = typeof(EstimatedObjectsCountCache).GetMethod("Clear");
                            object obj = typeof(EstimatedObjectsCountCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        }, null,
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(EstimatedObjectsCountCache).GetMethod("Clear");
                            object obj = typeof(EstimatedObjectsCountCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        },
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(EstimatedObjectsCountCache).GetMethod("Clear");
                            object obj = typeof(EstimatedObjectsCountCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        });
            RegisterStaticCache(typeof(TableColumnsExistCache), () => { return true; },
                        () => 
                        {
                            MethodInfo method = typeof(TableColumnsExistCache).GetMethod("Clear");
                            object obj = typeof(TableColumnsExistCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        }, null,
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TableColumnsExistCache).GetMethod("Clear");
                            object obj = typeof(TableColumnsExistCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        },
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TableColumnsExistCache).GetMethod("Clear");
                            object obj = typeof(TableColumnsExistCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        });
            RegisterStaticCache(typeof(TableIndexExistsCache), () => { return true; },
                        () => 
                        {
                            MethodInfo method = typeof(TableIndexExistsCache).GetMethod("Clear");
                            object obj = typeof(TableIndexExistsCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        }, null,
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TableIndexExistsCache).GetMethod("Clear");
                            object obj = typeof(TableIndexExistsCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        },
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TableIndexExistsCache).GetMethod("Clear");
                            object obj = typeof(TableIndexExistsCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        });
            // This cache is cleared through a public static Clear with a null target on Clear,
            // server start and server stop, and Reload leaves it alone.
            RegisterStaticCache(typeof(SelroLia.DOCs.Database.OracleTableNamesCache), () => { return true; },
                        () => 
                        {
                            typeof(SelroLia.DOCs.Database.OracleTableNamesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null,
                        (tempFolder) =>
                        {
                            typeof(SelroLia.DOCs.Database.OracleTableNamesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(SelroLia.DOCs.Database.OracleTableNamesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(TableExistCache), () => { return true; },
                        () => 
                        {
                            MethodInfo method = typeof(TableExistCache).GetMethod("Clear");
                            object obj = typeof(TableExistCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        }, null,
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TableExistCache).GetMethod("Clear");
                            object obj = typeof(TableExistCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        },
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TableExistCache).GetMethod("Clear");
                            object obj = typeof(TableExistCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        });
            RegisterStaticCache(typeof(TablePrimaryKeysCache), () => { return true; },
                        () => 
                        {
                            MethodInfo method = typeof(TablePrimaryKeysCache).GetMethod("Clear");
                            object obj = typeof(TablePrimaryKeysCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        }, null,
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TablePrimaryKeysCache).GetMethod("Clear");
                            object obj = typeof(TablePrimaryKeysCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        },
                        (tempFolder) =>
                        {
                            MethodInfo method = typeof(TablePrimaryKeysCache).GetMethod("Clear");
                            object obj = typeof(TablePrimaryKeysCache).GetProperty("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                            object[] args2 = Type.EmptyTypes;
                            method.Invoke(obj, args2);
                        });
            // This entry and the PrimaryKeysGenerator, ObjectIdsGenerator, ObjectIdsCache and
            // UniqueIdentifiersReader entries after it use the same pattern through public static
            // Clear methods: they are cleared on Clear, server start and server stop, and Reload
            // leaves them alone.
            RegisterStaticCache(typeof(SequencesCache), () => { return true; }, () =>
                        {
                            typeof(SequencesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null,
                        (tempFolder) =>
                        {
                            typeof(SequencesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(SequencesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(PrimaryKeysGenerator), () => { return true; },
                        () =>
                        {
                            typeof(PrimaryKeysGenerator).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null,
                        (tempFolder) =>
                        {
                            typeof(PrimaryKeysGenerator).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(PrimaryKeysGenerator).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ObjectIdsGenerator), () => { return true; }, () =>
                        {
                            typeof(ObjectIdsGenerator).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null,
                        (tempFolder) =>
                        {
                            typeof(ObjectIdsGenerator).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(ObjectIdsGenerator).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ObjectIdsCache), () => { return true; }, () =>
                        {
                            typeof(ObjectIdsCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null,
                        (tempFolder) =>
                        {
                            typeof(ObjectIdsCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(ObjectIdsCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(UniqueIdentifiersReader), () => { return true; }, () =>
                        {
                            typeof(UniqueIdentifiersReader).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null,
                        (tempFolder) =>
                        {
                            typeof(UniqueIdentifiersReader).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(UniqueIdentifiersReader).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(ConfigurationNamesCache), () => { return true; }, () =>
                        {
                            typeof(ConfigurationNamesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            // CredentialAccessStatesCache maps each event to its own static method. Reload calls
            // Reload with no arguments, ignoring source and args, and start and stop call
            // StartCache and StopCache, ignoring the temp folder.
            RegisterStaticCache(typeof(CredentialAccessStatesCache), () => { return true; }, () =>
                        {
                            typeof(CredentialAccessStatesCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, (source, args) =>
                        {
                            typeof(CredentialAccessStatesCache).GetMethod("Reload", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(CredentialAccessStatesCache).GetMethod("StartCache", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(CredentialAccessStatesCache).GetMethod("StopCache", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            // UserGroupsCacheManager treats a reload as a clear, so its data is dropped rather
            // than refreshed when Reload reaches it; start and stop go to StartCache and
            // StopCache.
            RegisterStaticCache(typeof(UserGroupsCacheManager), () => { return true; }, () =>
                        {
                            typeof(UserGroupsCacheManager).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, (source,args) =>
                        {
                            typeof(UserGroupsCacheManager).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(UserGroupsCacheManager).GetMethod("StartCache", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(UserGroupsCacheManager).GetMethod("StopCache", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            RegisterStaticCache(typeof(CharacteristicsDataTypeCache), () => { return true; }, () =>
                        {
                            typeof(CharacteristicsDataTypeCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
            // InstancesSequenceNumberCache runs its own OnServerStarted at startup without being
            // given the temp folder, and is cleared on stop.
            RegisterStaticCache(typeof(InstancesSequenceNumberCache), () => { return true; }, () =>
                        {
                            typeof(InstancesSequenceNumberCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        }, null,
                        (tempFolder) =>
                        {
                            // Invoke with null arguments succeeds only for a parameterless method;
                            // if OnServerStarted declared parameters, this reflected call would
                            // throw a parameter-count exception.
                            typeof(InstancesSequenceNumberCache).GetMethod("OnServerStarted", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        },
                        (tempFolder) =>
                        {
                            typeof(InstancesSequenceNumberCache).GetMethod("Clear", BindingFlags.Static | BindingFlags.Public).Invoke(null, null);
                        });
        }

        /// <summary>
        /// Reads the ServerSideCacheLifeTime setting through a ConfigurationManagerHelper built for
        /// the given assembly (null when omitted), falling back to the current default. It then
        /// clamps the value to 60..3600 seconds and stores it as the new BaseCache default. For
        /// example, 30 becomes 60, 7200 becomes 3600, and 300 stays 300.
        /// </summary>
        public static void ReloadAppConfiguration(Assembly assembly = null)
        {
            int cacheServerLifeDuration = new ConfigurationManagerHelper(assembly)
                .GetInt32Setting("ServerSideCacheLifeTime", BaseCache.DefaultLifeTimeSeconds);

            // The lower bound is applied first, then the upper; together the two steps keep the
            // value between 60 and 3600 whatever the setting holds, including zero or negative
            // numbers.
            cacheServerLifeDuration = Math.Max(60, cacheServerLifeDuration);
            cacheServerLifeDuration = Math.Min(3600, cacheServerLifeDuration);
            // The stored value also becomes the fallback for the next call of this method, since
            // the setting's default is read from this same property.
            BaseCache.DefaultLifeTimeSeconds = cacheServerLifeDuration;
        }
    }

    /// <summary>
    /// Adapts a set of delegates to the ServerSideCache overrides, which lets RegisterKnownCaches
    /// wire a cache class into the shared lifecycle by its type alone. Each override calls its
    /// delegate when one is set and otherwise does nothing.
    /// </summary>
    public sealed class ServerSideStaticCache : ServerSideCache
    {
        /// <summary>
        /// Set once by the constructor; none of the overrides shown here read it.
        /// </summary>
        public Type CacheType { get; private set; }

        private readonly string _name;
        /// <summary>
        /// RegisterStaticCache passes the type's FullName, so the name is namespace-qualified.
        /// </summary>
        public override string Name => _name;

        public ServerSideStaticCache(Type cacheType, string name)
        {
            CacheType = cacheType;
            _name = name;
        }
        
        /// <summary>
        /// The delegates are public settable properties and are read on every call, so replacing
        /// one after registration changes how the registered adapter behaves.
        /// </summary>
        public Func<bool> IsAliveFn { get; set; }

        public Action ClearFn { get; set; }

        public Action<object, object[]> ReloadArgsFn { get; set; }

        public Action<string> ServerStarted { get; set; }

        public Action<string> ServerStopped { get; set; }

        public override bool IsAlive
        {
            get
            {
                // With no delegate the cache reports not alive; with one, its result is returned
                // as is.
                return IsAliveFn?.Invoke() ?? false;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                // Always false, because the adapter has no delegate for asking the wrapped cache
                // about its contents.
                return false;
            }
        }

        public override void Clear()
        {
            ClearFn?.Invoke();
        }

        /// <summary>
        /// Passes source and args through unchanged; what happens to them is decided by the
        /// delegate given at registration.
        /// </summary>
        public override void Reload(object source, params object[] args)
        {
            ReloadArgsFn?.Invoke(source, args);
        }

        public override void OnServerStarted(string tempFolder)
        {
            ServerStarted?.Invoke(tempFolder);
        }

        /// <summary>
        /// ServerSideCaches.OnServerStopped calls this for each adapter before it empties the list.
        /// </summary>
        public override void OnServerStopped(string tempFolder)
        {
            ServerStopped?.Invoke(tempFolder);
        }
    }
}
