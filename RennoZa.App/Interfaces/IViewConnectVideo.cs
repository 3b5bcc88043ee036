using System;
using System.Windows.Forms;
using RennoZa.App.DataTypes;
using RennoZa.Common.Enumerations;

namespace RennoZa.App.Interfaces
{
    public interface IViewConnectVideo
    {
        EnumVidInterfaceType InterfaceType { get; }
        Control TheVideoForm { get; }
        void ConnectVideo(ConnectVideoData cvd);
        void DisconnectVideo(DisconnectVideoData dcvd);
        void LocalCameraPreviewConfigChanged(IntPtr prevHandle);
        void LocalCameraPreviewInActiveCallChanged(IntPtr prevHandle);
    }

    /// <summary>
    /// Video listener called directly on the engine's thread; only call and callAndConf types get
    /// ConnectVideo and DisconnectVideo.
    /// </summary>
    public interface IViewConnectVideoShort
    {
        EnumVidInterfaceType InterfaceType { get; }
        void ConnectVideo(ConnectVideoData cvd);
        void DisconnectVideo(DisconnectVideoData dcvd);
        void LocalCameraConnectVideo(IntPtr prevHandle);
    }
}
