// Stand-in for the CMS framework (Elvavex): mail sending; each message is written as a file into <DataFolder>/mail/.
using System.Text;
using Elvavex.Contents;
using Elvavex.Helpers;
using Elvavex.WebModules.Configs;

namespace Elvavex.Web.Services;

public class MessageService
{
    public static string MailFolder => Path.Combine(ElvavexHost.DataFolder, "mail");

    /// <summary>Fills the config's recipient, subject and body from the model and writes the message; answers its file path.</summary>
    public Task<string> SendMessage(MailConfig config, object model, object? target = null, params string[] attachments)
    {
        Directory.CreateDirectory(MailFolder);
        var file = Path.Combine(MailFolder, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}-{Guid.NewGuid().ToString("N")[..8]}.eml");
        var text = new StringBuilder()
            .AppendLine("To: " + config.To.FillPlaceholders(model))
            .AppendLine("Subject: " + config.Subject.FillPlaceholders(model));
        if (target is ContentBase c) text.AppendLine($"X-Target: {c.GetType().Name} {c.UUID}");
        foreach (var a in attachments) text.AppendLine("Attachment: " + a);
        text.AppendLine().Append(config.Body.FillPlaceholders(model));
        File.WriteAllText(file, text.ToString(), Encoding.UTF8);
        return Task.FromResult(file);
    }
}
