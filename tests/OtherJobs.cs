using UnityEngine;
using Xunit;

/// <summary>Other things the program does (jobs.md section I): J67, the pre-registration page.</summary>
public class OtherJobs
{
    [Fact]
    public void J67_PromotionButtonOpensThePreRegistrationPageForThePlayer()
    {
        Harness.HomeWorld();
        Scene.Hud();
        UIRightPanel panel = Scene.Make<UIRightPanel>("RightPanel", null, 2);
        StandIn.RunFrame();
        Harness.TakeLog();
        Scene.Click(panel.promotion);
        Assert.Contains("[Application] OpenURL http://ninja.preregister.example/PreRegister.html?PlayerId=" + Player.Instance.UserState.Dto.Id,
            Harness.TakeLog());
    }
}
