// Stands in for the Azure Mobile Apps client's Push: registers this device's push channel with the
// backend through PUT/DELETE {url}/push/installations/{installationId}. The installation id is made
// once and kept in the app's files folder (installation_id), so a later start replaces the same installation.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class Push
    {
        readonly MobileServiceClient client;
        readonly string installationId = InstallationIdOfThisApp();

        internal Push(MobileServiceClient client)
        {
            this.client = client;
        }

        static string InstallationIdOfThisApp()
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify), "installation_id");
            if (!File.Exists(file))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, Guid.NewGuid().ToString());
            }
            return File.ReadAllText(file);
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
