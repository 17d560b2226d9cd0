// Plain stand-in for the TWAIN driver library Saraff.Twain. No scanner is attached: there are no sources and no images.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Saraff.Twain
{
    public enum TwDX : ushort { TwoPassDuplex = 2 }

    public class Twain32 : Component
    {
        private readonly List<Image> _images = new List<Image>();

        [Flags]
        public enum TwainStateFlag { DSOpen = 4 }

        public class TwainStateEventArgs : EventArgs
        {
            public TwainStateFlag TwainState { get; set; }
        }

        public class AcquireErrorEventArgs : EventArgs { }

        public class DeviceEventEventArgs : EventArgs { }

        public event EventHandler AcquireCompleted;
        public event EventHandler<TwainStateEventArgs> TwainStateChanged;
        public event EventHandler<AcquireErrorEventArgs> AcquireError;
        public event EventHandler<DeviceEventEventArgs> DeviceEvent;

        public IWin32Window Parent { get; set; }
        public bool ShowUI { get; set; }
        public int SourceIndex { get; set; } = -1;
        /// <summary>
        /// Always 0, and the source methods below do nothing or throw, unlike Saraff.Twain, where
        /// the count and names come from the data source manager.
        /// </summary>
        public int SourcesCount { get { return 0; } }
        public int ImageCount { get { return _images.Count; } }
        public TwainCapabilities Capabilities { get; } = new TwainCapabilities();

        public void OpenDSM() { }
        public void CloseDSM() { }
        public void CloseDataSource() { }
        public bool SelectSource() { return false; }

        public string GetSourceProductName(int index) { throw new ArgumentOutOfRangeException("index"); }
        public void OpenDataSource() { throw new InvalidOperationException("No TWAIN source is attached."); }
        public void Acquire() { throw new InvalidOperationException("No TWAIN data source is open."); }

        public Image GetImage(int index) { return _images[index]; }

        /// <summary>What the driver does when a source has handed over its images: keeps them and raises AcquireCompleted. No source is attached here, so only a caller holding images calls it.</summary>
        public void RaiseAcquireCompleted(params Image[] images)
        {
            _images.Clear();
            _images.AddRange(images);
            AcquireCompleted?.Invoke(this, EventArgs.Empty);
        }
    }

    public class TwainCapabilities
    {
        public Capability<float> XResolution { get; } = new Capability<float>();
        public Capability<float> YResolution { get; } = new Capability<float>();
        public Capability<bool> FeederEnabled { get; } = new Capability<bool>();
        public Capability<bool> DuplexEnabled { get; } = new Capability<bool>();
        public Capability<TwDX> Duplex { get; } = new Capability<TwDX>();
        public Capability<ushort> BitDepth { get; } = new Capability<ushort>();
    }

    public class Capability<T>
    {
        /// <summary>
        /// Always throws, unlike Saraff.Twain, where Set writes the capability to the open data
        /// source.
        /// </summary>
        public void Set(T value) { throw new InvalidOperationException("No TWAIN data source is open."); }
    }
}
