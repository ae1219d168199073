/*
 * Boots the game twice and checks the log Harness.TakeLog returns. The first boot creates, stores
 * and authenticates an account, gets GetPlayer answered and only then loads Main, with no error
 * lines. A later boot with keepDevice reuses the stored username.
 */
using TelreVo.Ninja.Game.Shared;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootLogsInLoadsTheDataAndRequestsMainThenReusesTheAccount()
    {
        Harness.Boot();
        string log = Harness.TakeLog();
        string user = Connection.Instance.Username;
        Assert.False(string.IsNullOrEmpty(user));
        Assert.True(Preferences.Instance.HasKey(Preferences.ePreferences.credentials));
        int created = log.IndexOf("[Connection] Account created and stored: " + user);
        int authenticated = log.IndexOf("[Connection] Authenticated: " + user);
        int answered = log.IndexOf("[Connection] GetPlayer answered: Success");
        int main = log.IndexOf("[Application] LoadLevelAdditiveAsync Main");
        // IndexOf returns -1 for a missing line, so 0 <= created plus strictly rising indices
        // proves that all four lines exist and appear in this order. The whole log is passed as
        // the failure message.
        Assert.True(0 <= created && created < authenticated && authenticated < answered && answered < main, log);
        Assert.DoesNotContain("[Error]", log);
        Assert.DoesNotContain("[Exception]", log);
        Assert.NotNull(GameData.Instance.data.BuildingData.GetProperties(eEntityAssetId.BBS_TREE_OF_LIFE));

        // A second start on the same device logs in with the stored account.
        Harness.Boot(keepDevice: true);
        log = Harness.TakeLog();
        Assert.Equal(user, Connection.Instance.Username);
        Assert.DoesNotContain("Account created", log);
        Assert.Contains("[Connection] Authenticated: " + user, log);
    }
}
