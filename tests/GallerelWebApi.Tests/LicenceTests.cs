/*
 * Checks the licence gate on a WebApiHost. With behindLicence false, api/IsAlive is refused with
 * 426 and a Collection+JSON error. With it true, IsAlive passes, while the status routes still
 * report the key invalid. The assembly attribute in this file turns off parallel test runs for the
 * whole test assembly.
 */
using System.Net;
using System.Threading.Tasks;
using IBSS.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GallerelWebApi.Tests;

public class LicenceTests
{
    [Fact]
    public async Task Every_api_route_is_refused_with_426_while_the_product_key_is_invalid()
    {
        using var host = new WebApiHost(behindLicence: false);

        var response = await host.GetAsync("api/IsAlive");
        var reply = JsonConvert.DeserializeObject<ApiCollection>(await response.Content.ReadAsStringAsync());

        Assert.Equal((HttpStatusCode)426, response.StatusCode);
        Assert.Equal("426", reply.Collection.Error.Code);
        // The error body carries the code as text and names the unset product key.
        Assert.Contains("product key is not set", reply.Collection.Error.Message);
    }

    [Fact]
    public async Task Behind_the_licence_IsAlive_answers_true()
    {
        using var host = new WebApiHost(behindLicence: true);

        // No user name is sent, and IsAlive still answers 200.
        var response = await host.GetAsync("api/IsAlive", userName: null);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("true", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Behind_the_filter_the_status_routes_still_report_the_key_invalid()
    {
        using var host = new WebApiHost(behindLicence: true);

        var product = await host.GetAsync("api/Status/product");
        var license = await host.GetAsync("api/Status/license");

        Assert.Equal((HttpStatusCode)426, product.StatusCode);
        // The product status body is the literal False, even past the filter.
        Assert.Equal("False", await product.Content.ReadAsStringAsync());
        Assert.Equal((HttpStatusCode)426, license.StatusCode);
    }
}
