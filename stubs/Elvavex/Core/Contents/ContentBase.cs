// Stand-in for the CMS framework (Elvavex): content base class (stored with EF Core in SQLite).
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using Elvavex.Helpers;

namespace Elvavex.Contents;

public abstract class ContentBase
{
    protected ContentBase(string schemaName)
    {
        SchemaName = schemaName;
        init();
    }

    [NotMapped, JsonIgnore] public string SchemaName { get; }
    public string UUID { get; set; } = Guid.NewGuid().ToString();
    /// <summary>Repository (database part) the content lives in; set on load, not stored.</summary>
    [NotMapped] public string Repository { get; set; } = "base";
    public string? FolderName { get; set; }
    public bool Published { get; set; }
    public int Sequence { get; set; }
    /// <summary>URL key; filled from the property named by [UserKey] on save.</summary>
    public string? UserKey { get; set; }
    public DateTime UtcCreationDate { get; set; } = DateTime.UtcNow;
    /// <summary>True until the content is stored or loaded.</summary>
    [NotMapped] public bool IsDummy { get; set; } = true;
    public virtual int Priority => 0;

    protected virtual void init() { }

    public bool Save()
    {
        using var ctx = RepositoryDbContext.Create(Repository);
        ctx.Save(this);
        return true;
    }

    /// <summary>Deletes the stored content; with <paramref name="permanent"/> false it is only unpublished.</summary>
    public bool Delete(bool permanent = true)
    {
        using var ctx = RepositoryDbContext.Create(Repository);
        var stored = ctx.Find(GetType(), UUID);
        if (stored == null) return false;
        if (permanent) ctx.Remove(stored); else ((ContentBase)stored).Published = false;
        ctx.SaveChanges();
        IsDummy = permanent;
        return true;
    }

    /// <summary>Fills <c>{Property}</c> / <c>{Property:format}</c> placeholders from this content.</summary>
    public string ToString(string format) => format.FillPlaceholders(this);
}
