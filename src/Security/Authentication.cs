using System;
using System.Threading;

namespace Dalvemex.Security {
    /// <summary>
    /// Gives the user signed in on Thread.CurrentPrincipal.
    /// </summary>
    public class Authentication {
        public static readonly Authentication Default = new Authentication();

        /// <summary>
        /// Returns the current user, or null when nobody is signed in and no user is required.
        /// </summary>
        /// <param name="required">Whether a user must be signed in.</param>
        /// <exception cref="InvalidOperationException">A user is required and nobody is signed in.</exception>
        public UserPrincipal GetCurrentUser(Boolean required) {
            var user = Thread.CurrentPrincipal as UserPrincipal;
            if (user == null && required)
                throw new InvalidOperationException("No user is signed in.");
            return user;
        }
    }
}
