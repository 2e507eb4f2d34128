// Stand-in for Microsoft.Azure.Management.NetApp (the Azure NetApp Files management client), which is
// not served here. Only the members the licence server calls: the NetApp accounts of a resource group
// and the capacity pools of an account, read from the Azure Resource Manager REST API with the
// caller's credentials.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Microsoft.Rest;
using Newtonsoft.Json.Linq;

namespace Microsoft.Azure.Management.NetApp
{
    public class AzureNetAppFilesManagementClient
    {
        private const string ApiVersion = "2019-11-01";

        public AzureNetAppFilesManagementClient(ServiceClientCredentials credentials)
        {
            Credentials = credentials;
            BaseUri = "https://management.azure.com";
            Accounts = new AccountsOperations(this);
            Pools = new PoolsOperations(this);
        }

        private ServiceClientCredentials Credentials { get; }
        private string BaseUri { get; }
        public string SubscriptionId { get; set; }
        public AccountsOperations Accounts { get; }
        public PoolsOperations Pools { get; }

        /// <summary>
        /// GETs a list resource under the subscription and returns the items of its "value" array.
        /// </summary>
        internal IEnumerable<JObject> List(string path)
        {
            // SubscriptionId and the names are not checked here, so a null one leaves an empty
            // segment in the URL, whereas the real client throws ValidationException before it
            // sends anything.
            string url = string.Format("{0}/subscriptions/{1}/{2}?api-version={3}", BaseUri.TrimEnd('/'), SubscriptionId, path, ApiVersion);
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Get, url))
            {
                Credentials.ProcessHttpRequestAsync(request, CancellationToken.None).GetAwaiter().GetResult();
                using (var response = client.SendAsync(request).GetAwaiter().GetResult())
                {
                    // A failed status throws HttpRequestException here, while the real client
                    // throws CloudException, which carries the error body from Azure.
                    response.EnsureSuccessStatusCode();
                    var body = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    return (body["value"] as JArray ?? new JArray()).OfType<JObject>().ToList();
                }
            }
        }
    }

    public class AccountsOperations
    {
        private readonly AzureNetAppFilesManagementClient _client;

        internal AccountsOperations(AzureNetAppFilesManagementClient client)
        {
            _client = client;
        }

        public IEnumerable<Models.NetAppAccount> List(string resourceGroupName)
        {
            return _client.List("resourceGroups/" + resourceGroupName + "/providers/Microsoft.NetApp/netAppAccounts")
                .Select(o => new Models.NetAppAccount { Id = (string)o["id"], Name = (string)o["name"] }).ToList();
        }
    }

    public class PoolsOperations
    {
        private readonly AzureNetAppFilesManagementClient _client;

        internal PoolsOperations(AzureNetAppFilesManagementClient client)
        {
            _client = client;
        }

        public IEnumerable<Models.CapacityPool> List(string resourceGroupName, string accountName)
        {
            return _client.List("resourceGroups/" + resourceGroupName + "/providers/Microsoft.NetApp/netAppAccounts/" + accountName + "/capacityPools")
                .Select(o => new Models.CapacityPool { Name = (string)o["name"], Size = (long?)o["properties"]?["size"] ?? 0 }).ToList();
        }
    }
}

namespace Microsoft.Azure.Management.NetApp.Models
{
    public class NetAppAccount
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class CapacityPool
    {
        public string Name { get; set; }
        public long Size { get; set; }
    }
}
