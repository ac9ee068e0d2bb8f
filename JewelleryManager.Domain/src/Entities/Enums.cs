/*
 * License status and edition enums; edition values start at 1, so a default zero matches no
 * edition.
 */
namespace JewelleryManager.Domain.Entities;

public enum LicenseStatus
{
    TrialActive,
    TrialExpired,
    Licensed,
    LicenseExpired,
    InvalidMachine,
    Tampered
}

public enum LicenseEdition
{
    Standard = 1,
    Professional = 2,
    Enterprise = 3
}
