// Stands in for the Azure Mobile Apps client's Push: registers this device's push channel with the
// backend through PUT/DELETE {url}/push/installations/{installationId}.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class Push
    {
        readonly MobileServiceClient client;
        readonly string installationId = Guid.NewGuid().ToString();

        internal Push(MobileServiceClient client)
        {
            this.client = client;
        }

        /// <summary>Empty until a registration succeeded.</summary>
        public string InstallationId { get; private set; } = string.Empty;

        public async Task RegisterAsync(string pushChannel)
        {
            await client.SendAsync(HttpMethod.Put, "/push/installations/" + installationId, new JObject
            {
                ["installationId"] = installationId,
                ["platform"] = "gcm",
                ["pushChannel"] = pushChannel
            }).ConfigureAwait(false);
            InstallationId = installationId;
        }

        public async Task UnregisterAsync()
        {
            await client.SendAsync(HttpMethod.Delete, "/push/installations/" + installationId, null).ConfigureAwait(false);
            InstallationId = string.Empty;
        }
    }
}
