/*
 * Keeps Google OAuth tokens in memory for the Google client library by implementing IDataStore
 * over the static SessionGsuite.Credentials list. Each value is serialized to JSON and stored
 * under a key built from the value type's full name and the caller's key. All instances share that
 * one list, and its contents last as long as the process. Manager passes a new instance to
 * GoogleWebAuthorizationBroker, which reads and writes tokens through these methods.
 */
using Google.Apis.Util.Store;
using MqUtilsNET;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VNDBUtils;

namespace GSuiteImporter
{
    public class EFDataStore : IDataStore
    {
        /// <summary>
        /// Creates the shared list only when it is absent, so entries stored through earlier
        /// instances are kept.
        /// </summary>
        public EFDataStore()
        {
            MqEventLog.LogError("EFDataStore: ");
            if (SessionGsuite.Credentials == null)
            {
                SessionGsuite.Credentials = new List<Item>();

            }

        }

        public async Task ClearAsync()
        {

            MqEventLog.LogError("ClearAsync: ");
            // Empties the whole shared list, across every key and type.
            await Task.Run(() =>
            {
                SessionGsuite.Credentials.Clear();

            });
        }

        public async Task DeleteAsync<T>(string key)
        {
            MqEventLog.LogError("DeleteAsync: " + key);
            // Null or empty keys are rejected before any lookup, as in GetAsync.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("Key MUST have a value");
            }

            await Task.Run(() =>
            {
                // Looks up the type-prefixed key that StoreAsync saves under; Remove of a null item
                // is a no-op on List.
                var generatedKey = GenerateStoredKey(key, typeof(T));
                var item = SessionGsuite.Credentials.Where(y => y.Key == generatedKey).FirstOrDefault();


                SessionGsuite.Credentials.Remove(item);


            });
        }

        /// <summary>
        /// Runs synchronously and returns an already-completed task. A missing key yields
        /// default(T); JSON that does not fit T makes DeserializeObject throw, and that error is
        /// logged and rethrown.
        /// </summary>
        public Task<T> GetAsync<T>(string key)
        {
            try
            {
                MqEventLog.LogError("GetAsync: " + key);
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentException("Key MUST have a value");
                }

                var generatedKey = GenerateStoredKey(key, typeof(T));
                MqEventLog.LogError("GetAsync + generatedKey: " + generatedKey);
                var item = SessionGsuite.Credentials.Where(x => x.Key == generatedKey).FirstOrDefault();
                if (item != null)
                {
                    MqEventLog.LogError("GetAsync + generatedKey: " + item.Key);
                    var result = item != null
                        ? JsonConvert.DeserializeObject<T>(item.Value)
                        : default(T);

                    return Task.FromResult<T>(result);
                }
                else
                {
                    return Task.FromResult<T>(default(T));
                }

            }
            catch (Exception ex)
            {
                MqEventLog.LogError("Error GetAsync: " + ex.Message);

                throw;
            }

        }

        public async Task StoreAsync<T>(string key, T value)
        {
            await Task.Run(() =>
            {
                try
                {
                    MqEventLog.LogError("GetAsync: " + key);
                    var generatedKey = GenerateStoredKey(key, typeof(T));
                    var serializedCredentials = JsonConvert.SerializeObject(value);
                    // Updates the entry in place when the key exists and adds one otherwise.
                    // SingleOrDefault throws if two entries share the key, and this method never
                    // creates such a pair itself.
                    MqEventLog.LogError("GetAsync: " + generatedKey); var item = SessionGsuite.Credentials.SingleOrDefault(x => x.Key == generatedKey);
                    if (item == null)
                    {
                        SessionGsuite.Credentials.Add(new Item { Key = generatedKey, Value = serializedCredentials });

                    }
                    else
                    {
                        item.Value = serializedCredentials;

                    }

                }
                catch (Exception ex)
                {
                    MqEventLog.LogError("StoreAsync:" + ex.Message);
                    MqEventLog.LogError("StoreAsync:" + ex.InnerException?.Message);

                    throw ex;
                }

            });
        }

        /// <summary>
        /// For example, key "admin" with T Google.Apis.Auth.OAuth2.Responses.TokenResponse gives
        /// "Google.Apis.Auth.OAuth2.Responses.TokenResponse-admin", so a value stored as one type
        /// is not found when read back as another.
        /// </summary>
        private string GenerateStoredKey(string key, Type t)
        {
            return string.Format("{0}-{1}", t.FullName, key);
        }

    }
}
