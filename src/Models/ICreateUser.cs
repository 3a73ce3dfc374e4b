/*
 * Carries the creating user's Guid; the tests expect the signed-in user's Id.
 */
using System;

namespace Dalvemex.Data.Models {
    public interface ICreateUser {
        Guid CreateUserId { get; set; }
    }
}
