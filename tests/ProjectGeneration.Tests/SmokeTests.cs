using Xunit;
namespace ProjectGeneration.Tests {
	public class SmokeTests {
		[Fact]
		public void Words() {
			Assert.Equal(new[] { "A", "b c", "d" }, Host.Program.Words("A \"b c\" d"));
		}
	}
}
