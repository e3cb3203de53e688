/*
 * Checks the step-count calls against the profile's google section: an already granted account
 * skips the consent line, otherwise one consent line is shown and its outcome decides the answer.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace CYLAREX.Tests
{
    public class HealthHelperTests : AppTest
    {
        const string Consent = "window: Google account consent: read step count";

        [Fact]
        public void AuthorityIsGrantedAlreadyOrOnAsking()
        {
            Start(p => p["google"]["granted"] = true);
            Assert.True((bool)Result("GetAuthority_Android"));
            Assert.DoesNotContain(Consent, Lines);
            Start();
            Assert.True((bool)Result("GetAuthority_Android"));
            // Asking without a grant shows consent exactly once.
            Assert.Single(Lines, Consent);
        }

        [Fact]
        public void AuthorityRefusedAnswersFalse()
        {
            Start(p => p["google"]["consent"] = false);
            Assert.False((bool)Result("GetAuthority_Android"));
            Assert.Contains(Consent, Lines);
        }

        [Fact]
        public void StepsAreTodaysTotal()
        {
            Start(p => p["google"]["granted"] = true);
            AssertJson("{'Steps':4321}", JToken.Parse((string)Result("getHealthHelper_Android")));
            // Zero steps are still reported as a Steps field of 0.
            Start(p => { p["google"]["granted"] = true; p["google"]["steps"] = 0; });
            AssertJson("{'Steps':0}", JToken.Parse((string)Result("getHealthHelper_Android")));
        }
    }
}
