using GarsaRo.Modules.Settings;
using Xunit;

namespace GarsaRo.Tests.Settings
{
    /// <summary>
    /// The device selection the settings screen restores from the phone's IDs (Settings'
    /// SettingsDataModel, filled by SettingsViewModel.getDevs/getCurrentData).
    /// </summary>
    public class SettingsDataModelTests
    {
        [Fact]
        public void SelectById_TakesFirstEntryWithThatId_UnknownIdKeepsSelection()
        {
            SettingsDataModel data = new SettingsDataModel();
            data.AudioSourceDevs.Add(new AVDeviceModel(0, "Default"));
            data.AudioSourceDevs.Add(new AVDeviceModel(3, "Headset"));
            data.AudioSourceDevs.Add(new AVDeviceModel(3, "Headset copy"));

            data.SelectAudioSourceDev(3);
            Assert.Equal("Headset", data.AudioSourceDevSelected.DevName);

            data.SelectAudioSourceDev(-1);
            Assert.Equal("Headset", data.AudioSourceDevSelected.DevName);
        }
    }
}
