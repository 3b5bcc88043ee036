using System;
using GarsaRo.Infrastructure;
using GarsaRo.Modules.Recents;
using GarsaRo.Tests.Chat;
using Xunit;

namespace GarsaRo.Tests.Recents
{
    /// <summary>
    /// The voice note panel with the phone (PelneDex) recorded; the view calls ClearState when the
    /// user navigates away from it.
    /// </summary>
    public class RecordAudioViewModelTests
    {
        [Fact]
        public void LeavingWhileRecording_StopsTheRecordingAndReleasesThePhone()
        {
            Recorder<PelneDex> phone = new Recorder<PelneDex>();
            RecordAudioViewModel model = new RecordAudioViewModel();
            model.RennoZa = phone.Object;

            model.RecordClickCommand.Execute(null);
            Action<object> started = (Action<object>)phone.Calls("StartNoCallAudioRecording")[0][1];
            started("note.wav");
            Assert.True(model.StopVis);

            model.ClearState();

            Assert.Single(phone.Calls("StopNoCallRecording"));
            Assert.Single(phone.Calls("removeSipClient"));
            Assert.True(model.StartVis);
        }
    }
}
