using System;

namespace Dalvemex.Data.Models {
    /// <summary>
    /// A record that holds the time it was created.
    /// </summary>
    public interface ICreateTime {
        DateTime CreateTime { get; set; }
    }
}
