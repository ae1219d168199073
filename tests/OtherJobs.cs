/*
 * Checks that the home screen's promotion button opens the pre-registration page, by finding the
 * logged OpenURL call that carries the player's id.
 */
using UnityEngine;
using Xunit;

/// <summary>Other things the program does: the pre-registration page.</summary>
public class OtherJobs
{
    [Fact]
    public void PromotionButtonOpensThePreRegistrationPageForThePlayer()
    {
        Harness.HomeWorld();
        UIRightPanel panel = Scene.Home().rightPanel;
        // Clears the boot's log so that only the click's output is searched.
        Harness.TakeLog();
        Scene.Click(panel.promotion);
        Assert.Contains("[Application] OpenURL http://ninja.preregister.example/PreRegister.html?PlayerId=" + Player.Instance.UserState.Dto.Id,
            Harness.TakeLog());
    }
}
