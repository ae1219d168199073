/*
 * Checks the claim rules of AchievementDto: the first Claim of an id succeeds and marks it
 * claimed, a repeat is refused and adds no second entry, and other ids stay unclaimed.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using Xunit;

public class AchievementClaimTests
{
    [Fact]
    public void ClaimIsRecordedOnceAndSecondClaimIsRefused()
    {
        var dto = new AchievementDto();
        Assert.False(dto.IsClaim("PAF_BUILD_1"));
        Assert.True(dto.Claim("PAF_BUILD_1"));
        Assert.True(dto.IsClaim("PAF_BUILD_1"));
        Assert.False(dto.Claim("PAF_BUILD_1"));
        Assert.Single(dto.ClaimList);
        Assert.False(dto.IsClaim("PAF_BUILD_2"));
    }
}
