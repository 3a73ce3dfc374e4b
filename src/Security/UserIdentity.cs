using System;
using System.Security.Principal;

namespace Dalvemex.Security {
    /// <summary>
    /// The identity of a user, with the id that audit fields hold.
    /// </summary>
    public class UserIdentity : GenericIdentity {
        public UserIdentity(Guid id, String name) : base(name) {
            Id = id;
        }

        public Guid Id { get; private set; }
    }
}
