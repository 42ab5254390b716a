/*
 * Customises the database model for Product. After the default builder has run, it maps the entity
 * to a table named from the repository and schema, and keys it by UUID. It then registers a SQL
 * script that creates a nonclustered index for lookups by tree, published flag, folder name and
 * UUID.
 */
using Elvavex.Contents;
using Microsoft.EntityFrameworkCore;

namespace Elvavex.Shop
{
    public class ProductContentBuilder : DefaultContentBuilder<Shop.Models.Product>
    {
        IDatabaseHelper databaseHelper;

        public ProductContentBuilder(IDatabaseHelper sqlServerDatabaseHelper)
        {
            this.databaseHelper = sqlServerDatabaseHelper;
            RunBaseBuilders = true;
        }

        public override void OnModelCreating(RepositoryDbContext ctx, ModelBuilder modelBuilder, string repositoryName, Schema schema, string defaultTableName)
        {
            base.OnModelCreating(ctx, modelBuilder, repositoryName, schema, defaultTableName);

            var builder = modelBuilder.Entity(ctx.GetEntityType(typeof(Shop.Models.Product)));
            // For repository "base" and schema "Product", the table name is "base.Product".
            builder.ToTable($"{repositoryName}.{schema.Name}").HasKey("UUID");
            var scriptName = "IDX_Product_TreeUUID_Published_FolderName_UUID";

            // The doubled braces keep a literal {0} placeholder in the index and table names. The
            // IF NOT EXISTS guard means that running the script again does nothing once the index
            // exists.
            this.databaseHelper.AddScriptItem(schema.Name, new SqlScriptItem()
            {
                Name = scriptName,
                ForCreate = false,
                CheckIfObjectExits = false,
                Sql = @$"
IF NOT EXISTS(SELECT * FROM sys.indexes WHERE name = '{{0}}.{scriptName}' AND object_id = OBJECT_ID('[dbo].[{{0}}.{schema.Name}]'))
BEGIN
    CREATE NONCLUSTERED INDEX [{{0}}.{scriptName}] ON [dbo].[{{0}}.{schema.Name}] (
        [TreeUUID] ASC,
	    [Published] ASC,
	    [FolderName] ASC,
	    [UUID] ASC) 
    WITH (SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF) ON [PRIMARY]
END;"
            });
        }
    }
}
