/*
 * Pins down what the model's equality comparers count as the same: a unique-name comparer that
 * ignores case, id and data comparers used with LINQ Except and Distinct, and the contract data
 * comparer looking into its transport contract and custom values.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Model.Config;
using Gallerel.Model.Config.Comparers;
using Xunit;

namespace GallerelModel.Tests;

public class ComparerTests
{
    [Fact]
    public void Unique_name_finds_a_duplicate_whatever_its_case()
    {
        var existing = new List<Service> { new() { Name = "Orders" }, new() { Name = "Invoices" } };

        Assert.True(existing.Contains<Service>(new Service { Name = "ORDERS" }, new Standard_UniqueName_Comparer()));
        // There is no partial match: "Order" is not "Orders".
        Assert.False(existing.Contains<Service>(new Service { Name = "Order" }, new Standard_UniqueName_Comparer()));
    }

    [Fact]
    public void Typed_id_comparer_removes_items_by_id_and_keeps_the_item_type()
    {
        var all = new List<ActiveDirectoryGroup> { new() { ActiveDirectoryGroupId = 1 }, new() { ActiveDirectoryGroupId = 2 } };
        var linked = new List<ActiveDirectoryGroup> { new() { ActiveDirectoryGroupId = 2, Name = "other copy" } };

        // The linked copy differs in Name but shares id 2, so Except drops it on the id alone.
        List<ActiveDirectoryGroup> left = all.Except(linked, new ActiveDirectoryGroup_Id_Comparer()).ToList();

        Assert.Equal(1, Assert.Single(left).ActiveDirectoryGroupId);

        // a data comparer of a subtype compares its own members too: links apart only in Order stay two
        var links = new[] { new SearchFieldLink { Name = "Order id", Order = 1 }, new SearchFieldLink { Name = "Order id", Order = 2 } };
        Assert.Equal(2, links.Distinct(new SearchFieldLink_Data_Comparer()).Count());
    }

    /// <summary>
    /// Contracts built here differ only in the transport contract's name and in the values of the
    /// one custom field, so each assertion isolates one of these.
    /// </summary>
    private static Contract NewContract(string transportName, params string[] customValues) => new()
    {
        Name = "Order contract",
        System = new Gallerel.Model.Config.System { Name = "ERP" },
        Service = new Service { Name = "Orders" },
        TransportContract = new TransportContract { Name = transportName, MessageTypes = new List<MessageType>(), EndPoints = new List<EndPoint>() },
        CustomFields = new List<CustomField>
        {
            new() { Name = "Owner", CustomValues = customValues.Select(v => new CustomValue { Value = v }).ToList() }
        },
        CustomMetaDatas = new List<CustomMetaData>()
    };

    [Fact]
    public void Contract_data_comparer_sees_transport_contract_and_custom_value_changes()
    {
        var comparer = new Contract_Data_Comparer(includeArtifactRenaming: false);

        Assert.True(comparer.Equals(NewContract("FTP", "Anna", "Bo"), NewContract("FTP", "Anna", "Bo")));
        Assert.False(comparer.Equals(NewContract("FTP", "Anna"), NewContract("HTTP", "Anna")));
        // Unlike the unique-name comparer, custom values compare with case: "Anna" and "anna"
        // differ.
        Assert.False(comparer.Equals(NewContract("FTP", "Anna"), NewContract("FTP", "anna")));
        // The order of custom values does not count: the same values in another order collapse to
        // one contract.
        Assert.Single(new[] { NewContract("FTP", "Anna", "Bo"), NewContract("FTP", "Bo", "Anna") }.Distinct(comparer));
    }
}
