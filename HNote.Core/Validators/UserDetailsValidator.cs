/*
 * Declares required-field rules for user details, each inside a named rule set, so a caller has to
 * name the sets it wants run. The only format check is on the e-mail address.
 */
using FluentValidation;
using HNote.Data.Models;

namespace HNote.Core.Validators
{
    /// <summary>
    /// "common" runs for every user, with "vessel" for someone on a vessel or "land" otherwise.
    /// </summary>
    public class UserDetailsValidator : AbstractValidator<UserDetailsModel>
    {
        public UserDetailsValidator()
        {
            RuleSet("common", () =>
            {
                RuleFor(userDetails => userDetails.Name).NotEmpty();
                // Email must be present and must also pass FluentValidation's e-mail address
                // format check.
                RuleFor(userDetails => userDetails.Email).NotEmpty().EmailAddress();
            });

            RuleSet("vessel", () =>
            {
                RuleFor(userDetails => userDetails.VesselName).NotEmpty();
                RuleFor(userDetails => userDetails.ImoNumber).NotEmpty();
            });

            RuleSet("land", () =>
            {
                RuleFor(userDetails => userDetails.Occupation).NotEmpty();
                RuleFor(userDetails => userDetails.HomeCountry).NotEmpty();
            });
        }
    }
}
