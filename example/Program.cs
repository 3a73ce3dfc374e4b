/*
 * Sets up and exercises audit stamping against PostgreSQL. Connect, Model and SignIn prepare a
 * connection, a compiled one-entity model and a thread principal. Read fetches a row with plain
 * Npgsql, so the stamps can be checked outside Entity Framework. Main signs in two users in turn
 * over one open connection, and the tests reuse these helpers and NotesContext.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Threading;
using Dalvemex.Data.EntityFramework.Extensions;
using Dalvemex.Data.Models;
using Dalvemex.Security;
using Npgsql;
using Stubs.PostgreSql;

namespace Dalvemex.Example {
    // The example's own model: a note with all five audit fields.
    public class Note : IGuidKey, ICreateTime, ILastUpdateTime, ICreateUser, ILastUpdateUser {
        public Guid Id { get; set; }
        public String Text { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime LastUpdateTime { get; set; }
        public Guid CreateUserId { get; set; }
        public Guid LastUpdateUserId { get; set; }
    }

    public class NotesContext : AdvancedDbContext {
        /// <summary>
        /// The connection stays open after each context is disposed, because Main and the tests go
        /// on using it.
        /// </summary>
        public NotesContext(DbConnection connection, DbCompiledModel model) : base(connection, model, false) { }

        public DbSet<Note> Notes { get; set; }
    }

    // Saves notes through AdvancedDbContext, edits them through AdvancedObjectContext and prints their rows.
    public static class Program {
        /// <summary>
        /// Runs before any static member of Program is used, so the provider is registered before a
        /// model is built. The null initializer keeps Entity Framework from checking or creating
        /// the database, which the provider here cannot do.
        /// </summary>
        static Program() {
            DbConfiguration.SetConfiguration(new PostgreSqlConfiguration());
            Database.SetInitializer<NotesContext>(null);
        }

        // Opens the database named by PG_CONNECTION and creates the notes table if it is missing.
        public static NpgsqlConnection Connect() {
            // Without PG_CONNECTION, a fixed local connection string is used.
            var connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("PG_CONNECTION")
                ?? "Host=localhost;Username=postgres;Password=postgres;Database=postgres");
            connection.Open();
            new NpgsqlCommand("CREATE TABLE IF NOT EXISTS public.\"Notes\" (\"Id\" uuid PRIMARY KEY, \"Text\" text,"
                + " \"CreateTime\" timestamp NOT NULL, \"LastUpdateTime\" timestamp NOT NULL,"
                + " \"CreateUserId\" uuid NOT NULL, \"LastUpdateUserId\" uuid NOT NULL)", connection).ExecuteNonQuery();
            return connection;
        }

        public static DbCompiledModel Model<T>(DbConnection connection) where T : class {
            var builder = new DbModelBuilder();
            // Must match the schema of the table made in Connect, because the provider writes
            // schema-qualified table names.
            builder.HasDefaultSchema("public");
            builder.Entity<T>();
            // Build reads the provider from the connection, so it depends on the configuration set
            // in the static constructor.
            return builder.Build(connection).Compile();
        }

        public static UserPrincipal SignIn(String name) {
            var user = new UserPrincipal(new UserIdentity(Guid.NewGuid(), name));
            // Sets the principal for the current thread only; a later SignIn replaces it, which is
            // how Main switches from creator to editor.
            Thread.CurrentPrincipal = user;
            return user;
        }

        public static Note Read(NpgsqlConnection connection, Guid id) {
            var command = new NpgsqlCommand("SELECT * FROM public.\"Notes\" WHERE \"Id\" = @id", connection);
            command.Parameters.AddWithValue("id", id);
            using (var reader = command.ExecuteReader()) {
                if (!reader.Read())
                    return null;
                // Ordinals 0 to 5 follow the column order of the CREATE TABLE in Connect.
                return new Note {
                    Id = reader.GetGuid(0), Text = reader.GetString(1), CreateTime = reader.GetDateTime(2), LastUpdateTime = reader.GetDateTime(3),
                    CreateUserId = reader.GetGuid(4), LastUpdateUserId = reader.GetGuid(5)
                };
            }
        }

        public static int Main(string[] args) {
            // Needs the creator, the editor and at least one text; for example, "ann bob hi there"
            // saves two notes, "hi" and "there".
            if (args.Length < 3) {
                Console.Error.WriteLine("usage: example <creator> <editor> <text>...");
                return 2;
            }
            using (var connection = Connect()) {
                var model = Model<Note>(connection);
                var creator = SignIn(args[0]);
                // Id and every audit field are left unset for the save to fill.
                var notes = args.Skip(2).Select(text => new Note { Text = text }).ToList();
                using (var context = new NotesContext(connection, model)) {
                    context.Notes.AddRange(notes);
                    context.SaveChanges();
                }
                var editor = SignIn(args[1]);
                // A second context type over the same compiled model; the notes still hold the Ids
                // from the first save, so they attach as existing rows.
                using (var context = model.CreateObjectContext<AdvancedObjectContext>(connection)) {
                    foreach (var note in notes) {
                        context.CreateObjectSet<Note>().Attach(note);
                        // Changed after Attach, so SaveChanges sees the text differ from the
                        // attached state; "hi" becomes "hi (edited)".
                        note.Text += " (edited)";
                    }
                    context.SaveChanges();
                }
                Console.WriteLine("creator " + creator.Identity.Id + ", editor " + editor.Identity.Id);
                // Reads rows back from the database rather than the tracked notes, so the printed
                // stamps are what was actually written.
                foreach (var note in notes.Select(n => Read(connection, n.Id)))
                    Console.WriteLine($"{note.Text}: Id {note.Id}, created {note.CreateTime:O} by {note.CreateUserId}, updated {note.LastUpdateTime:O} by {note.LastUpdateUserId}");
            }
            return 0;
        }
    }
}
