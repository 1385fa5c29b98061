/*
 * Runs the chart and status repositories against a real SQLite file in the temp folder and checks
 * the results both through the repositories and by counting rows over a separate
 * Microsoft.Data.Sqlite connection. A stored chart note spans a base HNoteModel row and a
 * ChartHNoteModel row with the same Guid, plus one PhotoModel row per photo and one
 * HNoteStatusModel row that starts as a draft. xUnit builds a new instance for each test, so each
 * test gets its own file, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HNote.Data;
using HNote.Data.Models;
using HNote.Data.Repositories;
using Microsoft.Data.Sqlite;
using SQLite.Net.Async;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Generic;
using Xunit;

namespace HNote.Tests
{
    /// <summary>
    /// The note repositories of 002 on a fresh database file, through the SQLite stubs.
    /// </summary>
    public sealed class DataRepositoryTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance keeps tests from sharing a database file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "hnote-" + Guid.NewGuid().ToString("N") + ".db3");
        private readonly ISQLitePlatform platform = new SQLitePlatformGeneric();
        private readonly CheckStatusRepository statuses;
        private readonly ChartRepository charts;

        public DataRepositoryTests()
        {
            // Both repositories get the same connection, platform, path and mapper, so they see
            // the same rows.
            var db = new SQLiteAsyncConnection(platform, path);
            var mapper = new RepositoryMapper();
            statuses = new CheckStatusRepository(db, platform, path, mapper);
            charts = new ChartRepository(db, platform, path, mapper);
        }

        public void Dispose()
        {
            // Clearing the pools releases any pooled handle that Rows left on the file before it
            // is deleted.
            SqliteConnection.ClearAllPools();
            File.Delete(path);
        }

        [Fact]
        public async Task Insert_WritesBothNoteRowsPhotosAndDraftStatus_AndGetReadsThemBack()
        {
            ChartHNoteModel note = await InsertChart();

            // StatusMessage stays null when a call succeeds; failures are reported there rather
            // than thrown, as the stored-id test shows.
            Assert.Null(charts.StatusMessage);
            // One base row, one chart row, two photo rows and one status row.
            Assert.Equal((1L, 1L, 2L, 1L), Rows());
            HNoteStatusModel status = Assert.Single(await statuses.AsQueryable().ToListAsync());
            // The status row uses the note's own Id both as its key and as its HNoteId.
            Assert.Equal((note.Id, note.Id, Status.Draft), (status.Id, status.HNoteId, status.HNoteStatus));

            ChartHNoteModel stored = await charts.Get(note.Id);
            // Get returns the chart fields together with the base fields, with HNoteId set to the
            // note's Id.
            Assert.Equal(("5", "50", "4", note.Id), (stored.Edition, stored.LatDegrees, stored.LongDegrees, stored.HNoteId));
            Assert.Equal(new[] { "a.jpg", "b.jpg" }, stored.Photos.Select(p => p.FileLocation).OrderBy(f => f));
            Assert.All(stored.Photos, p => Assert.Equal(note.Id, p.HNoteId));
        }

        [Fact]
        public async Task Update_KeepsIdWritesBothRowsInsertsNewPhotosAndLetsRemovedOnesGo()
        {
            ChartHNoteModel note = await InsertChart();
            Guid id = note.Id;
            note.Edition = "6";
            note.Observation = "Light moved";
            // One stored photo is dropped from the list and a new one without an Id is added.
            note.Photos.RemoveAt(0);
            note.Photos.Add(new PhotoModel { FileLocation = "c.jpg" });

            await charts.Update(note);

            Assert.Null(charts.StatusMessage);
            Assert.Equal(id, note.Id);
            // After RemoveAt(0) the new photo sits at index 1, and Update must have inserted it
            // and given it an Id.
            Assert.NotEqual(0, note.Photos[1].Id);
            // The photo table still holds three rows, yet Get returns only the two that are still
            // on the note.
            Assert.Equal((1L, 1L, 3L, 1L), Rows());
            ChartHNoteModel stored = await charts.Get(id);
            Assert.Equal(("6", "Light moved"), (stored.Edition, stored.Observation));
            Assert.Equal(new[] { "b.jpg", "c.jpg" }, stored.Photos.Select(p => p.FileLocation).OrderBy(f => f));
            // The status view reads the base row, so the new observation must reach it too.
            Assert.Equal("Light moved", (await statuses.Get(id)).HNote.Observation);
        }

        [Fact]
        public async Task StatusGetAll_ReturnsMatchingRowsWithNoteAndPhotos_AndGetOfUnknownIdIsNull()
        {
            ChartHNoteModel draft = await InsertChart();
            // A second note is moved to submitted so the draft filter has a row to leave out.
            HNoteStatusModel submitted = await statuses.Get((await InsertChart()).Id);
            submitted.HNoteStatus = Status.Submitted;
            await statuses.UpdateHNoteStatusAsync(submitted);

            HNoteStatusModel found = Assert.Single(await statuses.GetAll(s => s.HNoteStatus == Status.Draft));

            Assert.Equal(draft.Id, found.Id);
            // GetAll loads the note as the base HNoteModel type rather than the chart subtype, but
            // its Affects and photos still come through.
            Assert.Equal(typeof(HNoteModel), found.HNote.GetType());
            Assert.Equal((draft.Id, "1234,5,Notice", 2), (found.HNote.Id, found.HNote.Affects, found.HNote.Photos.Count));
            Assert.Null(await statuses.Get(Guid.NewGuid()));
        }

        [Fact]
        public async Task DeleteStatus_RemovesEveryRowInOneTransaction_OrNothingWhenTypeIsUnregistered()
        {
            ChartHNoteModel note = await InsertChart();
            // This repository's mapper has had no ChartRepository built with it, unlike the shared
            // one.
            var unmapped = new CheckStatusRepository(new SQLiteAsyncConnection(platform, path), platform, path, new RepositoryMapper());

            // The delete is expected to fail with this message and leave every row in place.
            var error = await Assert.ThrowsAsync<Exception>(async () => await unmapped.DeleteHNoteStatusAsync(await unmapped.Get(note.Id)));
            Assert.Equal("Failed to lookup repository", error.Message);
            Assert.Equal((1L, 1L, 2L, 1L), Rows());

            await statuses.DeleteHNoteStatusAsync(await statuses.Get(note.Id));

            Assert.Null(statuses.StatusMessage);
            // The successful delete clears the base, chart, photo and status rows.
            Assert.Equal((0L, 0L, 0L, 0L), Rows());
        }

        [Fact]
        public async Task Insert_OfStoredId_SetsStatusMessageWithoutThrowing()
        {
            ChartHNoteModel note = await InsertChart();

            // A second insert with a stored Id must set a message naming its Affects instead of
            // throwing, and store nothing.
            await charts.Insert(new ChartHNoteModel { Id = note.Id, Affects = "copy" });

            Assert.StartsWith("Failed to add copy", charts.StatusMessage);
            Assert.Equal((1L, 1L, 2L, 1L), Rows());
        }

        [Fact]
        public async Task Delete_ByIdOrEntity_RemovesTheBaseRowToo_AndAnUnknownIdIsNoError()
        {
            ChartHNoteModel first = await InsertChart();
            ChartHNoteModel second = await InsertChart();

            charts.Delete(first.Id);
            await charts.Delete(second);
            // An id that was never stored leaves StatusMessage null.
            charts.Delete(Guid.NewGuid());

            Assert.Null(charts.StatusMessage);
            // Only the base and chart counts are checked here.
            Assert.Equal((0L, 0L), (Rows().Item1, Rows().Item2));
        }

        private async Task<ChartHNoteModel> InsertChart()
        {
            // Affects takes the chart's comma-joined form, and the position fields are set so Get
            // can be checked for them.
            var note = new ChartHNoteModel { Affects = "1234,5,Notice", Edition = "5", LatDegrees = "50", LongDegrees = "4" };
            note.Photos.Add(new PhotoModel { FileLocation = "a.jpg" });
            note.Photos.Add(new PhotoModel { FileLocation = "b.jpg" });
            await charts.Insert(note);
            return note;
        }

        /// <summary>
        /// The row counts of the HNoteModel, ChartHNoteModel, PhotoModel and HNoteStatusModel tables.
        /// </summary>
        private (long, long, long, long) Rows()
        {
            // A separate connection reads the counts straight from the file, apart from the
            // repositories' own connection.
            using (var connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                long Count(string table)
                {
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        // Table names are quoted as identifiers and come only from the fixed names
                        // below.
                        command.CommandText = "SELECT COUNT(*) FROM \"" + table + "\"";
                        return (long)command.ExecuteScalar();
                    }
                }
                return (Count("HNoteModel"), Count("ChartHNoteModel"), Count("PhotoModel"), Count("HNoteStatusModel"));
            }
        }
    }
}
