/*
 * Enumerates the sign-in screen steps, including three password-reset stages.
 */
namespace ObreNia.Desktop.ViewModels;

public enum LoginStep
{
    SignIn,
    ForgotPhone,
    ForgotCode,
    ForgotNewPassword,
}
