// Stand-in for the CMS framework (Elvavex): report documents, written as HTML files under <web root>/reports/.
using System.Collections;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;

namespace Elvavex.Web.Services;

public class ReportService(IServiceProvider provider)
{
    public string ReportsFolder
        => Path.Combine((provider.GetService(typeof(IWebHostEnvironment)) as IWebHostEnvironment)?.WebRootPath
            ?? Path.Combine(ElvavexHost.DataFolder, "wwwroot"), "reports");

    /// <summary>Writes an HTML document listing the model (lists as tables) and answers its URL, /reports/{name}.html.</summary>
    public async Task<string> CreateReportAsync(string name, object model)
    {
        var file = Regex.Replace(name, @"[^\w\-]+", "_") + ".html";
        Directory.CreateDirectory(ReportsFolder);
        var html = new StringBuilder($"<!DOCTYPE html><html lang=\"cs\"><head><meta charset=\"utf-8\"><title>{enc(name)}</title>")
            .Append("<style>body{font-family:sans-serif}table{border-collapse:collapse;margin:4px 0}td,th{border:1px solid #999;padding:2px 6px;text-align:left;vertical-align:top}</style>")
            .Append($"</head><body><h1>{enc(name)}</h1>");
        render(html, model, 0);
        await File.WriteAllTextAsync(Path.Combine(ReportsFolder, file), html.Append("</body></html>").ToString(), Encoding.UTF8);
        return "/reports/" + file;
    }

    /// <summary>The file of a report URL given by CreateReportAsync (e.g. to attach it to a mail).</summary>
    public string GetFilePath(string url) => Path.Combine(ReportsFolder, Path.GetFileName(url));

    private static string enc(object? v) => WebUtility.HtmlEncode(Convert.ToString(v) ?? "");

    private static bool isSimple(Type t)
    {
        t = Nullable.GetUnderlyingType(t) ?? t;
        return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
    }

    private static IEnumerable<System.Reflection.PropertyInfo> props(Type t)
        => t.GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

    private static void render(StringBuilder html, object? value, int depth)
    {
        if (value == null || isSimple(value.GetType())) { html.Append(enc(value)); return; }
        if (depth > 3) return;
        if (value is IDictionary dict)
        {
            foreach (DictionaryEntry e in dict) { html.Append($"<h3>{enc(e.Key)}</h3>"); render(html, e.Value, depth + 1); }
            return;
        }
        if (value is IEnumerable list)
        {
            var items = list.Cast<object?>().ToList();
            var columns = items.FirstOrDefault(i => i != null) is { } first && !isSimple(first.GetType())
                ? props(first.GetType()).Where(p => isSimple(p.PropertyType)).ToList() : null;
            html.Append("<table>");
            if (columns != null) html.Append("<tr>").Append(string.Concat(columns.Select(c => $"<th>{enc(c.Name)}</th>"))).Append("</tr>");
            foreach (var item in items)
                html.Append("<tr>").Append(columns == null ? $"<td>{enc(item)}</td>" : string.Concat(columns.Select(c => $"<td>{enc(c.GetValue(item))}</td>"))).Append("</tr>");
            html.Append("</table>");
            return;
        }
        html.Append("<table>");
        foreach (var p in props(value.GetType()))
        {
            html.Append($"<tr><th>{enc(p.Name)}</th><td>");
            render(html, p.GetValue(value), depth + 1);
            html.Append("</td></tr>");
        }
        html.Append("</table>");
    }
}
