/*
 * Tests of how a cue reads and writes clock text and what it learns from its file: its length,
 * whether the file exists, and whether its extension makes it a video cue.
 */
using System;
using System.IO;
using LordeVio.Models;
using NAudio.Wave;
using Xunit;

namespace LordeVio.Tests
{
    public class CueItemTests
    {
        /// <summary>
        /// Text with a colon reads as mm:ss or h:mm:ss (1·3600 + 2·60 + 3 = 3723). Bare numbers are
        /// seconds, a comma counts as the decimal mark, and empty or unreadable text gives 0.
        /// </summary>
        [Theory]
        [InlineData("02:00", 120.0)]
        [InlineData("200", 200.0)]
        [InlineData("1,5", 1.5)]
        [InlineData("1:02:03", 3723.0)]
        [InlineData("", 0.0)]
        [InlineData("abc", 0.0)]
        public void ClockTextParsesToSeconds(string? text, double seconds)
        {
            Assert.Equal(seconds, CueItem.ParseClockOrSeconds(text), 3);
        }

        /// <summary>
        /// Minutes are never carried into hours (3725.25 s is 62:05.25), and a fraction appears
        /// only when there is one.
        /// </summary>
        [Theory]
        [InlineData(120.0, "02:00")]
        [InlineData(65.5, "01:05.5")]
        [InlineData(3725.25, "62:05.25")]
        public void ClockTextRoundTrips(double seconds, string text)
        {
            Assert.Equal(text, CueItem.FormatSecondsToClock(seconds));
            Assert.Equal(seconds, CueItem.ParseClockOrSeconds(text), 3);
        }

        [Fact]
        public void DurationAndExistenceComeFromTheFile()
        {
            // 8000 samples a second for 3 s of silence gives a 3.0 s cue, shown as "00:03".
            string path = Path.Combine(Path.GetTempPath(), $"cue_{Guid.NewGuid():N}.wav");
            using (var writer = new WaveFileWriter(path, WaveFormat.CreateIeeeFloatWaveFormat(8000, 1)))
            {
                writer.WriteSamples(new float[8000 * 3], 0, 8000 * 3);
            }
            try
            {
                var cue = new CueItem { Title = "Gong", FilePath = path };
                Assert.True(cue.FileExists);
                Assert.Equal(3.0, cue.Duration.TotalSeconds, 2);
                Assert.Equal("00:03", cue.DurationString);
                Assert.False(cue.IsStandaloneVideoCue);
                // The video check goes by extension, with any letter case, and needs no file on
                // disk.
                Assert.True(new CueItem { FilePath = "show.MP4" }.IsStandaloneVideoCue);
                Assert.False(new CueItem { FilePath = path + ".gone" }.FileExists);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
