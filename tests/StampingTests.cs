/*
 * Checks against a live database that saving stamps keys, times and users, running each theory
 * once through DbContext and once through ObjectContext. Save is the shared path for both context
 * types. AssertStamped checks both the in-memory note and the row Read loads, so a stamp set only
 * in memory fails.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Threading;
using Dalvemex.Data.EntityFramework.Extensions;
using Dalvemex.Data.Models;
using Dalvemex.Example;
using Npgsql;
using Xunit;

namespace Dalvemex.Tests {
    public class Stamp : IGuidKey, ILastUpdateTime, ILastUpdateUser {
        public Guid Id { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public Guid LastUpdateUserId { get; set; }
    }

    // Each test runs through AdvancedDbContext, and again through AdvancedObjectContext.
    public class StampingTests : IDisposable {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own connection, closed
        /// in Dispose.
        /// </summary>
        private readonly NpgsqlConnection connection = Program.Connect();
        /// <summary>
        /// Taken before any save in the test, so it is the lower bound for every LastUpdateTime the
        /// test checks.
        /// </summary>
        private readonly DateTime start = DateTime.Now;

        public void Dispose() {
            connection.Dispose();
        }

        // Adds the entities, or attaches them and applies the change, then saves.
        private void Save<T>(Boolean objectContext, DbCompiledModel model, Action<T> change, params T[] entities) where T : class {
            // With no change, entities are added as new; otherwise they are attached first and
            // changed afterwards, so the change is made on a tracked entity.
            if (objectContext)
                using (var context = model.CreateObjectContext<AdvancedObjectContext>(connection)) {
                    foreach (var entity in entities)
                        if (change == null) context.CreateObjectSet<T>().AddObject(entity);
                        else { context.CreateObjectSet<T>().Attach(entity); change(entity); }
                    context.SaveChanges();
                }
            else
                using (var context = new NotesContext(connection, model)) {
                    foreach (var entity in entities)
                        if (change == null) context.Set<T>().Add(entity);
                        else { context.Set<T>().Attach(entity); change(entity); }
                    context.SaveChanges();
                }
        }

        private void AssertStamped(Note note, Guid createUserId, Guid lastUpdateUserId) {
            var row = Program.Read(connection, note.Id);
            foreach (var stamped in new[] { note, row }) {
                Assert.InRange(stamped.LastUpdateTime, start, DateTime.Now);
                // PostgreSQL timestamps keep microseconds while DateTime keeps 100 ns ticks, so
                // the value read back can differ slightly from the one in memory.
                Assert.Equal(note.CreateTime, stamped.CreateTime, TimeSpan.FromMilliseconds(1));
                Assert.Equal(createUserId, stamped.CreateUserId);
                Assert.Equal(lastUpdateUserId, stamped.LastUpdateUserId);
            }
        }

        [Theory, InlineData(false), InlineData(true)]
        public void NewNotesGetIdTimesAndUserUnlessSet(Boolean objectContext) {
            var user = Program.SignIn("creator").Identity.Id;
            var preset = new Note { Text = "c", Id = Guid.NewGuid(), CreateTime = new DateTime(2000, 1, 1), CreateUserId = Guid.NewGuid() };
            var notes = new[] { new Note { Text = "a" }, new Note { Text = "b" }, preset };
            var kept = new { preset.Id, preset.CreateTime, preset.CreateUserId };
            // A null change means the notes are inserted rather than updated.
            Save(objectContext, Program.Model<Note>(connection), null, notes);
            Assert.NotEqual(notes[0].Id, notes[1].Id);
            foreach (var note in new[] { notes[0], notes[1] }) {
                // A new note's last-update time equals its create time, because both come from the
                // same insert.
                Assert.Equal(note.CreateTime, note.LastUpdateTime);
                AssertStamped(note, user, user);
            }
            // Anonymous types compare by property name and value, hence the renames. The preset's
            // LastUpdateTime must equal its kept CreateTime of 1 January 2000, and its
            // LastUpdateUserId its preset CreateUserId.
            Assert.Equal(kept, new { preset.Id, CreateTime = preset.LastUpdateTime, CreateUserId = preset.LastUpdateUserId });
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ChangedNoteGetsCurrentTimeAndUser(Boolean objectContext) {
            var creator = Program.SignIn("creator").Identity.Id;
            var model = Program.Model<Note>(connection);
            // A preset CreateTime one day before start must survive both saves, as checked below.
            var note = new Note { Text = "a", CreateTime = start.AddDays(-1) };
            // Always inserts through DbContext, so only the edit varies with objectContext.
            Save(false, model, null, note);
            var editor = Program.SignIn("editor").Identity.Id;
            // The change pushes LastUpdateTime back a day and names the creator; AssertStamped
            // passes only if the save replaces both with the current time and the editor.
            Save(objectContext, model, n => { n.Text = "b"; n.LastUpdateTime = start.AddDays(-1); n.LastUpdateUserId = creator; }, note);
            Assert.Equal(start.AddDays(-1), note.CreateTime);
            AssertStamped(note, creator, editor);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void RecordWithoutCreateFieldsGetsCurrentTimeAndUser(Boolean objectContext) {
            var user = Program.SignIn("creator").Identity.Id;
            // Stamp lacks the create interfaces, so this table holds only the key and the
            // last-update fields.
            new NpgsqlCommand("CREATE TABLE IF NOT EXISTS \"Stamps\" (\"Id\" uuid, \"LastUpdateTime\" timestamp, \"LastUpdateUserId\" uuid)",
                connection).ExecuteNonQuery();
            var stamp = new Stamp();
            Save(objectContext, Program.Model<Stamp>(connection), null, stamp);
            Assert.InRange(stamp.LastUpdateTime, start, DateTime.Now);
            Assert.Equal(user, stamp.LastUpdateUserId);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void NobodySignedInThrowsAndWritesNothing(Boolean objectContext) {
            // With no principal, Authentication.GetCurrentUser(true) throws
            // InvalidOperationException; the test expects that exception from Save.
            Thread.CurrentPrincipal = null;
            var note = new Note { Text = "a" };
            Assert.Throws<InvalidOperationException>(() => Save(objectContext, Program.Model<Note>(connection), null, note));
            // No row may carry the note's Id, so a failed save must write nothing.
            Assert.Null(Program.Read(connection, note.Id));
        }
    }
}
