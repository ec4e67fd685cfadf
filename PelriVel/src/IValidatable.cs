/*
 * Validates itself and returns validity along with a list of validation errors.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace PelriVel
{
    public interface IValidatable
    {
        bool IsValid(out List<ValidationResult> errors);
    }
}
