/*
 * Gives a model a CreateTime; Note has one, the tests' Stamp does not.
 */
using System;

namespace Dalvemex.Data.Models {
    public interface ICreateTime {
        DateTime CreateTime { get; set; }
    }
}
