// Stand-in for the CMS framework (Elvavex): mapping of content types to tables (EF Core model building).
using System.Collections;
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Contents;

/// <summary>Maps content type T; a registered one replaces the default mapping of its type.</summary>
public interface IContentBuilder<T> where T : ContentBase
{
    void OnModelCreating(RepositoryDbContext ctx, ModelBuilder modelBuilder, string repositoryName, Schema schema, string defaultTableName);
}

public class DefaultContentBuilder<T> : IContentBuilder<T> where T : ContentBase
{
    /// <summary>When false only the table and key are mapped; the builder maps the rest itself.</summary>
    public bool RunBaseBuilders { get; set; } = true;

    public virtual void OnModelCreating(RepositoryDbContext ctx, ModelBuilder modelBuilder, string repositoryName, Schema schema, string defaultTableName)
    {
        var b = modelBuilder.Entity(ctx.GetEntityType(typeof(T)));
        b.ToTable(defaultTableName).HasKey(nameof(ContentBase.UUID));
        if (!RunBaseBuilders) return;
        foreach (var p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p.GetCustomAttribute<NotMappedAttribute>() != null || p.GetIndexParameters().Length > 0 || p.SetMethod?.IsPublic != true) continue;
            var type = p.PropertyType;
            var fk = p.GetCustomAttribute<ForeignKeyAttribute>();
            var item = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (type == typeof(decimal)) b.Property(p.Name).HasConversion<double>(); // SQLite cannot order by decimal
            else if (type == typeof(decimal?)) b.Property(p.Name).HasConversion<double?>();
            else if (type == typeof(string)) b.Property(p.Name).IsRequired(p.Name == nameof(ContentBase.UUID)); // all texts may be empty
            else if (typeof(ContentBase).IsAssignableFrom(type))
            {
                if (fk != null) b.HasOne(type, p.Name).WithMany(fk.BackPropertyName).HasForeignKey(fk.KeyProperty).IsRequired(false);
            }
            else if (item != null && typeof(ContentBase).IsAssignableFrom(item))
            {
                if (fk != null) b.HasMany(item, p.Name).WithOne().HasForeignKey(fk.KeyProperty).IsRequired(false);
            }
            else if (type != typeof(byte[]) && (type.IsInterface || typeof(IEnumerable).IsAssignableFrom(type) || type.IsClass))
                b.Ignore(p.Name); // dictionaries, interfaces and other objects are not columns
        }
    }
}
