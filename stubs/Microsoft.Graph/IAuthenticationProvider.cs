// Stands in for Microsoft.Graph's IAuthenticationProvider, the one Graph type the app uses (no
// served Graph version provides it).
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }
}
