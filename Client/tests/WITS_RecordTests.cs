/*
 * Checks WITS_Record: Update matches items by their first four characters, Clone gives a separate
 * record, and ToWITS and ToCSV render the items.
 */
using Xunit;

namespace Client.Tests
{
    public class WITS_RecordTests
    {
        [Fact]
        public void Update_replaces_by_item_code_appends_unknown_codes_and_ignores_short_strings()
        {
            var record = new WITS_Record();
            record.Add("0108100.0");
            record.Add("011020.0");

            // "0110 25.5" shares code 0110 with "011020.0" and takes its place. "0113 7" matches
            // nothing and is appended. "011" has fewer than four characters and changes nothing.
            record.Update("0110 25.5");
            record.Update("0113 7");
            record.Update("011");

            Assert.Equal(new[] { "0108100.0", "0110 25.5", "0113 7" }, record.Items);
        }

        [Fact]
        public void Clone_is_independent_and_ToWITS_frames_the_items()
        {
            var record = new WITS_Record();
            record.Add("0108123");
            var clone = record.Clone();
            clone.Update("0108999");
            clone.Add("0110456");

            Assert.Equal(new[] { "0108123" }, record.Items);
            Assert.Equal("&&\r\n0108999\r\n0110456\r\n!!\r\n", clone.ToWITS());
            Assert.Equal("0108999,0110456", clone.ToCSV());
        }
    }
}
