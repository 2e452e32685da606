/*
 * Exercises the repository routes against a fresh in-process host for each test. Most tests start
 * from Landscape. Landscape posts two systems, a service on each with a relation between them, and
 * a contract through the API. It then links both services and the contract to one integration with
 * SQL, so the assertions about services, contracts, integrations and the tree all rest on that one
 * fixture. Landscape hands its host to the caller, who disposes it in a using block. The custom
 * field test builds its own host because it needs nothing from the fixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Model.Config;
using Newtonsoft.Json.Linq;
using Xunit;
using static GallerelWebApi.Tests.WebApiHost;
using GallerelSystem = Gallerel.Model.Config.System;

namespace GallerelWebApi.Tests;

/// <summary>
/// The repository (systems, services, contracts, custom fields and metadata, the tree) through its
/// routes, behind the licence.
/// </summary>
public class RepositoryTests
{
    /// <summary>
    /// Posts the body as JSON and returns the reply converted to T; Landscape and the tests share
    /// it for creating items.
    /// </summary>
    private static async Task<T> Post<T>(WebApiHost host, string route, object body) =>
        (await Read(host.SendJsonAsync(HttpMethod.Post, route, body))).Reply.ToObject<T>();

    /// <summary>
    /// ERP (with the Orders service) and Web shop (with the Checkout service), and the Orders contract
    /// between ERP and Checkout, both in the Order to cash integration.
    /// </summary>
    private static async Task<(WebApiHost Host, GallerelSystem Erp, Service Orders, Service Checkout, Contract Contract)> Landscape()
    {
        // The host is not disposed here; ownership passes to whoever calls Landscape.
        var host = new WebApiHost(behindLicence: true);
        var erp = await Post<GallerelSystem>(host, "api/Systems", new GallerelSystem { Name = "ERP" });
        var shop = await Post<GallerelSystem>(host, "api/Systems", new GallerelSystem { Name = "Web shop" });
        var orders = await Post<Service>(host, "api/Services", new Service { Name = "Orders", Direction = Direction.Receive, System = erp });
        // Checkout sends from the web shop and lists Orders as an outbound relation, so a later
        // read of Orders is expected to show Checkout as inbound.
        var checkout = await Post<Service>(host, "api/Services", new Service { Name = "Checkout", Direction = Direction.Send, System = shop, ServiceRelationsOutbound = new List<Service> { orders } });
        // The contract ties the ERP system to the Checkout service and carries a transport
        // contract posted inline with it.
        var contract = await Post<Contract>(host, "api/Contracts", new Contract { Name = "Orders contract", System = erp, Service = checkout, TransportContract = new TransportContract { Name = "Orders over HTTP" } });
        // The integration and its links have no route in these tests, so they are written in SQL
        // as integration 1, with the integration id first in each link row.
        host.Sql(@"INSERT INTO Integration (IntegrationId, Name) VALUES (1, 'Order to cash');
                   INSERT INTO ServiceInIntegration VALUES (1, @orders), (1, @checkout); INSERT INTO ContractInIntegration VALUES (1, @contract);",
            new { orders = orders.ServiceId, checkout = checkout.ServiceId, contract = contract.ContractId });
        return (host, erp, orders, checkout, contract);
    }

    [Fact]
    public async Task Manage_systems_and_see_their_services_contracts_and_integrations()
    {
        // Only the host and ERP are needed; the host is disposed by the using block that follows.
        var (host, erp, _, _, _) = await Landscape();
        using (host)
        {
            // System names are unique regardless of case, so "erp" clashes with ERP.
            Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/Systems", new GallerelSystem { Name = "erp" })).StatusCode);
            // Only Orders belongs to ERP; Checkout sits on the web shop.
            Assert.Equal("Orders", Assert.Single((await Read(host.GetAsync($"api/Systems/{erp.SystemId}/Services"))).Reply.ToObject<List<Service>>()).Name);
            // The contract is listed under ERP because its System is ERP, even though its service
            // belongs to the web shop.
            Assert.Equal("Orders contract", Assert.Single((await Read(host.GetAsync($"api/Systems/{erp.SystemId}/Contracts"))).Reply.ToObject<List<Contract>>()).Name);
            // ERP reaches the integration through its Orders service, which was linked to
            // integration 1 in SQL.
            Assert.Equal("Order to cash", Assert.Single((await Read(host.GetAsync($"api/Systems/{erp.SystemId}/Integrations"))).Reply.ToObject<List<Integration>>()).Name);

            // Duplicate takes its name from the body and is expected to create a new system with
            // its own id.
            var copy = await Post<GallerelSystem>(host, $"api/Systems/{erp.SystemId}/Duplicate", new { Name = "ERP test" });
            Assert.NotEqual(erp.SystemId, copy.SystemId);
            await host.SendAsync(HttpMethod.Delete, $"api/Systems/{copy.SystemId}");
            // After the copy is deleted, the two fixture systems remain; the expected order is
            // both alphabetical and the order of creation.
            Assert.Equal(new[] { "ERP", "Web shop" }, (await Read(host.GetAsync("api/Systems"))).Reply.ToObject<List<GallerelSystem>>().Select(s => s.Name));
            Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync("api/Systems/999")).StatusCode);
        }
    }

    [Fact]
    public async Task Manage_services_with_relations_and_count_them_per_month()
    {
        var (host, _, orders, checkout, _) = await Landscape();
        using (host)
        {
            var read = (await Read(host.GetAsync($"api/Services/{orders.ServiceId}"))).Reply.ToObject<Service>();
            // The relation was posted outbound from Checkout and is read back inbound on Orders;
            // Orders itself has no outbound relation.
            Assert.Equal("Checkout", Assert.Single(read.ServiceRelationsInbound).Name);
            Assert.Empty(read.ServiceRelationsOutbound);
            Assert.Equal("ERP", read.System.Name);

            // Only Checkout was created with Direction.Send, so the direction filter keeps just
            // it.
            Assert.Equal(new[] { "Checkout" }, (await Read(host.GetAsync("api/Services?direction=Send"))).Reply.ToObject<List<Service>>().Select(s => s.Name));
            // The pair of related services is asked about for integration 2, which the fixture
            // never creates; the reply is expected to be true.
            Assert.True((await Read(host.GetAsync($"api/Services/RelatedInOtherIntegrations?integrationId=2&serviceIdA={orders.ServiceId}&serviceIdB={checkout.ServiceId}"))).Reply.ToBolean());

            // The current UTC date is formatted with its day fixed at 01, so fromDate is the first
            // of this month and the reply has one bucket, the count 2 for Orders and Checkout.
            var month = DateTime.UtcNow.ToString("yyyy-MM-01");
            var perMonth = (await Read(host.GetAsync($"api/Services/ServicesPerMonth?fromDate={month}"))).Reply.ToObject<List<int>>();
            Assert.Equal(2, Assert.Single(perMonth));

            // a service read by id carries its transport contracts, and a duplicate takes them over without their ids
            Assert.Equal("Orders over HTTP", Assert.Single((await Read(host.GetAsync($"api/Services/{checkout.ServiceId}"))).Reply.ToObject<Service>().TransportContracts).Name);
            // Only the Created status is checked for the duplicate; its transport contracts are
            // not read back here.
            var copy = await host.SendJsonAsync(HttpMethod.Post, $"api/Services/{checkout.ServiceId}/Duplicate", new { Name = "Checkout test" });
            Assert.Equal(HttpStatusCode.Created, copy.StatusCode);

            // an unknown service is not found for an edit or a delete
            Assert.Equal(HttpStatusCode.NotFound, (await host.SendJsonAsync(HttpMethod.Put, "api/Services/999", new Service { Name = "Nowhere", Direction = Direction.Send })).StatusCode);
            // The same unknown id is also expected to give NotFound for a delete.
            Assert.Equal(HttpStatusCode.NotFound, (await host.SendAsync(HttpMethod.Delete, "api/Services/999")).StatusCode);
        }
    }

    [Fact]
    public async Task Manage_contracts_with_their_services_and_systems_and_count_them_per_month()
    {
        var (host, erp, _, checkout, contract) = await Landscape();
        using (host)
        {
            var read = (await Read(host.GetAsync($"api/Contracts/{contract.ContractId}"))).Reply.ToObject<Contract>();
            // The contract read by id is expected to have both its System and its Service filled
            // in by name.
            Assert.Equal(("ERP", "Checkout"), (read.System.Name, read.Service.Name));
            Assert.Single((await Read(host.GetAsync($"api/Contracts?systemId={erp.SystemId}"))).Reply.Collection.Items);
            // Service 999 does not exist, so the filter yields an empty list rather than every
            // contract.
            Assert.Empty((await Read(host.GetAsync($"api/Contracts?serviceId=999"))).Reply.Collection.Items);
            // only the services and systems in a contract (Orders and Web shop are in none)
            Assert.Equal(new[] { "Checkout" }, (await Read(host.GetAsync("api/Contracts/Services"))).Reply.ToObject<List<Service>>().Select(s => s.Name));
            // The only service in a contract is Checkout, so the filter "ord" matches none.
            Assert.Empty((await Read(host.GetAsync("api/Contracts/Services?filter=ord"))).Reply.Collection.Items);
            Assert.Equal(new[] { "ERP" }, (await Read(host.GetAsync("api/Contracts/Systems"))).Reply.ToObject<List<GallerelSystem>>().Select(s => s.Name));

            await host.SendAsync(HttpMethod.Delete, $"api/Contracts/{contract.ContractId}");
            // Once the contract is deleted, no system counts as being in a contract.
            Assert.Empty((await Read(host.GetAsync("api/Contracts/Systems"))).Reply.Collection.Items);
            // With includeDeletedContracts the deleted contract still counts, so the contract
            // record is kept after deletion.
            Assert.Equal(new[] { "ERP" }, (await Read(host.GetAsync("api/Contracts/Systems?includeDeletedContracts=true"))).Reply.ToObject<List<GallerelSystem>>().Select(s => s.Name));
            var month = DateTime.UtcNow.ToString("yyyy-MM-01");
            // The current month's count is expected to be 0 after the deletion, so deleted
            // contracts are not counted per month.
            Assert.Equal(0, Assert.Single((await Read(host.GetAsync($"api/Contracts/ContractsPerMonth?fromDate={month}"))).Reply.ToObject<List<int>>()));
        }
    }

    [Fact]
    public async Task Manage_custom_fields_and_get_a_file_value_back_with_its_content_type()
    {
        using var host = new WebApiHost(behindLicence: true);
        // The field holds an embedded file value: the text is sent as Base64 with its content
        // type, and FileChanged is set alongside it.
        var owner = new CustomField
        {
            Name = "Runbook",
            ValueType = new CustomFieldType { CustomFieldTypeId = CustomFieldType.EmbeddedFile },
            CustomValues = new List<CustomValue> { new() { Value = "runbook.txt", ContentType = "text/plain", FileChanged = true, FileBase64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("restart the queue")) } }
        };

        var field = await Post<CustomField>(host, "api/CustomFields", owner);
        // "RUNBOOK" differs from "Runbook" only in case and is expected to be refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/CustomFields", new CustomField { Name = "RUNBOOK", CustomValues = new List<CustomValue>() })).StatusCode);
        // A second value without any file is added to the same field.
        await host.SendJsonAsync(HttpMethod.Post, $"api/CustomFields/{field.CustomFieldId}/AddCustomValue", new CustomValue { Value = "none" });

        var values = (await Read(host.GetAsync($"api/CustomFields/{field.CustomFieldId}/CustomValues"))).Reply.ToObject<List<CustomValue>>();
        // The value added later, "none", is expected first, so the list is not in insertion order.
        Assert.Equal(new[] { "none", "runbook.txt" }, values.Select(v => v.Value));

        // The File route is expected to return the decoded bytes, served with the content type
        // stored for that value.
        var file = await host.GetAsync($"api/CustomValues/{values.Single(v => v.Value == "runbook.txt").CustomValueId}/File");
        Assert.Equal("text/plain", file.Content.Headers.ContentType.MediaType);
        Assert.Equal("restart the queue", await file.Content.ReadAsStringAsync());
        // A value that has no file answers NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await host.GetAsync($"api/CustomValues/{values.Single(v => v.Value == "none").CustomValueId}/File")).StatusCode);
    }

    [Fact]
    public async Task Manage_custom_metadata_its_uses_and_values_per_repository_type()
    {
        var (host, erp, _, _, _) = await Landscape();
        using (host)
        {
            // Owner is a Select metadata restricted to systems, created with no values at first.
            var owner = await Post<CustomMetaData>(host, "api/CustomMetaDatas", new CustomMetaData { Name = "Owner", DataType = CustomMetaDataType.Select, RepositoryTypes = CustomMetaDataRepositoryTypes.Systems, CustomValues = new List<CustomValue>() });
            await host.SendJsonAsync(HttpMethod.Post, $"api/CustomMetaDatas/{owner.CustomMetaDataId}/CustomValues", new CustomValue { Value = "Finance" });
            Assert.Equal(HttpStatusCode.BadRequest, (await host.SendJsonAsync(HttpMethod.Post, "api/CustomMetaDatas", new CustomMetaData { Name = "owner", CustomValues = new List<CustomValue>() })).StatusCode);

            // ERP is given the Owner metadata with the value Finance and then saved through a PUT
            // of the whole system.
            erp.CustomMetaDatas = new List<CustomMetaData> { new() { CustomMetaDataId = owner.CustomMetaDataId, CustomValues = new List<CustomValue> { new() { Value = "Finance" } } } };
            await host.SendJsonAsync(HttpMethod.Put, $"api/Systems/{erp.SystemId}", erp);

            // Metadata in use is listed per repository type: systems show Owner, while services
            // show none.
            Assert.Equal("Owner", Assert.Single((await Read(host.GetAsync("api/Systems/CustomMetaDatas"))).Reply.ToObject<List<CustomMetaData>>()).Name);
            Assert.Empty((await Read(host.GetAsync("api/Services/CustomMetaDatas"))).Reply.Collection.Items);

            // Builds a URL-escaped JSON array holding one filter; for "fin" it is [{"Id":<owner
            // id>,"Value":"fin"}].
            string filters(string value) => Uri.EscapeDataString($"[{{\"Id\":{owner.CustomMetaDataId},\"Value\":\"{value}\"}}]");
            // "fin" is expected to find ERP through its value Finance, a partial match that
            // ignores case.
            var uses = (await Read(host.GetAsync($"api/CustomMetaDatas/Uses?customMetaDataFiltersJson={filters("fin")}"))).Reply.ToObject<List<JObject>>();
            Assert.Equal("ERP", (string)Assert.Single(uses)["Name"]);
            Assert.Empty((await Read(host.GetAsync($"api/CustomMetaDatas/Uses?customMetaDataFiltersJson={filters("hr")}"))).Reply.Collection.Items);
            // The same filter is expected to narrow the systems list to ERP alone.
            Assert.Single((await Read(host.GetAsync($"api/Systems?customMetaDataFiltersJson={filters("fin")}"))).Reply.Collection.Items);
        }
    }

    [Fact]
    public async Task Read_the_repository_tree()
    {
        var (host, erp, _, _, _) = await Landscape();
        using (host)
        {
            // The tree is read from the folder level, three levels deep.
            var tree = (await Read(host.GetAsync("api/Repository/TreeDescending?repositoryType=Folder&recursions=3"))).Reply.ToObject<List<JObject>>();

            // The top level is expected to list the integration first and then the two systems,
            // ERP and Web shop.
            Assert.Equal(new[] { "Order to cash", "ERP", "Web shop" }, tree.Select(t => (string)t["Name"]));
            var erpNode = tree.Single(t => (string)t["Name"] == "ERP");
            // The ERP node's only child is its Orders service.
            Assert.Equal("Orders", (string)erpNode["Children"].Single()["Name"]);

            // When the tree starts at ERP with one recursion, Orders is still returned, but the
            // tree stops below it.
            var fromErp = (await Read(host.GetAsync($"api/Repository/TreeDescending?repositoryType=System&itemIds={erp.SystemId}&recursions=1"))).Reply.ToObject<List<JObject>>();
            Assert.Empty(fromErp.Single()["Children"].Single()["Children"]);
        }
    }
}
