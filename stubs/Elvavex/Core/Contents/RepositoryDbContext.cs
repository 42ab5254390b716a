// Stand-in for the CMS framework (Elvavex): EF Core context of a repository, all repositories in one SQLite file.
using System.Data.Common;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Elvavex.Helpers;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Elvavex.Contents;

public class RepositoryDbContext : DbContext
{
    private static readonly HashSet<Type> contentTypes = new();
    private static readonly HashSet<string> ensured = new();
    private static int modelVersion;
    private static readonly Interceptor interceptor = new();

    /// <summary>Content types in the model (registered by CoreWebHelper.AddContentWith… and CheckSchema).</summary>
    public static Type[] ContentTypes { get { lock (contentTypes) return contentTypes.ToArray(); } }

    public static void RegisterContentType(Type type)
    {
        lock (contentTypes) if (contentTypes.Add(type)) modelVersion++;
    }

    public string RepositoryName { get; }
    // The model depends on the registered types and on the builders of the app's provider.
    internal (int, int) ModelVersion { get; } = (modelVersion, System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(Environment.Provider));

    public RepositoryDbContext(string repository = "base") => RepositoryName = string.IsNullOrEmpty(repository) ? "base" : repository;

    /// <summary>Context of the repository; its missing tables and columns are created first.</summary>
    public static RepositoryDbContext Create(string repository = "base")
    {
        var ctx = new RepositoryDbContext(repository);
        var key = ctx.RepositoryName + "|" + ctx.ModelVersion + "|" + ElvavexHost.DataFolder;
        lock (ensured)
            if (!ensured.Contains(key)) { Directory.CreateDirectory(ElvavexHost.DataFolder); ctx.createMissingTables(); ensured.Add(key); }
        return ctx;
    }

    protected override void OnConfiguring(DbContextOptionsBuilder options)
    {
        // Keys are not enforced: content refers to other content loosely, as in the CMS.
        options.UseSqlite($"Data Source={Path.Combine(ElvavexHost.DataFolder, "data.db")};Foreign Keys=False")
            .ReplaceService<IModelCacheKeyFactory, CacheKeyFactory>()
            .AddInterceptors(interceptor);
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        var types = new List<Type>(ContentTypes);
        for (int i = 0; i < types.Count; i++) // navigation targets join the model too
            foreach (var p in types[i].GetProperties())
            {
                var t = p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>) ? p.PropertyType.GetGenericArguments()[0] : p.PropertyType;
                if (typeof(ContentBase).IsAssignableFrom(t) && !t.IsAbstract && !types.Contains(t) && p.GetCustomAttribute<System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute>() == null)
                    types.Add(t);
            }
        foreach (var type in types)
        {
            var schema = Schema.For(type);
            var builderType = typeof(IContentBuilder<>).MakeGenericType(type);
            var builder = Environment.Provider?.GetService(builderType) ?? Activator.CreateInstance(typeof(DefaultContentBuilder<>).MakeGenericType(type));
            builderType.GetMethod(nameof(IContentBuilder<ContentBase>.OnModelCreating))!
                .Invoke(builder, [this, modelBuilder, RepositoryName, schema, $"{RepositoryName}.{schema.Name}"]);
        }
    }

    public Type GetEntityType(Type type) => type;

    /// <summary>Adds the entity or updates the stored one (with <paramref name="withChildren"/> also the items of its lists), then saves.</summary>
    public int Save(object entity, bool withChildren = false)
    {
        attach(entity);
        if (withChildren)
            foreach (var nav in Model.FindEntityType(entity.GetType())?.GetNavigations().Where(n => n.IsCollection) ?? [])
                if (nav.PropertyInfo?.GetValue(entity) is System.Collections.IEnumerable items)
                    foreach (var item in items) attach(item);
        return SaveChanges();
    }

    private void attach(object entity)
    {
        var entry = Entry(entity);
        if (entry.State != EntityState.Detached) return;
        var uuid = ((ContentBase)entity).UUID;
        var tracked = ChangeTracker.Entries().FirstOrDefault(e => e.Entity.GetType() == entity.GetType() && ((ContentBase)e.Entity).UUID == uuid);
        if (tracked != null) { tracked.CurrentValues.SetValues(entity); return; }
        entry.State = exists(entity.GetType(), uuid) ? EntityState.Modified : EntityState.Added;
    }

    /// <summary>Whether content of the type with the UUID is stored; with <paramref name="userKey"/>: whether other content has that key.</summary>
    private bool exists(Type type, string uuid, string? userKey = null) => (bool)existsMethod.MakeGenericMethod(type).Invoke(this, [uuid, userKey])!;
    private static readonly MethodInfo existsMethod = typeof(RepositoryDbContext).GetMethod(nameof(existsOf), BindingFlags.NonPublic | BindingFlags.Instance)!;
    private bool existsOf<T>(string uuid, string? userKey) where T : ContentBase
        => userKey == null ? Set<T>().AsNoTracking().Any(it => it.UUID == uuid) : Set<T>().AsNoTracking().Any(it => it.UserKey == userKey && it.UUID != uuid);

    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        var saved = ChangeTracker.Entries<ContentBase>().Where(e => e.State is EntityState.Added or EntityState.Modified).Select(e => e.Entity).ToList();
        foreach (var c in saved) fillUserKey(c);
        var result = base.SaveChanges(acceptAllChangesOnSuccess);
        foreach (var c in saved) { c.IsDummy = false; c.Repository = RepositoryName; }
        return result;
    }

    private void fillUserKey(ContentBase c)
    {
        var attr = c.GetType().GetCustomAttribute<UserKeyAttribute>();
        if (attr == null || !string.IsNullOrEmpty(c.UserKey)) return;
        var baseKey = StringHelper.FormatAsClassname(c.GetPropertyValue<object>(attr.PropertyName)?.ToString() ?? "");
        if (baseKey == "") baseKey = c.UUID;
        var key = baseKey;
        for (int n = 2; exists(c.GetType(), c.UUID, key); n++) key = baseKey + "-" + n;
        c.UserKey = key;
    }

    /// <summary>Next number among stored values "{prefix}{number}{suffix}", zero-padded to <paramref name="length"/>.</summary>
    public string GetNextSequence<T>(string prefix, string suffix, int length, Expression<Func<T, string>> selector) where T : class
    {
        prefix ??= ""; suffix ??= "";
        var values = Set<T>().Select(selector).Where(v => v != null && v.StartsWith(prefix) && v.EndsWith(suffix)).ToList();
        var max = values.Select(v => v.Length >= prefix.Length + suffix.Length && long.TryParse(v.Substring(prefix.Length, v.Length - prefix.Length - suffix.Length), out var n) ? n : 0).DefaultIfEmpty(0).Max();
        return prefix + (max + 1).ToString().PadLeft(length, '0') + suffix;
    }

    /// <summary>Creates the tables and columns of the model that the database file lacks.</summary>
    private void createMissingTables()
    {
        var script = Regex.Replace(Database.GenerateCreateScript(), @"CREATE (UNIQUE )?(TABLE|INDEX) ", "CREATE $1$2 IF NOT EXISTS ");
        var conn = Database.GetDbConnection();
        conn.Open();
        try
        {
            run(conn, script);
            foreach (var et in Model.GetEntityTypes())
            {
                var table = et.GetTableName()!;
                var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $"SELECT name FROM pragma_table_info('{table.Replace("'", "''")}')";
                    using var r = cmd.ExecuteReader();
                    while (r.Read()) columns.Add(r.GetString(0));
                }
                var id = StoreObjectIdentifier.Table(table);
                foreach (var p in et.GetProperties())
                {
                    var col = p.GetColumnName(id);
                    if (col != null && !columns.Contains(col))
                        run(conn, $"ALTER TABLE \"{table}\" ADD COLUMN \"{col}\" {p.GetColumnType()} NULL");
                }
            }
        }
        finally { conn.Close(); }
    }

    private static void run(DbConnection conn, string sql)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    private sealed class CacheKeyFactory : IModelCacheKeyFactory
    {
        public object Create(DbContext context, bool designTime)
            => context is RepositoryDbContext r ? (r.RepositoryName, r.ModelVersion, designTime) : (object)(context.GetType(), designTime);
    }

    /// <summary>Loaded content is no longer a dummy and knows its repository; lower() folds every letter, as a database server does.</summary>
    private sealed class Interceptor : DbConnectionInterceptor, IMaterializationInterceptor
    {
        public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData)
            => ((SqliteConnection)connection).CreateFunction("lower", (string? s) => s?.ToLowerInvariant(), true);

        public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
        {
            ConnectionOpened(connection, eventData);
            return Task.CompletedTask;
        }

        public object InitializedInstance(MaterializationInterceptionData data, object entity)
        {
            if (entity is ContentBase c) { c.IsDummy = false; c.Repository = ((RepositoryDbContext)data.Context).RepositoryName; }
            return entity;
        }
    }
}
