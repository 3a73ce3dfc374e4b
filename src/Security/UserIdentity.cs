/*
 * A named identity that also carries a Guid Id, fixed at construction and read-only afterwards.
 */
using System;
using System.Security.Principal;

namespace Dalvemex.Security {
    public class UserIdentity : GenericIdentity {
        public UserIdentity(Guid id, String name) : base(name) {
            Id = id;
        }

        public Guid Id { get; private set; }
    }
}
