/*
 * Holds an interface's DHCP flag, starting address, increment, mask, gateway and password, and
 * reports each rule they break as a localized validation result.
 */
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;

namespace Allanor.RecoveryTool.Data
{
    /// <summary>
    /// The validation framework calls Validate through IValidatableObject, so the form's
    /// DataAnnotationsValidator applies these rules.
    /// </summary>
    public class NetworkInterfaceUpdateVM : IValidatableObject
    {

        private IStringLocalizer _localize { get; set; }

        public bool IsDhcpEnabled { get; set; }
        public string? StartingIPAddress { get; set; }
        public int Increment { get; set; }
        public string? Mask { get; set; }
        public string? Gateway { get; set; }
        public string? Password { get; set; }
        public NetworkInterfaceUpdateVM(IStringLocalizer localize) {
            _localize = localize;
        }

        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            // Checked in every case, so the default 0 fails until it is set; for example,
            // Increment 0 with DHCP on still yields one error.
            if (Increment <= 0)
            {
                yield return new ValidationResult(_localize["Increment must be a positive value"]);
            }

            // With DHCP off, the address, mask and gateway are each required and each missing one
            // yields its own result, so up to four errors come back together. The values are
            // tested only for emptiness, not parsed.
            if (IsDhcpEnabled == false)
            {
                if (string.IsNullOrEmpty(StartingIPAddress))
                {
                    yield return new ValidationResult(_localize["IPAddress is required"]);
                }

                if (string.IsNullOrEmpty(Mask))
                {
                    yield return new ValidationResult(_localize["Mask is required"]);
                }

                if (string.IsNullOrEmpty(Gateway))
                {
                    yield return new ValidationResult(_localize["Gateway is required"]);
                }
            }
        }
    }
}
