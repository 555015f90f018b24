using Xunit;
namespace Tests.ConsoleService
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() { Assert.Equal(1, global::ConsoleService.EventTypes.error); }
    }
}
