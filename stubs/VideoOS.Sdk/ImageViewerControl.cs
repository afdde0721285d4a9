// Stand-in for the video system's client SDK (outside code): the image viewer control that
// plays a camera's video. It renders no video: when playing live it draws the selected camera's
// name, and SaveJpg writes that picture.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using VideoOS.Sdk.SystemInformation;

namespace VideoOS.Sdk.UI
{
    public enum ViewerMode
    {
        SingleView
    }

    public enum PlayDirection
    {
        Forward
    }

    public enum PlayModes
    {
        Play
    }

    public enum TimeStartCommands
    {
        PlayStart
    }

    /// <summary>
    /// Shows the selected camera of a connected system. Connect raises ConnectionStateChanged
    /// (Connected) when the system is connected; PlayLive then shows the camera.
    /// </summary>
    public class ImageViewerControl : UserControl
    {
        private SystemInfo _systemInfo;
        private Camera _selectedDevice;
        private bool _playingLive;

        public ImageViewerControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.Black;
            ForeColor = Color.White;
        }

        public event ConnectionStateChangedEventHandler ConnectionStateChanged;

        public bool AllowMouseControlledPtz { get; set; }

        public bool DisplayCameraName { get; set; }

        public bool DisplayLiveIndicator { get; set; }

        public bool DisplayTimestamp { get; set; }

        public bool HeaderVisible { get; set; }

        public bool MaintainImageAspectRatio { get; set; }

        public ViewerMode Mode { get; set; }

        public PlayDirection PlaybackDirection { get; set; }

        public PlayModes PlaybackMode { get; set; }

        public double PlaybackSpeed { get; set; }

        public TimeStartCommands PlaybackStartCommand { get; set; }

        public DateTime PlaybackTime { get; set; }

        public SystemInfo SystemInfo { get { return _systemInfo; } }

        public Camera SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                _selectedDevice = value;
                Invalidate();
            }
        }

        public void Connect(SystemInfo systemInfo)
        {
            _systemInfo = systemInfo;
            _playingLive = false;
            Invalidate();
            if (systemInfo != null && systemInfo.IsConnected)
            {
                OnConnectionStateChanged(ConnectStates.Connected);
            }
        }

        public void Disconnect()
        {
            bool wasConnected = _systemInfo != null;
            _systemInfo = null;
            _playingLive = false;
            Invalidate();
            if (wasConnected)
            {
                OnConnectionStateChanged(ConnectStates.Disconnected);
            }
        }

        public void PlayLive()
        {
            _playingLive = true;
            Invalidate();
        }

        /// <summary>
        /// Writes the picture the control shows, at the control's size, as a JPEG file.
        /// </summary>
        public void SaveJpg(string path, bool overwrite)
        {
            if (!overwrite && File.Exists(path))
            {
                throw new IOException("The file " + path + " already exists.");
            }
            using (Bitmap bitmap = new Bitmap(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height)))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    DrawPicture(graphics, new Rectangle(Point.Empty, bitmap.Size));
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawPicture(e.Graphics, ClientRectangle);
        }

        private void OnConnectionStateChanged(ConnectStates state)
        {
            ConnectionStateChangedEventHandler handler = ConnectionStateChanged;
            if (handler != null)
            {
                handler(this, new ConnectionStateChangedEventArgs(state));
            }
        }

        private void DrawPicture(Graphics graphics, Rectangle bounds)
        {
            graphics.Clear(BackColor);
            if (_playingLive && _systemInfo != null && _selectedDevice != null)
            {
                using (Brush brush = new SolidBrush(ForeColor))
                using (StringFormat format = new StringFormat())
                {
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;
                    graphics.DrawString(_selectedDevice.Name, Font, brush, bounds, format);
                }
            }
        }
    }
}
