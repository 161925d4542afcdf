/*
 * Reads the connection configs from connections.json next to the binary, builds one client
 * factory, and runs a product service through its jobs in order: clear, add, modify, list, page,
 * soft delete and restore, sequence numbers, then a rolled-back transaction. The later steps rely
 * on the rows P1 and P2 written at the start.
 */
using System.Text.Json;
using BelteLin.Core;
using BelteLin.Core.ConfigModels;
using BelteLin.DbContext.SqlSugar;
using BelteLin.OrmFoundation.Service;
using LinqToDB.Mapping;
using SqlSugar;

// JsonSerializer matches property names case-sensitively by default, so the file's keys must read
// DbKey, TenantId and ConnectionString exactly.
var configs = JsonSerializer.Deserialize<List<DbConnectionConfig>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "connections.json")));
var factory = new SqlSugarDbContextFactory(configs);
var products = new ProductService(factory);
// The filter matches every row, so each run starts from an empty Product table.
products.delete(it => true);

products.add(new ProductParams { Id = "P1", Name = "Bolt", Qty = 10 });
products.add(new ProductParams { Id = "P2", Name = "Nut", Qty = 20 });
products.modify(new ProductParams { Id = "P1", Name = "Bolt M6", Qty = 15 });
foreach (var p in products.queryList<Product>(it => true, "Id asc"))
    Console.WriteLine($"list: {p.Id} {p.Name} qty {p.Qty}");

// Worked example: rows P1 and P2 ordered by Id, skip (2−1)×1 = 1, take 1, so rows[0] is P2 "Nut"
// and total is 2; rows holds objects, hence the cast.
var page = products.queryPage(2, 1, null, it => it.Id, OrderByType.Asc);
Console.WriteLine($"page 2 of size 1: {((Product)page.rows[0]).Name}, total {page.total}");

products.remove(it => it.Id == "P2");
// remove keeps the row and sets its is_delete flag, which getById still reads.
Console.WriteLine($"P2 removed: is_delete = {products.getById("P2").is_delete}");
products.recovery(it => it.Id == "P2");
Console.WriteLine($"P2 restored: is_delete = {products.getById("P2").is_delete}");

Console.WriteLine($"system code: {products.get_sequence_number()}");
// The tenant is set before the service below is built without one, so that service takes its
// tenant from the bridge.
TenantSharedBridge.Instance.Set("A");
Console.WriteLine($"tenant A system code: {new TenantProductService(factory).get_sequence_number()}");

products.BeginTran();
products.add(new ProductParams { Id = "P3", Name = "Washer", Qty = 5 });
products.RollbackTran();
// The rollback discards the insert, so exists prints False.
Console.WriteLine($"P3 after rollback exists: {products.exists(it => it.Id == "P3")}");

[Table("Product")]
public class Product
{
    [PrimaryKey] public string Id { get; set; }
    [Column] public string Name { get; set; }
    [Column] public int Qty { get; set; }
    /// <summary>
    /// The soft-delete flag that remove and recovery write; ProductParams has no such property.
    /// </summary>
    [Column] public int is_delete { get; set; }
}

public class ProductParams
{
    public string Id { get; set; }
    public string Name { get; set; }
    public int Qty { get; set; }
}

/// <summary>
/// Works on the database whose config has DbKey "main" and no tenant.
/// </summary>
public class ProductService(ISqlSugarDbContextFactory factory) : Service<Product, ProductParams>(factory, "main");

public class TenantProductService(ISqlSugarDbContextMultiTenantFactory factory) : MultiTenantService<Product, ProductParams>(factory, "tenant");
