/*
 * Carries the Guid of the user who last saved the record.
 */
using System;

namespace Dalvemex.Data.Models {
    public interface ILastUpdateUser {
        Guid LastUpdateUserId { get; set; }
    }
}
