// Stand-in for the CMS framework (Elvavex): user contract and e-mail validation.
using System.Text.RegularExpressions;

namespace Elvavex.Web.Models;

public interface IUser
{
    string UserName { get; }
    string Email { get; }
    string FullName { get; }
}

public class EmailValidation(string? message = null, string? propertyName = null)
{
    public string Message { get; } = message ?? "Zadaný e-mail není platný";
    public string? PropertyName { get; } = propertyName;

    public Task<bool> Validate(object? context, string? value)
        => Task.FromResult(value != null && Regex.IsMatch(value.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s.]+$"));
}
