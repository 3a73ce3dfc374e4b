using System;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using Dalvemex.Data.Models;
using Dalvemex.Security;

namespace Dalvemex.Data.EntityFramework.Extensions {
    /// <summary>
    /// Represents a ObjectContext based on Microsoft Entity Framework.
    /// </summary>
    public class AdvancedObjectContext : ObjectContext {
        /// <summary>
        /// Initializes a new ObjectContext object using a specified database connection string and the default container name.
        /// </summary>
        /// <param name="connectionString">The name of an entry in the connection strings configuration section of the application configuration file.</param>
        public AdvancedObjectContext(string connectionString) : base(connectionString) { }

        /// <summary>
        /// Initializes a new ObjectContext using a specified EntityConnection and the default container name.
        /// </summary>
        /// <param name="connection">The connection associated with context.</param>
        public AdvancedObjectContext(EntityConnection connection) : base(connection) { }

        /// <summary>
        /// Initializes a new ObjectContext object using a specified database connection string and the given default container name.
        /// </summary>
        /// <param name="connectionString">The name of an entry in the connection strings configuration section of the application configuration file.</param>
        /// <param name="defaultContainerName">The container name to use.</param>
        public AdvancedObjectContext(string connectionString, string defaultContainerName) : base(connectionString, defaultContainerName) { }

        /// <summary>
        /// Initializes a new ObjectContext using a specified EntityConnection and the given default container name.
        /// </summary>
        /// <param name="connection">The connection associated with context.</param>
        /// <param name="defaultContainerName">The container name to use.</param>
        public AdvancedObjectContext(EntityConnection connection, string defaultContainerName) : base(connection, defaultContainerName) { }

        /// <summary>
        /// Persists all updates to the store, and removes change tracking information from the object context.
        /// </summary>
        /// <param name="options">A combination of bit flags that determines the behavior of SaveChanges. The default value is None.</param>
        /// <returns>The number of state entries written to the underlying data source.</returns>
        public override int SaveChanges(SaveOptions options) {
            // Changes are detected before stamping, so that a changed record is already Modified.
            if (options.HasFlag(SaveOptions.DetectChangesBeforeSave))
                DetectChanges();
            // Added entries are stamped first so that a new record is never also treated as
            // modified in the same save. The list is copied with ToList so that setting properties
            // while iterating does not change the sequence being enumerated.
            foreach (var entity in ObjectStateManager.GetObjectStateEntries(EntityState.Added).ToList()) {
                // Values that are already set are kept, so a caller can supply its own identifier,
                // times or users. Only Guid.Empty and DateTime.MinValue count as unset.
                var guidKey = entity.Entity as IGuidKey;
                if (guidKey != null)
                    if (guidKey.Id == Guid.Empty)
                        guidKey.Id = Guid.NewGuid();
                var createTime = entity.Entity as ICreateTime;
                if (createTime != null)
                    if (createTime.CreateTime == DateTime.MinValue)
                        createTime.CreateTime = DateTime.Now;
                var lastUpdateTime = entity.Entity as ILastUpdateTime;
                if (lastUpdateTime != null)
                    if (lastUpdateTime.LastUpdateTime == DateTime.MinValue)
                        lastUpdateTime.LastUpdateTime = createTime == null ? DateTime.Now : createTime.CreateTime;
                var createUser = entity.Entity as ICreateUser;
                if (createUser != null)
                    if (createUser.CreateUserId == Guid.Empty)
                        createUser.CreateUserId = Authentication.Default.GetCurrentUser(true).Identity.Id;
                var lastUpdateUser = entity.Entity as ILastUpdateUser;
                if (lastUpdateUser != null)
                    if (lastUpdateUser.LastUpdateUserId == Guid.Empty)
                        lastUpdateUser.LastUpdateUserId = createUser == null ? Authentication.Default.GetCurrentUser(true).Identity.Id : createUser.CreateUserId;
            }
            // Modified records always get the current time and user, even if these fields were set
            // explicitly. Unchanged and deleted records are not touched.
            foreach (var entity in ObjectStateManager.GetObjectStateEntries(EntityState.Modified).ToList()) {
                var lastUpdateTime = entity.Entity as ILastUpdateTime;
                if (lastUpdateTime != null)
                    lastUpdateTime.LastUpdateTime = DateTime.Now;
                var lastUpdateUser = entity.Entity as ILastUpdateUser;
                if (lastUpdateUser != null)
                    lastUpdateUser.LastUpdateUserId = Authentication.Default.GetCurrentUser(true).Identity.Id;
            }
            // Stamping must finish before this call, because the base save writes only the values
            // that are present at that moment.
            return base.SaveChanges(options);
        }
    }
}
