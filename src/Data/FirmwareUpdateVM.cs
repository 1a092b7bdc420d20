/*
 * Holds the firmware file path and password for an update form, and through IValidatableObject
 * reports a localized error when no path is chosen.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.RecoveryTool.Data
{
    public class FirmwareUpdateVM : IValidatableObject
    {
        public string? FirmwarePath { get; set; }
        public string? Password { get; set; }

        private IStringLocalizer _localize;

        public FirmwareUpdateVM(IStringLocalizer localize) {
            _localize = localize;
        }

        /// <summary>
        /// Only FirmwarePath is checked; a null or empty path yields one result, and Password is
        /// never validated.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(FirmwarePath))
            {
                yield return new ValidationResult(_localize["You must select a firmware file  !"]);
            }
        }
    }
}
