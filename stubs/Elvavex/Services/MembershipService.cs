// Stand-in for the CMS framework (Elvavex): membership; nobody is signed in, registered users are kept in a JSON file.
using System.Text.Json;
using Elvavex.Web.Models;

namespace Elvavex.Web.Services.Membership;

public interface IMembershipService
{
    IUser? GetLoggedUser(string siteName);
    Task<IUser> RegisterAsync(string siteName, string email, string fullName);
}

public class MemberUser : IUser
{
    public string SiteName { get; set; } = "";
    public string UserName { get; set; } = "";
    public string Email { get; set; } = "";
    public string FullName { get; set; } = "";
}

public class MembershipService : IMembershipService
{
    private static readonly object fileLock = new();

    public static string UsersFile => Path.Combine(ElvavexHost.DataFolder, "users.json");

    public IUser? GetLoggedUser(string siteName) => null;

    public static List<MemberUser> LoadUsers()
        => File.Exists(UsersFile) ? JsonSerializer.Deserialize<List<MemberUser>>(File.ReadAllText(UsersFile)) ?? new() : new();

    /// <summary>Keeps the user (one per site and e-mail; the user name is the e-mail).</summary>
    public Task<IUser> RegisterAsync(string siteName, string email, string fullName)
    {
        lock (fileLock)
        {
            var users = LoadUsers();
            var user = users.FirstOrDefault(u => u.SiteName == siteName && string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
            if (user == null) users.Add(user = new MemberUser { SiteName = siteName, UserName = email, Email = email });
            user.FullName = fullName;
            File.WriteAllText(UsersFile, JsonSerializer.Serialize(users, new JsonSerializerOptions { WriteIndented = true }));
            return Task.FromResult<IUser>(user);
        }
    }
}
