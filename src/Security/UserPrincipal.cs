using System.Security.Principal;

namespace Dalvemex.Security {
    /// <summary>
    /// A signed-in user; set it on Thread.CurrentPrincipal to sign the user in.
    /// </summary>
    public class UserPrincipal : GenericPrincipal {
        public UserPrincipal(UserIdentity identity) : base(identity, null) { }

        public new UserIdentity Identity {
            get { return (UserIdentity)base.Identity; }
        }
    }
}
