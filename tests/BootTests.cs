using UnityEngine;
using Xunit;

public class BootTests : World
{
    [Fact]
    public void StartUpEndsOnTheMainMenu()
    {
        Boot();
        Assert.Equal("MainMenu", Screen());
        NoExceptions();
    }
}
