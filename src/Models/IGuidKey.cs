using System;

namespace Dalvemex.Data.Models {
    /// <summary>
    /// A record whose key is a Guid, generated when the record is added.
    /// </summary>
    public interface IGuidKey {
        Guid Id { get; set; }
    }
}
