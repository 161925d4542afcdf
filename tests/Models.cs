/*
 * Declares the entities, request shapes and services the tests run against, plus one factory read
 * from connections.json beside the test binary. Test parallelization is turned off for the whole
 * assembly because the tests share database tables.
 */
using System.Text.Json;
using BelteLin.Core.ConfigModels;
using BelteLin.DbContext.SqlSugar;
using BelteLin.OrmFoundation.Service;
using LinqToDB.Mapping;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelteLin.OrmFoundation.Tests;

/// <summary>Carries both services' soft-delete columns, so that one entity serves both.</summary>
[Table("Material")]
public class Material
{
    [PrimaryKey] public string Id { get; set; }
    [Column] public string Batch { get; set; }
    [Column] public string Name { get; set; }
    [Column] public int Sort { get; set; }
    /// <summary>
    /// The tests expect MultiTenantService's add to keep this value when the request's Remark is
    /// null, while Service's add overwrites it.
    /// </summary>
    [Column] public string Remark { get; set; } = "initial";
    /// <summary>
    /// The flag the tests expect Service's remove to set.
    /// </summary>
    [Column] public int is_delete { get; set; }
    /// <summary>
    /// The flag the tests expect MultiTenantService's remove to set.
    /// </summary>
    [Column] public int IsDeleted { get; set; }
}

public class MaterialParams
{
    public string Id { get; set; }
    public string Batch { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Nullable, unlike Material.Sort, so that a request can leave Sort out.
    /// </summary>
    public int? Sort { get; set; }
    public string Remark { get; set; }
}

/// <summary>
/// A projection target that queries fill from Material's Id and Name only.
/// </summary>
public class MaterialView
{
    public string Id { get; set; }
    public string Name { get; set; }
}

/// <summary>
/// One row per table name with a prefix, the last serial used and a digit count; the tests expect
/// codes such as prefix MT, serial 1 and length 4 to give MT0001.
/// </summary>
[Table("S_SystemCode")]
public class SystemCode
{
    [PrimaryKey] public string TableName { get; set; }
    [Column] public string Prefix { get; set; }
    [Column] public int Serial { get; set; }
    [Column] public int SerialLength { get; set; }
}

/// <summary>
/// Maps the same table again, adding the tenant column.
/// </summary>
[Table("S_SystemCode")]
public class TenantSystemCode : SystemCode
{
    [Column] public string TenantId { get; set; }
}

/// <summary>
/// Bound to the "main" database.
/// </summary>
public class MaterialService(ISqlSugarDbContextFactory factory) : Service<Material, MaterialParams>(factory, "main");

public class TenantMaterialService : MultiTenantService<Material, MaterialParams>
{
    /// <summary>
    /// Without a tenant id, the tests expect the tenant to come from TenantSharedBridge at call
    /// time and the shared "tenant" database to be used.
    /// </summary>
    public TenantMaterialService(ISqlSugarDbContextMultiTenantFactory factory) : base(factory, "tenant") { }
    /// <summary>
    /// With a tenant id, the tests expect that tenant's own database to be used.
    /// </summary>
    public TenantMaterialService(ISqlSugarDbContextMultiTenantFactory factory, string tenantId) : base(factory, tenantId, "tenant") { }
}

/// <summary>
/// Uses SystemCode as both the entity and the request shape.
/// </summary>
public class SystemCodeService(ISqlSugarDbContextFactory factory) : Service<SystemCode, SystemCode>(factory, "main");

public class TenantSystemCodeService : MultiTenantService<TenantSystemCode, TenantSystemCode>
{
    public TenantSystemCodeService(ISqlSugarDbContextMultiTenantFactory factory) : base(factory, "tenant") { }
    public TenantSystemCodeService(ISqlSugarDbContextMultiTenantFactory factory, string tenantId) : base(factory, tenantId, "tenant") { }
}

public static class Databases
{
    /// <summary>
    /// Built on first use of Databases and shared by every test, so all services resolve
    /// connections from one config list.
    /// </summary>
    public static readonly SqlSugarDbContextFactory Factory = new(JsonSerializer.Deserialize<List<DbConnectionConfig>>(
        File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "connections.json"))));
}
