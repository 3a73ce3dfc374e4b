using System;

namespace Dalvemex.Data.Models {
    /// <summary>
    /// A record that holds the id of the user who last updated it.
    /// </summary>
    public interface ILastUpdateUser {
        Guid LastUpdateUserId { get; set; }
    }
}
