using System;

namespace Dalvemex.Data.Models {
    /// <summary>
    /// A record that holds the id of the user who created it.
    /// </summary>
    public interface ICreateUser {
        Guid CreateUserId { get; set; }
    }
}
