/*
 * Runs each Service and MultiTenantService job against the live databases and checks the results
 * by reading rows back. Most cases are theories over both kinds of service. Sequence tests first
 * reset the code rows they use, because earlier runs leave those rows advanced.
 */
using System.Data;
using BelteLin.Core;
using BelteLin.OrmFoundation.Service;
using SqlSugar;
using Xunit;

namespace BelteLin.OrmFoundation.Tests;

/// <summary>
/// Each job through Service ("single", database belte_main) and MultiTenantService ("tenant",
/// the shared database belte_tenant), on rows that each test writes under its own batch.
/// </summary>
public class ServiceTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test gets its own batch.
    /// </summary>
    private readonly string _batch = Guid.NewGuid().ToString("N");

    /// <summary>
    /// "single" gives Service on "main"; any other string gives the shared-tenant service.
    /// </summary>
    private static IService<Material, MaterialParams> Create(string kind) =>
        kind == "single" ? new MaterialService(Databases.Factory) : new TenantMaterialService(Databases.Factory);

    /// <summary>Inserts rows of this test's batch named a, b, c… with Sort 1, 2, 3…</summary>
    private List<Material> Seed(IService<Material, MaterialParams> service, int count)
    {
        // Example: with count 3, 'a'+i−1 gives the names a, b and c with Sort 1, 2 and 3.
        var rows = Enumerable.Range(1, count).Select(i => new Material
        {
            Id = Guid.NewGuid().ToString("N"), Batch = _batch, Name = ((char)('a' + i - 1)).ToString(), Sort = i,
        }).ToList();
        // Each insert must report exactly one affected row.
        rows.ForEach(row => Assert.Equal(1, service.Insert(row)));
        return rows;
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void Add_InsertsTheMappedEntity_AndGetByIdReadsItBack(string kind)
    {
        var service = Create(kind);
        var input = new MaterialParams { Id = Guid.NewGuid().ToString("N"), Batch = _batch, Name = "bolt", Sort = 3, Remark = "m6" };

        var added = service.add(input);

        var read = service.getById(input.Id);
        // add returns the entity it built from the request, and that entity matches what the
        // database stores.
        Assert.Equal(("bolt", 3, "m6"), (added.Name, added.Sort, added.Remark));
        Assert.Equal(("bolt", 3, "m6", _batch), (read.Name, read.Sort, read.Remark, read.Batch));
    }

    [Fact]
    public void Add_NullInRequest_KeepsTheEntitysInitialValueOnlyOnMultiTenantService()
    {
        var single = new MaterialService(Databases.Factory).add(new MaterialParams { Id = Guid.NewGuid().ToString("N"), Batch = _batch });
        var tenant = new TenantMaterialService(Databases.Factory).add(new MaterialParams { Id = Guid.NewGuid().ToString("N"), Batch = _batch });

        Assert.Null(single.Remark);
        Assert.Equal("initial", tenant.Remark);
        Assert.Equal("initial", new TenantMaterialService(Databases.Factory).getById(tenant.Id).Remark);
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void Modify_ByKeyByExpressionAndModifyCol_WriteTheRightColumns(string kind)
    {
        var service = Create(kind);
        var rows = Seed(service, 3);

        // By key: every input column but the ignored ones.
        service.modify(new MaterialParams { Id = rows[0].Id, Name = "renamed", Sort = 10, Remark = "ignored" }, it => new { it.Batch, it.Remark });
        // By expression: every matching row, the key left alone.
        service.modify(new MaterialParams { Batch = _batch, Name = "same", Sort = 20, Remark = "kept" }, it => it.Id == rows[1].Id || it.Id == rows[2].Id, it => it.Remark);
#pragma warning disable CS0618
        // modifyCol: only the listed column.
        service.modifyCol(new MaterialParams { Name = "not written", Sort = 30 }, it => it.Id == rows[2].Id, it => it.Sort);
#pragma warning restore CS0618

        var read = rows.Select(row => service.getById(row.Id)).ToList();
        // Batch and Remark were ignored, so they keep their seeded values.
        Assert.Equal(("renamed", 10, "initial", _batch), (read[0].Name, read[0].Sort, read[0].Remark, read[0].Batch));
        // The key was not rewritten, and the ignored Remark stays "initial".
        Assert.Equal(("same", 20, "initial"), (read[1].Name, read[1].Sort, read[1].Remark));
        // modifyCol wrote only Sort (30); Name keeps "same" from the earlier modify rather than
        // "not written".
        Assert.Equal(("same", 30), (read[2].Name, read[2].Sort));
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void RemoveAndRecovery_SetTheServicesDeleteFlag_OrWriteTheGivenInput(string kind)
    {
        var service = Create(kind);
        var row = Seed(service, 1)[0];
        // Puts the service's own flag first, so one expected pair fits both kinds.
        Func<Material, (int, int)> flags = m => kind == "single" ? (m.is_delete, m.IsDeleted) : (m.IsDeleted, m.is_delete);

        service.remove(it => it.Id == row.Id);
        Assert.Equal((1, 0), flags(service.getById(row.Id)));

        service.recovery(it => it.Id == row.Id);
        Assert.Equal((0, 0), flags(service.getById(row.Id)));

        // With an input, remove writes that input instead of the flag, so Name changes and both
        // flags stay 0.
        service.remove(it => it.Id == row.Id, new { Name = "archived" });
        var archived = service.getById(row.Id);
        Assert.Equal(("archived", (0, 0)), (archived.Name, flags(archived)));
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void Delete_ByExpressionKeyAndKeyList_RemovesOnlyThoseRows(string kind)
    {
        var service = Create(kind);
        var rows = Seed(service, 5);

        service.delete(it => it.Id == rows[0].Id);
        // The cast selects the single-key overload.
        service.delete((object)rows[1].Id);
        service.delete(new List<object> { rows[2].Id, rows[3].Id });

        // Only the fifth seeded row survives the three deletes.
        Assert.Equal(new[] { rows[4].Id }, service.queryList<Material>(it => it.Batch == _batch).Select(m => m.Id));
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void SingleReads_FindTheRightRow_AndNullWhenNoneMatches(string kind)
    {
        var service = Create(kind);
        var rows = Seed(service, 3);

        var view = service.querySingle<MaterialView>(it => it.Id == rows[1].Id);
        Assert.Equal(("b", rows[1].Id), (view.Name, view.Id));
        Assert.Equal("c", service.querySingle(it => it.Id == rows[2].Id, it => it.Name));
        // Sort descending puts c first.
        Assert.Equal("c", service.querySingle<MaterialView>(it => it.Batch == _batch, it => it.Sort, OrderByType.Desc).Name);
        // Sort ascending puts a first, and only Name is projected.
        Assert.Equal("a", service.querySingle(it => it.Batch == _batch, it => it.Sort, it => it.Name, OrderByType.Asc));
        Assert.Equal(rows[0].Id, service.QueryFirst(it => it.Batch == _batch && it.Sort == 1).Id);

        // Every single-row read returns null, not an exception, when no row matches.
        Assert.Null(service.getById("missing"));
        Assert.Null(service.querySingle<MaterialView>(it => it.Id == "missing"));
        Assert.Null(service.QueryFirst(it => it.Id == "missing"));
    }

    /// <summary>
    /// Runs on Service only.
    /// </summary>
    [Fact]
    public async Task AsyncReads_OnService_FindTheRow()
    {
        var service = new MaterialService(Databases.Factory);
        var row = Seed(service, 1)[0];

        Assert.Equal("a", (await service.QuerySingleAsync<MaterialView>(it => it.Id == row.Id)).Name);
        Assert.Equal(row.Id, (await service.QueryFirstAsync(it => it.Batch == _batch)).Id);
        Assert.Null(await service.QueryFirstAsync(it => it.Id == "missing"));
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void ListReads_FilterOrderAndProject(string kind)
    {
        var service = Create(kind);
        Seed(service, 3);

        Assert.Equal(3, service.queryList<Material>(it => it.Batch == _batch).Count);
        // The order string is parsed as property names with directions.
        Assert.Equal(new[] { "c", "b", "a" }, service.queryList<MaterialView>(it => it.Batch == _batch, "Sort desc,Name asc").Select(v => v.Name));
        Assert.Equal(new[] { "c", "b", "a" }, service.queryList(it => it.Batch == _batch, "Sort desc", it => it.Name));
        Assert.Equal(new[] { "a", "b", "c" }, service.queryList<Material>(it => it.Batch == _batch, it => it.Sort, OrderByType.Asc).Select(v => v.Name));
        Assert.Equal(new[] { 3, 2, 1 }, service.queryList(it => it.Batch == _batch, it => it.Sort, it => it.Sort, OrderByType.Desc));
        // No order is given here, so the names are sorted in memory before comparing.
        Assert.Equal(new[] { "a", "b", "c" }, service.queryList(it => it.Batch == _batch, it => it.Name).Order());
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void QueryPage_GivesThatPage_AndTheTotalOfAllMatchingRows(string kind)
    {
        var service = Create(kind);
        Seed(service, 5);

        // Worked example: five rows ordered by Sort, page 2 of size 2, skip 2, so c and d; the
        // total counts all five matches.
        var page = service.queryPage(2, 2, it => it.Batch == _batch, it => it.Sort, OrderByType.Asc);
        // A null filter pages the whole table, so the total equals the count of every row.
        var unfiltered = service.queryPage(1, 3);

        Assert.Equal(new[] { "c", "d" }, page.rows.Cast<Material>().Select(m => m.Name));
        Assert.Equal(5, page.total);
        Assert.Equal((3, service.queryList<Material>(it => true).Count), (unfiltered.rows.Count, unfiltered.total));
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void ExistsAndMesSequences_CountMatchingRows_AndTheSecondsSince1970(string kind)
    {
        var service = Create(kind);
        var seconds = (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        // Local time since 1970 in whole seconds; the range allows the clock to tick once between
        // the two readings.
        Assert.InRange(service.GetTimeStampSequence(), seconds, seconds + 1);
        Assert.False(service.exists(it => it.Batch == _batch));
        // The count sequence is the matching count plus one: no rows gives 1, and after two rows
        // are seeded it gives 3.
        Assert.Equal(1, service.GetTotalCountSequence(it => it.Batch == _batch));
        var all = service.GetTotalCountSequence();

        Seed(service, 2);

        Assert.True(service.exists(it => it.Batch == _batch));
        Assert.Equal(3, service.GetTotalCountSequence(it => it.Batch == _batch));
        Assert.Equal(all + 2, service.GetTotalCountSequence());
    }

    [Fact]
    public void SequenceNumber_OnService_AdvancesTheTablesSerial_ForTsTableAndANamedTable_InTheOpenTransaction()
    {
        var codes = new SystemCodeService(Databases.Factory);
        var named = "T" + _batch;
        // Earlier runs leave this row advanced, so it is replaced with a fresh one.
        codes.delete(it => it.TableName == "Material");
        codes.Insert(new SystemCode { TableName = "Material", Prefix = "MT", SerialLength = 4 });
        codes.Insert(new SystemCode { TableName = named, Prefix = "N", SerialLength = 2, Serial = 99 });
        var service = new MaterialService(Databases.Factory);

        // Serial 0 with length 4 gives MT0001 and then MT0002.
        Assert.Equal(("MT0001", "MT0002"), (service.get_sequence_number(), service.get_sequence_number()));
        // Serial 99 becomes 100, wider than length 2; padding does not cut digits.
        Assert.Equal("N100", service.get_sequence_number(named));
        // The stored serial follows the codes handed out.
        Assert.Equal(2, service.QueryFirst<SystemCode>(it => it.TableName == "Material").Serial);

        // The stored procedure takes part in an open transaction.
        service.BeginTran();
        Assert.Equal("N101", service.get_sequence_number(named));
        service.RollbackTran();
        // The rollback undid the advance, so the same code comes out again.
        Assert.Equal("N101", service.get_sequence_number(named));
    }

    [Fact]
    public void SequenceNumber_OnMultiTenantService_UsesTheConstructorsTenant_ElseTheBridges()
    {
        var shared = new TenantSystemCodeService(Databases.Factory);
        // Clears the Material code rows of every tenant in the shared database.
        shared.delete(it => it.TableName == "Material");
        shared.Insert(new TenantSystemCode { TenantId = "A", TableName = "Material", Prefix = "A-", SerialLength = 3 });
        shared.Insert(new TenantSystemCode { TenantId = "Z", TableName = "Material", Prefix = "Z-", SerialLength = 3 });
        // Tenant B's rows live in its own database and are reset there.
        var ownB = new TenantSystemCodeService(Databases.Factory, "B");
        ownB.delete(it => it.TableName == "Material");
        ownB.Insert(new TenantSystemCode { TenantId = "B", TableName = "Material", Prefix = "B-", SerialLength = 3 });

        var fromBridge = new TenantMaterialService(Databases.Factory);
        // The bridge is set after the service is built, so the tenant is read when the sequence is
        // requested.
        TenantSharedBridge.Instance.Set("A");
        var a = fromBridge.get_sequence_number();
        TenantSharedBridge.Instance.Set("Z");
        var z = fromBridge.get_sequence_number("Material");
        var b = new TenantMaterialService(Databases.Factory, "B").get_sequence_number();

        Assert.Equal(("A-001", "Z-001", "B-001"), (a, z, b));
        // Only tenant A's row advanced; Z's advance happened in its own row.
        Assert.Equal(1, fromBridge.QueryFirst<TenantSystemCode>(it => it.TenantId == "A" && it.TableName == "Material").Serial);
    }

    [Fact]
    public void GetByTeantId_ResolvesTheTenantsOwnDatabase()
    {
        var ownB = new TenantMaterialService(Databases.Factory, "B");
        var row = Seed(ownB, 1)[0];

        Assert.NotNull(new TenantMaterialService(Databases.Factory, "B").getById(row.Id));
        // The shared database lacks a row written to tenant B's own database.
        Assert.Null(new TenantMaterialService(Databases.Factory).getById(row.Id));
    }

    [Theory, InlineData("single"), InlineData("tenant")]
    public void Transactions_RollBackEverythingInBetween_OrCommitIt(string kind)
    {
        var service = Create(kind);
        var id = Guid.NewGuid().ToString("N");
        var input = new MaterialParams { Id = id, Batch = _batch, Name = "t" };
        // The count sequence already includes its plus one, so the final check compares count + 1
        // with the same measure.
        var count = service.GetTotalCountSequence(it => it.Batch == _batch);

        service.BeginTran(IsolationLevel.ReadCommitted, "rolled back");
        service.add(input);
        service.modify(new MaterialParams { Id = id, Batch = _batch, Name = "inside", Sort = 1 });
        // Reads inside the transaction see its own writes.
        Assert.Equal("inside", service.getById(id).Name);
        service.RollbackTran();
        // The rollback discards both the insert and the modify.
        Assert.Null(service.getById(id));

        service.BeginTran();
        service.add(input);
        service.CommitTran();
        // A fresh service with its own client sees the committed row.
        Assert.Equal(count + 1, Create(kind).GetTotalCountSequence(it => it.Batch == _batch));
    }
}
