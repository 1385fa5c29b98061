// Replaces the Akavache and Akavache.Sqlite3 packages (not served here): a working replacement.
// BlobCache.LocalMachine keeps each object as JSON in a SQLite file, through Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using Akavache.Sqlite3;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;

namespace Akavache
{
    /// <summary>
    /// A key-value store of blobs. Each call does its work at once and reports through the
    /// returned observable.
    /// </summary>
    public interface IBlobCache
    {
        /// <summary>
        /// Stores the data under the key, replacing what was there.
        /// </summary>
        IObservable<Unit> Insert(string key, byte[] data);

        /// <summary>
        /// Gives the data under the key, or fails with KeyNotFoundException.
        /// </summary>
        IObservable<byte[]> Get(string key);
    }

    /// <summary>
    /// The app-wide caches.
    /// </summary>
    public static class BlobCache
    {
        static readonly Lazy<IBlobCache> localMachine = new Lazy<IBlobCache>(() =>
        {
            string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            return new SQLitePersistentBlobCache(Path.Combine(data, ApplicationName, "blobs.db"));
        });

        /// <summary>
        /// Names the app's folder under the local application data folder; set it before the
        /// first use of LocalMachine.
        /// </summary>
        public static string ApplicationName { get; set; } = "Akavache";

        /// <summary>
        /// The cache kept on this machine, in LocalApplicationData/ApplicationName/blobs.db (the
        /// data folder is created when missing, since GetFolderPath gives "" for a missing one).
        /// </summary>
        public static IBlobCache LocalMachine
        {
            get { return localMachine.Value; }
        }
    }

    /// <summary>
    /// Stores objects as JSON, as Akavache's JsonSerializationMixin does.
    /// </summary>
    public static class JsonSerializationMixin
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value)
        {
            return blobCache.Insert(key, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key)
        {
            return blobCache.Get(key).Select(data => JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data)));
        }
    }
}

namespace Akavache.Sqlite3
{
    /// <summary>
    /// A blob cache in a SQLite file. The file is opened by path for each call, so deleting it
    /// between calls starts an empty cache.
    /// </summary>
    public class SQLitePersistentBlobCache : IBlobCache
    {
        readonly object gate = new object();
        readonly string databaseFile;

        public SQLitePersistentBlobCache(string databaseFile)
        {
            this.databaseFile = databaseFile;
        }

        public IObservable<Unit> Insert(string key, byte[] data)
        {
            return Run(connection =>
            {
                var command = connection.CreateCommand();
                command.CommandText = "INSERT OR REPLACE INTO CacheElement (Key, Value) VALUES ($key, $value)";
                command.Parameters.AddWithValue("$key", key);
                command.Parameters.AddWithValue("$value", data);
                command.ExecuteNonQuery();
                return Unit.Default;
            });
        }

        public IObservable<byte[]> Get(string key)
        {
            return Run(connection =>
            {
                var command = connection.CreateCommand();
                command.CommandText = "SELECT Value FROM CacheElement WHERE Key = $key";
                command.Parameters.AddWithValue("$key", key);
                if (command.ExecuteScalar() is byte[] data)
                {
                    return data;
                }

                throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
            });
        }

        /// <summary>
        /// Opens the file (without pooling, so no connection outlives the call), makes sure the
        /// table is there, and runs the work; a failure becomes the observable's error.
        /// </summary>
        IObservable<TResult> Run<TResult>(Func<SqliteConnection, TResult> work)
        {
            try
            {
                lock (gate)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databaseFile)));
                    var builder = new SqliteConnectionStringBuilder { DataSource = databaseFile, Pooling = false };
                    using (var connection = new SqliteConnection(builder.ToString()))
                    {
                        connection.Open();
                        var create = connection.CreateCommand();
                        create.CommandText = "CREATE TABLE IF NOT EXISTS CacheElement (Key TEXT PRIMARY KEY, Value BLOB NOT NULL)";
                        create.ExecuteNonQuery();
                        return Observable.Return(work(connection));
                    }
                }
            }
            catch (Exception exception)
            {
                return Observable.Throw<TResult>(exception);
            }
        }
    }
}
