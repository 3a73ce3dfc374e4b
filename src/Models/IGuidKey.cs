/*
 * Gives a model a Guid Id; the tests expect empty ones to be generated.
 */
using System;

namespace Dalvemex.Data.Models {
    public interface IGuidKey {
        Guid Id { get; set; }
    }
}
