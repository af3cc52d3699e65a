/*
 * Round-trips a setting through RegistryTools in the current user's registry, and checks that a
 * name never written reads back as null.
 */
using System;
using Xunit;

namespace TVPlayer.Tests
{
    public class RegistryToolsTests
    {
        [Fact]
        public void Settings_WrittenValueIsReadBackAndAnUnknownOneIsNull()
        {
            RegistryTools reg = new RegistryTools();
            // A new GUID on each run keeps the value and the unknown name from matching anything
            // stored by earlier runs.
            string value = Guid.NewGuid().ToString();

            reg.Write("TestSetting", value);

            Assert.Equal(value, reg.Read("TestSetting"));
            Assert.Null(reg.Read("NeverWritten" + value));

            // SaveSettings writes the check box's bool, which LoadSettings reads back as text.
            reg.Write("TestFlag", (bool?)false);
            Assert.False(Convert.ToBoolean(reg.Read("TestFlag").ToString()));
        }
    }
}
