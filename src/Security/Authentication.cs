using System;
using System.Threading;

namespace Dalvemex.Security {
    /// <summary>Gives the user signed in on Thread.CurrentPrincipal.</summary>
    public class Authentication {
        public static readonly Authentication Default = new Authentication();

        /// <summary>Returns the current user; with nobody signed in, throws if one is required, else returns null.</summary>
        public UserPrincipal GetCurrentUser(Boolean required) {
            var user = Thread.CurrentPrincipal as UserPrincipal;
            if (user == null && required)
                throw new InvalidOperationException("No user is signed in.");
            return user;
        }
    }
}
