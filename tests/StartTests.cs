/*
 * Checks start-up and a small keyed collection: Initialize makes Resources use the host's culture
 * even when the thread's UI culture differs, and KeyedSet keeps one value per key, reads null for
 * a missing key and ignores an indexer set on an unknown key.
 */
using System.Globalization;
using System.Threading;
using Multicad.AplicationServices;
using ReinforcementsNet;
using ReinforcementsNet.Properties;
using Xunit;

public class StartTests
{
    [Fact]
    public void InitializeMakesResourcesFollowTheHostCulture()
    {
        // en-US is set first, so the check shows that Resources follows McContext's culture rather
        // than the thread's.
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        new Initializer().Initialize();
        Assert.Equal(McContext.GetCulture(), Resources.Culture);
        Assert.Equal("Армирование", Resources.Armature);
    }

    [Fact]
    public void KeyedSetReplacesKnownKeysAndIgnoresUnknownOnes()
    {
        var set = new KeyedSet<object, string>();
        set.Add(1, "one");
        set.Add(1, "uno");
        Assert.Single(set);
        Assert.Equal("uno", set[1]);
        Assert.Null(set[2]);
        set[2] = "two";
        Assert.Single(set);
        var amounts = new KeyedSet<string, int>();
        Assert.True(amounts.Add("a", 5));
        Assert.Equal(5, amounts["a"]);
    }
}
