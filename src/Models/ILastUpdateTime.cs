/*
 * Carries the time of the last write; the tests expect every save to stamp it.
 */
using System;

namespace Dalvemex.Data.Models {
    public interface ILastUpdateTime {
        DateTime LastUpdateTime { get; set; }
    }
}
