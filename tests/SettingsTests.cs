/*
 * Tests AppSettingsManager's single shared instance: ChangeSetting stores 120000 as the string
 * "120000", AppVersion equals the assembly version, and an unknown key gives null. Parallel runs
 * are turned off for the whole test assembly because all tests share this instance, ApiUrl
 * included.
 */
using Xunit;
using ZalviTor.Utils;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalviTor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ChangeSettingStoresTheValueConvertedToTheSettingsType()
        {
            AppSettingsManager.Instance.ChangeSetting("TimerPeriod", 120000);

            Assert.Equal("120000", AppSettingsManager.Instance.TimerPeriod);
        }

        [Fact]
        public void SettingsAreUpgradedToTheProgramsVersion()
        {
            var version = typeof(AppSettingsManager).Assembly.GetName().Version.ToString();

            Assert.Equal(version, AppSettingsManager.Instance.GetSetting("AppVersion"));
        }

        [Fact]
        public void AKeyThatIsNoSettingGivesNull()
        {
            Assert.Null(AppSettingsManager.Instance.GetSetting("NoSuchSetting"));
        }
    }
}
