/*
 * A principal with no roles whose Identity property returns the UserIdentity it was built with.
 */
using System.Security.Principal;

namespace Dalvemex.Security {
    public class UserPrincipal : GenericPrincipal {
        public UserPrincipal(UserIdentity identity) : base(identity, null) { }

        public new UserIdentity Identity {
            get { return (UserIdentity)base.Identity; }
        }
    }
}
