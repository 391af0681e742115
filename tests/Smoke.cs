using System;
using Xunit;
using MinoTia.aFine.Editors;
public class Smoke
{
    [Fact]
    public void Identity()
    {
        var e = new FormularEditor();
        Console.WriteLine(AppDomain.CurrentDomain.BaseDirectory + " | " + Environment.CurrentDirectory + " | " + AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
        Assert.Equal("AFINEFORMULAR", e.PluginName);
        Assert.NotNull(e.Icon);
        Assert.Equal("aFine form document", e.DisplayName);
    }
}
