/*
 * Extends Entity Framework's DbContext so that saving fills in key and audit fields on entities
 * that implement the matching interfaces. The constructors only forward to the base constructors
 * with the same arguments. SaveChanges walks added entries, then modified entries, and only then
 * calls the base save, so the stamped values are written in the same save. User ids come from the
 * current user given by Authentication.Default.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Core.Objects;
using System.Linq;
using Dalvemex.Data.Models;
using Dalvemex.Security;

namespace Dalvemex.Data.EntityFramework.Extensions {
    public class AdvancedDbContext : DbContext {
        public AdvancedDbContext() : base() { }

        public AdvancedDbContext(String nameOrConnectinString) : base(nameOrConnectinString) { }

        public AdvancedDbContext(DbCompiledModel model) : base(model) { }

        public AdvancedDbContext(String nameOrConnectionString, DbCompiledModel model) : base(nameOrConnectionString, model) { }

        public AdvancedDbContext(DbConnection existingConnection, Boolean contextOwnsConnection) : base(existingConnection, contextOwnsConnection) { }

        public AdvancedDbContext(ObjectContext objectContext, Boolean dbContextOwnsObjectContext) : base(objectContext, dbContextOwnsObjectContext) { }

        public AdvancedDbContext(DbConnection existingConnection, DbCompiledModel model, Boolean contextOwnsConnection) : base(existingConnection, model, contextOwnsConnection) { }

        public override int SaveChanges() {
            // ToList fixes the set of added entries before any entity is touched, and the Modified
            // pass below sees none of them, so each entry is stamped by at most one pass.
            foreach (var entity in ChangeTracker.Entries().Where(IsAdded).ToList()) {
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
            // Unlike the added pass, these values are overwritten on every save, even if the
            // caller set them.
            foreach (var entity in ChangeTracker.Entries().Where(IsModified).ToList()) {
                var lastUpdateTime = entity.Entity as ILastUpdateTime;
                if (lastUpdateTime != null)
                    lastUpdateTime.LastUpdateTime = DateTime.Now;
                var lastUpdateUser = entity.Entity as ILastUpdateUser;
                if (lastUpdateUser != null)
                    lastUpdateUser.LastUpdateUserId = Authentication.Default.GetCurrentUser(true).Identity.Id;
            }
            return base.SaveChanges();
        }

        /// <summary>
        /// IsAdded and IsModified are the filters for the two passes in SaveChanges.
        /// </summary>
        private static bool IsAdded(DbEntityEntry e) {
            return e.State == EntityState.Added;
        }

        private static bool IsModified(DbEntityEntry e) {
            return e.State == EntityState.Modified;
        }
    }
}
