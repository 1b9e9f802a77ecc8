/*
 * Checks that one scripted Login reply fills the static player, family, city, soldier, resource,
 * prop and server-clock state.
 */
using UnityEngine;
using Xunit;

public class LoginTests
{
    [Fact]
    public void LoginReplyFillsPlayerFamilyAndState()
    {
        TestScene.Start("Login", "{\"code\":0,\"uid\":7,\"nick\":\"Zhang Fei\",\"serverid\":4,\"icon\":20002,\"serverTime\":1000000,\"cityLevel\":3,\"preFightCount\":2,\"openCities\":[1],"
            + "\"family\":{\"id\":9,\"name\":\"Oath\",\"position\":1,\"cities\":[2],\"members\":[7,8]},\"soldiers\":[{\"sid\":2001,\"num\":40,\"lv\":1}],\"heros\":[1],"
            + "\"resources\":{\"7\":3},\"props\":{\"1006\":4}}");
        Assert.Equal(7, Player.UID);
        Assert.Equal("Zhang Fei", Player.PlayerName);
        Assert.Equal("Oath", Player.Family.Name);
        // Uid 5 is not among the family members, so it reads as an enemy; member 8 does not.
        Assert.Equal(RelationshipType.enemy, Player.CheckRelationship(5));
        Assert.NotEqual(RelationshipType.enemy, Player.CheckRelationship(8));
        Assert.Equal(3, City.CityLevel);
        Assert.Equal(40, GameSystem.Soldiers[(SoldierId)2001].PopulationCount);
        Assert.Equal(3, GameSystem.Resources[ResourceId.ForceOrder].ResourceCount);
        Assert.Equal(4, GameSystem.Props[PropId.MovingAccelerationProp].PropCount);
        // serverTime is in milliseconds: 1000000 ms reads back as 1000 s, and after two waited
        // seconds the clock shows 1002 s.
        Assert.Equal(1000, GameSystem.GetCurrentServerTimeLong() / 1000);
        EngineHost.Wait(2);
        Assert.Equal(1002, GameSystem.GetCurrentServerTimeLong() / 1000);
    }
}
