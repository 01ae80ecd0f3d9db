/*
 * Keeps typed application settings in memory, seeded from a built-in table of defaults and
 * overlaid with values read from the current user's registry under one root key. The static
 * constructor builds the defaults and calls Load. Getters read the in-memory table and fall back
 * to false, 0 or "" on any failure. Setters change memory only and mark items dirty, and Save
 * writes those items back, creating subkeys as needed. Keys match case-insensitively because every
 * table is indexed by the lower-cased name, and Load and Save serialize on a shared lock.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;


namespace Pelratec.BasisTransport
{
    public class Configuration
    {
        /// <summary>
        /// Hive that holds all settings; the root path below is opened from it on every Load and
        /// Save.
        /// </summary>
        public static readonly RegistryKey m_hive = Registry.CurrentUser;
        public static readonly String m_rootPath = "SOFTWARE\\Northwind Locks\\Northwind Transport";

        public static readonly string KEY_DETECT_REMOVABLE_MEDIA = "DetectRemovableMedia";
        public static readonly string KEY_SYNC_TAG_FILENAME = "RemovableMediaTagFilename";
        public static readonly string KEY_SYNC_PATH = "SyncPath";
        public static readonly string KEY_SYNC_DATABASE_FILENAME = "SyncDatabaseFilename";
        /// <summary>
        /// A '/' or '\' in a key name becomes a registry subkey under the root, so "SeldaZa/ComPort"
        /// is stored as value "ComPort" in subkey "SeldaZa".
        /// </summary>
        public static readonly string KEY_COMPORT = "SeldaZa/ComPort";            
        public static readonly string KEY_PRESERVE_PINS = "SeldaZa/PreservePins";
        public static readonly string KEY_MAXBAUD = "SeldaZa/MaxBaud";

        /// <summary>
        /// Flat table read three entries at a time: key, registry value kind, default value. Its
        /// length must stay a multiple of three, or the static constructor reads past the end. A
        /// DWord default must be boxed as long, because the constructor unboxes it with a long
        /// cast.
        /// </summary>
        private static readonly object[] DEFAULTS = new object[]
        {
            KEY_DETECT_REMOVABLE_MEDIA, RegistryValueKind.String, "TRUE",
            KEY_SYNC_TAG_FILENAME, RegistryValueKind.String, "_NorthwindTransportSync.dat",
            KEY_SYNC_PATH, RegistryValueKind.String, "",
            KEY_SYNC_DATABASE_FILENAME, RegistryValueKind.String, "NorthwindOfflineSeries.sdf",
            KEY_COMPORT, RegistryValueKind.String, "COM1",
            KEY_PRESERVE_PINS, RegistryValueKind.String, "FALSE",
            KEY_MAXBAUD, RegistryValueKind.DWord, (long) 57600,
        };

        /// <summary>
        /// One setting: its key as written (original case, used to build the registry path), the
        /// kind it is stored as, its value, and whether a setter changed it since it was loaded.
        /// </summary>
        private struct XConfigItem
        {
            public string Key { get; set; }
            public RegistryValueKind ValueKind { get; set; }
            public object Value { get; set; }
            public bool IsDirty { get; set; }                        
        }

        /// <summary>
        /// Held by Load and Save so that a reload and a write do not interleave.
        /// </summary>
        private static object s_lock = new object();
        /// <summary>
        /// Defaults keyed by lower-cased key. It is never changed after the static constructor, and
        /// every Load starts again from a copy of it.
        /// </summary>
        private static Dictionary<string, XConfigItem> s_defaults = new Dictionary<string, XConfigItem>();
        /// <summary>
        /// Current values, also keyed by lower-cased key; Load replaces the whole table, and the
        /// setters edit it in place.
        /// </summary>
        private static Dictionary<string, XConfigItem> s_items;

        /// <summary>
        /// Runs once before first use. A duplicate key in DEFAULTS, even one differing only in
        /// case, makes Add throw, and the type then fails to initialize.
        /// </summary>
        static Configuration()
        {
            for (int i = 0; i < DEFAULTS.Length; i += 3)
            {
                string key = (string)DEFAULTS[i];
                RegistryValueKind kind = (RegistryValueKind)DEFAULTS[i + 1];
                object value = DEFAULTS[i + 2];

                XConfigItem def = new XConfigItem();
                def.Key = key;
                def.ValueKind = kind;
                def.IsDirty = false;
                switch (kind)
                {
                    case RegistryValueKind.DWord:
                    case RegistryValueKind.QWord:
                        // The unboxing cast succeeds only for a boxed long; a boxed int or
                        // anything else lands in the catch, and the default becomes 0.
                        try
                        {
                            def.Value = (long)value;
                        }
                        catch (Exception)
                        {
                            def.Value = 0;
                        }
                        break;

                    case RegistryValueKind.String:
                        try
                        {
                            def.Value = (String)value;
                        }
                        catch (Exception)
                        {
                            def.Value = "";
                        }
                        break;

                    // Other kinds are kept as strings, so the defaults only ever carry DWord,
                    // QWord or String.
                    default:
                        try
                        {
                            def.ValueKind = RegistryValueKind.String;
                            def.Value = (String)value;
                        }
                        catch (Exception)
                        {
                            def.Value = "";
                        }
                        break;
                }

                s_defaults.Add(key.ToLower(), def);
            }

            // Filled here so the table exists before Load runs; Load then replaces it with its own
            // copy.
            s_items = new Dictionary<string, XConfigItem>(s_defaults);

            Load();
        }
        
        
       
        /// <summary>
        /// Each property wraps one getter or setter with a fixed key; a set stays in memory until
        /// Save runs.
        /// </summary>
        public static bool PreservePins
        {
            get { return GetBool(KEY_PRESERVE_PINS); }
            set 
            {
                SetBool(KEY_PRESERVE_PINS, value); 
            }
        }


        public static string ComPort
        {
            get { return GetString(KEY_COMPORT); }
            set { SetString(KEY_COMPORT, value); }
        }


        /// <summary>
        /// GetInt64 parses a string as well, so a registry string "57600" also gives 57600.
        /// </summary>
        public static long MaxBaud
        {
            get { return GetInt64(KEY_MAXBAUD); }
            set { SetInt64(KEY_MAXBAUD, value); }
        }


        public static bool DetectRemovableMedia
        {
            get { return GetBool(KEY_DETECT_REMOVABLE_MEDIA); }
            set { SetBool(KEY_DETECT_REMOVABLE_MEDIA, value); }
        }

        public static string SyncDatabaseFilename
        {
            get { return GetString(KEY_SYNC_DATABASE_FILENAME); }
            set { SetString(KEY_SYNC_DATABASE_FILENAME, value); }
        }

        public static string SyncPath
        {
            get { return GetString(KEY_SYNC_PATH); }
            set { SetString(KEY_SYNC_PATH, value); }
        }

        public static string SyncTagFilename
        {
            get { return GetString(KEY_SYNC_TAG_FILENAME); }
            set { SetString(KEY_SYNC_TAG_FILENAME, value); }
        }



        /// <summary>
        /// A missing key or any failed conversion yields false. A string is true when it is "TRUE"
        /// or "YES" in any case, or exactly "1", so "yes" gives true and "2" gives false. A DWord
        /// is true when nonzero, and any other kind, QWord included, gives false.
        /// </summary>
        public static bool GetBool(String key)
        {
            bool b = false;
            String value = "";

            try
            {
                XConfigItem item = s_items[key.ToLower()];
                if (item.ValueKind == RegistryValueKind.String)
                {
                    value = (String)item.Value;
                    if (value.ToUpper().Equals("TRUE")
                        || value.ToUpper().Equals("YES")
                        || value.Equals("1"))
                    {
                        b = true;
                    }
                }
                else if (item.ValueKind == RegistryValueKind.DWord && Convert.ToInt64(item.Value) != 0)
                {
                    b = true;
                }                               
            }
            catch (Exception)
            {
                b = false;
            }

            return b;
        }

        /// <summary>
        /// Missing keys, unparsable strings and kinds other than DWord or String (QWord included)
        /// all give 0. For example, a string "abc" gives 0, and a DWord 57600 gives 57600.
        /// </summary>
        public static Int64 GetInt64(String key)
        {
            long v = 0;
            try
            {
                XConfigItem item = s_items[key.ToLower()];
                if (item.ValueKind == RegistryValueKind.DWord)                
                {
                    v = Convert.ToInt64(item.Value);
                }
                else if (item.ValueKind == RegistryValueKind.String)
                {
                    v = long.Parse((String)item.Value);
                }
            }
            catch (Exception)
            {
                v = 0;
            }

            return v;
        }


        /// <summary>
        /// Converts whatever is stored with ToString, so a DWord of 57600 comes back as "57600"; a
        /// missing key or a null value gives "".
        /// </summary>
        public static String GetString(String key)
        {
            String s = "";
            try
            {
                s = s_items[key.ToLower()].Value.ToString();
            }
            catch (Exception)
            {
                s = "";
            }
            return s;
        }

        
        /// <summary>
        /// Discards all in-memory changes, including unsaved setter values and keys that setters
        /// added without a default, then overlays registry values for the keys in DEFAULTS only. If
        /// the root key is absent, every setting stays at its default. An exception is written to
        /// the console and leaves the values read so far, with defaults for the rest.
        /// </summary>
        public static void Load()
        {
            lock (s_lock)
            {
                try
                {
                    s_items = new Dictionary<string, XConfigItem>(s_defaults);
                    

                    RegistryKey rootKey = m_hive.OpenSubKey(m_rootPath);
                    if (rootKey != null)
                    {
                        foreach (String k in s_defaults.Keys)
                        {
                            XConfigItem item = s_items[k];
                            // "SeldaZa/ComPort" splits into ["SeldaZa", "ComPort"]: the loop walks
                            // into subkey SeldaZa, and the last token is the value name. A key
                            // with no separator is read straight from the root.
                            String[] tokens = item.Key.Replace("/", "\\").Split(new char[] { '\\' });
                            String valueName = tokens[tokens.Length - 1];

                            RegistryKey key = rootKey;
                            for (int i = 0; i < tokens.Length - 1; i++)
                            {
                                if (key != null)
                                {
                                    RegistryKey parent = key;
                                    // If a subkey is missing, key becomes null, and the rest of
                                    // the walk and the read are skipped, so the default stays.
                                    // Each intermediate key is closed once its child is open, but
                                    // the root stays open for the next item.
                                    key = key.OpenSubKey(tokens[i]);
                                    if (parent != rootKey)
                                    {
                                        parent.Close();
                                    }
                                }
                            }

                            if (key != null)
                            {
                                Object value = key.GetValue(valueName);
                                if (value != null)
                                {
                                    // The kind comes from the registry, not the default, so a
                                    // setting stored as a string keeps String kind and the getters
                                    // convert it.
                                    item.Value = value;
                                    item.ValueKind = key.GetValueKind(valueName);
                                    item.IsDirty = false;
                                    s_items[k] = item;
                                }

                                if (key != rootKey)
                                {
                                    key.Close();
                                }
                            }
                        }
                        rootKey.Close();
                    }
                }
                catch (Exception e)
                {
                    Console.Out.WriteLine(String.Format("Configuration.Load() error: {0}", e.Message));                    
                }            
            }
        }

        /// <summary>
        /// Writes only items whose IsDirty is set, creating the root and any missing subkeys. Apart
        /// from the two cases handled below, registry errors propagate to the caller.
        /// </summary>
        public static void Save()
        {
            lock (s_lock)
            {
                RegistryKey rootKey = m_hive.CreateSubKey(m_rootPath);
                if (rootKey != null)
                {                    
                    foreach (String k in s_items.Keys)
                    {
                        XConfigItem item = s_items[k];
                        if (item.IsDirty)
                        {
                            // Empty segments are dropped, so "A//B" and "A/B" address the same
                            // subkey.
                            String[] tokens = item.Key.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
                            RegistryKey key = rootKey;
                            for (int i = 0; i < tokens.Length - 1; i++)
                            {
                                RegistryKey parent = key;
                                key = key.CreateSubKey(tokens[i]);
                                if (parent != rootKey)
                                {
                                    parent.Close();
                                }
                            }

                            String valueName = tokens[tokens.Length - 1];
                            try
                            {
                                // A value that does not exist yet makes GetValueKind throw
                                // IOException (on Mono it gives Unknown), and that case is
                                // ignored. A value of a different kind is deleted first so the
                                // new kind takes its place.
                                RegistryValueKind kind = key.GetValueKind(valueName);                                
                                if (item.ValueKind != kind)
                                {
                                    key.DeleteValue(valueName, false);
                                }                                
                            }
                            catch (System.IO.IOException)
                            {}

                            // Written with the kind recorded in the item, so a number is stored
                            // as a DWord; one that a DWord cannot hold is refused with
                            // ArgumentException and stored as its text, which GetInt64 parses.
                            try
                            {
                                key.SetValue(valueName, item.Value, item.ValueKind);
                            }
                            catch (ArgumentException)
                            {
                                key.SetValue(valueName, item.Value.ToString());
                            }
                            if (key != rootKey)
                            {
                                key.Close();
                            }
                        }
                    }
                    rootKey.Close();
                }
            }
        }

        /// <summary>
        /// Booleans are stored as the strings "TRUE" and "FALSE". An existing item is marked dirty
        /// only when its kind or text differs: a loaded "true" becomes "TRUE" and is marked dirty,
        /// while setting "TRUE" again changes nothing. An unknown key is added, so Save writes it,
        /// but the next Load drops it.
        /// </summary>
        public static void SetBool(String key, bool value)
        {            
            String v = value ? "TRUE" : "FALSE";

            XConfigItem item;
            if (!s_items.TryGetValue(key.ToLower(), out item))
            {
                item = new XConfigItem();
                item.Key = key;
                item.Value = v;
                item.ValueKind = RegistryValueKind.String;
                item.IsDirty = true;

                s_items.Add(key.ToLower(), item);
            }
            else
            {
                if (item.ValueKind != RegistryValueKind.String || !v.Equals(item.Value))
                {
                    item.ValueKind = RegistryValueKind.String;
                    item.Value = v;
                    item.IsDirty = true;

                    s_items[key.ToLower()] = item;
                }
            }            
        }

        /// <summary>
        /// Numbers are always tagged DWord and compared by value, so a loaded string "57600" set to
        /// 57600 is still rewritten as a DWord.
        /// </summary>
        public static void SetInt64(String key, long value)
        {
            XConfigItem item;
            if (!s_items.TryGetValue(key.ToLower(), out item))
            {
                item = new XConfigItem();
                item.Key = key;
                item.Value = value;
                item.ValueKind = RegistryValueKind.DWord;
                item.IsDirty = true;

                s_items.Add(key.ToLower(), item);
            }
            else
            {
                if (item.ValueKind != RegistryValueKind.DWord || Convert.ToInt64(item.Value) != value)
                {
                    item.ValueKind = RegistryValueKind.DWord;
                    item.Value = value;
                    item.IsDirty = true;

                    s_items[key.ToLower()] = item;
                }
            }            
        }

        /// <summary>
        /// Compared against the stored value's text, yet a DWord 57600 set to "57600" is still
        /// marked dirty because its kind differs.
        /// </summary>
        public static void SetString(String key, String value)
        {
            XConfigItem item;
            if (!s_items.TryGetValue(key.ToLower(), out item))
            {
                item = new XConfigItem();
                item.Key = key;
                item.Value = value;
                item.ValueKind = RegistryValueKind.String;
                item.IsDirty = true;

                s_items.Add(key.ToLower(), item);
            }
            else
            {
                if (item.ValueKind != RegistryValueKind.String || !value.Equals(item.Value.ToString()))
                {
                    item.ValueKind = RegistryValueKind.String;
                    item.Value = value;
                    item.IsDirty = true;

                    s_items[key.ToLower()] = item;
                }
            }           
        }     
    }
}
