/*
 * The static class references the Akavache SQLite cache type through typeof; the attribute is an
 * empty marker.
 */
using System;
using Akavache.Sqlite3;

namespace HNote.Data
{
    // See https://forums.xamarin.com/discussion/13619/akavache-v5-preview-3-not-working-on-ios#latest
    [Preserve]
	public static class LinkerPreserve
	{
	    /// <summary>
	    /// Throws an exception carrying the type's full name if it ever runs.
	    /// </summary>
	    static LinkerPreserve()
	    {
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
	    }
	}

    public class PreserveAttribute : Attribute
    {
    }
}
