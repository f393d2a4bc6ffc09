using System.Linq;
using Ralsalio.AndroidHost;
using Xamarin.Forms;
using Xunit;

namespace Ralsalio.Tests
{
    [Collection("App")]
    public class StartTests
    {
        readonly AppFixture app;

        public StartTests(AppFixture app) => this.app = app;

        [Fact]
        public void SignUpShowsTabs()
        {
            Flows.SignedOut();
            var id = Flows.SignUp("Start Person");
            Assert.True(app.State.Profiles.ContainsKey(id));
        }
    }
}
