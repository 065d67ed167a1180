/*
 * Checks that IsBetweenFromTo treats the range as closed: both bounds count as inside, and one
 * tick beyond either bound does not.
 */
using System;
using ASM970.monitor;
using Xunit;

public class PlaybackListTests
{
    [Fact]
    public void IsBetweenFromTo_IncludesBothEnds_ExcludesOneTickOutside()
    {
        var from = new DateTime(2026, 1, 1, 10, 0, 0);
        var to = new DateTime(2026, 1, 1, 11, 0, 0);
        var list = new ClsPlaybackList { fromDateTime = from, toDateTime = to };
        Assert.True(list.IsBetweenFromTo(from));
        Assert.True(list.IsBetweenFromTo(to));
        Assert.False(list.IsBetweenFromTo(from.AddTicks(-1)));
        Assert.False(list.IsBetweenFromTo(to.AddTicks(1)));
    }
}
