/*
 * Checks two sets of rules that need no files or server: how LocalizationService looks up and
 * translates text, and how video dimensions decide a resolution badge and whether the original
 * resolution is kept.
 */
using System;
using LordeVio.Services;
using Xunit;

namespace LordeVio.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void LookupFallsBackFromEnglishToTurkishToTheKey()
        {
            var loc = LocalizationService.Instance;
            // The shared instance is expected to be in English from the start.
            Assert.True(loc.IsEnglish);
            Assert.Equal("Undo last action (Ctrl+Z)", loc.GetValue("topbar.undotooltip"));
            // An unknown key comes back unchanged, with its original casing.
            Assert.Equal("TopBar.NoSuchKey", loc["TopBar.NoSuchKey"]);
            // A blank key gives an empty string, not the key itself.
            Assert.Equal(string.Empty, loc.GetValue("  "));
        }

        [Fact]
        public void TurkishRuntimeMessageComesBackInEnglish()
        {
            Assert.Equal("🔒 Channels cannot be removed while Stage Lock is active!",
                LocalizationService.TranslateRuntimeMessage("  🔒 Sahne kilidi açıkken kanal silinemez! "));
        }
    }

    public class VideoRulesTests
    {
        /// <summary>
        /// 2600×1000 counts as 4K while 2560×1440 is only 2K, so a width past 2560 reaches the 4K
        /// bound on its own. A zero width gives no badge, and sizes below 720p show their raw
        /// dimensions.
        /// </summary>
        [Theory]
        [InlineData(3840, 2160, "4K")]
        [InlineData(2600, 1000, "4K")]
        [InlineData(2560, 1440, "2K")]
        [InlineData(1920, 800, "1080p")]
        [InlineData(1280, 720, "720p")]
        [InlineData(640, 480, "640×480")]
        [InlineData(0, 480, "")]
        public void ResolutionBadgeFollowsTheLargestBoundReached(int width, int height, string badge)
        {
            Assert.Equal(badge, new ProbedVideoMetadata(TimeSpan.FromSeconds(5), width, height).ResolutionBadge);
        }

        [Fact]
        public void OriginalResolutionIsKeptOnlyUpTo1440p()
        {
            // 2560×1440 is the largest size that is still kept, and one pixel wider is not. The
            // third report, with its second flag set, is not kept even though its size is zero.
            Assert.True(new VideoCompatibilityReport(true, false, false, "", 2560, 1440, TimeSpan.Zero).ShouldPreserveOriginalResolution);
            Assert.False(new VideoCompatibilityReport(true, false, true, "4K", 2561, 1440, TimeSpan.Zero).ShouldPreserveOriginalResolution);
            Assert.False(new VideoCompatibilityReport(true, true, false, "", 0, 0, TimeSpan.Zero).ShouldPreserveOriginalResolution);
        }
    }
}
