using Unity.Services.Authentication;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void SignsInAnonymouslyAtStart()
    {
        Assert.True(Find<GameManager>().IsSignedIn);
        Assert.NotNull(AuthenticationService.Instance.PlayerId);
    }
}
