using System;

namespace Dalvemex.Data.Models {
    /// <summary>
    /// A record that holds the time it was last updated.
    /// </summary>
    public interface ILastUpdateTime {
        DateTime LastUpdateTime { get; set; }
    }
}
