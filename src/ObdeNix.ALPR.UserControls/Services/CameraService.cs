// Stand-in for the video player and the cameras (devices): every configured camera plays, and is connected when its
// IpDomain ("host" or "host:port", port 554 by default) answers a TCP connect within a second.
using ObdeNix.ALPR.UserControls.ViewModels.Setting;
using System.Net.Sockets;

namespace ObdeNix.ALPR.UserControls.Services
{
    public static class CameraService
    {
        public static bool IsPlaying(int cameraId)
        {
            // Every configured camera counts as playing; an unknown id gives false.
            return CameraSettingViewModel.Instance.Cameras.Exists(camera => camera.Id == cameraId);
        }

        public static bool IsCameraConnected(int cameraId)
        {
            // An unknown id throws here, unlike IsPlaying.
            var address = CameraSettingViewModel.Instance.Cameras.Find(camera => camera.Id == cameraId).IpDomain.Split(':');
            using (var client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(address[0], address.Length > 1 ? int.Parse(address[1]) : 554).Wait(1000);
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
