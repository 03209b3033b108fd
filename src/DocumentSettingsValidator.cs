/*
 * Builds FluentValidation rules over IDocumentSettings. A null ZUGFeRD, signing or security block
 * passes untouched, while every attachment in the list is checked on its own.
 */
using FluentValidation;
using obletec.Pdf.Model;
using obletec.Pdf.Model.Enums.Security;

namespace obletec.Pdf.Common
{
    /// <summary>
    /// Checks the document settings for the data that Merge and Stationery need later: the ZUGFeRD file,
    /// the attachments, the signing certificate and the passwords that the protection mode names.
    /// </summary>
    internal class DocumentSettingsValidator : AbstractValidator<IDocumentSettings>
    {
        public DocumentSettingsValidator()
        {
            // The When guard keeps the inner rules from reading members of a null ZugferdOptions.
            When(settings => settings.ZugferdOptions != null, () =>
            {
                RuleFor(settings => settings.ZugferdOptions.FileName).NotEmpty();
                RuleFor(settings => settings.ZugferdOptions.Data).NotEmpty();
            });

            RuleForEach(settings => settings.Attachments).ChildRules(attachment =>
            {
                attachment.RuleFor(a => a.FileName).NotEmpty();
                // The message carries the attachment's file name, so a failure shows which entry
                // has no bytes.
                attachment.RuleFor(a => a.Data).NotEmpty().WithMessage(a => $"Attachment '{a.FileName}' has no data.");
            });

            When(settings => settings.SigningOptions != null, () =>
            {
                RuleFor(settings => settings.SigningOptions.Data).NotEmpty();
            });

            When(settings => settings.SecurityOptions != null, () =>
            {
                // Mode is a flags value, so each password is checked on its own: Mode 3 (both
                // flags) needs both passwords, Mode 1 needs only UserPassword, and None needs
                // neither.
                RuleFor(settings => settings.SecurityOptions.UserPassword).NotEmpty()
                    .When(settings => settings.SecurityOptions.Mode.HasFlag(ProtectionMode.UserPasswordProtected));
                RuleFor(settings => settings.SecurityOptions.OwnerPassword).NotEmpty()
                    .When(settings => settings.SecurityOptions.Mode.HasFlag(ProtectionMode.PermissionPasswordProtected));
            });
        }
    }
}
