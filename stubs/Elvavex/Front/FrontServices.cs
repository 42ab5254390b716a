// Stand-in for the CMS framework (Elvavex): services behind the front components (images, module links, page context).
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace Elvavex.WebModules.Components;

/// <summary>Checks images: a file under the web root, or an http(s) address.</summary>
public class ImageService(IWebHostEnvironment? environment = null)
{
    private static readonly string[] imageExtensions = [".jpg", ".jpeg", ".png", ".gif", ".webp", ".svg"];

    /// <summary>URLs of the image files in a folder under the web root, by name.</summary>
    public IReadOnlyList<string> GetImages(string folder)
    {
        var relative = folder.Trim('/');
        IEnumerable<string> names = environment != null
            ? environment.WebRootFileProvider.GetDirectoryContents(relative).Where(f => !f.IsDirectory).Select(f => f.Name)
            : Directory.Exists(localPath(relative)) ? Directory.GetFiles(localPath(relative)).Select(Path.GetFileName)! : [];
        return names.Where(n => imageExtensions.Contains(Path.GetExtension(n).ToLowerInvariant())).Order().Select(n => "/" + relative + "/" + n).ToList();
    }

    private static string localPath(string relative) => Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", relative);

    public bool ImageExist(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return false;
        if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("//")) return true;
        var relative = path.Split('?', '#')[0].TrimStart('~').TrimStart('/');
        if (environment != null) return environment.WebRootFileProvider.GetFileInfo(relative).Exists;
        return File.Exists(localPath(relative));
    }
}

/// <summary>Per scope: the content a module (by config UUID) shows, for the modules nested in it.</summary>
public class ModuleManager
{
    private readonly Dictionary<string, string?> parents = new();

    public string GetParentContentUUID(string configUUID) => parents.TryGetValue(configUUID, out var uuid) ? uuid! : null!;

    public void SetParentContentUUID(string configUUID, string? contentUUID) => parents[configUUID] = contentUUID;
}

/// <summary>The request context of one component: the not-found message it shows.</summary>
public class ContextService(IHttpContextAccessor? httpContextAccessor)
{
    public string? NotFoundMessage { get; private set; }

    /// <summary>Shows <paramref name="message"/> in the component and answers 404 while the response has not started.</summary>
    public void NotFound404(string message)
    {
        NotFoundMessage = message;
        var response = httpContextAccessor?.HttpContext?.Response;
        if (response is { HasStarted: false }) response.StatusCode = StatusCodes.Status404NotFound;
    }
}
